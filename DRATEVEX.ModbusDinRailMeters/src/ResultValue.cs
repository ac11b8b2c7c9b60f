/*
 * Holds one converted reading together with the register id, unit and scaler copied from its
 * definition; Value is a string, a ulong or a decimal depending on the register.
 */
using System;

using DRATEVEX.Common.Units;

namespace DRATEVEX.ModbusDinRailMeters
{
    public class ResultValue
    {
        private static readonly DateTime BaseTimestamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public DataRegisters Register { get; set; }

        public object Value { get; set; }

        public Unit Unit { get; set; }

        public int Scaler { get; set; }

        public override string ToString()
        {
            string output;

            // A decimal TimeStamp is also shown as a UTC time, counted in seconds from 1970.
            if (Register == DataRegisters.TimeStamp && Value is decimal)
                output = String.Format("Register: {0}, Value: {1} ({2}), Unit: {3}", Register, Value, BaseTimestamp.AddSeconds((double)(decimal)Value), Unit);
            else
                output = String.Format("Register: {0}, Value: {1}, Unit: {2}", Register, Value, Unit);

            return output;
        }
    }
}
