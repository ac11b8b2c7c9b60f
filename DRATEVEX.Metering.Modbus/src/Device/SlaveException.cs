using System;

namespace DRATEVEX.Metering.Modbus.Device
{
    /// <summary>
    /// The slave answered with a Modbus exception response.
    /// </summary>
    public class SlaveException : Exception
    {
        public SlaveException(byte functionCode, byte slaveExceptionCode)
            : base(string.Format("Modbus exception {0} for function {1}", slaveExceptionCode, functionCode))
        {
            SlaveExceptionCode = slaveExceptionCode;
        }

        public byte SlaveExceptionCode { get; }
    }
}
