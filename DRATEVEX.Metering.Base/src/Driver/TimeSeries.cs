namespace DRATEVEX.Metering.Base.Driver
{
    // Results of actions no driver here offers; they appear only in IDeviceDriver's signatures.
    public class TimeSeries<T>
    {
    }

    public class TimeSeriesValue
    {
    }

    public class TimeSeriesValueSig
    {
    }

    public class EventLogItem
    {
    }
}
