using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace DRATEVEX.Metering.Base
{
    /// <summary>
    /// The byte stream to a meter: a serial port or a link that stands for one.
    /// </summary>
    public interface IMeterCommStreamAsync : IDisposable
    {
        Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token);

        Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token);

        void Flush();

        void DiscardInBuffer();

        void DiscardOutBuffer();

        void SetParams(int baudrate, int databits, Parity parity);

        int BaudRate { get; }

        int DataBits { get; }

        Parity Parity { get; }
    }
}
