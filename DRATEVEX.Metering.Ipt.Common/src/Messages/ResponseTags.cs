using System;

namespace DRATEVEX.Metering.Ipt.Common.Messages
{
    public enum LoginResponseTag : byte
    {
        Success = 1,
        UnknownAccount = 2,
        WrongPassword = 3,
        AlreadyLoggedOn = 4,

        /// <summary>No answer yet (no wire value).</summary>
        Unknown = 0xFF
    }

    public enum ConnectionOpenResponseTag : byte
    {
        ConnectionFailed = 0,
        ConnectedSuccessfully = 1,
        IPTClientIsAlreadyBusy = 2,
        TargetUnreachable = 4,

        /// <summary>The target refused the request (a code outside the public list).</summary>
        ConnectionRequestRejected = 5
    }

    public enum PushTargetRegisterResponseTag : byte
    {
        Success = 1,
        Rejected = 2,

        /// <summary>No answer yet (no wire value).</summary>
        Unknown = 0xFF
    }

    /// <summary>
    /// Result of push data transfers, also used for opening and closing push channels.
    /// </summary>
    public enum PushDataTransferResponseTag : byte
    {
        Unreachable = 0,
        Success = 1,
        SequenceInvalid = 2,
        Broken = 3
    }

    [Flags]
    public enum PushDataTransferStatus : byte
    {
        None = 0,
        Syn = 0x40,
        Final = 0x80
    }
}
