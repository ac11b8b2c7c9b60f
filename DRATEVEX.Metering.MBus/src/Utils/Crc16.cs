/*
 * Computes a 16-bit CRC MSB-first, starting from zero, with default polynomial 0x3D65, and inverts
 * the result with 0xFFFF, so an empty sequence gives 0xFFFF. EllHeader.Decrypt uses it to verify
 * decrypted payloads.
 */
using System.Collections.Generic;


namespace DRATEVEX.Metering.MBus.Utils
{
    public static class Crc16
    {
        public static ushort Calc(IEnumerable<byte> data, ushort polynom = 0x3d65)
        {
            ushort crc = 0x0000;
         
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
         
                for (int i = 0; i < 8; ++i)
                {
                    if ((crc & 0x8000) > 0)
                    {
                        crc = (ushort)((crc << 1) ^ polynom);
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }
           
            return (ushort)(crc ^ 0xFFFF);
        }
    }
}
