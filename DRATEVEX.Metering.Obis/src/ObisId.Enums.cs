using System;

namespace DRATEVEX.Metering.Obis
{
    /// <summary>
    /// Obis Value with only the medium set
    /// </summary>
    public enum ObisMedium : byte
    {
        /// <summary>
        /// Abstract values like serial number are represented by this value
        /// </summary>
        Abstract = 0,

        /// <summary>
        /// Electricity medium (electric meter)
        /// </summary>
        Electricity = 1,

        /// <summary>
        /// Heat cost allocator (hca)
        /// </summary>
        HeatCostAllocator = 4,

        /// <summary>
        /// Cooling sensor
        /// </summary>
        Cooling = 5,

        /// <summary>
        /// Heat sensor
        /// </summary>
        Heat = 6,

        /// <summary>
        /// Gas sensor
        /// </summary>
        Gas = 7,

        /// <summary>
        /// Cold tap sensor
        /// </summary>
        WaterCold = 8,

        /// <summary>
        /// Hot tap sensor
        /// </summary>
        WaterHot = 9,

        /// <summary>
        /// Communication 
        /// </summary>
        Communication = 14
    }

    /// <summary>
    /// Members of an <see cref="ObisId"/>
    /// </summary>
    [Flags]
    public enum ObisIdMembers
    {
        /// <summary>
        /// A Segment of an <see cref="ObisId"/>
        /// </summary>
        MediumGroup = 1,

        /// <summary>
        /// B Segment of an <see cref="ObisId"/>
        /// </summary>
        ChannelGroup = 2,

        /// <summary>
        /// C Segment of an <see cref="ObisId"/>
        /// </summary>
        MeasurandGroup = 4,

        /// <summary>
        /// D Segment of an <see cref="ObisId"/>
        /// </summary>
        MeasurementModeGroup = 8,

        /// <summary>
        /// E Segment of an <see cref="ObisId"/>
        /// </summary>
        TariffGroup = 16,

        /// <summary>
        /// F Segment of an <see cref="ObisId"/>
        /// </summary>
        PreValueGroup = 32,

        /// <summary>
        /// see <see cref="MediumGroup"/>
        /// </summary>
        Medium = MediumGroup,

        /// <summary>
        /// see <see cref="ChannelGroup"/>
        /// </summary>
        Channel = ChannelGroup,

        /// <summary>
        /// see <see cref="MeasurandGroup"/>
        /// </summary>
        Measurand = MeasurandGroup,

        /// <summary>
        /// see <see cref="MeasurementModeGroup"/>
        /// </summary>
        MeasurementMode = MeasurementModeGroup,

        /// <summary>
        /// see <see cref="TariffGroup"/>
        /// </summary>
        Tariff = TariffGroup,

        /// <summary>
        /// see <see cref="PreValueGroup"/>
        /// </summary>
        PreValue = PreValueGroup,

        /// <summary>
        /// see <see cref="MeasurandGroup"/>
        /// </summary>
        C = MeasurandGroup,

        /// <summary>
        /// see <see cref="MeasurementModeGroup"/>
        /// </summary>
        D = MeasurementModeGroup,

        /// <summary>
        /// see <see cref="TariffGroup"/>
        /// </summary>
        E = TariffGroup,

        /// <summary>
        /// Measurand, measurement mode and tariff
        /// </summary>
        MeasurandModeTariff = MeasurandGroup | MeasurementModeGroup | TariffGroup,

        /// <summary>
        /// Medium, channel, measurand and measurement mode
        /// </summary>
        ABCD = MediumGroup | ChannelGroup | MeasurandGroup | MeasurementModeGroup,

        /// <summary>
        /// Medium, channel, measurand, measurement mode and tariff
        /// </summary>
        ABCDE = ABCD | TariffGroup,

        /// <summary>
        /// All members but the tariff
        /// </summary>
        AllButTariff = ABCD | PreValueGroup,

        /// <summary>
        /// All members - the full obisId
        /// </summary>
        ALL = MediumGroup | ChannelGroup | MeasurandGroup | MeasurementModeGroup | TariffGroup | PreValueGroup,

        /// <summary>
        /// All members but the prevalue - most obisId are allowed without the prevalue
        /// </summary>
        AllButPreValue = ALL & ~PreValue,

        /// <summary>
        /// All members but medium and channel
        /// </summary>
        Short = ALL & ~Medium & ~Channel,
    }
}
