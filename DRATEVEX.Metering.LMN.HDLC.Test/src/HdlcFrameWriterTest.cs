/*
 * Checks that HdlcFrameWriter writes exact byte sequences for SNRM and UA frames to the stream it
 * wraps, and that a 2046-byte information field makes Write throw.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRATEVEX.Metering.LMN.HDLC.Test
{
	[TestClass]
	public class HdlcFrameWriterTest
	{
		[TestMethod]
		public void WriteTest()
		{
			//Test writing regular SNRM-Frame
			var s = new MemoryStream();
			var target = new HdlcFrameWriter(s);
			var frame = new HdlcFrame(HdlcFrameType.SNrm);
			frame.SourceAddress.Set(16);
			frame.DestinationAddress.Set(16, 17);
			frame.ControlByte.PollFinal = true;
			target.Write(frame);

			// The length byte 8 counts every byte between the flags: 160, 8, three address bytes,
			// control and two check bytes. Addresses 16,17 and 16 appear as 32,35 and 33: each
			// value is shifted left, and the last address byte has its low bit set.
			var expectedData = new byte[]{126, 160, 8, 32, 35, 33, 147, 152, 210, 126};
			Assert.IsTrue(s.ToArray().SequenceEqual(expectedData));

			//Test a UA-Frame with parameters
			frame = new HdlcFrame(HdlcFrameType.UA);
			frame.DestinationAddress.Set(16);
			frame.SourceAddress.Set(16, 17);
			frame.ControlByte.PollFinal = true;
			frame.Information = new MemoryStream(new byte[] {129, 128, 18, 05, 01, 126, 06, 01, 126, 07, 04, 00, 00, 00, 01, 08, 04, 00, 00, 00, 01});
			// Truncating the shared stream leaves only the second frame's bytes for the
			// comparison.
			s.SetLength(0);
			target.Write(frame);

			var expectedData2 = new byte[]
			{
				0x7E, 0xA0, 31, //Header: Flag(0x7E), Format Type + FrameLength(31)
				33, //DestinationAddress=16
				32, 35, //SourceAddress=16,17
				115, //Control: UA with Poll/Final
				101, 113, //Header Check Sequence
				129, //Format Identifier
				128, 18, 05, 01, 126, 06, 01, 126, 07, 04, 00, 00, 00, 01, 08, 04, 00, 00, 00, 01, //Parameter Group
				95, 117, 126//plus 2 bytes checksum and 1 Trailing Flag
			};


			Assert.IsTrue(s.ToArray().SequenceEqual(expectedData2));
		}

		[TestMethod]
		public void WriteTestMoreDataThanMaxFrameSize()
		{
			var s = new MemoryStream();
			var target = new HdlcFrameWriter(s);
			var frame = new HdlcFrame(HdlcFrameType.IFrame);
			frame.SourceAddress.Set(16);
			frame.DestinationAddress.Set(16, 17);
			frame.ControlByte.PollFinal = true;
			frame.Information = new MemoryStream(new byte[2046]);
			try
			{
				target.Write(frame);
			}
			catch (Exception)
			{

				// Any exception counts as a pass; Assert.Fail runs only if Write completes.
				return;
			}
			Assert.Fail();
		}
	}
}
