using System.IO;

namespace DRATEVEX.Metering.LMN.HDLC
{
	/// <summary>
	/// An HDLC address (IEC 62056-46): an upper part and an optional lower part of one byte each
	/// (0 to 127), sent as value &lt;&lt; 1 with bit 0 set on the address's last byte.
	/// </summary>
	public class HdlcAddress
	{
		public int Upper { get; private set; }

		/// <summary>
		/// The lower part, null for a one-byte address.
		/// </summary>
		public int? Lower { get; private set; }

		public void Set(int address)
		{
			Upper = address;
			Lower = null;
		}

		public void Set(int upper, int lower)
		{
			Upper = upper;
			Lower = lower;
		}

		public byte[] ToArray()
		{
			return Lower.HasValue
				? new[] { (byte)(Upper << 1), (byte)(Lower.Value << 1 | 1) }
				: new[] { (byte)(Upper << 1 | 1) };
		}

		/// <summary>
		/// Sets the address from its bytes at offset and returns how many it took.
		/// </summary>
		public int Read(byte[] data, int offset)
		{
			if ((data[offset] & 1) != 0)
			{
				Set(data[offset] >> 1);
				return 1;
			}

			if ((data[offset + 1] & 1) == 0)
			{
				throw new InvalidDataException("HDLC address longer than 2 bytes");
			}

			Set(data[offset] >> 1, data[offset + 1] >> 1);
			return 2;
		}
	}
}
