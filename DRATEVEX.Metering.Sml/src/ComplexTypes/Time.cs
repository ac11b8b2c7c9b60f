namespace DRATEVEX.Metering.Sml.ComplexTypes
{
    /// <summary>
    /// Tags of SML_Time: seconds since boot (secIndex), a UTC timestamp, or a local timestamp with offsets.
    /// </summary>
    public enum TimeType : byte
    {
        BootTimestamp = 1,
        LastBillTimestamp = 2,
        LocalTimestamp = 3
    }

    /// <summary>
    /// SML_Time; the offsets (minutes) are carried only by LocalTimestamp.
    /// </summary>
    public class Time
    {
        public TimeType Type { get; set; }
        public uint Timestamp { get; set; }
        public short LocalOffset { get; set; }
        public short SeasonTimeOffset { get; set; }
    }
}
