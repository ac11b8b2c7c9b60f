namespace DRATEVEX.Metering.Obis
{
    /// <summary>
    /// Well-known OBIS ids.
    /// </summary>
    public static class Obis
    {
        /// <summary>
        /// The value an absent OBIS field reads as.
        /// </summary>
        public static readonly ObisId Void = ObisId.Invalid;
    }
}
