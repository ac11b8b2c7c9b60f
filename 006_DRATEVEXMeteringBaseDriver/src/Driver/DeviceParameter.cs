namespace DRATEVEX.Metering.Base.Driver
{
    /// <summary>
    /// A value for a parameter a driver defines.
    /// </summary>
    public class DeviceParameter
    {
        public DeviceParameter(DeviceParameterDefinition definition)
        {
            Key = definition.Key;
        }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
