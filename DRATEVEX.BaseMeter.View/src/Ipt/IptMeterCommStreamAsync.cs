/*
 * Adapts an IptClient connection to the Stream and meter-communication interfaces, so meter code
 * written against them can read and write over an IPT connection. Connect must run first, because
 * it creates the client that every read, write and flush member uses. ReadAsync polls the client
 * until data is buffered, and Dispose disconnects the client if it is still connected.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using DRATEVEX.Metering.Base;
using DRATEVEX.Metering.Ipt.Client;
using DRATEVEX.Metering.Ipt.Common.Messages;

namespace DRATEVEX.BaseMeter.View.Ipt
{
    public class IptMeterCommStreamAsync : Stream, IMeterCommStreamAsync
    {
        private IptClient iptClient;
        private readonly IptParams iptParams;

        public IptMeterCommStreamAsync(IptParams iptParams)
        {
            this.iptParams = iptParams;
        }


        /// <summary>
        /// Logs in to the server endpoint with the stored credentials, then opens a connection to
        /// the target address. If either step fails, it returns false. A new client is created on
        /// each call.
        /// </summary>
        public bool Connect()
        {
            this.iptClient = new IptClient();
            if ( this.iptClient.Login(iptParams.IpEndPoint, iptParams.Username, iptParams.Password) != LoginResponseTag.Success)
            {
                return false;
            }

            if (this.iptClient.Connect(iptParams.TargetAddress) != ConnectionOpenResponseTag.ConnectedSuccessfully)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the client's buffered length every 60 ms and reads only once at least one byte is
        /// waiting. If the token is cancelled during a delay, Task.Delay throws. If it is cancelled
        /// between polls, the loop ends and OperationCanceledException is thrown.
        /// </summary>
        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                if (this.iptClient.Length < 1)
                {
                    await Task.Delay(60, token);
                }
                else
                {
                    return this.iptClient.Read(buffer, offset, count);
                }
            }

            throw new OperationCanceledException(token);
        }

        /// <summary>
        /// The token is checked only before the write, which then runs synchronously on the calling
        /// thread.
        /// </summary>
        public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            this.iptClient.Write(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.iptClient.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.iptClient.Write(buffer, offset, count);
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length { get; }
        public override long Position { get; set; }

        public void SetParams(int baudrate, int databits, Parity parity)
        {
        }

        public int BaudRate { get; }
        public int DataBits { get; }
        public Parity Parity { get; }

        public override void Flush()
        {
            this.iptClient.Flush();
        }

        public void DiscardInBuffer()
        {
        }

        public void DiscardOutBuffer()
        {
        }

        /// <summary>
        /// Disconnects only when a client exists and reports itself connected, so calling this
        /// before Connect does nothing.
        /// </summary>
        public new void Dispose()
        {
            if (this.iptClient != null)
            {
                if (this.iptClient.IsConnected)
                {
                    this.iptClient.Disconnect();
                }
            }
        }
    }
}
