/*
 * Builds a fixed table, once, in the static constructor, that maps each DataRegisters id to its
 * definition. H40Meter uses it in two ways: GetRegisterDefinition looks up a definition by id for
 * single reads, and a search by Address turns the load profile configuration registers into
 * definitions. DataLength is the number of 16-bit registers to read, and Scaler is the power of
 * ten that the raw value is divided by. Unsigned selects GetUIntValue; entries without it are read
 * as signed 32-bit through GetIntValue.
 */
using System.Collections.Generic;

using DRATEVEX.Common.Units;

namespace DRATEVEX.ModbusDinRailMeters
{
    class RegisterIds
    {
        /// <summary>
        /// Keyed by id; Dictionary.Add throws on a duplicate key, so each id can appear only once.
        /// </summary>
        private static readonly Dictionary<DataRegisters, RegisterDefinition> registerMappingDictionary;

        static RegisterIds()
        {
            registerMappingDictionary = new Dictionary<DataRegisters, RegisterDefinition>();

            // None and Unknown share address 0xFFFF, so a search by address cannot tell them
            // apart.
            registerMappingDictionary.Add(DataRegisters.None, new RegisterDefinition()
            {
                Register = DataRegisters.None,
                Address = 0xffff,
                DataLength = 2,
                Scaler = 0,
                Unit = Unit.None
            });

            // ReadLoadProfileConfiguration uses this entry for every configuration address that
            // has no match.
            registerMappingDictionary.Add(DataRegisters.Unknown, new RegisterDefinition()
            {
                Register = DataRegisters.Unknown,
                Address = 0xffff,
                DataLength = 2,
                Scaler = 0,
                Unit = Unit.None
            });

            // This is the same address as REGISTER_TIMESTAMP_SECOND_INDEX in H40Meter, and it
            // always comes first in the load profile layout. A single read yields an unsigned
            // 32-bit count of seconds.
            registerMappingDictionary.Add(DataRegisters.TimeStamp, new RegisterDefinition()
            {
                Register = DataRegisters.TimeStamp,
                Address = 0x400,
                DataLength = 2,
                Scaler = 0,
                Unit = Unit.Second,
                Unsigned = true
            });

            // Reading three registers unsigned keeps the last two read, with the middle one as the
            // high word. GenerateResultValue then turns the result into hex text instead of a
            // scaled number.
            registerMappingDictionary.Add(DataRegisters.MeterId, new RegisterDefinition()
            {
                Register = DataRegisters.MeterId,
                Address = 0x402,
                DataLength = 3,
                Scaler = 0,
                Unit = Unit.None,
                Unsigned = true
            });

            // A single register, so GetUIntValue takes its 2-byte UInt16 path, and
            // GenerateResultValue stores the result as a ulong.
            registerMappingDictionary.Add(DataRegisters.StatusRegister, new RegisterDefinition()
            {
                Register = DataRegisters.StatusRegister,
                Address = 0x413,
                DataLength = 1,
                Scaler = 0,
                Unit = Unit.None,
                Unsigned = true
            });

            // With Scaler 0, the signed 32-bit raw count is the value itself, in watt-hours.
            registerMappingDictionary.Add(DataRegisters.TotalActiveImportEnergy, new RegisterDefinition()
            {
                Register = DataRegisters.TotalActiveImportEnergy,
                Address = 0x4000,
                DataLength = 2,
                Scaler = 0,
                Unit = Unit.WattHour
            });

            // The tariff counters follow at steps of two registers, one register pair per 32-bit
            // value.
            registerMappingDictionary.Add(DataRegisters.ActiveImportEnergyT1, new RegisterDefinition()
            {
                Register = DataRegisters.ActiveImportEnergyT1,
                Address = 0x4002,
                DataLength = 2,
                Scaler = 0,
                Unit = Unit.WattHour
            });

            registerMappingDictionary.Add(DataRegisters.ActiveImportEnergyT2, new RegisterDefinition()
            {
                Register = DataRegisters.ActiveImportEnergyT2,
                Address = 0x4004,
                DataLength = 2,
                Scaler = 0,
                Unit = Unit.WattHour
            });

            registerMappingDictionary.Add(DataRegisters.ActiveImportEnergyT3, new RegisterDefinition()
            {
                Register = DataRegisters.ActiveImportEnergyT3,
                Address = 0x4006,
                DataLength = 2,
                Scaler = 0,
                Unit = Unit.WattHour
            });

            registerMappingDictionary.Add(DataRegisters.ActiveImportEnergyT4, new RegisterDefinition()
            {
                Register = DataRegisters.ActiveImportEnergyT4,
                Address = 0x4008,
                DataLength = 2,
                Scaler = 0,
                Unit = Unit.WattHour
            });

            // 0x4100

            registerMappingDictionary.Add(DataRegisters.TotalActiveExportEnergy, new RegisterDefinition()
            {
                Register = DataRegisters.TotalActiveExportEnergy,
                Address = 0x4100,
                DataLength = 2,
                Scaler = 0,
                Unit = Unit.WattHour
            });

            // The export tariffs repeat the import layout inside the 0x4100 block.
            registerMappingDictionary.Add(DataRegisters.ActiveExportEnergyT1, new RegisterDefinition()
            {
                Register = DataRegisters.ActiveExportEnergyT1,
                Address = 0x4102,
                DataLength = 2,
                Scaler = 0,
                Unit = Unit.WattHour
            });

            registerMappingDictionary.Add(DataRegisters.ActiveExportEnergyT2, new RegisterDefinition()
            {
                Register = DataRegisters.ActiveExportEnergyT2,
                Address = 0x4104,
                DataLength = 2,
                Scaler = 0,
                Unit = Unit.WattHour
            });

            registerMappingDictionary.Add(DataRegisters.ActiveExportEnergyT3, new RegisterDefinition()
            {
                Register = DataRegisters.ActiveExportEnergyT3,
                Address = 0x4106,
                DataLength = 2,
                Scaler = 0,
                Unit = Unit.WattHour
            });

            registerMappingDictionary.Add(DataRegisters.ActiveExportEnergyT4, new RegisterDefinition()
            {
                Register = DataRegisters.ActiveExportEnergyT4,
                Address = 0x4108,
                DataLength = 2,
                Scaler = 0,
                Unit = Unit.WattHour
            });

            // Address 0 makes this entry the match for a configuration register holding 0. Scaler
            // 1 divides by ten, so raw 12345 gives 1234.5 W.
            registerMappingDictionary.Add(DataRegisters.TotalActiveImportPower, new RegisterDefinition()
            {
                Register = DataRegisters.TotalActiveImportPower,
                Address = 0x0,
                DataLength = 2,
                Scaler = 1,
                Unit = Unit.Watt
            });

            registerMappingDictionary.Add(DataRegisters.TotalActiveExportPower, new RegisterDefinition()
            {
                Register = DataRegisters.TotalActiveExportPower,
                Address = 0x02,
                DataLength = 2,
                Scaler = 1,
                Unit = Unit.Watt
            });

            // Voltages divide by 100, so raw 23150 gives 231.5 V.
            registerMappingDictionary.Add(DataRegisters.VoltageL1, new RegisterDefinition()
            {
                Register = DataRegisters.VoltageL1,
                Address = 0x04,
                DataLength = 2,
                Scaler = 2,
                Unit = Unit.Volt
            });

            registerMappingDictionary.Add(DataRegisters.VoltageL2, new RegisterDefinition()
            {
                Register = DataRegisters.VoltageL2,
                Address = 0x06,
                DataLength = 2,
                Scaler = 2,
                Unit = Unit.Volt
            });

            registerMappingDictionary.Add(DataRegisters.VoltageL3, new RegisterDefinition()
            {
                Register = DataRegisters.VoltageL3,
                Address = 0x08,
                DataLength = 2,
                Scaler = 2,
                Unit = Unit.Volt
            });

            // Currents divide by 1000, so raw 5250 gives 5.25 A.
            registerMappingDictionary.Add(DataRegisters.CurrentL1, new RegisterDefinition()
            {
                Register = DataRegisters.CurrentL1,
                Address = 0x0a,
                DataLength = 2,
                Scaler = 3,
                Unit = Unit.Ampere
            });

            registerMappingDictionary.Add(DataRegisters.CurrentL2, new RegisterDefinition()
            {
                Register = DataRegisters.CurrentL2,
                Address = 0x0c,
                DataLength = 2,
                Scaler = 3,
                Unit = Unit.Ampere
            });

            registerMappingDictionary.Add(DataRegisters.CurrentL3, new RegisterDefinition()
            {
                Register = DataRegisters.CurrentL3,
                Address = 0x0e,
                DataLength = 2,
                Scaler = 3,
                Unit = Unit.Ampere
            });

            // Power factor is signed, divides by 1000 and has no unit, so raw -950 gives -0.95.
            registerMappingDictionary.Add(DataRegisters.PowerFactor, new RegisterDefinition()
            {
                Register = DataRegisters.PowerFactor,
                Address = 0x10,
                DataLength = 2,
                Scaler = 3,
                Unit = Unit.None
            });

            // Frequency divides by 1000, so raw 50000 gives 50 Hz.
            registerMappingDictionary.Add(DataRegisters.Frequency, new RegisterDefinition()
            {
                Register = DataRegisters.Frequency,
                Address = 0x12,
                DataLength = 2,
                Scaler = 3,
                Unit = Unit.Hertz
            });
        }

        /// <summary>
        /// Returns the same dictionary instance, so any change a caller makes affects every later
        /// lookup.
        /// </summary>
        public static Dictionary<DataRegisters, RegisterDefinition> RegisterMappingDictionary
        {
            get { return registerMappingDictionary; }
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an id that is not in the table.
        /// </summary>
        public static RegisterDefinition GetRegisterDefinition(DataRegisters register)
        {
            return registerMappingDictionary[register];
        }
    }
}
