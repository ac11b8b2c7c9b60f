/*
 * Wraps a prebuilt Read File Record payload so the Modbus master can send it. The PDU is function
 * code 20 followed by the payload, and the frame is the slave address followed by the PDU. The
 * function code setter, TransactionId and RtuBytesRemaining throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DRATEVEX.Metering.Modbus.Message;

namespace DRATEVEX.ModbusDinRailMeters
{
    class ReadFileRequest : IModbusMessage
    {
        private const byte FUNCTION_CODE = 20;

        /// <summary>
        /// This is the payload from H40Meter.CreateRequest, starting with its byte count.
        /// </summary>
        private readonly byte[] data;

        public ReadFileRequest(byte slaveAddress, byte[] data)
        {
            this.SlaveAddress = slaveAddress;
            this.data = data;
        }

        public byte FunctionCode
        {
            get
            {
                return FUNCTION_CODE;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public byte SlaveAddress { get; set; }

        public byte[] MessageFrame
        {
            get
            {
                List<byte> message = new List<byte>();
                message.Add(this.SlaveAddress);
                message.AddRange(this.ProtocolDataUnit);
                return message.ToArray();
            }
            // Any assignment, including the one in Initialize, is thrown away; the getter always
            // rebuilds the frame from the address and the payload.
            private set
            {
            }
        }


        public byte[] ProtocolDataUnit
        {
            get
            {
                var requestMessage = new List<byte> { FunctionCode };
                requestMessage.AddRange(data);
                return requestMessage.ToArray();
            }
        }

        public ushort TransactionId
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public void Initialize(byte[] frame)
        {
            MessageFrame = frame;
            SlaveAddress = frame[0];
            // Writes the fixed function code into the passed frame instead of reading it from
            // there.
            frame[1] = FunctionCode;
        }

        public Func<byte[], int> RtuBytesRemaining
        {
            get { throw new NotSupportedException(); }
        }
    }
}
