namespace DRATEVEX.Metering.Base.Data
{
    /// <summary>
    /// What a driver reads about the device itself.
    /// </summary>
    public class DeviceInfo
    {
        public string FirmwareVersion { get; set; }
    }
}
