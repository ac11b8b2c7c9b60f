using System.IO;

namespace DRATEVEX.Metering.LMN.HDLC
{
	/// <summary>
	/// An HDLC frame of format type 3: 7E | A0 + 11-bit length | destination | source | control | HCS |
	/// [information | FCS] | 7E, the length counting the bytes between the flags.
	/// </summary>
	public class HdlcFrame
	{
		public const byte Flag = 0x7E;

		public const byte FormatType = 0xA0;

		/// <summary>
		/// The largest length the 11-bit length field holds.
		/// </summary>
		public const int MaxLength = 0x7FF;

		public HdlcFrame(HdlcFrameType frameType)
		{
			ControlByte.FrameType = frameType;
		}

		public HdlcFrameType FrameType => ControlByte.FrameType;

		public HdlcAddress DestinationAddress { get; } = new HdlcAddress();

		public HdlcAddress SourceAddress { get; } = new HdlcAddress();

		public HdlcControlByte ControlByte { get; } = new HdlcControlByte();

		/// <summary>
		/// The information field, from the stream's position to its end; null or empty for none.
		/// </summary>
		public Stream Information { get; set; }
	}
}
