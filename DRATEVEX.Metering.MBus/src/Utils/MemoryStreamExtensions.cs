/*
 * Provides small readers used by the header parsers. ReadBytes always returns an array of the
 * requested length, with bytes beyond the end of the stream left as zero. ReadUInt combines four
 * bytes little-endian: 78 56 34 12 gives 0x12345678.
 */
using System.IO;


namespace DRATEVEX.Metering.MBus.Utils
{
    public static class MemoryStreamExtensions
    {
        public static byte[] ReadBytes(this MemoryStream stream, int count)
        {
            var b = new byte[count];

            stream.Read(b, 0, b.Length);

            return b;
        }

        public static uint ReadUInt(this MemoryStream stream)
        {
            var b = ReadBytes(stream, 4);
            return ((uint)b[3]) << 24 | ((uint)b[2]) << 16 | ((uint)b[1]) << 8 | b[0];
        }

        public static bool HasMoreData(this MemoryStream stream)
        {
            return stream.Position != stream.Length;
        }
    }
}
