/*
 * Adapts a SerialPort to the Stream and IMeterCommStreamAsync shapes the metering code uses. It
 * takes over the port, opening it when needed and disposing it with the stream. Synchronous reads
 * and writes go straight to the port, the async read polls for data, and seeking and length are
 * not supported.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace DRATEVEX.Metering.Base
{
    /// <summary>
    /// A meter stream over a serial port. The port is opened if it is not open yet.
    /// </summary>
    public class SerialMeterCommStreamAsync : Stream, IMeterCommStreamAsync
    {
        private readonly SerialPort port;

        public SerialMeterCommStreamAsync(SerialPort port)
        {
            this.port = port;
            if (!port.IsOpen)
            {
                // Open throws when the port cannot be opened, so such a failure surfaces from this
                // constructor.
                port.Open();
            }
        }

        /// <summary>
        /// Waits until data is there and returns what is available, at most count bytes.
        /// Ends with an OperationCanceledException when the token is cancelled first.
        /// </summary>
        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token)
        {
            // Polls every 2 ms instead of blocking; the cancellable Delay is the only place the
            // token is checked.
            while (port.BytesToRead == 0)
            {
                await Task.Delay(2, token);
            }

            // Reading no more than BytesToRead keeps Read from blocking: with count 64 and 5 bytes
            // waiting it returns 5.
            return port.Read(buffer, offset, Math.Min(count, port.BytesToRead));
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token)
        {
            // The token is checked once before writing; the write itself is synchronous and can't
            // be cancelled, so a completed task is returned.
            token.ThrowIfCancellationRequested();
            port.Write(buffer, offset, count);
            return Task.CompletedTask;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return port.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            port.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            port.BaseStream.Flush();
        }

        public void DiscardInBuffer()
        {
            port.DiscardInBuffer();
        }

        public void DiscardOutBuffer()
        {
            port.DiscardOutBuffer();
        }

        /// <summary>
        /// Changes the line settings on the port, which the constructor has already opened.
        /// </summary>
        public void SetParams(int baudrate, int databits, Parity parity)
        {
            port.BaudRate = baudrate;
            port.DataBits = databits;
            port.Parity = parity;
        }

        public int BaudRate => port.BaudRate;

        public int DataBits => port.DataBits;

        public Parity Parity => port.Parity;

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The stream owns the port, so disposing the stream closes and disposes the port
                // too.
                port.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
