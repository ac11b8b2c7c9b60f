using System;

namespace DRATEVEX.Metering.LMN.BaseMeter.Utils
{
    /// <summary>
    /// The bits of the tariff configuration register.
    /// </summary>
    [Flags]
    public enum TariffConfiguration : byte
    {
        ElectricityTariff = 0x01,
        GasTariff = 0x02,
        AlternateTariffOrder = 0x04
    }

    /// <summary>
    /// Which tariffs a tariff configuration enables.
    /// </summary>
    public enum TariffConfig
    {
        None,
        Electricity,
        Gas,
        Electricity_Gas
    }
}
