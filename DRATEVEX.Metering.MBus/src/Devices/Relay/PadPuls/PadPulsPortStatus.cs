/*
 * Flag bits for ports 1 to 4, one bit each, combinable.
 */
using System;

namespace DRATEVEX.Metering.MBus.Devices.Relay.PadPuls
{
	[Flags]
	public enum PadPulsPortStatus : byte
	{
		Port1 = 0x01,
		Port2 = 0x02,
		Port3 = 0x04,
		Port4 = 0x08,
	}
}
