/*
 * Modbus RTU master that talks to one slave at a time over a meter stream. Each public call builds
 * a request frame, and Transact appends the CRC, sends it, and reads the answer piece by piece,
 * working out how many bytes remain from the function code and the answer's own length fields. The
 * checked answer, CRC still attached, goes back to the caller, which decodes the data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DRATEVEX.Metering.Base;
using DRATEVEX.Metering.Modbus.Message;

namespace DRATEVEX.Metering.Modbus.Device
{
    /// <summary>
    /// Modbus RTU master on a meter stream: one request at a time, each answer checked by its CRC.
    /// An exception answer throws SlaveException, a bad CRC IOException, silence TimeoutException.
    /// </summary>
    public class ModbusSerialMaster
    {
        private readonly IMeterCommStreamAsync stream;

        private ModbusSerialMaster(IMeterCommStreamAsync stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Milliseconds to wait for a complete answer.
        /// </summary>
        private const int ReadTimeout = 3000;

        public static ModbusSerialMaster CreateRtu(IMeterCommStreamAsync stream)
        {
            return new ModbusSerialMaster(stream);
        }

        public async Task<ushort[]> ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints, CancellationToken token)
        {
            // Function 3 with big-endian start and count; the answer's byte 2 is the data length,
            // so asking for 2 registers gives 4 data bytes at offsets 3 to 6.
            byte[] response = await Transact(new byte[] { slaveAddress, 3, (byte)(startAddress >> 8), (byte)startAddress, (byte)(numberOfPoints >> 8), (byte)numberOfPoints }, token);
            ushort[] registers = new ushort[response[2] / 2];
            for (int i = 0; i < registers.Length; i++)
            {
                registers[i] = (ushort)((response[3 + 2 * i] << 8) | response[4 + 2 * i]);
            }

            return registers;
        }

        public async Task WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data, CancellationToken token)
        {
            // Function 16: start, register count, then a byte count at two bytes per register,
            // with each value big-endian.
            List<byte> request = new List<byte> { slaveAddress, 16, (byte)(startAddress >> 8), (byte)startAddress, (byte)(data.Length >> 8), (byte)data.Length, (byte)(data.Length * 2) };
            foreach (ushort value in data)
            {
                request.Add((byte)(value >> 8));
                request.Add((byte)value);
            }

            await Transact(request.ToArray(), token);
        }

        public async Task<T> ExecuteCustomMessage<T>(IModbusMessage request, CancellationToken token) where T : IModbusMessage, new()
        {
            T response = new T();
            // Initialize gets the whole checked answer, address and CRC included.
            response.Initialize(await Transact(request.MessageFrame, token));
            return response;
        }

        /// <summary>
        /// Reads the basic device identification (function 43, MEI 14, code 1): object id to value.
        /// </summary>
        public async Task<Dictionary<byte, byte[]>> ReadDeviceIdentification(byte slaveAddress, CancellationToken token)
        {
            byte[] response = await Transact(new byte[] { slaveAddress, 43, 14, 1, 0 }, token);
            Dictionary<byte, byte[]> objects = new Dictionary<byte, byte[]>();
            // Byte 7 holds the object count and objects start at 8, each as id, length, value; the
            // index moves past 2 + length, so an object of length 5 at 8 puts the next one at 15.
            for (int i = 8, n = 0; n < response[7]; n++, i += 2 + response[i + 1])
            {
                objects[response[i]] = response.Skip(i + 2).Take(response[i + 1]).ToArray();
            }

            return objects;
        }

        /// <summary>
        /// Sends the frame (slave address and PDU) with its CRC and returns the answer, CRC included.
        /// </summary>
        private async Task<byte[]> Transact(byte[] frame, CancellationToken token)
        {
            // Dropping buffered bytes first keeps leftovers from an earlier exchange from being
            // read as this answer.
            stream.DiscardInBuffer();
            byte[] request = ModbusCrc.Append(frame);
            await stream.WriteAsync(request, 0, request.Length, token);

            List<byte> response = new List<byte>();
            using (CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                timeout.CancelAfter(ReadTimeout);
                try
                {
                    // Address and function decide how many bytes remain.
                    await Read(response, 2, timeout.Token);
                    byte function = response[1];
                    if ((function & 0x80) != 0)
                    {
                        // An exception answer has one code byte.
                        await Read(response, 1, timeout.Token);
                    }
                    else if (function == 16)
                    {
                        // The write answer echoes start address and register count.
                        await Read(response, 4, timeout.Token);
                    }
                    else if (function == 43)
                    {
                        // Bytes 2 to 7 of the header, the last being the object count read at
                        // index 7.
                        await Read(response, 6, timeout.Token);
                        for (int n = 0; n < response[7]; n++)
                        {
                            await Read(response, 2, timeout.Token);
                            // Reads the value using the length byte just added.
                            await Read(response, response[response.Count - 1], timeout.Token);
                        }
                    }
                    else
                    {
                        // Functions 3 and 20: the answer's own byte count (ReadFileResponse.GetRemainingBytes).
                        await Read(response, 1, timeout.Token);
                        await Read(response, response[2], timeout.Token);
                    }

                    // Every answer ends with the two CRC bytes.
                    await Read(response, 2, timeout.Token);
                }
                catch (OperationCanceledException) when (!token.IsCancellationRequested)
                {
                    throw new TimeoutException("No complete Modbus answer from slave " + frame[0]);
                }
            }

            byte[] answer = response.ToArray();
            // The check counts an answer as intact when the CRC over all its bytes, CRC included,
            // is zero.
            if (ModbusCrc.Compute(answer, 0, answer.Length) != 0)
                throw new IOException("Modbus answer with a bad CRC");
            if (answer[0] != frame[0] || (answer[1] & 0x7F) != frame[1])
                throw new IOException("Modbus answer from another slave or function");
            if ((answer[1] & 0x80) != 0)
                throw new SlaveException(frame[1], answer[2]);

            return answer;
        }

        private async Task Read(List<byte> response, int count, CancellationToken token)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                // ReadAsync may return fewer bytes than asked, so the loop repeats until count
                // bytes have arrived.
                read += await stream.ReadAsync(buffer, read, count - read, token);
            }

            response.AddRange(buffer);
        }
    }
}
