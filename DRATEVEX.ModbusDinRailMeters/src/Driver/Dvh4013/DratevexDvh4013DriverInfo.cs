/*
 * Describes the DVH4013 driver to the host: its device type, three actions (read the tariff list,
 * read the clock, set the clock) with German display names, no common parameters, and a factory
 * that creates a driver instance around the given logger.
 */
using DRATEVEX.Common.Utils.Log;
using DRATEVEX.Metering.Base.Data;
using DRATEVEX.Metering.Base.Driver;

namespace DRATEVEX.ModbusDinRailMeters.Driver.Dvh4013
{
	public class DratevexDvh4013DriverInfo : IDeviceDriverInfo
	{
		public DratevexDvh4013DriverInfo()
		{
			Type = new DeviceType("DRATEVEX_DVH4013", "DRATEVEX DVH4013");
			
			Actions = new[]
			{
				new DeviceActionDefinition(DeviceActionType.ReadList, "Tarifregister auslesen", null),

				new DeviceActionDefinition(DeviceActionType.ReadDateTime, "Datum/Uhrzeit auslesen", null),
				new DeviceActionDefinition(DeviceActionType.WriteDateTime, "Datum/Uhrzeit setzen", null),
			};

			// An empty array, not null, so the parameter list can be enumerated without a null
			// check.
			CommonParameters = new DeviceParameterDefinition[0];

        }
		
		public IDeviceDriver CreateInstance(ILogger logger)
		{
			return new DratevexDvh4013Driver(logger);
		}

		public bool IsRootDevice
		{
			get
			{
				return false;
			}
		}

		public DeviceType Type { get; }
		public DeviceActionDefinition[] Actions { get; }
		public DeviceParameterDefinition[] CommonParameters { get; }
	}
}
