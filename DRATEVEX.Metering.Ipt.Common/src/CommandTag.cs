/*
 * Lists the 16-bit command codes carried in IP-T message headers.
 */
namespace DRATEVEX.Metering.Ipt.Common
{
    /// <summary>
    /// IP-T command codes. Bit 15 marks a request; (code &amp; 0x7000) == 0x7000 is the vendor range.
    /// </summary>
    public enum CommandTag : ushort
    {
        /// <summary>
        /// Each response code is its request code without bit 15: 0xC001 becomes 0x4001, 0x9003
        /// becomes 0x1003.
        /// </summary>
        PublicLoginRequest = 0xC001,
        ScrambledLoginRequest = 0xC002,
        PublicLoginResponse = 0x4001,
        ScrambledLoginResponse = 0x4002,
        LogoutResponse = 0x4004,
        PushTargetRegisterRequest = 0xC005,
        PushTargetRegisterResponse = 0x4005,
        WtgRequest = 0xC008,
        WtgResponse = 0x4008,
        PushChannelOpenRequest = 0x9000,
        PushChannelOpenResponse = 0x1000,
        PushChannelCloseRequest = 0x9001,
        PushChannelCloseResponse = 0x1001,
        PushDataTransferRequest = 0x9002,
        PushDataTransferResponse = 0x1002,
        ConnectionOpenRequest = 0x9003,
        ConnectionOpenResponse = 0x1003,
        ConnectionCloseRequest = 0x9004,
        ConnectionCloseResponse = 0x1004,
        ProtocolVersionRequest = 0xA000,
        ProtocolVersionResponse = 0x2000,
        DeviceSoftwareRequest = 0xA001,
        DeviceSoftwareResponse = 0x2001,
        DeviceIdentifierRequest = 0xA003,
        DeviceIdentifierResponse = 0x2003,
        UnknownCommandResponse = 0x7FFF,

        // vendor commands
        ConnectedDevicesRequest = 0xF001,
        /// <summary>
        /// 0x7001 is 0xF001 with bit 15 cleared, the response paired with ConnectedDevicesRequest.
        /// </summary>
        ConnectedDeviceResponse = 0x7001,
        LivePushResponse = 0x7002
    }
}
