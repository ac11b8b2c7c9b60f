using System;

namespace DRATEVEX.Metering.MBus
{
    /// <summary>
    /// <para>
    /// The main function of the function field is to identify the class of message and is
    /// used by MBus 2.0.
    /// All functions of the function field must be repeated with the same value if a second
    /// telegram occurs.
    /// The transmitted function and the duration of the error must not be changed until the
    /// repeated transmitted telegram was error-free received.
    /// Bits 5 to 4 Denote the three functions: instantaneous, maximum, and minimum.
    /// The meter shall interpret the LSB in the control field of the request as follows:
    ///
    /// 0= FCB bit invalid for the slave device.<br />
    /// FCB bit invalid means:
    /// „FCB bit valid"and „Inversion of FCB bit“are ignored by the slave device.<br  />
    /// 1 = FCB invalid for the slave device<br />
    /// 
    /// FCB bit valid means:
    /// application layer shall interpret this command as a repeated telegram if the
    /// last function field was error-free received.
    /// In this case do not repeat the transmitted telegram because it is already sent from the last command with the same 
    /// FCB value or high frequency is not supporting , but highly recommended. 
    /// <br /><br />
    /// 
    /// Inversion of FCB means:
    /// The next command after an FCB bit valid transmitted from the master shall be transmitted with
    /// an inverted  FCB bit.<br /> 
    /// The transmitted function and the duration of the error shall not be changed until the repeated 
    /// transmitted telegram was error-free received.<br />
    /// </para>
    /// 
    /// </summary>
    public enum FunctionField
    {
        /// <summary>
        /// instantaneous values
        /// </summary>
        InstantaneousValue = 0b00_00_0000,

        /// <summary>
        /// maximum values
        /// </summary>
        MaximumValue = 0b00_01_0000,

        /// <summary>
        /// minimum values
        /// </summary>
        MinimumValue = 0b00_10_0000,

        /// <summary>
        /// value during error state
        /// </summary>
        ValueDuringErrorState = 0b00_11_0000
    }

    /// <summary>
    /// The length part of the type for variable length (1011) is coded in the LVAR-byte
    /// </summary>
    public enum VariableLengthType
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// ASCII string with LSD first
        /// </summary>
        AsciiString = 1,

        /// <summary>
        /// positive BCD
        /// </summary>
        PositiveBcd = 2,

        /// <summary>
        /// negative BCD
        ///
        /// The encoding of signed values uses the ten’s complement.
        /// </summary>
        NegativBcd = 3,

        /// <summary>
        /// Binary number, <see cref="VariableDataBlock.ByteValue"/> Least Significant Byte first
        /// </summary>
        BinaryNumber = 4,

        /// <summary>
        /// IEEE 754 floating point number
        /// </summary>
        FloatingPointNumber = 5
    }

    /// <summary>
    /// <para>
    /// Determines the structure and length of the <see cref="VariableDataBlock.Data"/> in the DIF.<br />
    ///
    /// However, note that 0110 does not mean „6 Byte“ but 48 bit integer!
    /// A rendered 48 bit integer or other 48 bit constructs in MBus are not possible.
    ///
    /// Length = 1011 
    ///
    /// The length part of the type for variable length (1011) is coded in the LVAR-byte.
    /// </para>
    ///
    /// <para><br />
    /// All data types have to be interpreted LSD first. From [0] to [n]
    /// </para>
    /// </summary>
    public enum TypeLength
    {
        /// <summary>
        /// None<br />
        /// Example: .
        /// </summary>
        NoData = 0b0000,

        /// <summary>
        /// <para>8 Bit Integer</para>
        /// Example: 0x4F.
        /// </summary>
        Integer8 = 0b0001,

        /// <summary>
        /// <para>16 Bit Integer</para>
        /// Example: 0xE8_03 or 0x03_E8.
        /// </summary>
        Integer16 = 0b0010,

        /// <summary>
        /// <para>24 Bit Integer</para><br />
        /// Example: 0x49_86_00 or 0x00_86_49.
        /// </summary>
        Integer24 = 0b0011,

        /// <summary>
        /// <para>32 Bit Integer</para><br />
        /// Example: 0x2D_CD_00_00 or 0x00_00_CD_2D. 
        /// </summary>
        Integer32 = 0b0100,

        /// <summary>
        /// <para>32 Bit Real </para><br />
        /// Example: 0x5A_B5_08_45 or 0x45_08_B5_5A.
        /// </summary>
        Real32 = 0b0101,

        /// <summary>
        /// <para>48 Bit Integer </para><br />
        /// Example: 0xE4_F9_26_01_00_00 or 0x00_00_01_26_F9_E4.
        /// </summary>
        Integer48 = 0b0110,

        /// <summary>
        /// <para>64 Bit Integer </para><br />
        /// Example: 0x6E_77_92_01_0E_05_00_00 or 0x00_00_05_0E_01_92_77_6E.
        /// </summary>
        Integer64 = 0b0111,

        /// <summary>
        /// <para>Selection for readout</para><br />
        /// 0000 No data - Special function:Selection for readout
        ///
        /// Selection for Readout During data record:  Selection for readout: The data record is defined as an object of selection for readout (s/o) objects, for example a selected tariff. This object is not yet selected. No data bytes.
        /// </summary>
        SelectionforReadout = 0b1000,

        /// <summary>
        /// <para>2 BCD digit</para><br />
        /// coded BCD 2 Digits
        ///
        /// Example: BCD 98 (numeric coded) = 98 (decimal. Compatibility - do not use). Note that 98 is binary equal to 0x62.
        /// BCD 0x98 (numeric coded) = -98 (decimal).
        /// 0x98 0x00 are 98. Note that 98 is binary equal to 0x62.
        ///
        /// <para>Negative numbers are dezifered with wikipedia `Method of complements` </para><br />
        /// https://en.wikipedia.org/wiki/Method_of_complements#Ten's_complement_for_decimal_numbers 
        /// </summary>
        Bcd2Digit = 0b1001,

        /// <summary>
        /// <para>4 BCD digit</para><br />
        /// coded BCD 4 digits
        ///
        /// Negative are 0xe1 0x21 or 0x21 0xe1.
        /// </summary>
        Bcd4Digit = 0b1010,

        /// <summary>
        /// <para>6 BCD digit</para><br />
        /// coded BCD 6 digits
        ///
        /// Negative are 0xE1 0x21 or 0x21 0xE1
        /// </summary>
        Bcd6Digit = 0b1011,

        /// <summary>
        /// <para>8 BCD digit</para><br />
        /// coded BCD 8 digits
        ///
        /// Negative 0x42 0xE1 0x08 0x20 or 0x20 0x08 0xE1 0x42
        /// </summary>
        Bcd8Digit = 0b1100,

        /// <summary>
        /// <para>Variable length</para><br />
        /// coded BCD-digita = varaible length
        /// </summary>
        VariableLength = 0b1101,

        /// <summary>
        /// <para>12 BCD digit </para><br />
        /// 12 BCD digits
        /// </summary>
        Bcd12Digit = 0b1110,

        /// <summary>
        /// <para>Special function</para><br />
        /// Special Functions
        ///
        /// More functions! The data field is interpreted at bit-based. D3,D2,D1,D0
        /// <br />
        /// 0100 : Transmission error (overflow). 1111 : Clear readout (e.g. for self-reading billing device)
        /// </summary>
        SpecialFunctions = 0b1111
    }

    /// <summary>
    /// The storage number byte tells in which storage the value was memorized. A value which is measured at
    /// the date of setting the storage number (SetDateValues) which can be adjusted to the "real-time"
    /// clock, for example, "set date" f or a time adjustment is implicitly interrogated to its time. In
    /// contrast, the DiagramValues need to be cr eated with the aid of the integral calibration date along <br />
    /// with the integral in the DIF. Then this available "Integral Calibration Date" will be adopted as the
    /// SetDate and the SetDateValues become available.<br />
    /// Values with identical storage numbers do not need to have the same time interpretations. For example,
    /// the SetDateValue in the selected surplus energy must be the same as in the total energy, but may have
    /// another set date, that is, another time.
    /// </summary>
    public enum StorageNumberMatchingMode
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// <see cref="ObisOms.HeatEnergyTotalCurrentValue"/>
        /// </summary>
        CurrentValue = 1,
        
        /// <summary>
        /// <see cref="ObisOms.HeatEnergyTotalSetDateValue"/>
        /// </summary>
        SetDateValue = 3,

        /// <summary>
        /// A value which is measured at the date of setting the storage number (SetDateValues) which can be 
        /// adjusted to the "real-time" clock, for example, "set date" for a time adjustment is implicitly 
        /// interrogated to its time. In contrast, the <see cref="ObisOms.HeatAveragingDurationForActualPowerValue"/> need to be created with the aid of the integral calibration date along
        /// with the integral in the DIF. Then this available "Integral Calibration Date" will be adopted as the 
        /// SetDateand the SetDateValues become available.the SetDateValue in the selected surplus energy must
        /// be the same as in the total energy, but may have another set date, that is, another time.
        /// </summary>
        RecentValue = 2
    }

    /// <summary>
    /// Fixed value length
    /// </summary>
    public enum SpecificValueType
    {
        /// <summary>
        /// None<br />
        /// No Specific Value Type
        /// </summary>
        None = 0,

        /// <summary>
        /// Type G
        /// </summary>
        TypeG = 0b001,

        /// <summary>
        /// Type F
        /// </summary>
        TypeF = 0b010,

        /// <summary>
        /// DurationValue1
        /// </summary>
        DurationValue1 = 3
    }

    /// <summary>
    /// Used to skip data blocks: OmsTelegram drops any block whose Type is Unknown.
    /// </summary>
    public enum BaseType
    {
        Unknown = 0,
        String = 1,
        Integer = 2,
        Float = 3
    }

    public enum MBusMedium
    {
        Others = 0,
        Oil = 1,
        Electricity = 2,
        Gas = 3,
        Heat = 4,
        Steam = 5,
        HotWater = 6,
        Water = 7,
        HeatCostAllocator = 8,
        CompressedAir = 9,
        CoolingLoadMeterVolumeMeasuredAtReturnTemperatureOutlet = 10,
        CoolingLoadMeterVolumeMeasuredAtFlowTemperatureInlet = 11,
        HeatVolumeMeasuredAtFlowTemperatureInlet = 12,
        HeatCoolingLoadMeter = 13,
        BusSystemComponent = 14,
        UnknownMedium = 15,
        ReservedForUtilityMeter1 = 16,
        ReservedForUtilityMeter2 = 17,
        ReservedForUtilityMeter3 = 18,
        ReservedForUtilityMeter4 = 19,
        CalorificValue = 20,
        HotWaterAbove90Degrees = 21,
        ColdWater = 22,
        DualWater = 23,
        Pressure = 24,
        AnalogDigitalConverter = 25,
        SmokeDetector = 26,
        RoomSensor = 27,
        GasDetector = 28,
        BreakerForElectricity = 32,
        ValveForGas = 33,
        CustomerUnit = 37,
        WasteWater = 40,
        Garbage = 41,
        CarbonDioxide = 42,
        ReservedForSystemDevices = 48,
        OmsMuc = 49,
        OmsUnidirectionalRepeater = 50,
        OmsBidirectionalRepeater = 51,
        RadioConverterSystemSide = 54,
        RadioConverterMeterSide = 55
    }

    public enum MBusServerIdFormat
    {
        ItfAscii = 0,
        MucWired = 1,
        MucWireless = 2
    }

    /// <summary>
    /// Status byte flags. OmsTelegram casts the transport layer status byte directly to this type.
    /// </summary>
    [Flags]
    public enum MBusStatus : byte
    {
        NoError = 0x00,
        Counter1And2CodedSignedBinary = 0x01,
        Counter1And2StoredAtFixedDate = 0x02,
        PowerLow = 0x04,
        PermanentError = 0x08,
        TemporaryError = 0x10
    }

    public enum TelegramDirection
    {
        Unknown = 0,
        Calling = 1,
        Reply = 2,
        MasterToSlave = Calling,
        SlaveToMaster = Reply
    }

    /// <summary>
    /// LongFrameInvalidCrc sits apart from Invalid so that a frame which is structurally long but
    /// fails the checksum can be reported separately.
    /// </summary>
    public enum TelegramFormat
    {
        Invalid = 0,
        LongFrameInvalidCrc = 1,
        SingleCharacter = 2,
        ShortFrame = 3,
        ControlFrame = 4,
        LongFrame = 5
    }
}
