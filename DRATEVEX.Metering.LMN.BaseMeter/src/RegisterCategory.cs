using System;

namespace DRATEVEX.Metering.LMN.BaseMeter
{
    /// <summary>
    /// How a register may be used; None is read only.
    /// </summary>
    [Flags]
    public enum RegisterCategory
    {
        None = 0,
        Writeable = 0x01,
        WriteOnly = 0x02
    }
}
