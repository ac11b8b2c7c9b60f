using System.IO;
using DRATEVEX.Pc_Utils.CRC;

namespace DRATEVEX.Metering.LMN.HDLC
{
	/// <summary>
	/// Reads HDLC frames as <see cref="HdlcFrameWriter"/> writes them: skips to an opening flag, reads as
	/// many bytes as the length field gives, checks the closing flag, HCS and FCS and decodes the
	/// addresses and the control byte.
	/// </summary>
	public class HdlcFrameReader
	{
		private readonly Stream stream;

		public HdlcFrameReader(Stream stream)
		{
			this.stream = stream;
		}

		/// <summary>
		/// Throws InvalidDataException on a bad frame and EndOfStreamException when the stream ends.
		/// </summary>
		public HdlcFrame Read()
		{
			int format;
			while (ReadByte() != HdlcFrame.Flag)
			{
			}

			// Further flags are an empty gap between frames.
			while ((format = ReadByte()) == HdlcFrame.Flag)
			{
			}

			if ((format & 0xF8) != HdlcFrame.FormatType)
			{
				throw new InvalidDataException($"HDLC format 0x{format:X2} is not type 3 without segmentation");
			}

			int length = (format & 7) << 8 | ReadByte();
			if (length < 7)
			{
				throw new InvalidDataException($"HDLC frame length {length} is too short");
			}

			// data holds the frame with both flags, as the writer builds it.
			var data = new byte[length + 2];
			data[0] = HdlcFrame.Flag;
			data[1] = (byte)format;
			data[2] = (byte)length;
			stream.ReadExactly(data, 3, length - 1);
			if (data[length + 1] != HdlcFrame.Flag)
			{
				throw new InvalidDataException("HDLC frame does not end with a flag");
			}

			var frame = new HdlcFrame(HdlcFrameType.IFrame);
			int at = 3;
			at += frame.DestinationAddress.Read(data, at);
			at += frame.SourceAddress.Read(data, at);
			frame.ControlByte.Value = data[at++];
			if (at + 1 > length)
			{
				throw new InvalidDataException($"HDLC frame length {length} is too short for its header");
			}

			Check(data, at, "HCS");
			if (length > at + 1)
			{
				Check(data, length - 1, "FCS");
				frame.Information = new MemoryStream(data, at + 2, length - at - 3);
			}

			return frame;
		}

		private int ReadByte()
		{
			int b = stream.ReadByte();
			if (b < 0)
			{
				throw new EndOfStreamException("HDLC stream ended");
			}

			return b;
		}

		/// <summary>
		/// Checks the CRC-16/X-25 at index at (low byte first) against the bytes after the opening flag.
		/// </summary>
		private static void Check(byte[] data, int at, string name)
		{
			ushort expected = Crc16X25.Compute(data, 1, at - 1);
			if (data[at] != (byte)expected || data[at + 1] != (byte)(expected >> 8))
			{
				throw new InvalidDataException($"HDLC {name} mismatch");
			}
		}
	}
}
