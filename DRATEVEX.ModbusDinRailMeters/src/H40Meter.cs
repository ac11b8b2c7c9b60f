/*
 * Drives one meter over Modbus RTU through a master built on the given stream, and sends every
 * request to the stored slave id. Single reads take their layout from RegisterIds definitions,
 * then go through GetIntValue or GetUIntValue and GenerateResultValue to become ResultValue
 * objects. A load profile read first fetches the record layout, the file count and the interval.
 * It then sends one Read File Record request per file, built by CreateRequest, and
 * ParseFileResponse splits the reply in the same definition order. Clock, CT ratio, CT log and
 * device identification use fixed addresses and their own byte layouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DRATEVEX.Metering.Modbus.Device;
using DRATEVEX.Metering.Modbus.Message;

using DRATEVEX.Metering.Base;
using System.Threading;

namespace DRATEVEX.ModbusDinRailMeters
{
    public class H40Meter
    {
        /// <summary>
        /// The date and time blocks are two registers each and sit next to each other, so
        /// WriteClock covers both with one four-register write starting at the date address.
        /// </summary>
        private const ushort REGISTER_LOAD_PROFILE_INTERVALL = 0x0C00;
        private const ushort REGISTER_LOAD_PROFILE_NUMBER_OF_FILES = 0x0C01;
        private const ushort REGISTER_TIMESTAMP_SECOND_INDEX = 0x0400;
        private const ushort REGISTER_TIMESTAMP_DATE = 0x0405;
        private const ushort REGISTER_TIMESTAMP_TIME = 0x0407;
        private const ushort REGISTER_CURRENT_TRANSFORMER_RATIO = 0x0509;
        private const ushort REGISTER_CURRENT_TRANSFORMER_LOG = 0x2B00;

        private readonly ModbusSerialMaster master;
        private readonly byte slaveId;

        public H40Meter(IMeterCommStreamAsync stream, byte slaveId)
        {
            // ReadFileResponse.Initialize strips two trailing bytes from every received frame,
            // which matches this RTU framing's checksum.
            master = ModbusSerialMaster.CreateRtu(stream);
            this.slaveId = slaveId;
        }

        public byte SlaveId
        {
            get { return slaveId; }
        }

        #region private methods

        /// <summary>
        /// Splits a Read File Record reply into one value per definition, in order. The data starts
        /// with a byte count; each record then has a length byte, reference type 6 and the record
        /// bytes. Example: two 2-register records arrive as 0x0C, then 0x05 0x06 plus four bytes,
        /// twice. If the count does not match the bytes that remain, the list comes back empty.
        /// </summary>
        private List<ResultValue> ParseFileResponse(byte[] data, List<RegisterDefinition> registers)
        {
            List<ResultValue> entries = new List<ResultValue>();
            List<byte> rawData = new List<byte>(data);

            byte registerCount = rawData[0];
            rawData.RemoveAt(0);       // remove register count byte. A single load profile record following the file number follows this specific structure

            if (rawData.Count == registerCount)       // data is complete and no ErrorCode in data
            {
                foreach (RegisterDefinition register in registers)
                {
                    if (rawData.Count > 0)
                    {
                        byte length = rawData[0];
                        byte[] item = rawData.Take(length + 1).ToArray();

                        // A record whose reference type is not 6 gives no entry, but its bytes are
                        // still removed, so each later record stays paired with its own
                        // definition.
                        if (item[0] == length && item[1] == 0x06) // check fileheader to filter out failures
                        {
                            // Skip(2) drops the length and reference-type bytes; the byte-array
                            // GetIntValue then reads the rest as a big-endian signed 32-bit value.
                            entries.Add(GenerateResultValue(register, GetIntValue(item.Skip(2).ToArray())));
                        }

                        rawData.RemoveRange(0, length + 1);
                    }
                }
            }

            return entries;
        }

        /// <summary>
        /// Builds the payload that follows function code 20. It is a byte count, then one 7-byte
        /// sub-request per definition: reference type 6, the file number, record number 2*i and
        /// record length 2, each big-endian. Example: 3 definitions give 21 bytes, so the first
        /// byte is 21 and records 0, 2 and 4 are requested.
        /// </summary>
        private byte[] CreateRequest(int fileNumber, int numberOfRegisters)
        {
            List<byte> request = new List<byte>();
            request.Add(0x00);     // length, overwritten at the end

            for (int i = 0; i < numberOfRegisters; i++)
            {
                request.Add(6);        // reference type, fixed to 6 for this specific request
                request.AddRange(BitConverter.GetBytes((ushort)fileNumber).Reverse());
                ushort address = (ushort)(i * 2);
                request.AddRange(BitConverter.GetBytes(address).Reverse());
                request.AddRange(BitConverter.GetBytes((ushort)2).Reverse());         // register length, fixed to 2
            }

            // The count covers only the sub-request bytes, not the count byte itself.
            request[0] = (byte)(request.Count - 1);

            return request.ToArray();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Returns a list of all unread entries in the meters load profile. Check _Intervall for the time frame.
        /// 
        /// </summary>
        /// <param name="limitNumberOfFiles">Limit number of entries that will be read from the meter.</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<LoadProfile> ReadLoadProfile(int limitNumberOfFiles, CancellationToken token)
        {
            LoadProfile result = new LoadProfile();

            // The layout is read once and used for every file, so each file's values come back in
            // the same order.
            List<RegisterDefinition> registers = await ReadLoadProfileConfiguration(token);
            ushort? numberOfFiles = await ReadLoadProfileNumberOfFiles(token);
            ushort? intervall = await ReadLoadProfileIntervall(token);

            // If either value is missing, no file is read and the result keeps an empty list and
            // the default interval.
            if (intervall.HasValue && numberOfFiles.HasValue)
            {
                if (limitNumberOfFiles > 0)
                    numberOfFiles = (ushort)Math.Min(limitNumberOfFiles, numberOfFiles.Value);

                result.Intervall = intervall.Value;

                // Files are numbered from 1, and a limit of zero or less reads every file the
                // meter reports.
                for (int fileNumber = 1; fileNumber <= numberOfFiles; fileNumber++)
                {
                    List<ResultValue> entry = await ReadLoadProfile(fileNumber, registers, token);

                    result.Values.Add(entry);
                }
            }

            return result;
        }

        private async Task<List<ResultValue>> ReadLoadProfile(int fileNumber, List<RegisterDefinition> registers, CancellationToken token)
        {
            // Definitions with Register value 0 get no sub-request and so no record to match.
            registers = registers.Where(i => i.Register != 0).ToList();
            // The same filtered list drives both the request and the parse, so sub-request i and
            // record i refer to the same definition.
            byte[] request = CreateRequest(fileNumber, registers.Count);

            var readFileRequest = new ReadFileRequest(slaveId, request);
            // Data skips the slave address and the function code, so ParseFileResponse starts at
            // the byte count.
            ReadFileResponse response = await master.ExecuteCustomMessage<ReadFileResponse>(readFileRequest, token);
            return ParseFileResponse(response.Data, registers);
        }

        /// <summary>
        /// Returns the TimeStamp definition followed by one definition per address found in the
        /// seven holding registers from 0xC03, giving the record order of a load profile file.
        /// </summary>
        public async Task<List<RegisterDefinition>> ReadLoadProfileConfiguration(CancellationToken token)
        {
            ushort[] config = await master.ReadHoldingRegisters(slaveId, 0xc03, 0x7, token);
            List<RegisterDefinition> registers = new List<RegisterDefinition>
            {
                RegisterIds.GetRegisterDefinition(DataRegisters.TimeStamp)
            };

            foreach (ushort adr in config)
            {
                // The lookup searches every definition by Address and takes the first match.
                // Address 0 matches TotalActiveImportPower, and 0xFFFF matches whichever of None
                // or Unknown is enumerated first.
                if (RegisterIds.RegisterMappingDictionary.Any(a => a.Value.Address == adr))
                {
                    registers.Add(RegisterIds.RegisterMappingDictionary.First(i => i.Value.Address == adr).Value);
                }
                else
                {
                    // An unmapped address keeps its slot as Unknown, so the records after it still
                    // line up with their definitions.
                    registers.Add(RegisterIds.GetRegisterDefinition(DataRegisters.Unknown));
                    Console.WriteLine("No definition for address {0:x}", adr);
                }
            }

            return registers;
        }

        public async Task<ushort?> ReadLoadProfileIntervall(CancellationToken token)
        {
            var intervall = await master.ReadHoldingRegisters(slaveId, REGISTER_LOAD_PROFILE_INTERVALL, 1, token);
            // Returns null only when the read returns an empty array; the file count read below
            // follows the same rule.
            if (intervall.Length > 0)
                return intervall[0];
            return null;
        }

        public async Task<ushort?> ReadLoadProfileNumberOfFiles(CancellationToken token)
        {
            var number = await master.ReadHoldingRegisters(slaveId, REGISTER_LOAD_PROFILE_NUMBER_OF_FILES, 1, token);
            if (number.Length > 0)
                return number[0];
            return null;
        }

        public async Task<ResultValue> ReadRegister(DataRegisters register, CancellationToken token)
        {
            RegisterDefinition requestRegister = RegisterIds.GetRegisterDefinition(register);

            ushort[] result = await master.ReadHoldingRegisters(
                slaveId,
                requestRegister.Address,
                requestRegister.DataLength,
                token
                );

            // A three register MeterId read as unsigned keeps only the low 32 bits through
            // ToUInt32.
            return GenerateResultValue(requestRegister, requestRegister.Unsigned ? GetUIntValue(result) : GetIntValue(result));
        }

        public async Task<ushort[]> ReadRegister(ushort address, ushort registerCount, CancellationToken token)
        {
            return await master.ReadHoldingRegisters(
                slaveId,
                address,
                registerCount,
                token
                );
        }

        /// <summary>
        /// Each register holds two byte fields: year minus 2000 and month, day, hour and minute,
        /// second. The low byte of the second date register is not used here, and an out-of-range
        /// field makes the DateTime constructor throw.
        /// </summary>
        public async Task<DateTime> ReadClock(CancellationToken token)
        {
            ushort[] date = await ReadRegister(REGISTER_TIMESTAMP_DATE, 2, token);
            ushort[] time = await ReadRegister(REGISTER_TIMESTAMP_TIME, 2, token);

            return new DateTime(
                2000 + (date[0] >> 8),
                date[0] & 255,
                date[1] >> 8,
                time[0] >> 8,
                time[0] & 255,
                time[1] >> 8);
        }

        public async Task<int> ReadSecondIndex(CancellationToken token)
        {
            ushort[] timestamp = await ReadRegister(REGISTER_TIMESTAMP_SECOND_INDEX, 2, token);

            // The first register is the high word, so a value with the top bit set comes out
            // negative in the int.
            return (timestamp[0] << 16) | timestamp[1];
        }

        /// <summary>
        /// Uses the same layout as ReadClock. The low byte of the second register gets DayOfWeek
        /// (Sunday is 0), and the low byte of the last register is 0. Subtraction binds before the
        /// shift, so the high byte is Year minus 2000, and only years 2000 to 2255 fit.
        /// </summary>
        public async Task WriteClock(DateTime timestamp, CancellationToken token)
        {
            await master.WriteMultipleRegisters(slaveId, REGISTER_TIMESTAMP_DATE, new ushort[] {
                (ushort)((timestamp.Year - 2000 << 8) | timestamp.Month),
                (ushort)((timestamp.Day << 8) | (byte)timestamp.DayOfWeek),
                (ushort)((timestamp.Hour << 8) | timestamp.Minute),
                (ushort)((timestamp.Second << 8)) },
                token);
        }

        /// <summary>
        /// Reads four blocks of five entries each; an entry is 18 registers with reactive energy
        /// and 14 without. Example: with reactive energy a block is 90 registers, and block 2
        /// starts at 0x2B00 + 180 = 0x2BB4.
        /// </summary>
        public async Task<IList<CurrentTransformerLogItem>> ReadCurrentTransformerRatioLog(CancellationToken token, bool hasReactivePower)
        {
            ushort itemSize = (ushort)(hasReactivePower ? 18 : 14);
            ushort blockSize = 5;

            List<CurrentTransformerLogItem> items = new List<CurrentTransformerLogItem>();

            for (int block = 0; block < 4; block++)
            {
                ushort[] result = await master.ReadHoldingRegisters(
                    slaveId,
                    (ushort)(REGISTER_CURRENT_TRANSFORMER_LOG + (blockSize * itemSize * block)),
                    (ushort)(blockSize * itemSize),
                    token
                    );

                for (int i = 0; i < blockSize; i++)
                {
                    CurrentTransformerLogItem item = CurrentTransformerLogItem.Parse(
                        result,
                        i * itemSize,
                        hasReactivePower);

                    // Entries that Parse rejects are left out, so at most 20 items come back, in
                    // register order.
                    if (item != null)
                        items.Add(item);
                }
            }

            return items;
        }

        /// <summary>
        /// Writes primary, then secondary, to the same register pair that
        /// ReadCurrentTransformerRatio returns in that order.
        /// </summary>
        public async Task WriteCurrentTransformerRatio(ushort primary, ushort secondary, CancellationToken token)
        {
            await master.WriteMultipleRegisters(
                slaveId,
                REGISTER_CURRENT_TRANSFORMER_RATIO,
                new ushort[] { primary, secondary },
                token);
        }

        public async Task<Tuple<ushort, ushort>> ReadCurrentTransformerRatio(CancellationToken token)
        {
            ushort[] data = await ReadRegister(REGISTER_CURRENT_TRANSFORMER_RATIO, 2, token);

            return new Tuple<ushort, ushort>(data[0], data[1]);
        }

        public async Task WriteRegisters(ushort address, ushort[] data, CancellationToken token)
        {
            await master.WriteMultipleRegisters(slaveId, address, data, token);
        }

        public async Task<string> ReadMeterId(CancellationToken token)
        {
            ResultValue result = await ReadRegister(DataRegisters.MeterId, token);
            return result.Value != null ? result.Value.ToString() : null;
        }

        /// <summary>
        /// Object ids 0, 1 and 2 fill vendor name, product code and revision as ASCII text with
        /// whitespace trimmed. Other ids are ignored, a missing id leaves its property null, and a
        /// null result from the master gives null.
        /// </summary>
        public async Task<DeviceIdentification> ReadDeviceIdentification(CancellationToken token)
        {
            Dictionary<byte, byte[]> result = await master.ReadDeviceIdentification(slaveId, token);
            DeviceIdentification di = null;

            if (result != null)
            {
                di = new DeviceIdentification();

                foreach (var kv in result)
                {
                    switch (kv.Key)
                    {
                        case 0:
                            di.VendorName = Encoding.ASCII.GetString(kv.Value).Trim();
                            break;

                        case 1:
                            di.ProductCode = Encoding.ASCII.GetString(kv.Value).Trim();
                            break;

                        case 2:
                            di.MajorMinorRevision = Encoding.ASCII.GetString(kv.Value).Trim();
                            break;
                    }
                }
            }

            return di;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Copies register, unit and scaler from the definition, then sets Value by register.
        /// MeterId becomes hex text of at least eight digits, StatusRegister becomes a ulong, and
        /// every other register becomes raw divided by 10^Scaler. Example: VoltageL1 has Scaler 2,
        /// so raw 23012 gives 230.12.
        /// </summary>
        private static ResultValue GenerateResultValue(RegisterDefinition requestRegister, long value)
        {
            var resultValue = new ResultValue
            {
                Register = requestRegister.Register,
                Unit = requestRegister.Unit,
                Scaler = requestRegister.Scaler
            };

            switch (requestRegister.Register)
            {
                case DataRegisters.MeterId:
                    resultValue.Value = value.ToString("X8");       // id has to be interpreted as hex and is therfore unsigned
                    break;

                case DataRegisters.StatusRegister:
                    resultValue.Value = (ulong)value;
                    break;

                default:
                    resultValue.Value = (decimal)(value / Math.Pow(10, requestRegister.Scaler));
                    break;
            }

            return resultValue;
        }

        /// <summary>
        /// modbus responses to read command are in wrong order.
        /// simple reverse is not usable due to the fact that they are sorted in reverse order while
        /// the data inside the responses are correctly sorted
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private static long GetIntValue(ushort[] result)
        {
            // Reverses the caller's array in place, then appends each register's bytes in host
            // order; on a little-endian host this makes the first register the high word. Example:
            // {0x0001, 0x86A0} becomes bytes A0 86 01 00, which gives 100000. ToInt32 reads only
            // four bytes, so a single register makes it throw.
            Array.Reverse(result);

            List<byte> data = new List<byte>();

            foreach (ushort item in result)
            {
                byte[] regData = BitConverter.GetBytes(item);
                data.AddRange(regData);
            }

            return BitConverter.ToInt32(data.ToArray(), 0);
        }

        /// <summary>
        /// modbus responses to read command are in wrong order.
        /// simple reverse is not usable due to the fact that they are sorted in reverse order while
        /// the data inside the responses are correctly sorted
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private static long GetUIntValue(ushort[] result)
        {
            Array.Reverse(result);

            List<byte> data = new List<byte>();

            foreach (ushort item in result)
            {
                byte[] regData = BitConverter.GetBytes(item);
                data.AddRange(regData);
            }

            // Uses the same word reordering as GetIntValue, then picks the width from the byte
            // count. One register gives a UInt16; two to four registers give a UInt32 from the
            // last two registers read. Any other count throws InvalidDataException.
            switch (data.Count)
            {
                case 2:
                    return BitConverter.ToUInt16(data.ToArray(), 0);

                case 4:
                case 6:
                case 8:
                    return BitConverter.ToUInt32(data.ToArray(), 0);

                default:
                    throw new System.IO.InvalidDataException("Modbus response data must have 2, 4, 6 or 8 bytes.");
            }
        }

        /// <summary>
        /// Reverses every byte, so on a little-endian host a big-endian record reads correctly;
        /// with more than four input bytes, only the last four count.
        /// </summary>
        private static int GetIntValue(byte[] response)
        {
            response = response.Reverse().ToArray();
            return BitConverter.ToInt32(response, 0);
        }

        #endregion
    }
}
