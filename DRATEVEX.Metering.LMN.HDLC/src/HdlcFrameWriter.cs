using System;
using System.IO;
using DRATEVEX.Pc_Utils.CRC;

namespace DRATEVEX.Metering.LMN.HDLC
{
	/// <summary>
	/// Writes HDLC frames to a stream, each in one write, with HCS and FCS (CRC-16/X-25, low byte
	/// first) and without byte stuffing: the length field delimits the frame.
	/// </summary>
	public class HdlcFrameWriter
	{
		private readonly Stream stream;

		public HdlcFrameWriter(Stream stream)
		{
			this.stream = stream;
		}

		public void Write(HdlcFrame frame)
		{
			var information = new MemoryStream();
			frame.Information?.CopyTo(information);
			var destination = frame.DestinationAddress.ToArray();
			var source = frame.SourceAddress.ToArray();

			// Format, addresses and control; the length adds the HCS and, with information, its FCS.
			int headerLength = 2 + destination.Length + source.Length + 1;
			int length = headerLength + 2 + (information.Length > 0 ? (int)information.Length + 2 : 0);
			if (length > HdlcFrame.MaxLength)
			{
				throw new InvalidOperationException($"HDLC frame of {length} bytes exceeds {HdlcFrame.MaxLength}");
			}

			var data = new byte[length + 2];
			data[0] = HdlcFrame.Flag;
			data[1] = (byte)(HdlcFrame.FormatType | length >> 8);
			data[2] = (byte)length;
			destination.CopyTo(data, 3);
			source.CopyTo(data, 3 + destination.Length);
			data[headerLength] = frame.ControlByte.Value;
			PutCheckSequence(data, headerLength + 1);
			if (information.Length > 0)
			{
				information.ToArray().CopyTo(data, headerLength + 3);
				PutCheckSequence(data, length - 1);
			}

			data[length + 1] = HdlcFrame.Flag;
			stream.Write(data, 0, data.Length);
		}

		/// <summary>
		/// Puts the CRC-16/X-25 of the bytes from after the opening flag up to index at, low byte first.
		/// </summary>
		private static void PutCheckSequence(byte[] data, int at)
		{
			ushort fcs = Crc16X25.Compute(data, 1, at - 1);
			data[at] = (byte)fcs;
			data[at + 1] = (byte)(fcs >> 8);
		}
	}
}
