using System.Collections.Generic;

namespace DRATEVEX.Common.Utils
{
    /// <summary>
    /// Packed BCD conversions, two digits a byte. Multi-byte values are read low byte first
    /// unless msbFirst is set ("78 56 34 12" gives 12345678).
    /// </summary>
    public static class BcdConversion
    {
        public static uint BcdToUInt(IList<byte> data, int offset, int length, bool msbFirst = false)
        {
            return (uint)BcdToLong(data, offset, length, msbFirst);
        }

        public static long BcdToLong(IList<byte> data, int offset, int length, bool msbFirst = false)
        {
            long result = 0;
            for (int i = 0; i < length; i++)
            {
                byte b = data[msbFirst ? offset + i : offset + length - 1 - i];
                result = result * 100 + BcdToInt(b);
            }

            return result;
        }

        public static int BcdToInt(byte value)
        {
            return (value >> 4) * 10 + (value & 0x0F);
        }

        /// <summary>
        /// Packs the lowest digits of value into digits/2 bytes, most significant first.
        /// </summary>
        public static byte[] ToBcd(ulong value, int digits)
        {
            var result = new byte[(digits + 1) / 2];
            for (int i = result.Length - 1; i >= 0; i--)
            {
                result[i] = ToBcdByte((byte)(value % 100));
                value /= 100;
            }

            return result;
        }

        public static byte ToBcdByte(byte value)
        {
            return (byte)(((value / 10) % 10) << 4 | (value % 10));
        }
    }
}
