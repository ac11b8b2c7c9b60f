using System;

namespace DRATEVEX.Metering.LMN.BaseMeter.Utils
{
    /// <summary>
    /// The kind of base meter, as the low byte of its meter type register tells it.
    /// </summary>
    [Flags]
    public enum DeviceClass : byte
    {
        None = 0,
        Dvs = 0x01,
        Ehz = 0x02
    }
}
