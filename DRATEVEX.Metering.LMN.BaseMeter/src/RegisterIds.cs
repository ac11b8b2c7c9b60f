/*
 * OBIS identifiers of the base meter's registers, split into general and vendor-specific ones, and
 * a table giving the order in which they are read along with a read-only or writeable category.
 * Each id is written as a string literal and converted to ObisId on assignment. Registers that are
 * only written are left out of the table; their writes come from rows of other registers, as the
 * class comments note.
 */
using DRATEVEX.Metering.Obis;

namespace DRATEVEX.Metering.LMN.BaseMeter
{
    /// <summary>
    /// The registers of a base meter.
    /// </summary>
    public static class RegisterIds
    {
        /// <summary>
        /// The value read here carries the bits named in the StatusWord enum.
        /// </summary>
        public static readonly ObisId StatusWord = "1-0:96.5.0*255";
        public static readonly ObisId TariffSet = "1-0:96.14.0*255";
        public static readonly ObisId SetTariffConfiguration = "1-0:96.14.1*255";
        public static readonly ObisId ImpulseConstant = "1-0:0.3.0*255";
        /// <summary>
        /// Baudrate and the two info interface ids are writeable rows in RegisterTable.
        /// </summary>
        public static readonly ObisId Baudrate = "1-1:96.96.1*255";
        public static readonly ObisId InfoInterfaceMode = "1-1:96.96.154*255";
        public static readonly ObisId InfoInterfaceBaudrate = "1-1:96.96.155*255";
        public static readonly ObisId DeviceId = "1-0:96.1.0*255";
        public static readonly ObisId HardwareVersion = "1-0:96.1.1*255";
        public static readonly ObisId MeterType = "1-0:96.1.2*255";
        /// <summary>
        /// Unlike most ids here, the last group is 1 rather than 255.
        /// </summary>
        public static readonly ObisId VendorId = "1-0:96.50.1*1";
        /// <summary>
        /// The four key and certificate registers are all read-only rows in the table.
        /// </summary>
        public static readonly ObisId SymmetricInitialKey = "1-0:96.90.4*255";
        public static readonly ObisId PublicKeySignature = "1-0:96.90.5*255";
        public static readonly ObisId MeterCertificate = "1-0:96.90.6*255";
        public static readonly ObisId SmartMeterGatewayCertificate = "1-0:96.90.7*255";
        /// <summary>
        /// These two ids differ only in their last group, 96 versus 100, and name separate
        /// registers.
        /// </summary>
        public static readonly ObisId HistoricConsumptionDay = "1-0:1.8.0*96";
        public static readonly ObisId HistoricConsumptionUser = "1-0:1.8.0*100";
        public static readonly ObisId DisplayPowerForOneHourAfterPowerUp = "1-1:96.96.9*255";
        public static readonly ObisId RlmLedActiveReactive = "1-1:96.96.10*255";
        public static readonly ObisId PinCodeEnabled = "1-1:96.96.11*255";
        /// <summary>Written only, from the PinCodeEnabled row.</summary>
        public static readonly ObisId PinCode = "1-1:96.96.12*255";
        /// <summary>
        /// Both manipulation counters are read-only rows.
        /// </summary>
        public static readonly ObisId MechanicManipulationCount = "1-1:96.96.13*255";
        public static readonly ObisId MagnetManipulationCount = "1-1:96.96.14*255";
    }

    /// <summary>
    /// The vendor's own registers. GenerateKeys, ManufacturerId, DeviceId and HardwareVersion are only
    /// written, from the rows of PublicKeySignature, VendorId, DeviceId and HardwareVersion.
    /// </summary>
    public static class VendorSpecificRegisterIds
    {
        /// <summary>
        /// Most vendor ids share the 1-1:96.96 prefix; only the last group before the asterisk
        /// tells them apart.
        /// </summary>
        public static readonly ObisId DratevexBabVendorSpecificList3 = "1-1:96.96.3*255";
        public static readonly ObisId DratevexVendorSpecificInfoList = "1-1:96.96.4*255";
        public static readonly ObisId InfoInterfaceListConfiguration = "1-1:96.96.156*255";
        public static readonly ObisId DefaultTariffActivationByTerminalBz = "1-1:96.96.23*255";
        /// <summary>
        /// The only id here ending in 254 rather than 255.
        /// </summary>
        public static readonly ObisId TariffEnabledEhz = "1-1:96.96.5*254";
        public static readonly ObisId MeasurementMode = "1-1:96.96.6*255";
        /// <summary>
        /// These two sit in group 1-0, like the general registers, instead of 1-1.
        /// </summary>
        public static readonly ObisId ManufacturerSerialNumber = "1-0:0.0.5*255";
        public static readonly ObisId ManufacturerSerialNumberPlugin = "1-0:0.0.6*255";
        /// <summary>
        /// The five Ehz vendor ids end the table, all writeable, in an order different from the one
        /// here.
        /// </summary>
        public static readonly ObisId EhzBluetoothMode = "1-1:96.96.145*255";
        public static readonly ObisId EhzBluetoothNoComResetIntervalProduction = "1-1:96.96.147*255";
        public static readonly ObisId EhzDeviceType = "1-1:96.96.151*255";
        public static readonly ObisId EhzTransparentModeMeterProduction = "1-1:96.96.152*255";
        public static readonly ObisId EhzTransparentModeBluetooth = "1-1:96.96.153*255";
        public static readonly ObisId GenerateKeys = "1-1:96.96.40*255";
        public static readonly ObisId ManufacturerId = "1-1:96.96.41*255";
        /// <summary>
        /// Shares its name with RegisterIds.DeviceId but is a different id, so code must qualify
        /// which class it means; the same holds for HardwareVersion.
        /// </summary>
        public static readonly ObisId DeviceId = "1-1:96.96.42*255";
        public static readonly ObisId HardwareVersion = "1-1:96.96.43*255";
    }

    /// <summary>
    /// The registers a BaseMeterInfo holds, in the order read, each with its category.
    /// </summary>
    public static class RegisterTable
    {
        /// <summary>
        /// R rows carry no category flag, W rows are marked writeable.
        /// </summary>
        private const RegisterCategory R = RegisterCategory.None;
        private const RegisterCategory W = RegisterCategory.Writeable;

        /// <summary>
        /// Row order is the read order, so moving a row moves when its register is read; each id
        /// appears once, and write-only ids such as PinCode and GenerateKeys have no row.
        /// </summary>
        public static readonly (ObisId Id, RegisterCategory Category)[] All =
        {
            (RegisterIds.DeviceId, R),
            (VendorSpecificRegisterIds.ManufacturerSerialNumber, R),
            (VendorSpecificRegisterIds.ManufacturerSerialNumberPlugin, W),
            (RegisterIds.VendorId, R),
            (RegisterIds.HardwareVersion, R),
            (RegisterIds.MeterType, R),
            (RegisterIds.StatusWord, R),
            (RegisterIds.TariffSet, R),
            (RegisterIds.SetTariffConfiguration, W),
            (VendorSpecificRegisterIds.DefaultTariffActivationByTerminalBz, W),
            (VendorSpecificRegisterIds.TariffEnabledEhz, W),
            (VendorSpecificRegisterIds.MeasurementMode, W),
            (RegisterIds.ImpulseConstant, W),
            (RegisterIds.Baudrate, W),
            (RegisterIds.InfoInterfaceMode, W),
            (RegisterIds.InfoInterfaceBaudrate, W),
            (VendorSpecificRegisterIds.InfoInterfaceListConfiguration, W),
            (VendorSpecificRegisterIds.DratevexBabVendorSpecificList3, W),
            (VendorSpecificRegisterIds.DratevexVendorSpecificInfoList, W),
            (RegisterIds.DisplayPowerForOneHourAfterPowerUp, W),
            (RegisterIds.RlmLedActiveReactive, W),
            (RegisterIds.PinCodeEnabled, W),
            (RegisterIds.HistoricConsumptionDay, R),
            (RegisterIds.HistoricConsumptionUser, R),
            (RegisterIds.MechanicManipulationCount, R),
            (RegisterIds.MagnetManipulationCount, R),
            (RegisterIds.SymmetricInitialKey, R),
            (RegisterIds.PublicKeySignature, R),
            (RegisterIds.MeterCertificate, R),
            (RegisterIds.SmartMeterGatewayCertificate, R),
            (VendorSpecificRegisterIds.EhzDeviceType, W),
            (VendorSpecificRegisterIds.EhzBluetoothMode, W),
            (VendorSpecificRegisterIds.EhzTransparentModeBluetooth, W),
            (VendorSpecificRegisterIds.EhzTransparentModeMeterProduction, W),
            (VendorSpecificRegisterIds.EhzBluetoothNoComResetIntervalProduction, W)
        };
    }
}
