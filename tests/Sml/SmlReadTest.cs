using System;
using System.IO;
using System.Linq;
using DRATEVEX.Common.Units;
using DRATEVEX.Metering.Sml.Exceptions;
using DRATEVEX.Metering.Sml.Messages;
using DRATEVEX.Metering.Sml.Streams;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRATEVEX.Sml.Test
{
    [TestClass]
    public class SmlReadTest
    {
        // Two real meter transport frames (a DZG and an EBZ meter, public test data of the Python SmlLib):
        // Open.Res, GetList.Res, Close.Res each; 4 resp. 3 padding bytes before the end block.
        internal const string TwoFrames =
            "1b1b1b1b0101010176051c414c02620062007263010176010102310b0a01445a47000282c0b07262016505471c2a620263f938" +
            "0076051d414c02620062007263070177010b0a01445a47000282c0b0070100620affff7262016505471c2a747707010060320101" +
            "0172620162006200520004445a470177070100600100ff017262016200620052000b0a01445a47000282c0b00177070100010800" +
            "ff641c01047262016200621e520363344f0177070100020800ff017262016200621e520362000101016393770076051e414c02" +
            "6200620072630201710163e6ba00000000001b1b1b1b1a04dad0" +
            "1B1B1B1B01010101760501188E6162006200726500000101760101070000000000000B000000000000000000000101636877007" +
            "60501188E626200620072650000070177010B000000000000000000000172620165002EC3F47A77078181C78203FF0101010104" +
            "45425A0177070100000009FF010101010B000000000000000000000177070100010800FF6401018001621E52FB690000000A7AC" +
            "1BC170177070100010801FF0101621E52FB690000000A74B1EA770177070100010802FF0101621E52FB6900000000060FD1A001" +
            "77070100020800FF6401018001621E52FB69000000000D19E1C00177070100100700FF0101621B52FE55000089D901770701002" +
            "40700FF0101621B52FE55000020220177070100380700FF0101621B52FE5500000A9201770701004C0700FF0101621B52FE5500" +
            "005F2501010163810200760501188E636200620072650000020171016325FC000000001B1B1B1B1A0356F5";

        private static Message[] ReadAll(Stream source, bool checkHeader = true)
        {
            var f = new SmlFileInputStream(source, checkHeader);
            var messages = new System.Collections.Generic.List<Message>();
            while (!f.EndOfFile)
            {
                var m = new Message();
                m.Read(f);
                messages.Add(m);
            }
            return messages.ToArray();
        }

        [TestMethod]
        public void ReadsBothFramesOfAFile()
        {
            var messages = ReadAll(new MemoryStream(Convert.FromHexString(TwoFrames)));

            CollectionAssert.AreEqual(
                new[] { MessageBodyChoice.OpenResponse, MessageBodyChoice.GetListResponse, MessageBodyChoice.CloseResponse,
                        MessageBodyChoice.OpenResponse, MessageBodyChoice.GetListResponse, MessageBodyChoice.CloseResponse },
                messages.Select(m => m.Type).ToArray());
            Assert.AreEqual("0A01445A47000282C0B0", Convert.ToHexString(messages[0].ServerId));
            Assert.AreEqual(0x05471C2Au, messages[0].OpenResponse.RefTime.Timestamp);
            var list = messages[4].GetListResponse.ValList;
            Assert.AreEqual(10, list.Count);
            Assert.AreEqual("EBZ", System.Text.Encoding.ASCII.GetString((byte[])list[0].Value));
            var energy = list[2];
            Assert.AreEqual("1-0:1.8.0*255", energy.Name.ToString());
            Assert.AreEqual(45009189911UL, energy.Value);
            Assert.AreEqual((sbyte)-5, energy.Scaler);
            Assert.AreEqual((Unit)0x1E, energy.Unit);
            Assert.AreEqual(0x010180UL, energy.Status);
            Assert.AreEqual(0x25FC, messages[5].Crc16);
        }

        [TestMethod]
        public void RewritingRealMessagesGivesTheSameBytesAndCrc()
        {
            var frame = Convert.FromHexString(TwoFrames).AsSpan(8, 232 - 16).ToArray();
            var source = new MemoryStream(frame);
            var written = new MemoryStream();
            for (int i = 0; i < 3; i++)
            {
                var m = new Message();
                m.Read(source);
                m.Write(written);
            }
            // The original ends with four padding bytes.
            CollectionAssert.AreEqual(frame.Take(frame.Length - 4).ToArray(), written.ToArray());
        }

        [TestMethod]
        public void FrameEdges()
        {
            var bytes = Convert.FromHexString(TwoFrames);

            // No end block: the read loop still ends.
            Assert.AreEqual(3, ReadAll(new MemoryStream(bytes.Take(232 - 8).ToArray())).Length);

            // Restarted by the caller: the start block is skipped, not taken for the end of data.
            var f = new SmlFileInputStream(new MemoryStream(bytes), false);
            f.RestartEscapedStream();
            var m = new Message();
            m.Read(f);
            Assert.AreEqual(MessageBodyChoice.OpenResponse, m.Type);

            // Short reads of the source do not corrupt values.
            m = new Message();
            m.Read(new TrickleStream(bytes.Skip(232 + 8).ToArray()));
            Assert.AreEqual("00000000000000000000", Convert.ToHexString(m.OpenResponse.ServerId));

            // An unframed source read one byte at a time: the byte the header check took is not lost.
            Assert.AreEqual(3, ReadAll(new TrickleStream(bytes.Skip(8).Take(232 - 20).ToArray())).Length);
        }

        [TestMethod]
        public void Errors()
        {
            var open = Convert.FromHexString(TwoFrames).AsSpan(8, 50).ToArray();

            // Cut inside the server id.
            Assert.ThrowsExactly<UnexpectedEndOfSmlStream>(() => new Message().Read(new MemoryStream(open.Take(24).ToArray())));

            // Unknown body tag 0x0109.
            var unknown = (byte[])open.Clone();
            unknown[13] = 0x09;
            Assert.ThrowsExactly<SmlException>(() => new Message().Read(new MemoryStream(unknown)));

            // A type-length field longer than the reader supports (transaction id).
            var longType = new byte[] { 0x76, 0x81, 0x80, 0x80, 0x80, 0x80, 0x80, 0x80, 0x80, 0x05 };
            Assert.ThrowsExactly<UnsupportedTypeLength>(() => new Message().Read(new MemoryStream(longType)));

            // A list where the message's six elements belong.
            Assert.ThrowsExactly<UnexpectedSmlType>(() => new Message().Read(new MemoryStream(new byte[] { 0x75 })));
        }

        /// <summary>
        /// Hands out one byte a read, as a serial line may.
        /// </summary>
        private class TrickleStream : MemoryStream
        {
            public TrickleStream(byte[] data) : base(data) { }
            public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 1)); }
        }
    }
}
