using System;

namespace DRATEVEX.Common.Utils
{
    /// <summary>
    /// A byte ring buffer of fixed size. One thread may write while another reads; no call blocks.
    /// </summary>
    public class RingBuffer
    {
        private readonly byte[] buffer;
        private readonly object sync = new object();
        private int readPos;
        private int count;

        public RingBuffer(int size)
        {
            buffer = new byte[size];
        }

        public int BytesToRead
        {
            get { lock (sync) { return count; } }
        }

        public int BytesFree
        {
            get { lock (sync) { return buffer.Length - count; } }
        }

        public void Clear()
        {
            lock (sync)
            {
                readPos = 0;
                count = 0;
            }
        }

        /// <summary>
        /// Writes as many bytes as fit and returns how many were written.
        /// </summary>
        public int WriteBuffer(byte[] data, int offset, int length)
        {
            lock (sync)
            {
                int n = Math.Min(length, buffer.Length - count);
                for (int i = 0; i < n; i++)
                {
                    buffer[(readPos + count + i) % buffer.Length] = data[offset + i];
                }

                count += n;
                return n;
            }
        }

        /// <summary>
        /// Reads up to length bytes and returns how many were read (0 when empty).
        /// </summary>
        public int Read(byte[] data, int offset, int length)
        {
            lock (sync)
            {
                int n = Math.Min(length, count);
                for (int i = 0; i < n; i++)
                {
                    data[offset + i] = buffer[(readPos + i) % buffer.Length];
                }

                readPos = (readPos + n) % buffer.Length;
                count -= n;
                return n;
            }
        }

        /// <summary>
        /// Returns the next byte, or -1 when the buffer is empty.
        /// </summary>
        public int ReadByte()
        {
            var b = new byte[1];
            return Read(b, 0, 1) == 1 ? b[0] : -1;
        }
    }
}
