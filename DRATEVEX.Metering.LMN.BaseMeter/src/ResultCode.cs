namespace DRATEVEX.Metering.LMN.BaseMeter
{
    /// <summary>
    /// The meter's answer to a request: the last two bytes of the SML attention number
    /// (81 81 C7 C7 FE 02 is AccessDenied).
    /// </summary>
    public enum ResultCode : ushort
    {
        Ok = 0xFD00,
        ProcessedLater = 0xFD01,
        Error = 0xFE00,
        UnknownSmlIdentifier = 0xFE01,
        AccessDenied = 0xFE02,
        ServerIdNotReachable = 0xFE03,
        SetParamError = 0xFE05,
        GetParamError = 0xFE06
    }
}
