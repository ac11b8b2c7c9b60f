// Stands in for an H40 DIN-rail meter (DRATEVEX DVH4013): a Modbus RTU slave on a serial port,
// with functions 3 and 16 on its register map, 20 for the load profile files and 43/14 for the
// device identification. Writes change the map, the clock runs, a new CT ratio is logged.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DRATEVEX.Metering.Base;
using DRATEVEX.Metering.Modbus.Device;

namespace DRATEVEX.Stubs
{
    public class H40MeterStandIn
    {
        private const ushort CtLog = 0x2B00;
        private const int CtLogItems = 20;
        private const int CtLogItemSize = 14;

        private readonly byte slaveId;
        private readonly Dictionary<ushort, ushort> map = new Dictionary<ushort, ushort>();
        private TimeSpan clockOffset;

        public H40MeterStandIn(byte slaveId)
        {
            this.slaveId = slaveId;
            // Instantaneous values: power with 1 decimal, voltage 2, current, power factor, frequency 3.
            int[] instantaneous = { 23456, 0, 23012, 22987, 23105, 3400, 3350, 3412, 950, 50012 };
            for (int i = 0; i < instantaneous.Length; i++)
                Set((ushort)(2 * i), instantaneous[i]);
            // Energies in Wh: import and export total, then T1 to T4.
            int[] import = { 1545678, 1200000, 345678, 0, 0 };
            int[] export = { 12345, 12345, 0, 0, 0 };
            for (int i = 0; i < 5; i++)
            {
                Set((ushort)(0x4000 + 2 * i), import[i]);
                Set((ushort)(0x4100 + 2 * i), export[i]);
            }

            map[0x402] = 0;
            Set(0x403, 0x12345678);                 // meter id
            map[0x413] = 0;                         // status word
            map[0x509] = 100;                       // CT ratio 100 / 5
            map[0x50A] = 5;
            map[0xC00] = 15;                        // load profile interval (minutes)
            map[0xC01] = 4;                         // number of files
            map[0xC02] = 0;
            ushort[] profile = { 0x4000, 0x4100, 0x0004, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF };
            for (int i = 0; i < profile.Length; i++)
                map[(ushort)(0xC03 + i)] = profile[i];
            for (int i = 0; i < CtLogItems * CtLogItemSize; i++)
                map[(ushort)(CtLog + i)] = 0;
            Tick();
        }

        /// <summary>
        /// dotnet run --project stubs -- h40-meter &lt;serial port&gt; &lt;slave id&gt;
        /// </summary>
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: h40-meter <serial port> <slave id>");
                return 1;
            }

            var stream = new SerialMeterCommStreamAsync(new SerialPort(args[0]));
            Console.WriteLine("H40 meter stand-in, slave {0}, on {1}", args[1], args[0]);
            new H40MeterStandIn(byte.Parse(args[1])).Serve(stream, CancellationToken.None).Wait();
            return 0;
        }

        /// <summary>
        /// Answers the requests arriving on the stream until the token is cancelled.
        /// </summary>
        public async Task Serve(IMeterCommStreamAsync stream, CancellationToken token)
        {
            while (true)
            {
                var request = new List<byte>();
                // Requests are cut into frames only by the byte counts their function code
                // implies, not by the 3.5-character silence that delimits Modbus RTU frames. A
                // lost or extra byte therefore shifts every later request until a byte read as the
                // function code matches none of the four cases below.
                await Read(stream, request, 2, token);
                switch (request[1])
                {
                    case 3:
                        await Read(stream, request, 6, token);
                        break;
                    case 16:
                        await Read(stream, request, 5, token);
                        await Read(stream, request, request[6] + 2, token);
                        break;
                    case 20:
                        await Read(stream, request, 1, token);
                        await Read(stream, request, request[2] + 2, token);
                        break;
                    case 43:
                        await Read(stream, request, 5, token);
                        break;
                    // Function codes other than 3, 16, 20 and 43 get no reply here, because Answer
                    // is never reached. A Modbus slave following the Modbus specification answers
                    // an unsupported function with exception code 1.
                    default:
                        stream.DiscardInBuffer();
                        continue;
                }

                byte[] answer = Answer(request.ToArray());
                if (answer != null)
                    await stream.WriteAsync(answer, 0, answer.Length, token);
            }
        }

        /// <summary>
        /// The answer to one request frame (CRC included), or null when the meter stays silent.
        /// </summary>
        public byte[] Answer(byte[] request)
        {
            // Requests to address 0 are ignored like those to any other foreign address. Under the
            // Modbus specification, address 0 is a broadcast: every slave carries out a broadcast
            // write without replying.
            if (request[0] != slaveId || ModbusCrc.Compute(request, 0, request.Length) != 0)
                return null;

            Tick();
            var answer = new List<byte> { slaveId, request[1] };
            byte error;
            switch (request[1])
            {
                case 3: error = ReadRegisters(request, answer); break;
                case 16: error = WriteRegisters(request, answer); break;
                case 20: error = ReadFiles(request, answer); break;
                case 43: error = Identify(request, answer); break;
                default: error = 1; break;
            }

            if (error != 0)
                answer = new List<byte> { slaveId, (byte)(request[1] | 0x80), error };
            return ModbusCrc.Append(answer.ToArray());
        }

        private byte ReadRegisters(byte[] request, List<byte> answer)
        {
            ushort start = Word(request, 2), count = Word(request, 4);
            if (count == 0 || count > 125)
                return 3;
            if (!Enumerable.Range(start, count).All(a => map.ContainsKey((ushort)a)))
                return 2;
            answer.Add((byte)(2 * count));
            for (int a = start; a < start + count; a++)
            {
                answer.Add((byte)(map[(ushort)a] >> 8));
                answer.Add((byte)map[(ushort)a]);
            }

            return 0;
        }

        private byte WriteRegisters(byte[] request, List<byte> answer)
        {
            ushort start = Word(request, 2), count = Word(request, 4);
            if (count == 0 || count > 123 || request[6] != 2 * count)
                return 3;
            if (!Enumerable.Range(start, count).All(a => map.ContainsKey((ushort)a)))
                return 2;

            ushort primary = map[0x509], secondary = map[0x50A];
            for (int i = 0; i < count; i++)
                map[(ushort)(start + i)] = Word(request, 7 + 2 * i);

            if (start <= 0x408 && start + count > 0x405)
            {
                try
                {
                    clockOffset = new DateTime(2000 + (map[0x405] >> 8), map[0x405] & 255, map[0x406] >> 8,
                        map[0x407] >> 8, map[0x407] & 255, map[0x408] >> 8, DateTimeKind.Utc) - DateTime.UtcNow;
                }
                catch (ArgumentOutOfRangeException)
                {
                    Tick();
                    return 3;
                }
            }

            if (map[0x509] != primary || map[0x50A] != secondary)
                LogRatioChange(primary, secondary);
            answer.AddRange(request.Skip(2).Take(4));
            return 0;
        }

        /// <summary>
        /// Writes an entry into the first free slot of the CT ratio log: second index, time, energies
        /// (import and export in Wh) and the ratio before and after.
        /// </summary>
        private void LogRatioChange(ushort primary, ushort secondary)
        {
            for (int i = 0; i < CtLogItems; i++)
            {
                ushort item = (ushort)(CtLog + i * CtLogItemSize);
                if (map[item] != 0 || map[(ushort)(item + 1)] != 0)
                    continue;
                ushort[] entry =
                {
                    map[0x400], map[0x401], map[0x405], map[0x406], map[0x407], map[0x408],
                    map[0x4000], map[0x4001], map[0x4100], map[0x4101], primary, secondary, map[0x509], map[0x50A]
                };
                for (int k = 0; k < entry.Length; k++)
                    map[(ushort)(item + k)] = entry[k];
                return;
            }
        }

        /// <summary>
        /// Function 20, reference type 6. File n (1 the newest) is the record of the n-th last interval:
        /// its timestamp, then the configured registers (0xC03..0xC09 without the None slots 0xFFFF),
        /// two registers each.
        /// </summary>
        private byte ReadFiles(byte[] request, List<byte> answer)
        {
            int interval = map[0xC00] * 60;
            long now = ((long)map[0x400] << 16 | map[0x401]) / interval * interval;
            var data = new List<byte>();
            for (int i = 3; i < 3 + request[2]; i += 7)
            {
                ushort file = Word(request, i + 1), record = Word(request, i + 3), length = Word(request, i + 5);
                var words = new List<ushort>();
                AddValue(words, (int)(now - (file - 1) * interval));
                for (ushort slot = 0xC03; slot <= 0xC09; slot++)
                {
                    if (map[slot] != 0xFFFF)
                        AddValue(words, map.ContainsKey(map[slot]) ? map[map[slot]] << 16 | map[(ushort)(map[slot] + 1)] : 0);
                }

                if (request[i] != 6 || file == 0 || file > map[0xC01] || record + length > words.Count)
                    return 2;
                data.Add((byte)(1 + 2 * length));
                data.Add(6);
                foreach (ushort word in words.Skip(record).Take(length))
                {
                    data.Add((byte)(word >> 8));
                    data.Add((byte)word);
                }
            }

            answer.Add((byte)data.Count);
            answer.AddRange(data);
            return 0;
        }

        private byte Identify(byte[] request, List<byte> answer)
        {
            if (request[2] != 14 || request[3] != 1)
                return 3;
            string[] objects = { "DRATEVEX", "DVH4013", "1.02" };
            answer.AddRange(new byte[] { 14, 1, 1, 0, 0, (byte)objects.Length });
            for (int i = 0; i < objects.Length; i++)
            {
                answer.Add((byte)i);
                answer.Add((byte)objects[i].Length);
                answer.AddRange(Encoding.ASCII.GetBytes(objects[i]));
            }

            return 0;
        }

        /// <summary>
        /// Sets the clock registers from the running clock: 0x400 the Unix second index, 0x405..0x408
        /// year-2000/month, day/day of week, hour/minute, second/0.
        /// </summary>
        private void Tick()
        {
            DateTime now = DateTime.UtcNow + clockOffset;
            Set(0x400, (int)new DateTimeOffset(now).ToUnixTimeSeconds());
            map[0x405] = (ushort)((now.Year - 2000) << 8 | now.Month);
            map[0x406] = (ushort)(now.Day << 8 | (int)now.DayOfWeek);
            map[0x407] = (ushort)(now.Hour << 8 | now.Minute);
            map[0x408] = (ushort)(now.Second << 8);
        }

        private void Set(ushort address, int value)
        {
            map[address] = (ushort)(value >> 16);
            map[(ushort)(address + 1)] = (ushort)value;
        }

        private static void AddValue(List<ushort> words, int value)
        {
            words.Add((ushort)(value >> 16));
            words.Add((ushort)value);
        }

        private static ushort Word(byte[] data, int index)
        {
            return (ushort)(data[index] << 8 | data[index + 1]);
        }

        private static async Task Read(IMeterCommStreamAsync stream, List<byte> frame, int count, CancellationToken token)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
                read += await stream.ReadAsync(buffer, read, count - read, token);
            frame.AddRange(buffer);
        }
    }
}
