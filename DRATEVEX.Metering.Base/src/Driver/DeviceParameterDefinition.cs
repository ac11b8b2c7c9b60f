/*
 * Describes a device parameter by its key alone.
 */
namespace DRATEVEX.Metering.Base.Driver
{
    public class DeviceParameterDefinition
    {
        public string Key { get; set; }
    }
}
