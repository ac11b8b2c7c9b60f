using System;

namespace DRATEVEX.Metering.Base.Driver
{
    /// <summary>
    /// A time as the device keeps it.
    /// </summary>
    public class DeviceTime
    {
        public DeviceTime(DateTime time)
        {
            Time = time;
        }

        public DateTime Time { get; }
    }
}
