namespace DRATEVEX.Metering.Modbus.Device
{
    /// <summary>
    /// CRC-16/MODBUS (reflected polynomial 0xA001, start 0xFFFF), sent low byte first. Over a frame
    /// together with its CRC it gives 0.
    /// </summary>
    public static class ModbusCrc
    {
        public static ushort Compute(byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }

            return crc;
        }

        /// <summary>
        /// The frame followed by its CRC.
        /// </summary>
        public static byte[] Append(byte[] frame)
        {
            ushort crc = Compute(frame, 0, frame.Length);
            byte[] result = new byte[frame.Length + 2];
            frame.CopyTo(result, 0);
            result[frame.Length] = (byte)crc;
            result[frame.Length + 1] = (byte)(crc >> 8);
            return result;
        }
    }
}
