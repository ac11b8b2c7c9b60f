using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using DRATEVEX.LMN.BaseMeter.Managing;
using DRATEVEX.Metering.Base;
using DRATEVEX.Metering.LMN.BaseMeter;
using DRATEVEX.Metering.LMN.BaseMeter.Utils;
using DRATEVEX.Metering.LMN.HDLC;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Stubs;
using DRATEVEX.Test;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRATEVEX.LMN.Test
{
    /// <summary>
    /// The base meter library against the meter stand-in, over a socat pty pair.
    /// </summary>
    [TestClass]
    public class BaseMeterDeviceTest
    {
        /// <summary>
        /// Static because class initialize and cleanup are static; every test reuses this device,
        /// so each must leave it closed.
        /// </summary>
        private static PtyPair pty;
        private static BaseMeterDevice device;
        private static Stream meterStream;

        [ClassInitialize]
        public static void Start(TestContext context)
        {
            pty = new PtyPair("lmn");
            var meter = new LmnMeter(Path.Combine(AppContext.BaseDirectory, "lmn-meter.txt"));
            // Both ends run at 921600 baud so the two serial streams agree.
            meterStream = new SerialMeterCommStreamAsync(new SerialPort(pty.B, 921600));
            new Thread(() =>
            {
                // Catching here keeps an exception from Serve inside this thread; left unhandled
                // on a thread, it would end the whole test process.
                try { meter.Serve(meterStream); } catch (Exception) { }
            }) { IsBackground = true }.Start();
            device = new BaseMeterDevice(new SerialMeterCommStreamAsync(new SerialPort(pty.A, 921600)));
        }

        [ClassCleanup]
        public static void Stop()
        {
            // The null checks let cleanup run even if Start stopped part way.
            device?.Dispose();
            pty?.Dispose();
            meterStream?.Dispose();
        }

        [TestMethod]
        public void OpenReadAllClose()
        {
            device.Open();
            var info = device.ReadInfo();
            device.Close();

            // ReadInfo gives one row for each register in RegisterTable.All.
            Assert.AreEqual(RegisterTable.All.Length, info.Registers.Count);
            Assert.AreSame(device, info.Device);
            Assert.AreEqual(7424ul, info.StatusWord.Value);
            Assert.AreEqual(false, info.TariffSet.Value);
            Assert.AreEqual(1ul, info.TariffConfiguration.Value);
            Assert.AreEqual(DeviceClass.Ehz, info.DeviceClass);
            CollectionAssert.AreEqual(Convert.FromHexString("0A01445A470000BC614E"), (byte[])info[RegisterIds.DeviceId].Value);
            // The stand-in has no gateway certificate.
            Assert.AreEqual(ResultCode.GetParamError, info[RegisterIds.SmartMeterGatewayCertificate].Value);
        }

        [TestMethod]
        public void WriteOwnAndOtherRegister()
        {
            device.Open();
            var info = device.ReadInfo();
            var changes = new List<string>();

            var impulseConstant = info[RegisterIds.ImpulseConstant];
            impulseConstant.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            // Writing 5 must succeed, update Value and raise a Value change through the handler
            // above.
            Assert.AreEqual(ResultCode.Ok, impulseConstant.WriteValue(5ul));
            Assert.AreEqual(5ul, impulseConstant.Value);
            CollectionAssert.Contains(changes, nameof(RegisterValue.Value));

            // The hardware version row writes the vendor register and reads its own again.
            var hardwareVersion = info[RegisterIds.HardwareVersion];
            // Cleared so that only the hardware version row's notifications are checked below.
            changes.Clear();
            hardwareVersion.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            var version = Encoding.ASCII.GetBytes("2.00");
            // The second argument sends the write to the vendor register; reading that register
            // directly must return the written ASCII bytes.
            Assert.AreEqual(ResultCode.Ok, hardwareVersion.WriteValue(version, VendorSpecificRegisterIds.HardwareVersion));
            CollectionAssert.AreEqual(version, (byte[])device.Read(VendorSpecificRegisterIds.HardwareVersion));
            CollectionAssert.Contains(changes, nameof(RegisterValue.Value));
            device.Close();
        }

        [TestMethod]
        public void RefusedReadAndWrite()
        {
            device.Open();
            // A refused read returns the result code in place of a value.
            Assert.AreEqual(ResultCode.AccessDenied, device.Read(RegisterIds.Baudrate));

            var deviceId = new RegisterValue(device, RegisterIds.DeviceId, RegisterCategory.None);
            Assert.AreEqual(ResultCode.AccessDenied, deviceId.WriteValue(new byte[10]));
            // After the refused write, the row still holds the meter's ID, not the ten zero bytes.
            CollectionAssert.AreEqual(Convert.FromHexString("0A01445A470000BC614E"), (byte[])deviceId.Value);
            device.Close();
        }

        [TestMethod]
        public void SymKeyCalculationKnownVector()
        {
            // RFC 4493, example 2: AES-CMAC of one block.
            var key = Convert.FromHexString("2B7E151628AED2A6ABF7158809CF4F3C");
            var z1 = Convert.FromHexString("6BC1BEE22E409F96E93D7E117393172A");
            CollectionAssert.AreEqual(Convert.FromHexString("070A16B46B4D4144F79BDD9DD04A287C"), SymKeyCalculation.Calc(key, z1));
            // The key window calls it before both keys are entered.
            Assert.IsNull(SymKeyCalculation.Calc(null, z1));
        }

        [TestMethod]
        public void ObisListSerializers()
        {
            var ids = new List<ObisId> { "1-0:1.8.0*255", "1-0:16.7.0*255" };
            // Each id becomes six bytes A to F: 1-0:1.8.0*255 gives 01 00 01 08 00 FF, and
            // 1-0:16.7.0*255 gives 01 00 10 07 00 FF, with 16 written as 0x10.
            var data = ObisIdInfoInterfaceListUtils.Serialize(ids);
            CollectionAssert.AreEqual(Convert.FromHexString("0100010800FF0100100700FF"), data);
            // Written by one helper and read back by another, so both must share this layout.
            CollectionAssert.AreEqual(ids, ObisIdListUtils.Deserialize(data));
            // Null input gives an empty list, not null.
            Assert.AreEqual(0, ObisIdInfoListUtils.Deserialize(null).Count);
        }

        [TestMethod]
        public void HdlcReaderRejectsBadFcs()
        {
            var frame = new HdlcFrame(HdlcFrameType.IFrame) { Information = new MemoryStream(new byte[] { 1, 2, 3 }) };
            frame.SourceAddress.Set(BaseMeterDevice.ClientAddress);
            frame.DestinationAddress.Set(BaseMeterDevice.MeterAddressUpper, BaseMeterDevice.MeterAddressLower);
            frame.ControlByte.SendSequence = 3;
            var stream = new MemoryStream();
            // The frame is written to memory and read back, so the fields checked below must
            // survive the round trip.
            new HdlcFrameWriter(stream).Write(frame);
            var data = stream.ToArray();

            var read = new HdlcFrameReader(new MemoryStream(data)).Read();
            Assert.AreEqual(3, read.ControlByte.SendSequence);
            Assert.AreEqual(17, read.DestinationAddress.Lower);
            CollectionAssert.AreEqual(new byte[] { 1, 2, 3 }, ((MemoryStream)read.Information).ToArray());

            // An HDLC frame ends with its closing flag, so the byte before it is the last FCS
            // byte; flipping one bit there must make the reader reject the frame.
            data[data.Length - 2] ^= 0x01;
            // ThrowsExactly also fails if the reader throws a subclass of InvalidDataException.
            Assert.ThrowsExactly<InvalidDataException>(() => new HdlcFrameReader(new MemoryStream(data)).Read());
        }
    }
}
