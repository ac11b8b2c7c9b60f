/*
 * Identifiers for meter registers, held as 64-bit values; the Dvh4013 driver casts a read
 * register's identifier to ulong and builds an ObisId string from it for its billing list.
 */
using System;

namespace DRATEVEX.ModbusDinRailMeters
{
	/// <summary>
	/// The UInt64 base type is needed because most identifiers exceed 32 bits, e.g. 0x0100010800FF.
	/// </summary>
	public enum DataRegisters : UInt64
	{
		None = 0,
		Unknown = 0xFFFFFFFF,
		
		TimeStamp = 0x600800FF,

		MeterId = 0xFF,
		StatusRegister = 0x0100600500FF,

		TotalActiveImportEnergy = 0x0100010800FF,
		ActiveImportEnergyT1 = 0x0100010801FF,
		ActiveImportEnergyT2 = 0x0100010802FF,
		ActiveImportEnergyT3 = 0x0100010803FF,
		ActiveImportEnergyT4 = 0x0100010804FF,
		
		TotalActiveExportEnergy = 0x0100020800FF,
		ActiveExportEnergyT1 = 0x0100020801FF,
		ActiveExportEnergyT2 = 0x0100020802FF,
		ActiveExportEnergyT3 = 0x0100020803FF,
		ActiveExportEnergyT4 = 0x0100020804FF,

		TotalActiveImportPower = 0x0100010700FF,
		TotalActiveExportPower = 0x0100020700FF,
		
		VoltageL1 = 0x0100200700FF,		
		VoltageL2 = 0x0100340700FF,		
		VoltageL3 = 0x0100480700FF,		
		CurrentL1 = 0x01001F0700FF,		
		CurrentL2 = 0x0100330700FF,		
		CurrentL3 = 0x0100470700FF,		
		PowerFactor = 0x01000D0700FF,			 
		Frequency = 0x01000E0700FF,		
	}
}
