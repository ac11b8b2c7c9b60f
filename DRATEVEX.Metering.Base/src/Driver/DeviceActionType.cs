/*
 * Names the actions a device driver can be asked to carry out.
 */
namespace DRATEVEX.Metering.Base.Driver
{
    public enum DeviceActionType
    {
        ReadList,
        ReadDateTime,
        WriteDateTime
    }
}
