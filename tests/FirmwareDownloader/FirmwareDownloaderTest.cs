using DRATEVEX.FirmwareDownloader;
using DRATEVEX.Metering.Base;
using DRATEVEX.Stubs;
using DRATEVEX.Test;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DRATEVEX.FirmwareDownloader.Test
{
    /// <summary>
    /// The downloader on one end of a socat pty pair, the XModem receiver stand-in on the other.
    /// </summary>
    [TestClass]
    public class FirmwareDownloaderTest
    {
        /// <summary>
        /// Created in StartPtyPair and disposed in StopPtyPair around every test, so no test sees
        /// another test's pair.
        /// </summary>
        private PtyPair pty;

        [TestInitialize]
        public void StartPtyPair()
        {
            pty = new PtyPair("fw");
        }

        [TestCleanup]
        public void StopPtyPair()
        {
            pty.Dispose();
        }

        [TestMethod]
        public async Task DownloadsMultiBlockImageRetryingNak()
        {
            var image = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
            using var device = new SerialMeterCommStreamAsync(new SerialPort(pty.B));
            // Receive starts before the download and is awaited only afterwards, so the receiver
            // is already listening when the sender waits for its hello.
            var received = new XModemReceiver(device) { Naks = 1 }.Receive(CancellationToken.None);
            var blocks = new List<int>();

            bool success = await FirmwareDownloader.Download(new SerialPort(pty.A), image, (s, e) => blocks.Add(e.CurrentBlock));

            Assert.IsTrue(success);
            var data = await received;
            // 2500 bytes need three 1024-byte blocks, 3072 bytes in all, so the last 572 bytes are
            // padding and must all be 0x1A.
            Assert.AreEqual(3 * 1024, data.Length);
            CollectionAssert.AreEqual(image, data.Take(2500).ToArray());
            Assert.IsTrue(data.Skip(2500).All(b => b == 0x1A));
            // WaitingForHello (no block), block 0 twice for the NAK, then blocks 1 and 2.
            CollectionAssert.AreEqual(new[] { 0, 0, 0, 1, 2 }, blocks);
        }

        [TestMethod]
        public async Task FiveNaksAbort()
        {
            using var device = new SerialMeterCommStreamAsync(new SerialPort(pty.B));
            using var stop = new CancellationTokenSource();
            var received = new XModemReceiver(device) { Naks = 5 }.Receive(stop.Token);
            using var stream = new SerialMeterCommStreamAsync(new SerialPort(pty.A));

            var (success, exc) = await new XModemTransfer().Send(stream, new byte[3000], CancellationToken.None);

            Assert.IsFalse(success);
            Assert.IsInstanceOfType(exc, typeof(InvalidOperationException));
            stop.Cancel();
            // Cancels the receiver, which the failed sender left waiting, and waits through
            // WhenAny, which completes without rethrowing whatever the cancelled task ends with.
            await Task.WhenAny(received);
        }

        [TestMethod]
        public async Task NoHelloTimesOut()
        {
            using var stream = new SerialMeterCommStreamAsync(new SerialPort(pty.A));
            // Nothing runs on end B, so no hello ever comes; the shortened wait makes the timeout
            // arrive after 300 ms.
            var transfer = new XModemTransfer { WaitForHelloTimeout = TimeSpan.FromMilliseconds(300) };

            var (success, exc) = await transfer.Send(stream, new byte[10], CancellationToken.None);

            Assert.IsFalse(success);
            Assert.IsInstanceOfType(exc, typeof(TimeoutException));
        }
    }
}
