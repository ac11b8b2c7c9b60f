using System;
using System.Linq;

using DRATEVEX.Metering.Modbus.Message;

namespace DRATEVEX.ModbusDinRailMeters
{
    /// <summary>
    /// Response to function 20; Data starts at the response length byte, which ParseFileResponse
    /// expects first.
    /// </summary>
    class ReadFileResponse : IModbusMessage
    {
        public byte FunctionCode
        {
            get
            {
                return MessageFrame[1];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public byte SlaveAddress
        {
            get
            {
                return MessageFrame[0];
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public byte[] MessageFrame { get; set; }

        public byte[] ProtocolDataUnit
        {
            get
            {
                return MessageFrame.Skip(1).ToArray();
            }
            set
            {
            }
        }

        public byte[] Data
        {
            get
            {
                return MessageFrame.Skip(2).ToArray();
            }
        }

        /// <summary>
        /// Not applicable for Modbus serial
        /// </summary>
        public ushort TransactionId
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public void Initialize(byte[] frame)
        {
            // Drops the two trailing CRC bytes.
            MessageFrame = frame.Take(frame.Length - 2).ToArray();
        }

        /// <summary>
        /// Gets the expected number of bytes remaining in the Modbus message.
        /// </summary>
        /// <param name="frameStart">First bytes of the message have been read</param>
        /// <returns>Number of bytes remaining</returns>
        public int GetRemainingBytes(byte[] frameStart)
        {
            // Byte 2 is the response data length; the extra one is added for the bytes still to
            // come.
            return (frameStart[2] + 1);
        }
    }
}
