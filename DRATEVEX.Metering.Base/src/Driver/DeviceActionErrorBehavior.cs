namespace DRATEVEX.Metering.Base.Driver
{
    /// <summary>
    /// What the host does when an action fails after its retries.
    /// </summary>
    public enum DeviceActionErrorBehavior
    {
    }
}
