namespace DRATEVEX.Pc_Utils.CRC
{
    /// <summary>
    /// CRC-16/X-25, the FCS-16 of ISO/IEC 13239 (HDLC) and RFC 1662: polynomial 0x1021 reflected
    /// (0x8408), initial value 0xFFFF, final XOR 0xFFFF ("123456789" gives 0x906E). SML uses it too.
    /// </summary>
    public static class Crc16X25
    {
        public static ushort Compute(byte[] buffer, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= buffer[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0x8408) : (ushort)(crc >> 1);
                }
            }

            return (ushort)~crc;
        }
    }
}
