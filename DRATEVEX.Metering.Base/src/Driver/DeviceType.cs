/*
 * Pairs a device type's fixed key with the name shown for it; both are set once in the
 * constructor.
 */
namespace DRATEVEX.Metering.Base.Driver
{
    public class DeviceType
    {
        public DeviceType(string key, string displayName)
        {
            Key = key;
            DisplayName = displayName;
        }

        public string Key { get; }

        public string DisplayName { get; }
    }
}
