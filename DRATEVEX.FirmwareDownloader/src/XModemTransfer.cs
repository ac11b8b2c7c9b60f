/*
 * Drives a complete XModem send. It raises the waiting status, waits for the hello, sends each
 * block with up to five attempts in a row, then sends the end marker. Any exception, including a
 * timeout while waiting for a block's reply, is caught and returned in the tuple rather than
 * thrown. So retries cover only replies that are not ACK.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DRATEVEX.FirmwareDownloader
{
    public class XModemTransfer
    {
        public TimeSpan WaitForHelloTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public TimeSpan SendBlockTimeout { get; set; } = TimeSpan.FromSeconds(15);

        public event EventHandler<FirmwareTransferProgressEventArgs> ProgressHandler;

        public async Task<(bool success, Exception exc)> Send(System.IO.Stream stream, byte[] data, CancellationToken token)
        {
            try
            {
                var xmodem = new XModem(stream);
                ProgressHandler?.Invoke(this, new FirmwareTransferProgressEventArgs(FirmwareTransferProgressEventArgs.TransferStatus.WaitingForHello));
                var (success, exc) = await xmodem.WaitForHello(this.WaitForHelloTimeout, token);
                if (!success)
                {
                    return (false, exc);
                }

                int blockRepeats = 0;
                int block = 0;
                // Rounds up: 2500 bytes gives (2500+1023)/1024 = 3 blocks. Empty data gives 0, so
                // the loop is skipped and only the end marker is sent.
                int totalBlocks = (data.Length + 1023) / 1024;

                while (block * 1024 < data.Length)
                {
                    ProgressHandler?.Invoke(this, new FirmwareTransferProgressEventArgs(block, totalBlocks));

                    if (!await xmodem.SendBlock(data, block, this.SendBlockTimeout, token))
                    {
                        // blockRepeats counts failures of the same block in a row and is reset
                        // after each ACK, so the fifth failure in a row aborts the transfer.
                        if (++blockRepeats >= 5)
                        {
                            return (false, new InvalidOperationException("Tried sending block 5 times. Cancel operation..."));
                        }
                        continue;
                    }

                    ++block;
                    blockRepeats = 0;
                }

                // A refused end marker still ends in success; only an exception from this call
                // changes the result.
                await xmodem.SendEnd(SendBlockTimeout, token);
            }
            catch (Exception ex)
            {
                return (false, ex);
            }

            return (true, null);
        }
    }
}
