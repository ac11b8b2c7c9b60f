using System;
using System.IO;
using DRATEVEX.Pc_Utils.CRC;

namespace DRATEVEX.Metering.Sml.Streams
{
    /// <summary>
    /// Passes every byte written on to the target stream and keeps them for the SML CRC
    /// (CRC-16/X-25).
    /// </summary>
    public class CrcOutputStream : Stream
    {
        private readonly Stream stream;
        private readonly MemoryStream written = new MemoryStream();

        public CrcOutputStream(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// The CRC of the bytes written so far, as an SML message carries it in its Unsigned16
        /// crc16 field (the X-25 result with its two bytes swapped).
        /// </summary>
        public ushort CrcValue
        {
            get
            {
                ushort value = Crc16X25.Compute(written.GetBuffer(), 0, (int)written.Length);
                return (ushort)((value << 8) | (value >> 8));
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            written.Write(buffer, offset, count);
            stream.Write(buffer, offset, count);
        }

        public override void WriteByte(byte value)
        {
            written.WriteByte(value);
            stream.WriteByte(value);
        }

        public override void Flush() { stream.Flush(); }
        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
