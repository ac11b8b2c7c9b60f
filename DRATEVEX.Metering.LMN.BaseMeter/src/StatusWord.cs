/*
 * Names single bits of the meter's 32-bit status word so values can be combined and tested as
 * flags; bits 0 to 7 and bit 15 have no name here.
 */
using System;

namespace DRATEVEX.Metering.LMN.BaseMeter
{
    /// <summary>
    /// The bits of the meter's 32-bit status word register.
    /// </summary>
    [Flags]
    public enum StatusWord : uint
    {
        Anlauf = 1u << 8,
        EnergyDirectionTotal = 1u << 9,
        L1 = 1u << 10,
        L2 = 1u << 11,
        L3 = 1u << 12,
        RotatingField = 1u << 13,
        ReturnStop = 1u << 14,
        MagneticManipulation = 1u << 16,
        MechanicManipulation = 1u << 17,
        CalibrationRelatedError = 1u << 18,
        EnergyDirectionL1 = 1u << 19,
        EnergyDirectionL2 = 1u << 20,
        EnergyDirectionL3 = 1u << 21
    }
}
