/*
 * Converts big-endian byte prefixes to 64-bit integers, and the narrower helpers cast that 64-bit
 * result down.
 */
namespace DRATEVEX.Metering.Sml.Util
{
    /// <summary>
    /// Big-endian integers of the first len bytes; the signed ones sign-extend shortened encodings.
    /// </summary>
    public static class IntegerHelper
    {
        public static ulong ToULong(byte[] data, int len)
        {
            // With more than eight bytes the earliest ones are shifted out, so only the last eight
            // survive.
            ulong value = 0;
            for (int i = 0; i < len; i++)
                value = (value << 8) | data[i];
            return value;
        }

        public static long ToLong(byte[] data, int len)
        {
            // Starting from -1 when the top bit is set sign-extends the value. For example, FF 38
            // with len 2 gives -256 | 0xFF = -1, then -256 | 0x38 = -200. A len of 0 yields 0.
            long value = len > 0 && (data[0] & 0x80) != 0 ? -1 : 0;
            for (int i = 0; i < len; i++)
                value = (value << 8) | data[i];
            return value;
        }

        public static ushort ToUShort(byte[] data, int len) { return (ushort)ToULong(data, len); }
        public static uint ToUInt(byte[] data, int len) { return (uint)ToULong(data, len); }
        public static short ToShort(byte[] data, int len) { return (short)ToLong(data, len); }
        public static int ToInt(byte[] data, int len) { return (int)ToLong(data, len); }
    }
}
