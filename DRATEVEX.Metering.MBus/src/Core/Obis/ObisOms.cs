using DRATEVEX.Metering.Obis;

namespace DRATEVEX.Metering.MBus.Core.Obis
{
    /// <summary>
    /// Holds OBIS identifiers as static ObisId values built from hex literals, so each one relies
    /// on an implicit conversion from an integer. Four-byte literals such as 0x60_01_09_FF carry
    /// fewer groups than six-byte ones such as 0x01_00_00_09_01_FF, so the same code can come out
    /// differently depending on how ObisId fills the missing leading groups.
    /// </summary>
    public struct ObisOms
    {
        /// <summary>
        /// Ownership number
        /// </summary>
        public static readonly ObisId OwnershipNumber = 0x60_01_09_FF;

        /// <summary>
        /// OMS MeteringPointID
        /// </summary>
        public static readonly ObisId MeteringPointId = 0x60_01_0A_FF;

        /// <summary>
        /// OBIS code for serial number (not in OMS specification). Used delta value from volume ident.
        /// </summary>
        public static readonly ObisId SerialNumber = 0x60_01_00_FF;

        /// <summary>
        /// A.2.5 MbusMedium
        /// </summary>
        public static readonly ObisId Time = 0x01_00_00_09_01_FF;

        /// <summary>
        /// A.2.5 MbusMedium
        /// </summary>
        public static readonly ObisId Date = 0x01_00_00_09_02_FF;

        /// <summary>
        /// A.2.8 Local date at setdate (flowing over, etc.)
        /// </summary>
        public static readonly ObisId LocalDateAtSetDate = 0x00_01_0A_FF;

        /// <summary>
        /// A.2.16 Date of recent meter value
        /// </summary>
        public static readonly ObisId LocalDateOfRecentMeterValue = 0x00_01_02_FF;

        /// <summary>
        /// A.2.10.1.2 Power / Energy flow of the meter (average value over the recent integration / averaging period)
        /// </summary>
        public static readonly ObisId PowerEnergyFlowAverageCurrentValue = 0x08_00_00_FF;

        /// <summary>
        /// A.2.10.2.2 Temperature flow
        /// </summary>
        public static readonly ObisId FlowTemperature = 0x0A_00_00_FF;

        /// <summary>
        /// A.2.10.3.2 Temperature return
        /// </summary>
        public static readonly ObisId ReturnTemperature = 0x0B_00_00_FF;

        /// <summary>
        /// A.2.12.7 Actuality duration
        /// </summary>
        public static readonly ObisId ActualityDuration = 0x83_83_01_FF;

        /// <summary>
        /// A.2.12.9 Flow / Power average current value
        /// </summary>
        public static readonly ObisId FlowRateAverageCurrentValue = 0x09_00_00_FF;

        /// <summary>
        /// A.3.11.2.1 Gas: Volume@measuring conditions - forward - absolute
        /// </summary>
        public static readonly ObisId GasVolumeMeasuringConditionsForwardAbsolute = 0x07_00_03_00_00_FF;

        /// <summary>
        /// A.3.11.2.2 Gas: Volume@temperature converted - forward - absolute
        /// </summary>
        public static readonly ObisId GasVolumeTemperatureConvertedForwardAbsolute = 0x07_00_03_01_00_FF;

        /// <summary>
        /// A.3.11.2.3 Gas: Volume@base conditions - forward - absolute
        /// </summary>
        public static readonly ObisId GasVolumeBaseConditionsForwardAbsolute = 0x07_00_03_02_00_FF;

        /// <summary>
        /// A.3.13.2.1 Gas: Flow rate@measuring conditions - averaging period 1
        /// </summary>
        public static readonly ObisId GasFlowRateAtMeasuringConditionsAveragingPeriod1 = 0x07_00_2B_0F_00_FF;

        /// <summary>
        /// A.3.13.2.2 Gas: Flow rate@temperature converted - averaging period 1
        /// </summary>
        public static readonly ObisId GasFlowRateTemperatureConvertedAveragingPeriod1 = 0x07_00_2B_10_00_FF;

        /// <summary>
        /// A.3.13.2.3 Gas: Flow rate@base conditions - averaging period 1
        /// </summary>
        public static readonly ObisId GasFlowRateAtBaseConditionsAveragingPeriod1 = 0x07_00_2B_11_00_FF;

        /// <summary>
        /// A.3.14.1 Gas: Defined temperature for volume conversion - absolute - at base conditions
        /// </summary>
        public static readonly ObisId GasDefinedTemperatureAbsoluteAtBaseConditions = 0x07_00_29_02_00_FF;

        /// <summary>
        /// A.3.14.2 Gas: Defined pressure for volume conversion - absolute - at base conditions
        /// </summary>
        public static readonly ObisId GasDefinedPressureAbsoluteAtBaseConditions = 0x07_00_2A_02_00_FF;

        /// <summary>
        /// A.3.16.16.3 Gas: Averaging duration for actual 1st flow rate value
        /// </summary>
        public static readonly ObisId GasAveragingDurationForActualFlowRateValue = 0x07_00_00_08_1C_FF;

        /// <summary>
        /// A.3.5.9.1 Heat energy - Total - Current value
        /// </summary>
        public static readonly ObisId HeatEnergyTotalCurrentValue = 0x06_00_01_00_00_FF;

        /// <summary>
        /// A.3.5.9.3 Heat energy - Total - Set date value
        /// </summary>
        public static readonly ObisId HeatEnergyTotalSetDateValue = 0x06_00_01_02_00_FF;

        /// <summary>
        /// A.3.5.9.5 Heat averaging duration for actual 1st power value
        /// </summary>
        public static readonly ObisId HeatAveragingDurationForActualPowerValue = 0x06_00_00_08_05_FF;

        /// <summary>
        /// A.3.6.9.1 Heat: Volume accumulated - Total - Current value
        /// </summary>
        public static readonly ObisId HeatVolumeAccumulatedTotalCurrentValue = 0x06_00_02_00_00_FF;

        /// <summary>
        /// A.3.6.9.3 Heat: Volume accumulated - Total - Set date value
        /// </summary>
        public static readonly ObisId HeatVolumeAccumulatedTotalSetDate = 0x06_00_02_02_00_FF;

        /// <summary>
        /// A.3.7.9.1 Hca: Unrated integral - Current value
        /// </summary>
        public static readonly ObisId HcaUnratedIntegralCurrentValue = 0x04_00_01_00_00_FF;

        /// <summary>
        /// A.3.7.9.3 Hca: Unrated integral - Set date value
        /// </summary>
        public static readonly ObisId HcaUnratedIntegralSetDateValue = 0x04_00_01_02_00_FF;

        /// <summary>
        /// A.3.8.9.1 Cold water: Volume accumulated - Total - Current value
        /// </summary>
        public static readonly ObisId ColdWaterVolumeAccumulatedTotalCurrentValue = 0x08_00_01_00_00_FF;

        /// <summary>
        /// A.3.8.9.3 Cold water: Volume accumulated - Total - Set date value
        /// </summary>
        public static readonly ObisId ColdWaterVolumeAccumulatedTotalSetDateValue = 0x08_00_01_02_00_FF;

        /// <summary>
        /// A.3.8.13.1 Cold water: Flow rate - Current value
        /// </summary>
        public static readonly ObisId ColdWaterFlowRateCurrentValue = 0x08_00_02_00_00_FF;

        /// <summary>
        /// A.3.9.9.1 Hot water: Volume accumulated - Total - Current value
        /// </summary>
        public static readonly ObisId HotWaterVolumeAccumulatedTotalCurrentValue = 0x09_00_01_00_00_FF;

        /// <summary>
        /// A.3.9.9.3 Hot water: Volume accumulated - Total - Set date value
        /// </summary>
        public static readonly ObisId HotWaterVolumeAccumulatedTotalSetDateValue = 0x09_00_01_02_00_FF;

        /// <summary>
        /// A.3.9.13.1 Hot water: Flow rate - Current value
        /// </summary>
        public static readonly ObisId HotWaterFlowRateCurrentValue = 0x09_00_02_00_00_FF;

        /// <summary>
        /// A.4.5.3.2.1 Active energy import (Wh, kWh, MWh)
        /// </summary>
        public static readonly ObisId ActiveEnergyImportCurrentValue = 0x01_00_01_08_00_FF;

        /// <summary>
        /// A.4.5.3.2.3 Active energy import (Wh, kWh, MWh)
        /// </summary>
        public static readonly ObisId ActiveEnergyImportRecentValue = 0x01_00_01_08_00_65;

        /// <summary>
        /// A.4.5.4.2.1 Active energy export (Wh, kWh, MWh)
        /// </summary>
        public static readonly ObisId ActiveEnergyExportCurrentValue = 0x01_00_02_08_00_FF;
    }
}
