/*
 * Drives IptClient against an in-process IptMaster on a free loopback port with three fixed
 * accounts. Helpers create clients and log them in by the plain or the scrambled login, failing
 * the test at once if login does not succeed; every client is logged out before the master is
 * disposed. Effects that reach a client through the master arrive asynchronously, so the tests
 * poll for them with WaitFor instead of asserting at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using DRATEVEX.Metering.Ipt.Client;
using DRATEVEX.Metering.Ipt.Common.Messages;
using DRATEVEX.Stubs;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRATEVEX.Ipt.Test
{
    /// <summary>
    /// IptClient against the IP-T master stand-in, run in-process on a free 127.0.0.1 port.
    /// </summary>
    [TestClass]
    public class IptClientTest
    {
        /// <summary>
        /// Account name to password; the master gets the same map and LogIn looks the password up
        /// here, so both sides agree.
        /// </summary>
        private static readonly Dictionary<string, string> Accounts =
            new Dictionary<string, string> { ["a"] = "pa", ["b"] = "pb", ["c"] = "pc" };

        /// <summary>
        /// Filled by NewClient so Stop can log out every client, including those whose login
        /// failed, before the master goes away.
        /// </summary>
        private readonly List<IptClient> clients = new List<IptClient>();
        private IptMaster master;

        [TestInitialize]
        public void Start()
        {
            // Port 0 lets the master choose a free port, which the tests read back from
            // master.Port; WatchdogKeepsTheLinkUp swaps in a master whose last argument is one
            // second.
            master = new IptMaster(0, Accounts, TimeSpan.Zero);
        }

        [TestCleanup]
        public void Stop()
        {
            clients.ForEach(c => c.Logout());
            master.Dispose();
        }

        private IptClient NewClient()
        {
            var client = new IptClient { RequestTimeout = TimeSpan.FromSeconds(5) };
            clients.Add(client);
            return client;
        }

        private IptClient LogIn(string account, bool scrambled = false)
        {
            var client = NewClient();
            var endPoint = new IPEndPoint(IPAddress.Loopback, master.Port);
            var result = scrambled
                ? client.ScrambledLogin(endPoint, account, Accounts[account])
                : client.Login(endPoint, account, Accounts[account]);
            Assert.AreEqual(LoginResponseTag.Success, result);
            return client;
        }

        /// <summary>
        /// Polls every 20 ms for up to 5 s, then checks the condition once more for the assert, so
        /// a condition that turns true during the last sleep still passes.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
            Assert.IsTrue(condition());
        }

        private static byte[] ReadAll(IptClient client, int count)
        {
            // Waits until at least count bytes are buffered; a single Read must then return
            // exactly that many.
            WaitFor(() => client.Length >= count);
            var data = new byte[count];
            Assert.AreEqual(count, client.Read(data, 0, count));
            return data;
        }

        [TestMethod]
        public void LoginPublicAndScrambled()
        {
            var a = LogIn("a");
            var b = LogIn("b", scrambled: true);

            Assert.IsTrue(a.IsLinked && b.IsLinked);
            Assert.AreEqual("b", b.AccountName);
            // commands after the login travel scrambled
            CollectionAssert.AreEquivalent(new[] { "a", "b" }, b.GetConnectedDevices("").Select(d => d.Account).ToList());
        }

        [TestMethod]
        public void LoginRefused()
        {
            var endPoint = new IPEndPoint(IPAddress.Loopback, master.Port);
            var client = NewClient();
            Assert.AreEqual(LoginResponseTag.WrongPassword, client.Login(endPoint, "a", "wrong"));
            Assert.AreEqual(LoginResponseTag.UnknownAccount, NewClient().ScrambledLogin(endPoint, "x", "pa"));
            Assert.IsFalse(client.IsLinked);
        }

        [TestMethod]
        public void ConnectAndTransferDataBothWays()
        {
            var a = LogIn("a");
            var b = LogIn("b", scrambled: true);
            string requested = null;
            // Accepts every request and records the target it names, which must be a itself.
            a.OnConnectionRequest = (source, sourceSub, target, targetSub) =>
            {
                requested = target;
                return true;
            };

            Assert.AreEqual(ConnectionOpenResponseTag.ConnectedSuccessfully, b.Connect("a"));
            Assert.AreEqual("a", requested);
            // Connect returns once b has its answer, but a learns of the connection
            // asynchronously, so only a is polled.
            WaitFor(() => a.IsConnected);
            Assert.IsTrue(b.IsConnected);

            // 0x1B appears doubled, before 0x00 and 0xFF, and as the last byte; all of it must
            // arrive unchanged and in order.
            var request = new byte[] { 0x1B, 0x1B, 0x01, 0x1B, 0x00, 0xFF, 0x1B };
            b.Write(request, 0, request.Length);
            CollectionAssert.AreEqual(request, ReadAll(a, request.Length));

            // Every third byte is 0x1B (200 of 600) and the rest is i cut to a byte, so i = 256
            // gives 0x00, while 258, divisible by three, gives 0x1B.
            var answer = Enumerable.Range(0, 600).Select(i => (byte)(i % 3 == 0 ? 0x1B : i)).ToArray();
            a.Write(answer, 0, answer.Length);
            CollectionAssert.AreEqual(answer, ReadAll(b, answer.Length));
        }

        [TestMethod]
        public void ConnectRefusedOrUnknownTarget()
        {
            var a = LogIn("a");
            var b = LogIn("b");
            a.OnConnectionRequest = (source, sourceSub, target, targetSub) => false;

            Assert.AreEqual(ConnectionOpenResponseTag.ConnectionRequestRejected, b.Connect("a"));
            // No client is logged in as c in this test, so the master cannot reach it; neither
            // failure changes either client's state.
            Assert.AreEqual(ConnectionOpenResponseTag.TargetUnreachable, b.Connect("c"));
            Assert.AreEqual(IptClient.ClientState.Linked, b.CurrentState);
            Assert.AreEqual(IptClient.ClientState.Linked, a.CurrentState);
        }

        [TestMethod]
        public void DisconnectThenLogout()
        {
            var a = LogIn("a");
            var b = LogIn("b");
            var c = LogIn("c");
            Assert.AreEqual(ConnectionOpenResponseTag.ConnectedSuccessfully, b.Connect("a"));
            WaitFor(() => a.IsConnected);

            // Disconnect leaves b logged in; a returns to Linked only once the master tells it,
            // hence the poll, and c can then connect to a.
            b.Disconnect();
            Assert.AreEqual(IptClient.ClientState.Linked, b.CurrentState);
            WaitFor(() => a.CurrentState == IptClient.ClientState.Linked);
            Assert.AreEqual(ConnectionOpenResponseTag.ConnectedSuccessfully, c.Connect("a"));

            // Closing a ends its link; c falls back to Linked and a drops out of the device list,
            // both observed by polling.
            a.Close();
            Assert.IsFalse(a.IsLinked);
            WaitFor(() => c.CurrentState == IptClient.ClientState.Linked);
            WaitFor(() => b.GetConnectedDevices("").All(d => d.Account != "a"));
        }

        [TestMethod]
        public void PushTargetReceivesPushedData()
        {
            var a = LogIn("a");
            var b = LogIn("b", scrambled: true);
            byte[] received = null;
            var receivedEvent = new ManualResetEvent(false);
            Assert.IsTrue(a.RegisterPushTarget("sink", (target, data) =>
            {
                received = data;
                receivedEvent.Set();
            }));
            // A push target name that is already registered cannot be registered by a second
            // client.
            Assert.IsFalse(LogIn("c").RegisterPushTarget("sink", (target, data) => { }));

            var pushed = Enumerable.Range(0, 3500).Select(i => (byte)(i * 7)).ToArray();
            var results = new List<bool>();
            var done = new ManualResetEvent(false);
            // The callback gets true once the push is delivered; the test waits up to five seconds
            // each for it and for a's handler.
            Assert.IsTrue(b.SendPushData("sink", new MemoryStream(pushed), ok =>
            {
                results.Add(ok);
                done.Set();
            }));

            Assert.IsTrue(done.WaitOne(5000) && receivedEvent.WaitOne(5000));
            Assert.IsTrue(results.Single());
            CollectionAssert.AreEqual(pushed, received);

            // Reset so the next wait sees only the second callback; a push to an unregistered name
            // is still accepted by SendPushData but reports false through the callback.
            done.Reset();
            Assert.IsTrue(b.SendPushData("nowhere", new MemoryStream(pushed), ok =>
            {
                results.Add(ok);
                done.Set();
            }));
            Assert.IsTrue(done.WaitOne(5000));
            Assert.IsFalse(results.Last());
        }

        [TestMethod]
        public void WatchdogKeepsTheLinkUp()
        {
            // Replaces the master made in Start; Stop then disposes this new one.
            master.Dispose();
            master = new IptMaster(0, Accounts, TimeSpan.FromMilliseconds(1000));
            // scrambled: the client's watchdog timer sends while the automatic answers go out
            var a = LogIn("a", scrambled: true);
            a.Ping();

            // the master drops a client that leaves a watchdog request unanswered
            Thread.Sleep(3000);
            // Three seconds cover three of the one-second periods given to the master; a must
            // still be linked and must be listed for a client that logs in afterwards.
            Assert.IsTrue(a.IsLinked);
            Assert.AreEqual(1, LogIn("b").GetConnectedDevices("a").Count);
        }

        [TestMethod]
        public void ConnectedDevicesShowTheAutomaticAnswers()
        {
            var a = NewClient();
            // Set before logging in, so these are the values a gives when the master queries it.
            a.DeviceIdentifier = "GW-0001";
            a.DeviceSoftwareVersion = "2.1";
            Assert.AreEqual(LoginResponseTag.Success, a.Login(new IPEndPoint(IPAddress.Loopback, master.Port), "a", "pa"));
            LogIn("b");
            var c = LogIn("c");

            List<ConnectedDeviceResponse.DeviceInfo> devices = null;
            // The assignment inside the lambda keeps the last fetched list, so the asserts below
            // inspect the list that met the condition.
            WaitFor(() => (devices = c.GetConnectedDevices("")).Count == 3 && devices.All(d => d.ProtocolVersion == 1)
                && devices.Any(d => d.Identifier != "")); // a answers the identifier last
            var gateway = devices.Single(d => d.Account == "a");
            Assert.AreEqual("GW-0001", gateway.Identifier);
            Assert.AreEqual("2.1", gateway.Software);
            // b has no software version: it answered with UnknownCommandResponse
            Assert.AreEqual("", devices.Single(d => d.Account == "b").Software);

            // A non-empty filter narrows the list; here only a remains.
            Assert.AreEqual("a", c.GetConnectedDevices("GW-").Single().Account);
        }
    }
}
