/*
 * Defines the calls a host makes on a driver during one meter session. Open takes the raw meter
 * stream and the master data and returns a stream. Each later call gets a DeviceAction describing
 * it, the time-range reads also take from and until, and every call takes a CancellationToken.
 */
using System.Threading;
using System.Threading.Tasks;
using DRATEVEX.Metering.Base.Data;

namespace DRATEVEX.Metering.Base.Driver
{
    /// <summary>
    /// A device driver as its host calls it: Open first, then the actions its info offers, then Close.
    /// </summary>
    public interface IDeviceDriver
    {
        Task<IMeterCommStreamAsync> Open(IMeterCommStreamAsync meterStream, DeviceMasterData deviceMasterData, CancellationToken token);

        Task Close(CancellationToken token);

        Task<DeviceInfo> ReadDeviceInfo(DeviceAction action, CancellationToken token);

        Task<ReadDateTimeResult> ReadDateTime(DeviceAction action, CancellationToken token);

        Task WriteDateTime(DeviceAction action, CancellationToken token);

        Task<BillingList> ReadList(DeviceAction action, CancellationToken token);

        Task<TimeSeries<TimeSeriesValue>> ReadTimeSeries(DeviceAction action, DeviceTime from, DeviceTime until, CancellationToken token);

        Task<TimeSeries<TimeSeriesValueSig>> ReadTimeSeriesSigned(DeviceAction action, DeviceTime from, DeviceTime until, CancellationToken token);

        Task<EventLogItem[]> ReadEventLog(DeviceAction action, DeviceTime from, DeviceTime until, CancellationToken token);

        Task<DeviceParameter[]> ReadParameters(DeviceAction action, CancellationToken token);

        Task<bool> WriteParameters(DeviceAction action, CancellationToken token);
    }
}
