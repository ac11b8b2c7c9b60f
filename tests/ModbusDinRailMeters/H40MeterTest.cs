/*
 * Runs H40Meter and the DVH4013 driver against H40MeterStandIn, which answers on one end of a pty
 * pair while the code under test talks on the other. Start builds the pair, starts the serving
 * loop without awaiting it and creates one meter that every test shares. Stop cancels the loop and
 * then releases the stream and the pair. Register contents live in H40MeterStandIn for the whole
 * class, so a value one test writes, such as the load profile layout at 0x0C03 or the transformer
 * ratio, is still there in the next; tests that depend on such a value write it first.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DRATEVEX.Common.Units;
using DRATEVEX.Metering.Base;
using DRATEVEX.Metering.Base.Driver;
using DRATEVEX.Metering.Modbus.Device;
using DRATEVEX.ModbusDinRailMeters.Driver.Dvh4013;
using DRATEVEX.ModbusDinRailMeters.Utils;
using DRATEVEX.Stubs;
using DRATEVEX.Test;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRATEVEX.ModbusDinRailMeters.Test
{
    /// <summary>
    /// H40Meter and the DVH4013 driver against the meter stand-in over a socat pty pair.
    /// </summary>
    [TestClass]
    public class H40MeterTest
    {
        /// <summary>
        /// SlaveIdFromIdent checks that SlaveId.Create derives this address from Ident, so the
        /// driver opened with Ident reaches the same slave as meter.
        /// </summary>
        private const byte Slave = 11;
        private const string Ident = "1DVH0A";

        private static PtyPair pty;
        private static CancellationTokenSource serving;
        private static SerialMeterCommStreamAsync stream;
        private static H40Meter meter;

        /// <summary>
        /// Every read of Token starts a new 10000 ms timeout, so each call has its own deadline and
        /// a silent line fails the test instead of hanging it.
        /// </summary>
        private static CancellationToken Token => new CancellationTokenSource(10000).Token;

        [ClassInitialize]
        public static void Start(TestContext context)
        {
            pty = new PtyPair("h40");
            serving = new CancellationTokenSource();
            // This call is not awaited; it answers requests on end B until Stop cancels serving.
            _ = new H40MeterStandIn(Slave).Serve(new SerialMeterCommStreamAsync(new SerialPort(pty.B)), serving.Token);
            stream = new SerialMeterCommStreamAsync(new SerialPort(pty.A));
            meter = new H40Meter(stream, Slave);
        }

        [ClassCleanup]
        public static void Stop()
        {
            // The serving loop is cancelled first, and the client stream and the pair are released
            // after it.
            serving.Cancel();
            stream.Dispose();
            pty.Dispose();
        }

        [TestMethod]
        public async Task Registers()
        {
            ResultValue voltage = await meter.ReadRegister(DataRegisters.VoltageL1, Token);
            Assert.AreEqual(230.12m, voltage.Value);
            Assert.AreEqual(Unit.Volt, voltage.Unit);

            await meter.WriteRegisters(0x0C02, new ushort[] { 0xBEEF }, Token);
            // One word is written at 0x0C02 and three are read from 0x0C00, so the neighbouring
            // words stay unchanged; 15 and 4 are the values that ReadLoadProfileIntervall and
            // ReadLoadProfileNumberOfFiles return in LoadProfile.
            CollectionAssert.AreEqual(new ushort[] { 15, 4, 0xBEEF }, await meter.ReadRegister(0x0C00, 3, Token));
        }

        [TestMethod]
        public async Task Clock()
        {
            var time = new DateTime(2030, 5, 17, 8, 30, 15);
            await meter.WriteClock(time, Token);
            DateTime clock = await meter.ReadClock(Token);
            // The clock keeps running between write and read, so a reading up to three seconds
            // later is accepted.
            Assert.IsTrue(clock >= time && clock < time.AddSeconds(3), clock.ToString());
            // The second index is compared with the clock taken as UTC in Unix seconds, within two
            // seconds.
            Assert.AreEqual(new DateTimeOffset(clock, TimeSpan.Zero).ToUnixTimeSeconds(), await meter.ReadSecondIndex(Token), 2);
        }

        [TestMethod]
        public async Task MeterId()
        {
            Assert.AreEqual("12345678", await meter.ReadMeterId(Token));
        }

        [TestMethod]
        public async Task DeviceIdentification()
        {
            DeviceIdentification identification = await meter.ReadDeviceIdentification(Token);
            Assert.AreEqual("DRATEVEX DVH4013 (1.02)", identification.ToString());
        }

        [TestMethod]
        public async Task LoadProfile()
        {
            // Seven slot words are written from 0x0C03, and 0xFFFF marks an unused slot. As the
            // expected arrays show, the configuration lists TimeStamp first and then the used
            // slots in order, so Take(4) covers all three here.
            await meter.WriteRegisters(0x0C03, new ushort[] { 0x4000, 0x4100, 0x0004, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF }, Token);
            Assert.AreEqual((ushort)15, await meter.ReadLoadProfileIntervall(Token));
            Assert.AreEqual((ushort)4, await meter.ReadLoadProfileNumberOfFiles(Token));
            CollectionAssert.AreEqual(
                new[] { DataRegisters.TimeStamp, DataRegisters.TotalActiveImportEnergy, DataRegisters.TotalActiveExportEnergy, DataRegisters.VoltageL1 },
                (await meter.ReadLoadProfileConfiguration(Token)).Select(r => r.Register).Take(4).ToArray());

            LoadProfile profile = await meter.ReadLoadProfile(2, Token);
            Assert.AreEqual(15, profile.Intervall);
            Assert.AreEqual(2, profile.Values.Count);
            // Skip(1) drops the timestamp, and the remaining values follow the slot order written
            // above.
            CollectionAssert.AreEqual(new object[] { 1545678m, 12345m, 230.12m }, profile.Values[0].Skip(1).Select(v => v.Value).ToArray());
            // Entry 0 is newer than entry 1 by one interval: 15 × 60 = 900 seconds.
            Assert.AreEqual(900m, (decimal)profile.Values[0][0].Value - (decimal)profile.Values[1][0].Value);
        }

        [TestMethod]
        public async Task CurrentTransformer()
        {
            Tuple<ushort, ushort> before = await meter.ReadCurrentTransformerRatio(Token);
            // Adding 100 to whatever ratio is stored makes the change visible, even though other
            // tests in this class may have changed the ratio before.
            await meter.WriteCurrentTransformerRatio((ushort)(before.Item1 + 100), 5, Token);
            Assert.AreEqual(Tuple.Create((ushort)(before.Item1 + 100), (ushort)5), await meter.ReadCurrentTransformerRatio(Token));

            // Last() is taken as the log entry for the write just made.
            CurrentTransformerLogItem change = (await meter.ReadCurrentTransformerRatioLog(Token, false)).Last();
            Assert.AreEqual(before.Item1 + " / " + before.Item2, change.RatioBefore);
            Assert.AreEqual(before.Item1 + 100 + " / 5", change.RatioAfter);
            // This is the same total as the 1545678 Wh that ReadList gives, divided by 1000.
            Assert.AreEqual(1545.678m, change.TotalImport);
        }

        [TestMethod]
        public void SlaveIdFromIdent()
        {
            Assert.AreEqual(Slave, SlaveId.Create(Ident));
            Assert.AreEqual(0, SlaveId.Create("*"));
        }

        [TestMethod]
        public async Task DriverRunsTheActionsItsInfoOffers()
        {
            IDeviceDriverInfo info = new DratevexDvh4013DriverInfo();
            IDeviceDriver driver = info.CreateInstance(null);
            Assert.AreSame(stream, await driver.Open(stream, new DeviceMasterData { Ident = Ident }, Token));
            Assert.AreEqual("1.02", (await driver.ReadDeviceInfo(null, Token)).FirmwareVersion);

            // Every action the info offers must reach a case below, and an unhandled type fails
            // through default, so adding an action to the info needs a case here.
            foreach (DeviceActionDefinition definition in info.Actions)
            {
                var action = new DeviceAction(definition);
                switch (action.Type)
                {
                    case DeviceActionType.ReadList:
                        BillingList list = await driver.ReadList(action, Token);
                        Assert.AreEqual(10, list.Values.Count);
                        BillingValue total = list.Values.Single(v => v.RegisterId == "1-0:1.8.0*255");
                        Assert.AreEqual(1545678m, total.Value);
                        Assert.AreEqual(Unit.WattHour, total.Unit);
                        break;
                    case DeviceActionType.ReadDateTime:
                        Assert.IsNotNull((await driver.ReadDateTime(action, Token)).DeviceTime);
                        break;
                    case DeviceActionType.WriteDateTime:
                        // On a host two hours ahead of UTC, set and read back: the meter keeps UTC, as the
                        // system time it is compared with.
                        string zone = Environment.GetEnvironmentVariable("TZ");
                        Environment.SetEnvironmentVariable("TZ", "Etc/GMT-2");
                        // TimeZoneInfo caches the local zone, so the cache is cleared for the new
                        // TZ to take effect, and cleared again after TZ is restored.
                        TimeZoneInfo.ClearCachedData();
                        try
                        {
                            await driver.WriteDateTime(action, Token);
                            ReadDateTimeResult read = await driver.ReadDateTime(action, Token);
                            // Device time and system time must agree within three seconds.
                            Assert.AreEqual(0, (read.DeviceTime.Time - read.SystemTime).TotalSeconds, 3);
                        }
                        finally
                        {
                            // TZ is restored in finally so later tests run in the host's own zone;
                            // a null value removes a TZ that was unset before.
                            Environment.SetEnvironmentVariable("TZ", zone);
                            TimeZoneInfo.ClearCachedData();
                        }
                        break;
                    default:
                        Assert.Fail("Action not run: " + action.Type);
                        break;
                }
            }

            await driver.Close(Token);
        }

        [TestMethod]
        public async Task SignedUnsignedAndScaling()
        {
            // -12345 in two registers, scaler 1: -1234.5 W.
            await meter.WriteRegisters(0x0002, new ushort[] { 0xFFFF, 0xCFC7 }, Token);
            // The high word comes first: 0xFFFF and 0xCFC7 form 0xFFFFCFC7, the two's complement
            // of 12345.
            Assert.AreEqual(-1234.5m, (await meter.ReadRegister(DataRegisters.TotalActiveExportPower, Token)).Value);

            // The status word is one unsigned register.
            await meter.WriteRegisters(0x0413, new ushort[] { 0x8300 }, Token);
            // An unsigned register comes back as a ulong with its raw value.
            Assert.AreEqual(0x8300UL, (await meter.ReadRegister(DataRegisters.StatusRegister, Token)).Value);
        }

        [TestMethod]
        public async Task ExceptionAnswer()
        {
            // 0x7000 lies outside what H40MeterStandIn serves, so it answers with a Modbus
            // exception; code 2 is illegal data address.
            SlaveException error = await Assert.ThrowsExactlyAsync<SlaveException>(() => meter.ReadRegister(0x7000, 2, Token));
            Assert.AreEqual(2, error.SlaveExceptionCode);
            // The exception answer must not leave the line out of step, so the next request still
            // gets its own answer.
            Assert.AreEqual("12345678", await meter.ReadMeterId(Token));
        }

        [TestMethod]
        public async Task BadCrc()
        {
            // This pair is separate, so the corrupted answer cannot disturb the shared
            // H40MeterStandIn and meter.
            var pair = new PtyPair("h40crc");
            try
            {
                using var line = new SerialMeterCommStreamAsync(new SerialPort(pair.B));
                using var client = new SerialMeterCommStreamAsync(new SerialPort(pair.A));
                // The stand-in's answer, one bit flipped on the way.
                Task noisyLine = Task.Run(async () =>
                {
                    // A Modbus RTU read request is eight bytes: address, function, start, count
                    // and a two-byte CRC.
                    byte[] request = new byte[8];
                    await line.ReadExactlyAsync(request, Token);
                    byte[] answer = new H40MeterStandIn(Slave).Answer(request);
                    // One flipped bit in the answer leaves the CRC unmatched, and H40Meter must
                    // report that as IOException.
                    answer[4] ^= 0x01;
                    await line.WriteAsync(answer, 0, answer.Length, Token);
                });

                await Assert.ThrowsExactlyAsync<IOException>(() => new H40Meter(client, Slave).ReadMeterId(Token));
                await noisyLine;
            }
            finally
            {
                pair.Dispose();
            }
        }

        [TestMethod]
        public async Task NoneSlotInLoadProfile()
        {
            // An unused slot between two used ones is skipped rather than returned as an empty
            // value.
            await meter.WriteRegisters(0x0C03, new ushort[] { 0x4000, 0xFFFF, 0x4100, 0xFFFF, 0xFFFF, 0xFFFF, 0xFFFF }, Token);
            ResultValue[] values = (await meter.ReadLoadProfile(1, Token)).Values[0].ToArray();
            CollectionAssert.AreEqual(
                new[] { DataRegisters.TimeStamp, DataRegisters.TotalActiveImportEnergy, DataRegisters.TotalActiveExportEnergy },
                values.Select(v => v.Register).ToArray());
            Assert.AreEqual(12345m, values[2].Value);
        }
    }
}
