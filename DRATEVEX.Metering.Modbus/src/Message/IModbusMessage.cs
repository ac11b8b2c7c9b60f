namespace DRATEVEX.Metering.Modbus.Message
{
    /// <summary>
    /// A Modbus request or response; custom messages go through ModbusSerialMaster.ExecuteCustomMessage.
    /// </summary>
    public interface IModbusMessage
    {
        byte FunctionCode { get; set; }

        byte SlaveAddress { get; set; }

        /// <summary>
        /// The slave address and the PDU, without the CRC.
        /// </summary>
        byte[] MessageFrame { get; }

        byte[] ProtocolDataUnit { get; }

        ushort TransactionId { get; set; }

        /// <summary>
        /// Takes over a received frame, CRC included.
        /// </summary>
        void Initialize(byte[] frame);
    }
}
