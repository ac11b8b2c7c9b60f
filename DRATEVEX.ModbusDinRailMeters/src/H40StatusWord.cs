/*
 * Bit flags for the meter's status word. The low bits mark memory and clock faults, bits 8 to 11
 * mark phase faults, and several can be set together.
 */
using System;

namespace DRATEVEX.ModbusDinRailMeters
{
    [Flags]
    public enum H40StatusWord
    {
        RtcError        = 0x0001,
        EepromError     = 0x0002,
        DataflashError  = 0x0004,
        
        PhaseL1Failure     = 0x100,
        PhaseL2Failure     = 0x200,
        PhaseL3Failure     = 0x400,
        PhaseSequenceWrong = 0x800
    }
}
