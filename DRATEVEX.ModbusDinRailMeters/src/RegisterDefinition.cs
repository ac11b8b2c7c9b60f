/*
 * Describes one meter quantity: its id, its first register address, its register count, its
 * power-of-ten divisor, its unit, and whether H40Meter reads it with the unsigned conversion.
 */
using System;

using DRATEVEX.Common.Units;

namespace DRATEVEX.ModbusDinRailMeters
{
    public class RegisterDefinition
    {
        public DataRegisters Register { get; set; }

        public ushort Address { get; set; }

        public ushort DataLength { get; set; }

        public int Scaler { get; set; }

        public Unit Unit { get; set; }

        public bool Unsigned { get; set; }

        public override string ToString()
        {
            return String.Format("{0}, 0x{1:X4}, {2}, {3}, {4}", Register, Address, DataLength, Unit, Scaler);
        }
    }
}
