using System.Collections.Generic;
using System.Linq;
using DRATEVEX.Metering.LMN.BaseMeter.Utils;
using DRATEVEX.Metering.Obis;

namespace DRATEVEX.Metering.LMN.BaseMeter
{
    /// <summary>
    /// The registers read from one base meter.
    /// </summary>
    public class BaseMeterInfo
    {
        public BaseMeterInfo(BaseMeterDevice device, List<RegisterValue> registers)
        {
            Device = device;
            Registers = registers;
        }

        public BaseMeterDevice Device { get; }

        public List<RegisterValue> Registers { get; }

        /// <summary>
        /// The register with that id, or null when it was not read.
        /// </summary>
        public RegisterValue this[ObisId id] => Registers.FirstOrDefault(r => r.Id == id);

        public RegisterValue StatusWord => this[RegisterIds.StatusWord];

        public RegisterValue TariffSet => this[RegisterIds.TariffSet];

        public RegisterValue TariffConfiguration => this[RegisterIds.SetTariffConfiguration];

        /// <summary>
        /// The low byte of the meter type register; None while it holds no number.
        /// </summary>
        public DeviceClass DeviceClass => this[RegisterIds.MeterType]?.Value is ulong type ? (DeviceClass)(byte)type : DeviceClass.None;
    }
}
