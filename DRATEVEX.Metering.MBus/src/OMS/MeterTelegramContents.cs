namespace DRATEVEX.Metering.MBus.OMS
{
	/// <summary>
	/// This enumeration defines what kinds of telegrams are supported.
	/// The meter can send either a standard telegram, a signed telegram or a static telegram.
	/// </summary>
	public enum MeterTelegramContents
	{
		Standard = 0,
		Signed = 1,
		Static = 2,
		/// <summary>
		/// Reserved is not one of the three kinds a meter sends.
		/// </summary>
		Reserved = 3
	}

}
