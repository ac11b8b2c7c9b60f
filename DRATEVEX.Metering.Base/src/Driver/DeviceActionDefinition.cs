namespace DRATEVEX.Metering.Base.Driver
{
    /// <summary>
    /// An action a driver offers. Null parameters read as none; the key is the action type's name.
    /// </summary>
    public class DeviceActionDefinition
    {
        public DeviceActionDefinition(DeviceActionType type, string name, DeviceParameterDefinition[] parameters)
        {
            Type = type;
            Name = name;
            ActionKey = type.ToString();
            Parameters = parameters ?? new DeviceParameterDefinition[0];
        }

        public DeviceActionType Type { get; }

        public string Name { get; }

        public string ActionKey { get; }

        public DeviceParameterDefinition[] Parameters { get; }
    }
}
