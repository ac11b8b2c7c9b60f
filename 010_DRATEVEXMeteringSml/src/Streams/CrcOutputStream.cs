using System;
using System.IO;

namespace DRATEVEX.Metering.Sml.Streams
{
    /// <summary>
    /// Passes every byte written on to the target stream and keeps the SML CRC (CRC-16/X-25:
    /// reflected 0x1021, init 0xFFFF, final XOR 0xFFFF) of them.
    /// </summary>
    public class CrcOutputStream : Stream
    {
        private readonly Stream stream;
        private ushort crc = 0xFFFF;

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
                ushort value = (ushort)(crc ^ 0xFFFF);
                return (ushort)((value << 8) | (value >> 8));
            }
        }

        public override void WriteByte(byte value)
        {
            crc ^= value;
            for (int bit = 0; bit < 8; bit++)
                crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0x8408) : (ushort)(crc >> 1);
            stream.WriteByte(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
                WriteByte(buffer[i]);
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
