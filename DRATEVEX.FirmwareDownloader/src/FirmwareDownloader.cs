/*
 * Runs a firmware update over XModem and reports its progress on the console. The serial-port
 * overload wraps the port in SerialMeterCommStreamAsync and passes it to the stream overload. That
 * overload sets up an XModemTransfer with a 15-second hello wait, adds the caller's progress
 * handler before its own console writer, and awaits Send. Both overloads dispose what they were
 * given when the transfer ends, whether it succeeded, failed or threw, so callers must not reuse
 * the port or stream afterwards.
 */
using DRATEVEX.Metering.Base;
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace DRATEVEX.FirmwareDownloader
{
    public class FirmwareDownloader
    {
        public static async Task<bool> Download(SerialPort port, byte[] imageData, EventHandler<FirmwareTransferProgressEventArgs> progressHandler = null)
        {
            try
            {
                return await Download(new SerialMeterCommStreamAsync(port), imageData, progressHandler);
            }
            finally
            {
                port?.Dispose();
            }
        }

        public static async Task<bool> Download(Stream meterStream, byte[] imageData, EventHandler<FirmwareTransferProgressEventArgs> progressHandler = null)
        {
            try
            {
                XModemTransfer xmodem = new XModemTransfer()
                {
                    WaitForHelloTimeout = TimeSpan.FromSeconds(15)
                };
                if (progressHandler != null)
                {
                    xmodem.ProgressHandler += progressHandler;
                }                
                xmodem.ProgressHandler += (s, a) =>
                {
                    switch (a.Status)
                    {
                        case FirmwareTransferProgressEventArgs.TransferStatus.WaitingForHello:
                            Console.Write("Waiting for device...    \r");
                            break;
                        case FirmwareTransferProgressEventArgs.TransferStatus.SendingData:
                            // Block 0 is reported before its first send and shown as erasing.
                            // Later blocks show an integer percentage, for example block 3 of 12
                            // gives 3*100/12 = 25 %. TotalBlocks is never zero here, because
                            // SendingData is only raised inside the send loop, and that loop runs
                            // only for non-empty data.
                            Console.Write(a.CurrentBlock==0
                                ? "Erasing flash memory...    \r"
                                : "Sending block {0} of {1} ({2} %)    \r", 
                                a.CurrentBlock, a.TotalBlocks, a.CurrentBlock*100/a.TotalBlocks);
                            break;
                    }
                };
                // Send catches its own exceptions and returns them in the tuple, so only the
                // success flag decides what this method returns.
                var (success, exc) = await xmodem.Send(meterStream, imageData, CancellationToken.None);           

                if (!success)
                {
                    // The leading newline moves past the progress line, which the writes above end
                    // with a carriage return rather than a newline.
                    Console.WriteLine("\nFirmware update failed!");
                    return false;
                }

                Console.WriteLine("\nFirmware update successful!                                     ");

                return true;
            }
            finally
            {
                meterStream.Dispose();
            }
        }
    }
}
