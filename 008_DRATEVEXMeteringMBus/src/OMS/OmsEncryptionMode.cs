namespace DRATEVEX.Metering.MBus.OMS
{
	/// <summary>
	/// This enumeration defines what encryption method to use
	/// </summary>
	public enum OmsEncryptionMode
	{
		NoEncryption = 0,
		Mode4 = 4,
		Mode5 = 5,
		Mode7 = 7,
		/// <summary>
		/// Values are not consecutive, so integer casts must match these exact numbers.
		/// </summary>
		Mode13 = 8
	}
}
