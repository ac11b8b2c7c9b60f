using System;
using System.IO;

namespace DRATEVEX.Metering.LMN.HDLC
{
	/// <summary>
	/// The control byte of an HDLC frame: the frame type, the poll/final bit (0x10) and, for
	/// I-frames (RRR P SSS 0), the send and receive sequence numbers (0 to 7).
	/// </summary>
	public class HdlcControlByte
	{
		private const byte PollFinalBit = 0x10;

		public HdlcFrameType FrameType { get; set; }

		public bool PollFinal { get; set; }

		public int SendSequence { get; set; }

		public int ReceiveSequence { get; set; }

		/// <summary>
		/// The byte as sent; setting it decodes the frame type, poll/final bit and sequence numbers.
		/// </summary>
		public byte Value
		{
			get
			{
				byte pollFinal = PollFinal ? PollFinalBit : (byte)0;
				if (FrameType == HdlcFrameType.IFrame)
				{
					return (byte)((ReceiveSequence & 7) << 5 | pollFinal | (SendSequence & 7) << 1);
				}

				return (byte)((byte)FrameType | pollFinal);
			}
			set
			{
				PollFinal = (value & PollFinalBit) != 0;
				if ((value & 1) == 0)
				{
					FrameType = HdlcFrameType.IFrame;
					SendSequence = value >> 1 & 7;
					ReceiveSequence = value >> 5;
					return;
				}

				var type = (HdlcFrameType)(value & ~PollFinalBit);
				if (!Enum.IsDefined(type))
				{
					throw new InvalidDataException($"Unsupported HDLC control byte 0x{value:X2}");
				}

				FrameType = type;
			}
		}
	}
}
