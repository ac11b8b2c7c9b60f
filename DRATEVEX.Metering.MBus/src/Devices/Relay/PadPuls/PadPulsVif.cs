/*
 * Codes for the unit and decimal scale of a PadPuls counter. The parameter record reads this code
 * as a single byte, and the update telegram writes it back the same way. Within a unit the codes
 * step by powers of ten: 0x03, 0x04 and 0x05 are WattHours1, WattHours10 and WattHours100. The
 * last two codes sit apart from the contiguous 0x00 to 0x1F unit range.
 */
namespace DRATEVEX.Metering.MBus.Devices.Relay.PadPuls
{
	/// <summary>
	/// Version 1.37.0.3
	/// </summary>
	public enum PadPulsVif : byte
	{
        MilliWattHours1 = 0x00,
        MilliWattHours10 = 0x01,
        MilliWattHours100 = 0x02,

        WattHours1 = 0x03,
        WattHours10 = 0x04,
        WattHours100 = 0x05,

        KiloWattHours1 = 0x06,
        KiloWattHours10 = 0x07,

        Joule1 = 0x08,
        Joule10 = 0x09,
        Joule100 = 0x0A,

        KiloJoule1 = 0x0B,
        KiloJoule10 = 0x0C,
        KiloJoule100 = 0x0D,

        MegaJoule1 = 0x0E,
        MegaJoule10 = 0x0F,

        MilliLiter1   = 0x10,
        MilliLiter10  = 0x11,
        MilliLiter100 = 0x12,
        Liter1 = 0x13,
        Liter10 = 0x14,
        Liter100 = 0x15,
        CubicMeter1 = 0x16,
        CubicMeter10 = 0x17,
        Gram1 = 0x18,
        Gram10 = 0x19,
        Gram100 = 0x1A,
        KiloGram1 = 0x1B,
        KiloGram10 = 0x1C,
        KiloGram100 = 0x1D,
        Ton1 = 0x1E,
        Ton10 = 0x1F,

        HeatCostAllocator = 0x6E,
        AnyVif = 0x7E
    }
}
