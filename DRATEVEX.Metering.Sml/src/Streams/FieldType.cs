namespace DRATEVEX.Metering.Sml.Streams
{
    /// <summary>
    /// The type bits of an SML type-length byte; Boolean, Integer8 and Unsigned8 are whole bytes.
    /// </summary>
    public enum FieldType : byte
    {
        OctetString = 0x00,
        SignedInteger = 0x50,
        UnsignedInteger = 0x60,
        ListOf = 0x70,
        Boolean = 0x42,
        Integer8 = 0x52,
        Unsigned8 = 0x62
    }

    public static class FieldTypeMasks
    {
        public const byte TypeMask = 0x70;
        public const byte LengthMask = 0x0F;
        public const byte AdditionalLengthByte = 0x80;
        public const byte VoidElement = 0x01;
    }

    /// <summary>
    /// Tags of SML_ListType inside an SML_Value.
    /// </summary>
    public enum ListTypeChoice : byte
    {
        Time = 1,
        TimestampedValue = 2,
        UndefinedCosemValue = 3
    }

    /// <summary>
    /// Tags of SML_ProcParValue.
    /// </summary>
    public enum ProcParValueChoice : byte
    {
        Value = 1,
        PeriodEntry = 2,
        TupelEntry = 3,
        Time = 4,
        ListEntry = 5
    }
}
