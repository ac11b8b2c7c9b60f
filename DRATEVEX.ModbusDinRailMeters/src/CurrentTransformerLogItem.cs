/*
 * Decodes one current transformer log entry from a slice of holding registers and exposes its
 * energy counters, its timestamp and the CT ratio before and after.
 * H40Meter.ReadCurrentTransformerRatioLog calls Parse at each entry offset of a block read, and
 * Parse returns null for entries it rejects. An entry spans 14 registers, or 18 when reactive
 * energy is present; in that case the ratio fields sit four registers further on.
 */
using System;
using System.Linq;

namespace DRATEVEX.ModbusDinRailMeters
{
    public class CurrentTransformerLogItem
    {
        /// <summary>
        /// Built from the entry's first two registers with the first as the high word; a value of
        /// zero marks an unused entry, and Parse returns null for it.
        /// </summary>
        public ulong SecondIndex { get; set; }

        public decimal TotalImport { get; set; }

        public decimal ReactiveEnergyImport { get; set; }

        public decimal TotalExport { get; set; }

        public decimal ReactiveEnergyExport { get; set; }

        public DateTime Timestamp { get; set; }

        public ushort PrimaryCtBeforeChange { get; set; }

        public ushort SecondaryCtBeforeChange { get; set; }

        public ushort PrimaryCtAfterChange { get; set; }

        public ushort SecondaryCtAfterChange { get; set; }

        /// <summary>
        /// Formatted as primary, a slash, then secondary, for example "100 / 5".
        /// </summary>
        public string RatioBefore { get { return String.Format("{0} / {1}", PrimaryCtBeforeChange, SecondaryCtBeforeChange); } }

        public string RatioAfter { get { return String.Format("{0} / {1}", PrimaryCtAfterChange, SecondaryCtAfterChange); } }

        /// <summary>
        /// Creates a new CurrentTransformerLogItem from Modbus response data
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static CurrentTransformerLogItem Parse(ushort[] data, int offset, bool hasReactiveEnergy = false)
        {
            CurrentTransformerLogItem tli = new CurrentTransformerLogItem()
            {
                SecondIndex = (uint)((data[offset] << 16) | data[offset + 1])
            };

            if (tli.SecondIndex == 0)
                return null;

            // Registers 6-7 and 8-9 each form an unsigned 32-bit count in thousandths. Example:
            // 0x0001 and 0x86A0 give 100000, which becomes 100.000.
            tli.TotalImport = (decimal)(((uint)data[offset + 6] << 16) | data[offset + 7]) / 1000M;
            tli.TotalExport = (decimal)(((uint)data[offset + 8] << 16) | data[offset + 9]) / 1000M;

            // Config is stored in different offsets if energy is not supported
            int configOffset = 0;

            // With reactive energy, registers 10-13 hold its two counters, so the four ratio
            // registers move from 10-13 to 14-17.
            if (hasReactiveEnergy)
            {
                tli.ReactiveEnergyImport = (decimal)(((uint)data[offset + 10] << 16) | data[offset + 11]) / 1000M;
                tli.ReactiveEnergyExport = (decimal)(((uint)data[offset + 12] << 16) | data[offset + 13]) / 1000M;
                configOffset = 4;
            }
            else
                tli.ReactiveEnergyImport = tli.ReactiveEnergyExport = 0;

            tli.PrimaryCtBeforeChange = data[offset + 10 + configOffset];
            tli.SecondaryCtBeforeChange = data[offset + 11 + configOffset];
            tli.PrimaryCtAfterChange = data[offset + 12 + configOffset];
            tli.SecondaryCtAfterChange = data[offset + 13 + configOffset];

            try
            {
                // Registers 2-5 pack byte fields in this order: year minus 2000 and month, day,
                // hour and minute, second. The low bytes of registers 3 and 5 are not used.
                tli.Timestamp = new DateTime(
                    2000 + (data[offset + 2] >> 8),
                    data[offset + 2] & 255,
                    data[offset + 3] >> 8,
                    data[offset + 4] >> 8,
                    data[offset + 4] & 255,
                    data[offset + 5] >> 8);
            }
            catch
            {
                // An impossible date, such as month 0 from a blank entry, drops the entry instead
                // of throwing.
                return null;
            }

            return tli;
        }

        public override string ToString()
        {
            // Reactive energy values do not appear in this text.
            return String.Format("{0}, {1}, A+: {2:F3} kWh, A-: {3:F3} kWh, {4}/{5}, {6}/{7}",
                SecondIndex,
                Timestamp,
                TotalImport,
                TotalExport,
                PrimaryCtBeforeChange,
                SecondaryCtBeforeChange,
                PrimaryCtAfterChange,
                SecondaryCtAfterChange);
        }
    }
}
