namespace DRATEVEX.Pc_Utils.CRC
{
    /// <summary>
    /// CRC-16/XMODEM: polynomial 0x1021, initial value 0, not reflected, no final XOR
    /// ("123456789" gives 0x31C3).
    /// </summary>
    public static class Crc16Ccitt
    {
        public static ushort CheckCcitt(byte[] buffer, int offset, int count)
        {
            ushort crc = 0;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= (ushort)(buffer[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }

            return crc;
        }
    }
}
