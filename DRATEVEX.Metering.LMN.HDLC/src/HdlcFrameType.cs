namespace DRATEVEX.Metering.LMN.HDLC
{
	/// <summary>
	/// The HDLC frames the LMN link uses. The values of the unnumbered frames are their control
	/// bytes without the poll/final bit; I-frames carry sequence numbers instead (see
	/// <see cref="HdlcControlByte"/>).
	/// </summary>
	public enum HdlcFrameType : byte
	{
		IFrame = 0x00,
		SNrm = 0x83,
		UA = 0x63,
		Disc = 0x43
	}
}
