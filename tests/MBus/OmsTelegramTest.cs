using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DRATEVEX.Metering.MBus;
using DRATEVEX.Metering.MBus.OMS;
using DRATEVEX.Metering.MBus.Utils;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRATEVEX.MBus.Test
{
    [TestClass]
    public class OmsTelegramTest
    {
        // OMS Vol. 2 Annex N.2.1: gas meter, security profile A (mode 5), frame format A with CRCs.
        private const string AnnexN21 = "2E44931578563412330333637A2A0020255923C95AAA26D1B2E7493BC2AD013EC4A6F6" +
            "D3529B520EDFF0EA6DEFC955B29D6D69EBF3EC8A";
        private const string AnnexN21Key = "0102030405060708090A0B0C0D0E0F11";

        // The same meter with security profile B (mode 7, AFL with CMAC), directly and behind a radio adapter
        // (long TPL header), as in the ioBroker.wmbus tests.
        private const string Mode7 = "434493157856341233037AC98C2075900F002C25B30A000021924D4FBA372FB66E017A7500" +
            "2007109058475F4BC9D1281DF878B80A1B0F98B629024AAC7279429398BFC549233C0140829B93BAA1";
        private const string Mode7RadioAdapter = "53082448443322110337D0468E80753A63665544330A31900F002C25E00AB30A0000" +
            "AF5D74DF73A600D972785634C027129315330375002007109058475F4BC955CF1DF878B80A1B0F98B629024AAC7279429398" +
            "BFC549233C0140829B93BAA1";
        private const string Mode7Key = "000102030405060708090A0B0C0D0E0F";

        // OMS Vol. 2 Annex N.5.3: heat cost allocator behind a radio adapter, partly encrypted (mode 5), no CRCs.
        private const string AnnexN53 = "4493444433221155378C00757288776655934455080004100500DFE2A782146D1513581C" +
            "D2F83F39040CFD1078563412";

        private static byte[] Hex(string hex) => Convert.FromHexString(hex);

        /// <summary>
        /// Checks and removes the link layer CRCs of a format A frame (10 bytes, then 16-byte blocks) and the L field.
        /// </summary>
        private static byte[] FromFormatA(string hex)
        {
            var frame = Hex(hex);
            var data = new List<byte>();
            for (int pos = 0, size = 10; pos < frame.Length; pos += size + 2, size = 16)
            {
                var block = frame.Skip(pos).Take(Math.Min(size, frame.Length - pos - 2)).ToArray();
                Assert.AreEqual(frame[pos + block.Length] << 8 | frame[pos + block.Length + 1], Crc16.Calc(block, 0x3D65));
                data.AddRange(block);
            }

            return data.Skip(1).ToArray();
        }

        private static OmsTelegram Parse(byte[] data)
        {
            var telegram = new OmsTelegram();
            Assert.IsTrue(telegram.SetData(data));
            return telegram;
        }

        [TestMethod]
        public void ParseUnencryptedTelegram()
        {
            // Frame format B: one CRC over everything before it.
            var frame = Hex("1444AE0C7856341201078C2027780B134365877AC5");
            Assert.AreEqual(0x7AC5, Crc16.Calc(frame.Take(frame.Length - 2), 0x3D65));

            var telegram = Parse(frame[1..^2]);
            Assert.AreEqual("CEN", telegram.Manufacturer);
            Assert.AreEqual(12345678u, telegram.IdentNumber);
            Assert.AreEqual(MBusMedium.Water, telegram.DeviceType);
            Assert.IsFalse(telegram.IsEncrypted);
            Assert.AreEqual(876543L, telegram.VariableDataBlocks.Single().GetDataAsLong());
        }

        [TestMethod]
        public void DecryptMode5()
        {
            var telegram = Parse(FromFormatA(AnnexN21));
            Assert.AreEqual("ELS", telegram.Manufacturer);
            Assert.AreEqual(EncryptionMode.OmsSecurityMode5, telegram.EncryptionMode);
            Assert.AreEqual(0, telegram.VariableDataBlocks.Count);

            Assert.IsTrue(telegram.Decrypt(Hex(AnnexN21Key)));
            Assert.AreEqual(3, telegram.VariableDataBlocks.Count);
            Assert.AreEqual(2850427L, telegram.VariableDataBlocks[0].GetDataAsLong());
            Assert.AreEqual(new DateTime(2008, 5, 31, 23, 50, 0), telegram.VariableDataBlocks[1].GetDataAsDateTime());
        }

        [TestMethod]
        public void DecryptMode7()
        {
            var telegram = Parse(FromFormatA(Mode7));
            Assert.AreEqual(EncryptionMode.OmsSecurityMode7, telegram.EncryptionMode);
            Assert.IsTrue(telegram.Decrypt(Hex(Mode7Key)));
            Assert.AreEqual(2850427L, telegram.VariableDataBlocks[0].GetDataAsLong());
        }

        [TestMethod]
        public void DecryptExtendedLinkLayer()
        {
            // Kamstrup Multical 21 (ELL, AES-CTR) and its key from the wmbusmeters tests: 6.408 m³.
            var telegram = Parse(Hex("442D2C998734761B168D2091D37CAC21E1D68CDAFFCD3DC452BD802913FF7B1706CA9E355D6C2701CC24"));
            Assert.AreEqual(EncryptionMode.En13757, telegram.EncryptionMode);
            Assert.IsTrue(telegram.Decrypt(Hex("28F64A24988064A079AA2C807D6102AE")));
            Assert.AreEqual(6408L, telegram.VariableDataBlocks.First(b => b.ValueInfoField.GetAsUInt() == 0x13).GetDataAsLong());
        }

        [TestMethod]
        public void EllSessionNumber()
        {
            // The ELL II of the Multical 21 telegram: CC, ACC, SN (little-endian), then the encrypted part.
            var ell = new EllHeader();
            ell.Read(0x8D, new MemoryStream(Hex("2091D37CAC21E1D6")));
            Assert.AreEqual(0x21AC7CD3, ell.SessionNumber);
        }

        [TestMethod]
        public void RadioAdapterDecryptsWithMeterIdentity()
        {
            var mode5 = Parse(Hex(AnnexN53));
            Assert.IsTrue(mode5.Decrypt(Hex(Mode7Key)));
            Assert.AreEqual(55667788u, mode5.IdentNumber);
            CollectionAssert.AreEqual(new[] { 1234L, 1278L, 23456L, 12345678L }, mode5.VariableDataBlocks.Select(b => b.GetDataAsLong()).ToArray());
            Assert.AreEqual(new DateTime(2007, 4, 30), mode5.VariableDataBlocks[1].GetDataAsDateTime());

            var mode7 = Parse(FromFormatA(Mode7RadioAdapter));
            Assert.IsTrue(mode7.Decrypt(Hex(Mode7Key)));
            Assert.AreEqual(12345678u, mode7.IdentNumber);
            Assert.AreEqual(2850427L, mode7.VariableDataBlocks[0].GetDataAsLong());
        }

        [TestMethod]
        public void WrongKeyIsRefused()
        {
            var mode5 = Parse(FromFormatA(AnnexN21));
            Assert.IsFalse(mode5.Decrypt(Hex(Mode7Key)));
            Assert.AreEqual(0, mode5.VariableDataBlocks.Count);
            Assert.IsFalse(Parse(FromFormatA(Mode7)).Decrypt(Hex(AnnexN21Key)));
        }

        [TestMethod]
        public void PlainPayloadEdges()
        {
            // ELL with session number but ENC = 0: PayloadCRC, then a plain APL.
            var plainEll = Parse(Hex("44AE0C7856341201078D2027000000011234780B13436587"));
            Assert.IsFalse(plainEll.IsEncrypted);
            Assert.AreEqual(876543L, plainEll.VariableDataBlocks.Single().GetDataAsLong());

            // DIF 0F: manufacturer specific data to the end, not records.
            var manufacturerData = Parse(Hex("44AE0C785634120107780B134365870F0000000000000000000B13436587"));
            Assert.AreEqual(1, manufacturerData.VariableDataBlocks.Count);

            // A TPL header without data.
            Assert.AreEqual(0, Parse(Hex("44AE0C7856341201077A2A000000")).VariableDataBlocks.Count);
        }
    }
}
