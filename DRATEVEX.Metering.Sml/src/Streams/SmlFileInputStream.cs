using System;
using System.IO;

namespace DRATEVEX.Metering.Sml.Streams
{
    /// <summary>
    /// Encapsulates an input stream that reads the underlying data as SML compliant
    /// data stream. The class automatically takes the additional data from inside
    /// an SML file format.
    /// </summary>
    public class SmlFileInputStream : Stream
    {
        /// <summary>
        /// Content aware reading states.
        /// </summary>
        private enum State
        {
            Reading = 0,
            EscapeFound,
            EndOfFile
        }
        private const byte END_OF_FILE_TAG = 0x1A;
        private const byte START_OF_FILE_TAG = 0x01;
        private const int LENGTH_OF_BUFFER = 0x04;
        private const byte ESCAPE_BYTE = 0x1B;
        private int position;
        private int escapeBufferCount;
        private int escapeBufferPos;
        private State currentState = State.Reading;
        private readonly Stream stream;
        private readonly byte[] escapeBuffer = new byte[LENGTH_OF_BUFFER];

        /// <summary>
        /// Creates a new input stream for SML compliant data files or streams.
        /// </summary>
        /// <param name="stream">The underlying source stream.</param>
        /// <param name="checkHeader">Indicates whether the SML frame header shall be checked.</param>
        public SmlFileInputStream(Stream stream, bool checkHeader = true)
        {
            this.stream = stream;
            // When checkHeader is false, HasTransportFrame stays false and all reads pass through
            // until RestartEscapedStream is called.
            if (checkHeader)
            {
                CheckForTransportHeader();
            }
        }

        /// <summary>
        /// Indicates this stream has been created from a file that includes
        /// the SML header and end of file frames. You can use the stream in
        /// non-aware mode, means you can call the Read() methods in a generic 
        /// way and it will take care about the header and end of file frames. 
        /// Nevertheless, the API provides a content aware mode using the EndOfFile
        /// and Length properties and the ReadByte() method using this Stream class.
        /// In this case, you have to re-open the stream using the RestartEscapedStream()
        /// method first.
        /// </summary>
        public bool HasTransportFrame { get; private set; }

        /// <summary>
        /// Indicates whether this stream reached its end.
        /// </summary>
        public bool EndOfFile
        {
            // This getter can read ahead from the source and change the buffer and state, so it is
            // not a pure query.
            get
            {
                if (HasTransportFrame)
                {
                    // Skips padding, the end block and the start block of a following frame, so
                    // the end is reported only when the source holds no further data.
                    while (currentState != State.EndOfFile)
                    {
                        if (escapeBufferPos >= escapeBufferCount && !FillBlock())
                        {
                            currentState = State.EndOfFile;
                        }
                        else if (escapeBufferPos == 0 && IsEscapeSequence())
                        {
                            if (!FillBlock())
                            {
                                currentState = State.EndOfFile;
                            }
                            else if (escapeBuffer[0] == END_OF_FILE_TAG || escapeBuffer[0] == START_OF_FILE_TAG)
                            {
                                ClearBuffer();
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else if (escapeBuffer[escapeBufferPos] == 0x00)
                        {
                            // Padding before the end block.
                            escapeBufferPos = escapeBufferCount;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    return true;
                }
                // In unframed mode this needs a source that supports Position and Length; bytes
                // still buffered by the header check are not the end.
                return escapeBufferPos >= escapeBufferCount && stream.Position == stream.Length;
            }
        }

        /// <summary>
        /// Restarts the internal cache and state variables for the frame 
        /// aware mode.
        /// </summary>
        public void RestartEscapedStream()
        {
            // Forces frame-aware mode and discards any buffered bytes and the position count.
            escapeBufferPos = 0;
            escapeBufferCount = 0;
            HasTransportFrame = true;
            position = 0;
            currentState = State.Reading;
        }

        /// <summary>
        /// Reads up to eight bytes from the source. When the header is not found, whatever remains
        /// in the escape buffer is served first by ReadByte in unframed mode.
        /// </summary>
        private void CheckForTransportHeader()
        {
            FillBuffer(); 
            if (IsEscapeSequence())
            {
                FillBuffer();
                if (escapeBuffer[0] == START_OF_FILE_TAG
                    && escapeBuffer[1] == START_OF_FILE_TAG
                    && escapeBuffer[2] == START_OF_FILE_TAG
                    && escapeBuffer[3] == START_OF_FILE_TAG)
                {
                    HasTransportFrame = true;
                    ClearBuffer();
                }
            }
        }

        private bool FillBuffer()
        {
            // The block is reset only once it holds all four bytes, so bytes from a short read are
            // kept.
            if (escapeBufferCount == LENGTH_OF_BUFFER)
            {
                escapeBufferCount = 0;
                escapeBufferPos = 0;
            }
            // Appends to a partial block instead of overwriting it, so a short underlying read is
            // completed by the next call. For example, a read of 3 bytes leaves the count at 3 and
            // returns false, and the next call reads only 1 byte at offset 3.
            escapeBufferCount += stream.Read(escapeBuffer, escapeBufferCount, LENGTH_OF_BUFFER - escapeBufferCount);
            return escapeBufferCount == LENGTH_OF_BUFFER;
        }

        /// <summary>
        /// Fills the block while the source still delivers bytes; false when it ends first.
        /// </summary>
        private bool FillBlock()
        {
            int before;
            do
            {
                before = escapeBufferCount;
                if (FillBuffer())
                {
                    return true;
                }
            } while (escapeBufferCount > before);
            return false;
        }

        private void ClearBuffer()
        {
            escapeBufferCount = 0;
            escapeBufferPos = 0;
        }

        private int ReadNextByte()
        {
            // In framed mode only a complete four-byte block is handed out, so a trailing partial
            // block is never returned; without a frame, the bytes of a short header check are.
            if (HasTransportFrame && escapeBufferCount != LENGTH_OF_BUFFER)
            {
                return -1;
            }
            else
            {
                if (escapeBufferPos < escapeBufferCount)
                {
                    // Counts only bytes handed out from the escape buffer. Bytes passed straight
                    // through from the source are not counted.
                    position++;
                    return escapeBuffer[escapeBufferPos++];
                }
                return -1;
            }
        }

        private bool IsEscapeSequence()
        {
            return escapeBuffer[0] == ESCAPE_BYTE
                && escapeBuffer[1] == ESCAPE_BYTE
                && escapeBuffer[2] == ESCAPE_BYTE
                && escapeBuffer[3] == ESCAPE_BYTE;
        }

        public override int ReadByte()
        {
            // Without a frame, bytes buffered by the header check are drained first, then the
            // source is read directly.
            if (!HasTransportFrame)
            {
                if (escapeBufferPos < escapeBufferCount)
                {
                    int result = ReadNextByte();
                    if (result == -1)
                    {
                        return stream.ReadByte();
                    }
                    return result;
                }
                return stream.ReadByte();
            }
            switch (currentState)
            {
                case State.Reading:
                    int readByte = ReadNextByte();
                    if (readByte == -1)
                    {
                        if (!FillBuffer())
                        {
                            return -1;
                        }
                        // The four escape bytes themselves are never returned. The block after
                        // them decides whether to stop, restart, or deliver its bytes.
                        if (IsEscapeSequence())
                        {
                            if (!FillBuffer())
                            {
                                // The escape block was seen but the block after it is still
                                // incomplete. The next call resumes in EscapeFound and finishes
                                // it.
                                currentState = State.EscapeFound;
                                return -1;
                            }
                            switch (escapeBuffer[0])
                            {
                                case END_OF_FILE_TAG:
                                    currentState = State.EndOfFile;
                                    ClearBuffer();
                                    return -1;
                                case START_OF_FILE_TAG:
                                    ClearBuffer();
                                    return ReadByte();
                            }
                        }
                        return ReadNextByte();
                    }
                    return readByte;
                // Completes the block that follows an escape sequence and applies the same end and
                // restart rules as the Reading case.
                case State.EscapeFound:
                    if (!FillBuffer())
                    {
                        return -1;
                    }
                    switch (escapeBuffer[0])
                    {
                        case END_OF_FILE_TAG:
                            currentState = State.EndOfFile;
                            ClearBuffer();
                            return -1;
                        case START_OF_FILE_TAG:
                            ClearBuffer();
                            currentState = State.Reading;
                            return ReadByte();
                    }
                    currentState = State.Reading;
                    return ReadNextByte();
            }
            return -1;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Passes the call straight through only when there is no frame and the buffer is
            // drained. Otherwise it reads byte by byte and may return fewer than count bytes at
            // the end marker.
            if (!HasTransportFrame && escapeBufferPos >= escapeBufferCount)
            {
                return stream.Read(buffer, offset, count);
            }
            for (int i = 0; i < count; i++)
            {
                int b = ReadByte();
                if (b == -1)
                {
                    return i;
                }
                buffer[offset + i] = (byte)b;
            }
            return count;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void Flush()
        {
            throw new NotSupportedException();
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get
            {
                return position;
            }
            set
            {
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
