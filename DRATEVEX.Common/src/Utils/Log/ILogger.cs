namespace DRATEVEX.Common.Utils.Log
{
    /// <summary>
    /// A logger that the driver host hands to a driver.
    /// </summary>
    public interface ILogger
    {
    }
}
