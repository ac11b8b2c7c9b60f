/*
 * Contract for a header identified by one byte and read from a memory stream.
 */
using System.IO;

namespace DRATEVEX.Metering.MBus.OMS
{
	public interface IFrameHeader
	{
		byte ControlInformationField { get; }
		void Read(byte ci, MemoryStream stream);
	}
}
