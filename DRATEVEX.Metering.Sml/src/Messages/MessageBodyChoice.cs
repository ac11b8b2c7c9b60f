namespace DRATEVEX.Metering.Sml.Messages
{
    /// <summary>
    /// Tags of SML_MessageBody.
    /// </summary>
    public enum MessageBodyChoice : uint
    {
        None = 0,
        OpenRequest = 0x100,
        OpenResponse = 0x101,
        CloseRequest = 0x200,
        CloseResponse = 0x201,
        GetProfilePackRequest = 0x300,
        GetProfilePackResponse = 0x301,
        GetProfileListRequest = 0x400,
        GetProfileListResponse = 0x401,
        GetProcParameterRequest = 0x500,
        GetProcParameterResponse = 0x501,
        SetProcParameterRequest = 0x600,
        GetListRequest = 0x700,
        GetListResponse = 0x701,
        AttentionResponse = 0xFF01
    }

    /// <summary>
    /// What the receiver does when a message of the group fails.
    /// </summary>
    public enum AbortOnError : byte
    {
        Continue = 0x00,
        ContinueWithNextGroup = 0x01,
        FinishGroupThenAbort = 0x02,
        AbortImmediately = 0xFF
    }
}
