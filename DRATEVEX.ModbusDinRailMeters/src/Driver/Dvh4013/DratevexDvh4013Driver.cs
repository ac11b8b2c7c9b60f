/*
 * Adapts a meter stream to the device-driver interface by wrapping it in an H40Meter addressed by
 * a slave id taken from the device master data. Open has to run first, because it is the only
 * place that creates the H40Meter used by every read and write. Device info, clock reading and
 * setting, and the energy register list are each handed to that H40Meter and turned into the
 * host's result types. The remaining driver operations throw NotSupportedException.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DRATEVEX.Common.Units;
using DRATEVEX.Common.Utils.Log;
using DRATEVEX.Metering.Base;
using DRATEVEX.Metering.Base.Data;
using DRATEVEX.Metering.Base.Driver;
using DRATEVEX.Metering.Obis;
using DRATEVEX.ModbusDinRailMeters.Utils;

namespace DRATEVEX.ModbusDinRailMeters.Driver.Dvh4013
{
	public class DratevexDvh4013Driver : IDeviceDriver
	{	
		#region Instance data
		
		private readonly ILogger logger;
		
		/// <summary>
		/// Null until Open runs, so calling any read or write before Open throws
		/// NullReferenceException.
		/// </summary>
		private H40Meter communication;
		private DeviceMasterData deviceMasterData;
		
		#endregion
		
		public DratevexDvh4013Driver(ILogger logger)
		{
			this.logger = logger;
		}
		
		#region IDeviceDriver implementation
		
		public async Task<IMeterCommStreamAsync> Open(IMeterCommStreamAsync meterStream, DeviceMasterData deviceMasterData, CancellationToken token)
		{
			await Task.Run(()  =>
			               {
			               });
			
			this.deviceMasterData = deviceMasterData;
			// The Modbus slave address is built from the master data's Ident.
			var slaveId = SlaveId.Create(deviceMasterData.Ident);
			
			this.communication = new H40Meter(meterStream, slaveId);
			// The same stream is handed back unchanged, so the caller keeps using the object it
			// passed in.
			return meterStream;
		}

        public async Task Close(CancellationToken token)
		{
			await Task.Run(() =>
			               {
			               });
		}

		public async Task<DeviceInfo> ReadDeviceInfo(DeviceAction action, CancellationToken token)
		{
			// Only the identification's MajorMinorRevision is used, as the firmware version; the
			// other DeviceInfo fields keep their defaults.
			var identification = await communication.ReadDeviceIdentification(token);
			
			var deviceInfo = new DeviceInfo
			{
				FirmwareVersion = identification.MajorMinorRevision
			};
			
			return deviceInfo;
		}
		
		public async Task<ReadDateTimeResult> ReadDateTime(DeviceAction action, CancellationToken token)
		{
			var deviceTime = await communication.ReadClock(token);

			// SystemTime is taken after the clock read has finished, so the time the read took
			// shows up as part of any gap between the two times.
			var result = new ReadDateTimeResult
			{
				DeviceTime = new DeviceTime(deviceTime),
				SystemTime = DateTime.UtcNow
			};

			return result;
	    }

	    public async Task WriteDateTime(DeviceAction action, CancellationToken token)
	    {
			// The meter clock is set to the host's current time in UTC, not local time.
			await communication.WriteClock(DateTime.UtcNow, token);
	    }

        /// <summary>
        /// Reads the tariff (energy) registers, each under its OBIS id.
        /// </summary>
        public async Task<BillingList> ReadList(DeviceAction action, CancellationToken token)
        {
	        var list = new BillingList();
	        // Only mapping entries whose unit is watt-hours are read, one request at a time, so
	        // entries in other units are skipped.
	        foreach (var register in RegisterIds.RegisterMappingDictionary.Values.Where(r => r.Unit == Unit.WattHour))
	        {
		        var value = await communication.ReadRegister(register.Register, token);
		        // The id comes from the register reported in the response, not from the mapping
		        // entry, and the value is converted to decimal.
		        list.Values.Add(new BillingValue { RegisterId = new ObisId((ulong)value.Register).ToString(), Value = (decimal)value.Value, Unit = value.Unit });
	        }

	        return list;
        }

        /// <summary>
        /// The driver info offers only ReadList and the two clock actions, so these operations are
        /// not offered and throw.
        /// </summary>
        public Task<TimeSeries<TimeSeriesValue>> ReadTimeSeries(DeviceAction action, DeviceTime from, DeviceTime until, CancellationToken token)
        {
	        throw new NotSupportedException();
        }

        public Task<TimeSeries<TimeSeriesValueSig>> ReadTimeSeriesSigned(DeviceAction action, DeviceTime from, DeviceTime until, CancellationToken token)
        {
	        throw new NotSupportedException();
        }

        public Task<EventLogItem[]> ReadEventLog(DeviceAction action, DeviceTime from, DeviceTime until, CancellationToken token)
        {
	        throw new NotSupportedException();
        }

        public Task<DeviceParameter[]> ReadParameters(DeviceAction action, CancellationToken token)
        {
	        throw new NotSupportedException();
        }

        public Task<bool> WriteParameters(DeviceAction action, CancellationToken token)
        {
	        throw new NotSupportedException();
        }
		#endregion
    }
}
