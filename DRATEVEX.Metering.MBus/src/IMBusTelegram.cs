/*
 * Read-only view of a parsed M-Bus telegram: device identity, three medium fields and the decoded
 * variable data blocks.
 */
using System.Collections.Generic;

namespace DRATEVEX.Metering.MBus
{
    public interface IMBusTelegram
    {
        string Manufacturer { get; }

        byte Version { get; }

        MBusMedium DeviceType { get; }

        MBusMedium MeterMedium { get; }

        MBusMedium Medium { get; }

        uint IdentNumber { get; }

        List<VariableDataBlock> VariableDataBlocks { get; }
    }
}
