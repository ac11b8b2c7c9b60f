namespace DRATEVEX.Pc_Utils
{
    /// <summary>
    /// A time window: a start delay, the window's size and the largest delay allowed.
    /// </summary>
    public class TimeWindow
    {
        public uint StartDelay { get; set; }

        public uint WindowSize { get; set; }

        public uint MaxDelay { get; set; }
    }
}
