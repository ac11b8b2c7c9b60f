using System;
using System.Collections.Generic;
using System.Linq;
using DRATEVEX.Metering.MBus;
using DRATEVEX.Metering.MBus.OMS;
using DRATEVEX.Metering.MBus.Utils;

namespace DRATEVEX.Examples
{
    /// <summary>
    /// mbus &lt;hex&gt;: parses a wired M-Bus frame. oms &lt;hex&gt; [key]: parses a wireless M-Bus frame as received
    /// (L field first, with or without the format A block CRCs) and decrypts it when a key is given.
    /// Both print the header and the records with their OBIS ids, values and units.
    /// </summary>
    public static class MBusExample
    {
        public static int RunWired(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mbus <hex frame>");
                return 1;
            }

            var telegram = new MBusTelegram();
            if (!telegram.SetData(Convert.FromHexString(args[0])))
            {
                Console.Error.WriteLine($"no valid M-Bus frame ({telegram.Format})");
                return 1;
            }

            Console.WriteLine($"format {telegram.Format}, address {telegram.Address}, {telegram.Direction}");
            if (telegram.Format == TelegramFormat.LongFrame)
            {
                Console.WriteLine($"more records follow: {telegram.MoreRecordsInNextTelegram}");
                Print(telegram);
            }

            return 0;
        }

        public static int RunWireless(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: oms <hex frame> [hex key]");
                return 1;
            }

            var frame = Convert.FromHexString(args[0]);
            var data = frame.Length == frame[0] + 1 ? frame.Skip(1).ToArray() : RemoveBlockCrcs(frame);
            if (data == null)
            {
                Console.Error.WriteLine("link layer CRC error");
                return 1;
            }

            var telegram = new OmsTelegram();
            if (!telegram.SetData(data))
            {
                Console.Error.WriteLine("no valid OMS telegram");
                return 1;
            }

            Console.WriteLine($"encryption {telegram.EncryptionMode}");
            if (telegram.IsEncrypted && args.Length > 1 && !telegram.Decrypt(Convert.FromHexString(args[1])))
            {
                Console.Error.WriteLine("decryption failed (wrong key?)");
                return 1;
            }

            Print(telegram);
            return 0;
        }

        /// <summary>
        /// Format A: a 10-byte first block, then 16-byte blocks, each followed by its CRC (high byte first).
        /// Returns the data from the C field on, or null on a CRC error.
        /// </summary>
        private static byte[] RemoveBlockCrcs(byte[] frame)
        {
            var data = new List<byte>();
            for (int pos = 0, size = 10; pos + 2 < frame.Length; pos += size + 2, size = 16)
            {
                var block = frame.Skip(pos).Take(Math.Min(size, frame.Length - pos - 2)).ToArray();
                if (Crc16.Calc(block, 0x3D65) != (frame[pos + block.Length] << 8 | frame[pos + block.Length + 1]))
                {
                    return null;
                }

                data.AddRange(block);
            }

            return data.Skip(1).ToArray();
        }

        private static void Print(IMBusTelegram telegram)
        {
            Console.WriteLine($"{telegram.Manufacturer} {telegram.IdentNumber:D8} version {telegram.Version} medium {telegram.Medium}");
            ObisOmsMapping.Convert(telegram, (block, id, value, unit, scaler) =>
            {
                var text = value is byte[] bytes ? Convert.ToHexString(bytes) : value?.ToString();
                Console.WriteLine($"  {(id.Valid ? id.ToString() : "(no OBIS id)"),-18} {text} {(scaler != 0 ? $"e{scaler} " : "")}{unit}  [{block}]");
            });
        }
    }
}
