namespace DRATEVEX.Metering.Base.Driver
{
    /// <summary>
    /// A parameter of an action, as its driver defines it.
    /// </summary>
    public class DeviceParameter
    {
        public DeviceParameter(DeviceParameterDefinition definition)
        {
            Key = definition.Key;
        }

        public string Key { get; set; }
    }
}
