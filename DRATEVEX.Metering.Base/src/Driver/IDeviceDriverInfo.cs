using DRATEVEX.Common.Utils.Log;

namespace DRATEVEX.Metering.Base.Driver
{
    /// <summary>
    /// Describes a driver to its host: the device type, the actions offered and the driver factory.
    /// </summary>
    public interface IDeviceDriverInfo
    {
        IDeviceDriver CreateInstance(ILogger logger);

        bool IsRootDevice { get; }

        DeviceType Type { get; }

        DeviceActionDefinition[] Actions { get; }

        DeviceParameterDefinition[] CommonParameters { get; }
    }
}
