namespace DRATEVEX.Common.Units
{
    /// <summary>
    /// Physical units, numbered as the DLMS/COSEM unit codes (IEC 62056-62).
    /// None, NoValue and Unknown have no DLMS code and use numbers no DLMS unit takes.
    /// </summary>
    public enum Unit : byte
    {
        /// <summary>No unit given.</summary>
        None = 0,

        /// <summary>s</summary>
        Second = 7,

        /// <summary>°C</summary>
        Temperature = 9,

        /// <summary>m³</summary>
        Volume = 13,

        /// <summary>m³, corrected volume</summary>
        VolumeCorrected = 14,

        /// <summary>m³/h</summary>
        VolumeRate = 15,

        /// <summary>m³/h, corrected volume flux</summary>
        VolumeRateCorrected = 16,

        /// <summary>bar</summary>
        Pressure = 24,

        /// <summary>J</summary>
        Joule = 25,

        /// <summary>J/h, thermal power</summary>
        Power = 26,

        /// <summary>W</summary>
        Watt = 27,

        /// <summary>W, same code as <see cref="Watt"/></summary>
        Wattage = 27,

        /// <summary>Wh</summary>
        WattHour = 30,

        /// <summary>A</summary>
        Ampere = 33,

        /// <summary>V</summary>
        Volt = 35,

        /// <summary>Hz</summary>
        Hertz = 44,

        /// <summary>The value is not a physical quantity (a date, a number, a text).</summary>
        NoValue = 250,

        /// <summary>The unit is not known.</summary>
        Unknown = 251,

        /// <summary>count, no unit</summary>
        Unitless = 255,
    }
}
