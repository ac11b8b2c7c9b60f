/*
 * Maps each M-Bus variable data block to an OBIS identifier, unit, scaler and decoded value.
 * Convert walks a telegram's blocks and hands each result of ConvertValue to a callback supplied
 * by the caller. ConvertValue reads the block's VIF as a number and asks FindMappingItem for the
 * first table row whose medium, storage-number mode and masked VIF fit. It then adjusts the OBIS
 * groups from the block's tariff, storage number, medium and device unit. The shared static table
 * is only read, and GetObisMediumId supplies the medium number used both to filter rows and to
 * rewrite group A.
 */
using DRATEVEX.Common.Units;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Metering.MBus.Core.Obis;
using System;
using System.Text;
using DRATEVEX.Metering.MBus.Utils;

namespace DRATEVEX.Metering.MBus
{
    /// <summary>
    /// This class creates Obis IDs based on the Wired M-Bus (MBus) VIFs and parameters.
    /// </summary>
    public class ObisOmsMapping
    {
		/// <summary>
		/// FindMappingItem searches this table front to back and returns the first row that passes
		/// its medium, storage-number and VIF checks. When several rows can pass for the same
		/// input, the earlier row wins, so reordering rows changes results. Many numeric patterns
		/// repeat under different ObisOms entries and are told apart only by those medium and
		/// storage checks.
		/// </summary>
		private static VifMappingItem[] staticVifMappingItems = new VifMappingItem[]
		{
			// Table 4 to Table 15
			new VifMappingItem(ObisOms.OwnershipNumber,                                  Unit.Unknown,      0xFD11),
			new VifMappingItem(ObisOms.MeteringPointId,                                  Unit.Unknown,      0xFD10),
			new VifMappingItem(ObisOms.SerialNumber,                                     Unit.Unknown,      0x78, 0, 0, true),
			new VifMappingItem(ObisOms.Time,                                             SpecificValueType.TypeF, StorageNumberMatchingMode.CurrentValue, 109, true),
			new VifMappingItem(ObisOms.Date,                                             SpecificValueType.TypeG, StorageNumberMatchingMode.CurrentValue, 108, true),
			new VifMappingItem(ObisOms.LocalDateAtSetDate,                               SpecificValueType.TypeG, StorageNumberMatchingMode.SetDateValue, 108, true),
			new VifMappingItem(ObisOms.LocalDateOfRecentMeterValue,                      SpecificValueType.TypeF, StorageNumberMatchingMode.RecentValue, 109, true),
			new VifMappingItem(ObisOms.LocalDateOfRecentMeterValue,                      SpecificValueType.TypeG, StorageNumberMatchingMode.RecentValue, 108, true),

			// Other indormation
			new VifMappingItem(ObisOms.PowerEnergyFlowAverageCurrentValue,               Unit.Wattage,      0x28, 0x07, -3, true),
			new VifMappingItem(ObisOms.FlowTemperature,                                  Unit.Temperature,  0x58, 0x03, -3, true),
			new VifMappingItem(ObisOms.ReturnTemperature,                                Unit.Temperature,  0x5C, 0x03, -3, true),
			new VifMappingItem(ObisOms.ActualityDuration,                                Unit.Unknown,      0x74, 0x3, 0),

			new VifMappingItem(ObisOms.PowerEnergyFlowAverageCurrentValue,               Unit.Power,        0x30, 0x07, 0, true),
			new VifMappingItem(ObisOms.GasVolumeMeasuringConditionsForwardAbsolute,      Unit.Volume,   0x903A,  0x700, -6),
			new VifMappingItem(ObisOms.GasVolumeMeasuringConditionsForwardAbsolute,      Unit.Volume,   0x90FD3A, 0x70000, -3),
			new VifMappingItem(ObisOms.GasVolumeTemperatureConvertedForwardAbsolute,     Unit.Volume,   0x10,  0x7, -6),
			new VifMappingItem(ObisOms.GasVolumeTemperatureConvertedForwardAbsolute,     Unit.Volume,   0x907D, 0x700, -3),
			new VifMappingItem(ObisOms.GasVolumeBaseConditionsForwardAbsolute,           Unit.Volume,   0x903E, 0x700, -6),
			new VifMappingItem(ObisOms.GasVolumeBaseConditionsForwardAbsolute,           Unit.Volume,   0x90FD3E, 0x70000, -3),
			new VifMappingItem(ObisOms.GasFlowRateAtMeasuringConditionsAveragingPeriod1, Unit.VolumeRateCorrected, 0xB83A, 0x700, -6),
			new VifMappingItem(ObisOms.GasFlowRateTemperatureConvertedAveragingPeriod1,  Unit.VolumeRateCorrected, 0x38,   0x7,   -6),
			new VifMappingItem(ObisOms.GasFlowRateAtBaseConditionsAveragingPeriod1,      Unit.VolumeRateCorrected, 0xB83E, 0x700, -6),
			new VifMappingItem(ObisOms.GasDefinedTemperatureAbsoluteAtBaseConditions,    Unit.Temperature, 0xD83E, 0x300, -3),
			new VifMappingItem(ObisOms.GasDefinedPressureAbsoluteAtBaseConditions,       Unit.Pressure, 0xE83E, 0x300, -3),
			new VifMappingItem(ObisOms.GasDefinedPressureAbsoluteAtBaseConditions,       Unit.Pressure, 0xE8F33E, 0x30000, -6),
			new VifMappingItem(ObisOms.GasAveragingDurationForActualFlowRateValue,       SpecificValueType.DurationValue1, 0x70, 3, 0),
			new VifMappingItem(ObisOms.HeatEnergyTotalCurrentValue,                      Unit.WattHour, StorageNumberMatchingMode.CurrentValue, 0x0000, 0x07, -3),
			new VifMappingItem(ObisOms.HeatEnergyTotalCurrentValue,                      Unit.WattHour, StorageNumberMatchingMode.CurrentValue, 0xFB00, 0x1, 5),
			new VifMappingItem(ObisOms.HeatEnergyTotalCurrentValue,                      Unit.WattHour, StorageNumberMatchingMode.CurrentValue, 0xFB807D, 0x0100, 8),
			new VifMappingItem(ObisOms.HeatEnergyTotalCurrentValue,                      Unit.Joule, StorageNumberMatchingMode.CurrentValue, 0x08, 0x07, 0),
			new VifMappingItem(ObisOms.HeatEnergyTotalCurrentValue,                      Unit.Joule, StorageNumberMatchingMode.CurrentValue, 0xFB08, 0x1, 8),
			new VifMappingItem(ObisOms.HeatEnergyTotalCurrentValue,                      Unit.Joule, StorageNumberMatchingMode.CurrentValue, 0xFB887D, 0x0100, 11),
			new VifMappingItem(ObisOms.HeatEnergyTotalSetDateValue,                      Unit.WattHour, StorageNumberMatchingMode.SetDateValue, 0x0000, 0x07, -3),
			new VifMappingItem(ObisOms.HeatEnergyTotalSetDateValue,                      Unit.WattHour, StorageNumberMatchingMode.SetDateValue, 0xFB00, 0x1, 5),
			new VifMappingItem(ObisOms.HeatEnergyTotalSetDateValue,                      Unit.WattHour, StorageNumberMatchingMode.SetDateValue, 0xFB807D, 0x0100, 8),
			new VifMappingItem(ObisOms.HeatEnergyTotalSetDateValue,                      Unit.Joule, StorageNumberMatchingMode.SetDateValue, 0x08, 0x07, 0),
			new VifMappingItem(ObisOms.HeatEnergyTotalSetDateValue,                      Unit.Joule, StorageNumberMatchingMode.SetDateValue, 0xFB08, 0x1, 8),
			new VifMappingItem(ObisOms.HeatEnergyTotalSetDateValue,                      Unit.Joule, StorageNumberMatchingMode.SetDateValue, 0xFB887D, 0x0100, 11),
			new VifMappingItem(ObisOms.HeatAveragingDurationForActualPowerValue,         SpecificValueType.DurationValue1, 0x70, 3, 0),
			new VifMappingItem(ObisOms.HeatVolumeAccumulatedTotalCurrentValue,           Unit.VolumeCorrected, StorageNumberMatchingMode.CurrentValue, 0x10, 0x07, -6),
			new VifMappingItem(ObisOms.HeatVolumeAccumulatedTotalCurrentValue,           Unit.VolumeCorrected, StorageNumberMatchingMode.CurrentValue, 0x907D, 0x700, -3),
			new VifMappingItem(ObisOms.HeatVolumeAccumulatedTotalSetDate,                Unit.VolumeCorrected, StorageNumberMatchingMode.SetDateValue, 0x10, 0x07, -6),
			new VifMappingItem(ObisOms.HeatVolumeAccumulatedTotalSetDate,                Unit.VolumeCorrected, StorageNumberMatchingMode.SetDateValue, 0x907D, 0x700, -3),
			new VifMappingItem(ObisOms.HcaUnratedIntegralCurrentValue,                   Unit.Unitless, StorageNumberMatchingMode.CurrentValue, 0x6E, 0, 0),
			new VifMappingItem(ObisOms.HcaUnratedIntegralSetDateValue,                   Unit.Unitless, StorageNumberMatchingMode.SetDateValue, 0x6E, 0, 0),
			new VifMappingItem(ObisOms.ColdWaterVolumeAccumulatedTotalCurrentValue,      Unit.Volume, StorageNumberMatchingMode.CurrentValue, 0x10, 0x07, -6),
			new VifMappingItem(ObisOms.ColdWaterVolumeAccumulatedTotalCurrentValue,      Unit.Volume, StorageNumberMatchingMode.CurrentValue, 0x907D, 0x700, -3),
			new VifMappingItem(ObisOms.ColdWaterVolumeAccumulatedTotalSetDateValue,      Unit.Volume, StorageNumberMatchingMode.SetDateValue, 0x10, 0x07, -6),
			new VifMappingItem(ObisOms.ColdWaterVolumeAccumulatedTotalSetDateValue,      Unit.Volume, StorageNumberMatchingMode.SetDateValue, 0x907D, 0x700, -3),
			new VifMappingItem(ObisOms.ColdWaterFlowRateCurrentValue,                    Unit.VolumeRateCorrected, StorageNumberMatchingMode.CurrentValue, 0x38, 0x07, -6),
			new VifMappingItem(ObisOms.HotWaterVolumeAccumulatedTotalCurrentValue,       Unit.Volume, StorageNumberMatchingMode.CurrentValue, 0x10, 0x07, -6),
			new VifMappingItem(ObisOms.HotWaterVolumeAccumulatedTotalCurrentValue,       Unit.Volume, StorageNumberMatchingMode.CurrentValue, 0x907D, 0x700, -3),
			new VifMappingItem(ObisOms.HotWaterVolumeAccumulatedTotalSetDateValue,       Unit.Volume, StorageNumberMatchingMode.SetDateValue, 0x10, 0x07, -6),
			new VifMappingItem(ObisOms.HotWaterVolumeAccumulatedTotalSetDateValue,       Unit.Volume, StorageNumberMatchingMode.SetDateValue, 0x907D, 0x700, -3),
			new VifMappingItem(ObisOms.HotWaterFlowRateCurrentValue,                     Unit.VolumeRateCorrected, StorageNumberMatchingMode.CurrentValue, 0x38, 0x07, -6),
			new VifMappingItem(ObisOms.FlowRateAverageCurrentValue,                      Unit.VolumeRate,   0x38, 0x07,           -6, true),
			new VifMappingItem(ObisOms.ActiveEnergyImportCurrentValue,                   Unit.WattHour, StorageNumberMatchingMode.CurrentValue, 0x0000, 0x7, -3),
			new VifMappingItem(ObisOms.ActiveEnergyImportCurrentValue,                   Unit.WattHour, StorageNumberMatchingMode.CurrentValue, 0xFB00, 0x1, 5),
			new VifMappingItem(ObisOms.ActiveEnergyImportCurrentValue,                   Unit.WattHour, StorageNumberMatchingMode.CurrentValue, 0xFB807D, 0x0100, 8),
			new VifMappingItem(ObisOms.ActiveEnergyImportRecentValue,                    Unit.WattHour, StorageNumberMatchingMode.RecentValue, 0x00, 0x07, -3),
			new VifMappingItem(ObisOms.ActiveEnergyImportRecentValue,                    Unit.WattHour, StorageNumberMatchingMode.RecentValue, 0xFB00, 0x1, 5),
			new VifMappingItem(ObisOms.ActiveEnergyImportRecentValue,                    Unit.WattHour, StorageNumberMatchingMode.RecentValue, 0xFB807D, 0x0100, 8),
			new VifMappingItem(ObisOms.ActiveEnergyExportCurrentValue,                   Unit.WattHour, StorageNumberMatchingMode.CurrentValue, 0x803C, 0x700, -3)
	};

		/// <summary>
		/// Find the OBIS ID by VIF.
		/// </summary>
		/// <param name="vif"></param>
		/// <param name="medium"></param>
		/// <param name="storageNumber"></param>
		/// <returns></returns>
		public static VifMappingItem FindMappingItem(uint vif, MBusMedium medium, uint storageNumber)
        {
            // Computed once per call. An unlisted medium yields 0, and then every row that has a
            // non-zero group A and does not set UpdateMediumId is skipped.
            var obisMediumId = GetObisMediumId(medium);
            foreach(var item in staticVifMappingItems)
            {
                // Rows flagged UpdateMediumId skip the medium check, because ConvertValue
                // overwrites their group A from the medium anyway. Other rows pass when their
                // group A is 0 (any medium) or equals the medium's number.
                if(!item.UpdateMediumId)
                {
                    if (item.ObisId.A != 0 && item.ObisId.A != obisMediumId)
                        continue;
                } 

                // None accepts any storage number, CurrentValue accepts only storage number 0, and
                // RecentValue or SetDateValue accept only non-zero numbers, so the same VIF can
                // resolve to a current or a historic OBIS ID.
                switch (item.StorageNumberMatchingMode)
                {
                    case StorageNumberMatchingMode.None:
                        break;
                    case StorageNumberMatchingMode.CurrentValue:
                        if (storageNumber != 0)
                            continue;
                        break;
                    case StorageNumberMatchingMode.RecentValue:
                    case StorageNumberMatchingMode.SetDateValue:
                        if (storageNumber == 0)
                            continue;
                        break;
                }

                // The mask marks VIF bits that may vary, and they are cleared before the exact
                // compare. Example: VIF 0x13 against a row with value 0x10 and mask 0x07 gives
                // 0x13 & ~0x07 = 0x10, a match, while VIF 0x18 stays 0x18, no match.
                if ((vif & (~item.VifMask)) == item.VifValue)
                {
                    return item;
                }
            }

            // No row fits; ConvertValue turns this into an invalid result rather than throwing.
            return null;
        }

        /// <summary>
        /// Get the corresponding OBIS A-Medium value
        /// </summary>
        /// <param name="mbusMedium"></param>
        /// <returns></returns>
        public static byte GetObisMediumId(MBusMedium mbusMedium)
        {
            // Returns the number that FindMappingItem compares with a row's group A and that
            // ConvertValue writes into group A. Several media share one number, such as the three
            // water variants giving 8, and any medium not listed gives 0.
            switch(mbusMedium)
            {
                case MBusMedium.Electricity:
                    return 1;
                case MBusMedium.HeatCostAllocator:
                    return 4;
                case MBusMedium.Gas:
                    return 7;
                case MBusMedium.Water:
                case MBusMedium.ColdWater:
                case MBusMedium.DualWater:
                    return 8;
                case MBusMedium.HotWater:
                    return 9;
                case MBusMedium.CoolingLoadMeterVolumeMeasuredAtReturnTemperatureOutlet:
                case MBusMedium.CoolingLoadMeterVolumeMeasuredAtFlowTemperatureInlet:
                    return 5;
                case MBusMedium.Heat:
                case MBusMedium.HeatVolumeMeasuredAtFlowTemperatureInlet:
                case MBusMedium.HeatCoolingLoadMeter:
                    return 6;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// A converted data set composed of an OBIS Id and a value.
        /// </summary>
        public struct ConvertedValue
        {
            /// <summary>
            /// The VariableDataBlock the given value was retrieved from.
            /// </summary>
            public VariableDataBlock SourceVariableDataBlock;

            /// <summary>
            /// The OBIS ID.
            /// </summary>
            public ObisId Id;

            /// <summary>
            /// The value. Already scaled and converted as .NET object.
            /// </summary>
            public object Value;

            /// <summary>
            /// The unit of the mapped value.
            /// </summary>
            public Unit Unit;

            /// <summary>
            /// The scaler of the value.
            /// </summary>
            public int Scaler;
        }

        /// <summary>
        /// Convert the given M-Bus telegram (variable data structure) into
        /// OBIS ID, value pairs.
        /// 
        /// Please note that several OBIS IDs can be represented by a 
        /// M-Bus VIF unambiguously.
        /// </summary>
        /// <param name="telegram">A M-Bus telegram.</param>
        /// <param name="action">The action the invoce after conversion for further processing / transfer.</param>
        public static void Convert(IMBusTelegram telegram, Action<VariableDataBlock, ObisId, object, Unit, int> action)
        {
            // Every block produces exactly one callback, unmapped ones included. Those arrive with
            // ObisId.Invalid, a null value and Unit.Unknown, so the callback has to filter them.
            foreach (VariableDataBlock block in telegram.VariableDataBlocks)
            {
                ConvertedValue converted = ConvertValue(telegram.Medium, block);
                action(converted.SourceVariableDataBlock, converted.Id, converted.Value, converted.Unit, converted.Scaler);
            }
        }

        /// <summary>
		/// Convert the given M-Bus telegram (variable data structure) into
        /// OBIS ID, value pairs.
        /// 
        /// Please note that several OBIS IDs can be represented by a 
        /// M-Bus VIF unambiguously.
        /// </summary>
		/// <param name="medium">The M-Bus medium that was the source of the data</param>
        /// <param name="vdb">A M-Bus VariableDataBlock to convert.</param>
		/// <returns>A converted data structure.</returns>
        public static ConvertedValue ConvertValue(MBusMedium medium, VariableDataBlock vdb)
        {
            // The VIF bytes are packed big-endian, e.g. bytes FB 80 7D become 0xFB807D, which is
            // the form the table rows are matched against; only the first four bytes count.
            uint value = vdb.ValueInfoField.GetAsUInt();
            // The storage number from the DIF decides which storage-mode rows may match.
            var foundMapping = FindMappingItem(value, medium, vdb.DataInfoField.StorageNumber);

            if (foundMapping == null)
            {
                // The source block is still returned so callers can see what could not be mapped.
                return new ConvertedValue
                {
                    Id = ObisId.Invalid,
                    Scaler = 0,
                    SourceVariableDataBlock = vdb,
                    Value = null,
                    Unit = Unit.Unknown
                };
            }

            // A new ObisId is built from the row's numeric form, so the group edits below apply to
            // this result and leave the shared table row as it is.
            var obisId = new ObisId((ulong)foundMapping.ObisId);

            // A non-zero tariff replaces group E, while tariff 0 keeps the row's E; the byte cast
            // keeps only the low 8 bits.
            if (vdb.DataInfoField.Tariff != 0)
            {
                obisId.E = (byte)vdb.DataInfoField.Tariff;
            }

            // Only rows in mode None or RecentValue take the storage number into group F.
            // CurrentValue rows cannot reach here, because FindMappingItem rejects them for
            // non-zero storage numbers. SetDateValue rows keep the F from the table. Storage
            // numbers above 255 are truncated by the byte cast.
            if (vdb.DataInfoField.StorageNumber != 0)
            {
                switch (foundMapping.StorageNumberMatchingMode)
                {
                    case StorageNumberMatchingMode.None:
                    case StorageNumberMatchingMode.RecentValue:
                        obisId.F = (byte)vdb.DataInfoField.StorageNumber;
                        break;
                }
            }

            // For rows not bound to one medium, group A comes from the actual medium, e.g.
            // HotWater sets A to 9.
            if (foundMapping.UpdateMediumId)
            {
                obisId.A = GetObisMediumId(medium);
            }

            // Group B is always overwritten with the DIF device unit, so whatever B the row
            // carried never reaches the caller.
            obisId.B = (byte)vdb.DataInfoField.DeviceUnit;

            object outValue = null;
            // Only String and Integer blocks get a value. Float and Unknown blocks keep outValue
            // null while still carrying ID, unit and scaler.
            switch (vdb.Type)
            {
                case BaseType.String:
                    // Only an ID equal to ObisOms.OwnershipNumber whose bytes are all ASCII
                    // becomes a .NET string. Every other string block is passed on as the raw byte
                    // array, which holds the bytes in the order VariableDataBlock stored them,
                    // reversed from the wire.
                    if(obisId == ObisOms.OwnershipNumber && vdb.GetDataAsBytes().IsAscii())
                    {
                        outValue = Encoding.ASCII.GetString(vdb.GetDataAsBytes()); // special serial number
                    }
                    else
                    {
                        outValue = vdb.GetDataAsBytes();
                    }
                    break;

                case BaseType.Integer:
                    // Only IDs whose C, D and E groups equal one of these four patterns are tried
                    // as dates; groups A, B and F are ignored in the compare.
                    if (obisId.CompareTo((ObisId)0x010200UL, ObisIdMembers.C | ObisIdMembers.D | ObisIdMembers.E) ||
                        obisId.CompareTo((ObisId)0x010A00UL, ObisIdMembers.C | ObisIdMembers.D | ObisIdMembers.E) ||
                        obisId.CompareTo((ObisId)0x090100UL, ObisIdMembers.C | ObisIdMembers.D | ObisIdMembers.E) ||
                        obisId.CompareTo((ObisId)0x090200UL, ObisIdMembers.C | ObisIdMembers.D | ObisIdMembers.E))
                    {
                        outValue = vdb.GetDataAsDateTime();
                        // GetDataAsDateTime returns DateTime?, and an empty one boxes to null.
                        // This test therefore catches a failed decode (wrong length, all-ones or
                        // zero fields), and the code falls through to the plain integer.
                        if(outValue != null)
                        {
                            break; // handled specifically
                        }    
                    }
                    // Reached for all other Integer blocks and for date candidates that did not
                    // decode.
                    outValue = vdb.GetDataAsLong();
                    break;
            }

            // The scaler comes from the matched row, given the full VIF value, and the unit is
            // taken from the row unchanged.
            return new ConvertedValue
            {
                Id = obisId,
                Scaler = foundMapping.GetScaler(value),
                SourceVariableDataBlock = vdb,
                Value = outValue,
                Unit = foundMapping.Unit
            };
        }
    }
}
