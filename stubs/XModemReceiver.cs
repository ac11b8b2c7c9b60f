// Stands in for a device's boot loader that takes a firmware image over XModem-1K with CRC (the receiver
// side of the FirmwareDownloader's XModemTransfer). `xmodem-receiver <serial port> <output file> [image size]`: sends 'C', checks
// each block's number, complement and CRC, answers ACK or NAK, ACKs EOT and writes the image to the file
// (padding cut at the image size, if given).
using DRATEVEX.Metering.Base;
using DRATEVEX.Pc_Utils.CRC;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DRATEVEX.Stubs
{
    public class XModemReceiver
    {
        private const byte STX = 0x02;
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte C = 67;

        private readonly Stream stream;

        public XModemReceiver(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// The first this many blocks are answered with NAK whatever they hold, as a noisy line would make a
        /// device do.
        /// </summary>
        public int Naks { get; set; }

        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: xmodem-receiver <serial port> <output file> [image size]");
                return 1;
            }

            using var stream = new SerialMeterCommStreamAsync(new SerialPort(args[0]));
            var image = new XModemReceiver(stream).Receive(CancellationToken.None).GetAwaiter().GetResult();
            if (args.Length > 2)
            {
                image = image.Take(int.Parse(args[2])).ToArray();
            }

            File.WriteAllBytes(args[1], image);
            Console.WriteLine("Received {0} bytes into {1}", image.Length, args[1]);
            return 0;
        }

        /// <summary>
        /// Receives one transfer and returns its data, padding included. Sends 'C' every ten seconds
        /// until the sender answers (six times at most), and gives up when the sender is silent for ten
        /// seconds.
        /// </summary>
        public async Task<byte[]> Receive(CancellationToken token)
        {
            var image = new List<byte>();
            byte expected = 1;
            var header = new byte[1];
            for (int hello = 1; ; hello++)
            {
                await stream.WriteAsync(new[] { C }, 0, 1, token);
                if (await Read(header, TimeSpan.FromSeconds(10), token))
                {
                    break;
                }

                if (hello == 6)
                {
                    throw new TimeoutException("No sender answered 'C'.");
                }
            }

            while (header[0] != EOT)
            {
                var block = new byte[1024 + 4];
                if (header[0] != STX || !await Read(block, TimeSpan.FromSeconds(10), token))
                {
                    throw new InvalidDataException($"Expected a block, got 0x{header[0]:X2}.");
                }

                ushort crc = Crc16Ccitt.CheckCcitt(block, 2, 1024);
                bool good = block[0] == expected && block[1] == (byte)~expected &&
                            block[1026] == (byte)(crc >> 8) && block[1027] == (byte)crc;
                if (good && Naks > 0)
                {
                    Naks--;
                    good = false;
                }

                if (good)
                {
                    image.AddRange(block.Skip(2).Take(1024));
                    expected++;
                }

                await stream.WriteAsync(new[] { good ? ACK : NAK }, 0, 1, token);
                if (!await Read(header, TimeSpan.FromSeconds(10), token))
                {
                    throw new TimeoutException("The sender went silent.");
                }
            }

            await stream.WriteAsync(new[] { ACK }, 0, 1, token);
            return image.ToArray();
        }

        private async Task<bool> Read(byte[] buffer, TimeSpan timeout, CancellationToken token)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
            cts.CancelAfter(timeout);
            try
            {
                await stream.ReadExactlyAsync(buffer, 0, buffer.Length, cts.Token);
                return true;
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            {
                return false;
            }
        }
    }
}
