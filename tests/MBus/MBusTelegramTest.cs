/*
 * Checks M-Bus frame parsing, frame building and secondary-address search, and the mapping of
 * parsed data blocks to OBIS ids, all from fixed hex frames. Hex turns each frame constant into
 * bytes. MBusTelegram.SetData parses a whole buffer and returns false on a bad checksum. Block
 * parses a single data record from offset 0, so one DIF/VIF combination can be tried without a
 * frame around it. ObisOmsMapping reads either a parsed telegram or one such block, and no test
 * shares state with another.
 */
using System;
using System.Collections.Generic;
using DRATEVEX.Common.Units;
using DRATEVEX.Metering.MBus;
using DRATEVEX.Metering.MBus.Devices.Relay.PadPuls;
using DRATEVEX.Metering.Obis;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRATEVEX.MBus.Test
{
    [TestClass]
    public class MBusTelegramTest
    {
        // OMS Vol. 2 Annex N.2.2: wired M-Bus gas meter, no encryption.
        private const string AnnexN22 = "6820206808FD7278563412931533032A0000000C1427048502046D32371F1502FD1700008916";

        // libmbus test frame REL-Relay-Padpuls2.hex: a PadPuls RSP_UD ending in manufacturer data (DIF 0F).
        private const string PadPuls2 = "682F2F6808167201632111AC484103B1000000" +
            "0C1481608702046DA115E917426CDF1C4C148273590242EC7EFF1C" + "0FC001010C" + "BD16";

        /// <summary>
        /// Convert.FromHexString throws FormatException on an odd length or a non-hex character, so
        /// every frame constant must be complete, even-length hex; PadPuls2 is joined from its
        /// pieces before conversion.
        /// </summary>
        private static byte[] Hex(string hex) => Convert.FromHexString(hex);

        [TestMethod]
        public void ParseLongFrame()
        {
            var telegram = new MBusTelegram();
            Assert.IsTrue(telegram.SetData(Hex(AnnexN22)));

            Assert.AreEqual(TelegramFormat.LongFrame, telegram.Format);
            // The expected ident is written in decimal because the M-Bus ident field is BCD, sent
            // least significant byte first.
            Assert.AreEqual(12345678u, telegram.IdentNumber);
            Assert.AreEqual("ELS", telegram.Manufacturer);
            Assert.AreEqual(51, telegram.Version);
            Assert.AreEqual(MBusMedium.Gas, telegram.DeviceType);
            Assert.AreEqual(0xFD, telegram.Address);
            Assert.AreEqual(TelegramDirection.SlaveToMaster, telegram.Direction);
            Assert.IsFalse(telegram.CrcError);
            Assert.IsFalse(telegram.MoreRecordsInNextTelegram);
            // There is one block per data record, kept in frame order, and the indexes below rely
            // on that order.
            Assert.AreEqual(3, telegram.VariableDataBlocks.Count);
            Assert.AreEqual(2850427L, telegram.VariableDataBlocks[0].GetDataAsLong());
            Assert.AreEqual(new DateTime(2008, 5, 31, 23, 50, 0), telegram.VariableDataBlocks[1].GetDataAsDateTime());
            CollectionAssert.AreEqual(new byte[] { 0, 0 }, telegram.VariableDataBlocks[2].GetDataAsBytes());

            var badChecksum = Hex(AnnexN22);
            // The last byte of a long frame is the 0x16 stop byte, so [^2] is the checksum;
            // flipping its lowest bit makes it differ from the byte sum modulo 256.
            badChecksum[^2] ^= 1;
            Assert.IsFalse(new MBusTelegram().SetData(badChecksum));
        }

        [TestMethod]
        public void SetDataTakesEachFrameAsItIs()
        {
            // A telegram that saw a bad checksum parses the next good frame in full.
            var telegram = new MBusTelegram();
            var badChecksum = Hex(AnnexN22);
            badChecksum[^2] ^= 1;
            Assert.IsFalse(telegram.SetData(badChecksum));
            // The same object is reused: the earlier failure must leave nothing behind, and the
            // good frame must clear CrcError again.
            Assert.IsTrue(telegram.SetData(Hex(AnnexN22)));
            Assert.IsFalse(telegram.CrcError);
            Assert.AreEqual(3, telegram.VariableDataBlocks.Count);

            // Two long frames in one buffer: the second frame's header is read from the second frame.
            Assert.IsTrue(telegram.SetData(Hex(AnnexN22 + PadPuls2)));
            // This is the ident that PadPulsParameters reads from PadPuls2 alone, so the header of
            // the first frame was not kept.
            Assert.AreEqual(11216301u, telegram.IdentNumber);
            Assert.AreEqual(8, telegram.VariableDataBlocks.Count);
        }

        [TestMethod]
        public void SerializeShortFrame()
        {
            var output = new List<byte>();
            // A short frame is 0x10, control, address, checksum, 0x16, where the checksum is
            // control plus address modulo 256: 0x5B + 0x01 = 0x5C.
            var telegram = new MBusTelegram(0x5B, 0x01);
            telegram.Serialize(output);
            CollectionAssert.AreEqual(Hex("105B015C16"), output);

            // Short frames keep their bytes, so address and direction can be read.
            Assert.AreEqual(0x01, telegram.Address);
            // Control byte 0x5B has bit 0x40 set, which in M-Bus marks a frame sent by the master.
            Assert.AreEqual(TelegramDirection.MasterToSlave, telegram.Direction);
            var parsed = new MBusTelegram();
            Assert.IsTrue(parsed.SetData(output));
            Assert.AreEqual(TelegramFormat.ShortFrame, parsed.Format);
            Assert.AreEqual(0x01, parsed.Address);
        }

        [TestMethod]
        public void RequestTelegrams()
        {
            // The byte before the stop byte is the low byte of the sum from the control field to
            // the last data byte; the ident 12345678 goes out as BCD.
            CollectionAssert.AreEqual(Hex("680B0B6873FD5278563412FFFFFFFFD216"), MBusTelegramFactory.SlaveSelectionTelegram(12345678));
            // With true, the number goes out as its raw little-endian bytes, so 0x01FFFFFF appears
            // as FF FF FF 01 and keeps its F nibbles.
            CollectionAssert.AreEqual(Hex("680B0B6873FD52FFFFFF01FFFFFFFFBC16"), MBusTelegramFactory.SlaveSelectionTelegram(0x01FFFFFF, true));
            // The two forms differ only in bit 0x20 of the control byte, 0x7B against 0x5B, and so
            // in the checksum: 0x7B + 0x05 = 0x80, while 0x5B + 0x05 = 0x60.
            CollectionAssert.AreEqual(Hex("107B058016"), MBusTelegramFactory.RequestClass2Data(5));
            CollectionAssert.AreEqual(Hex("105B056016"), MBusTelegramFactory.RequestClass2Data(5, false));
            // The checksum wraps: 0x40 + 0xFF = 0x13F, which keeps 0x3F.
            CollectionAssert.AreEqual(Hex("1040FF3F16"), MBusTelegramFactory.SlaveDeselectionTelegram());
            // Long-frame checksum: 0x53 + 0x01 + 0x51 + 0x01 + 0x7A + 0x05 = 0x125, whose low byte
            // is 0x25.
            CollectionAssert.AreEqual(Hex("68060668530151017A052516"), MBusTelegramFactory.ChangePrimaryAddressTelegram(1, 5));
        }

        [TestMethod]
        public void SecondaryAddressSearch()
        {
            var search = new SlaveSearchAddresses();
            // The search starts with only the first digit fixed at 0 and every other digit a
            // wildcard F.
            Assert.AreEqual(0x0FFFFFFFu, search.Address);
            // A collision means several slaves matched the mask, so the search narrows by fixing
            // the next digit at 0.
            Assert.IsTrue(search.OnCollision());
            Assert.AreEqual(0x00FFFFFFu, search.Address);
            Assert.IsTrue(search.MoveNext());
            Assert.AreEqual(0x01FFFFFFu, search.Address);
        }

        [TestMethod]
        public void SearchCarriesIntoHigherDigits()
        {
            var search = new SlaveSearchAddresses();
            search.OnCollision();
            // Nine steps take the second digit from 0 to 9, giving the prefix 09.
            for (int i = 0; i < 9; i++)
            {
                search.MoveNext();
            }

            search.OnCollision();
            // The second collision fixes a third digit at 0, so the prefix is 090.
            Assert.AreEqual(0x090FFFFFu, search.Address);
            // These nine steps bring the prefix to 099.
            for (int i = 0; i < 9; i++)
            {
                search.MoveNext();
            }

            // 099 + 1 carries twice: 1FFFFFFF, not 0AFFFFFF.
            Assert.IsTrue(search.MoveNext());
            // Each digit that passes 9 turns back into a wildcard F, and the digit above it counts
            // up.
            Assert.AreEqual(0x1FFFFFFFu, search.Address);
        }

        [TestMethod]
        public void ObisValuesWithUnits()
        {
            var telegram = new MBusTelegram();
            telegram.SetData(Hex(AnnexN22));
            var values = new List<(ObisId Id, object Value, Unit Unit, int Scaler)>();
            // The callback runs once per block in block order, including blocks that have no OBIS
            // row.
            ObisOmsMapping.Convert(telegram, (block, id, value, unit, scaler) => values.Add((id, value, unit, scaler)));

            Assert.AreEqual(3, values.Count);
            Assert.AreEqual(new ObisId("7-0:3.1.0*255"), values[0].Id);
            Assert.AreEqual(2850427L, values[0].Value);
            Assert.AreEqual(Unit.Volume, values[0].Unit);
            // The value stays the raw integer and the scaler carries the power of ten: 2850427 ×
            // 10^-2 in the Volume unit.
            Assert.AreEqual(-2, values[0].Scaler);
            Assert.AreEqual(new ObisId("7-0:0.9.1*255"), values[1].Id);
            Assert.AreEqual(new DateTime(2008, 5, 31, 23, 50, 0), values[1].Value);
            // The last record is still reported, with an invalid id, instead of being dropped.
            Assert.IsFalse(values[2].Id.Valid);
        }

        [TestMethod]
        public void FlowAndDurationVifsMapToTheirRows()
        {
            var flow = Block("0B3B123456");
            // The same flow block maps to a different OBIS row depending on the medium passed in,
            // while its scaler stays -3.
            var water = ObisOmsMapping.ConvertValue(MBusMedium.Water, flow);
            Assert.AreEqual(new ObisId("8-0:2.0.0*255"), water.Id);
            Assert.AreEqual(-3, water.Scaler);
            var heat = ObisOmsMapping.ConvertValue(MBusMedium.Heat, flow);
            Assert.AreEqual(new ObisId("6-0:9.0.0*255"), heat.Id);
            Assert.AreEqual(Unit.VolumeRate, heat.Unit);
            Assert.AreEqual(-3, heat.Scaler);

            var duration = ObisOmsMapping.ConvertValue(MBusMedium.Heat, Block("017405"));
            Assert.AreEqual(new ObisId(0x83_83_01_FFUL), duration.Id);
        }

        [TestMethod]
        public void DifeUnitBits()
        {
            // Each DIFE adds one unit bit, 0x40, at the position of that extension. In 8C 40 that
            // gives unit 1. In 8C 80 40 the first DIFE only extends and the second sets bit 1,
            // giving 2.
            Assert.AreEqual(1u, Block("8C401481608702").DataInfoField.DeviceUnit);
            Assert.AreEqual(2u, Block("8C80401481608702").DataInfoField.DeviceUnit);
        }

        [TestMethod]
        public void InvalidTypeFDate()
        {
            var block = Block("046DFFFFFFFF");
            Assert.AreEqual(0xFFFFFFFFL, block.GetDataAsLong());
            // All ones in a type F date field yields null, though the raw bits can still be read
            // as a number.
            Assert.IsNull(block.GetDataAsDateTime());
        }

        [TestMethod]
        public void VariableLengthNumbers()
        {
            // DIF 0D takes its length from the first data byte: 0xC3 is three bytes of positive
            // BCD, 0xD3 the same as negative BCD, and 0xE3 three bytes of plain binary, here
            // 0x123456.
            Assert.AreEqual(123456L, Block("0D13C3563412").GetDataAsLong());
            Assert.AreEqual(-123456L, Block("0D13D3563412").GetDataAsLong());
            Assert.AreEqual(0x123456L, Block("0D13E3563412").GetDataAsLong());
        }

        [TestMethod]
        public void PadPulsParameters()
        {
            var parameters = PadPulsParameterRecord.Parse(Hex(PadPuls2));
            Assert.AreEqual(11216301, parameters.Address);
            Assert.AreEqual(MBusMedium.Gas, parameters.Medium);
            Assert.AreEqual(PadPulsVif.Liter10, parameters.Vif);
            Assert.AreEqual(2876081L, parameters.CurrentCounter);
            Assert.IsTrue(parameters.LongSampling);
            Assert.AreEqual(1, parameters.NumeratorOfPulseIncrement);
            Assert.AreEqual(PadPulsPortStatus.Port3 | PadPulsPortStatus.Port4, parameters.PortStatus);

            // The write telegram is built from the same values parsed above, so parsing and
            // building must agree on each field.
            var telegram = PadPulsParameterTelegramFactory.UpdateCounterAndAddress(
                2876081, PadPulsVif.Liter10, 1, 1, true, 11216301, 0xFE, 1, MBusMedium.Gas);
            CollectionAssert.AreEqual(Hex("681D1D6853FD51017F01017AFE077901632111FFFFFF030C14816087020F4001018C16"), telegram);
        }

        private static VariableDataBlock Block(string hex)
        {
            var block = new VariableDataBlock();
            block.Parse(Hex(hex), 0);
            return block;
        }
    }
}
