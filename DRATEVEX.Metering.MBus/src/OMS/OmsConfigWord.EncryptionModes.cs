#pragma warning disable 1591

namespace DRATEVEX.Metering.MBus.OMS
{
    public enum OmsEncryptionMode
    {
        NoEncryption          = 0,  // No encryption
        Mode1                = 1,  // Reserved
        Mode2               = 2,  // Reserved
        Mode3               = 3,  // Reserved
        Mode4= 4,  // AES-128, CBC; no initialization vector used
        Mode5          = 5,  // AES-128, CBC; initialization vector used
        ReservedMode6       = 6,  // Reserved
        Mode7 = 7,  // AES-128, CBC with CMAC calculation using NIST 800-38B CMAC; initialization vector used
        Mode8            = 8,  // Reserved
        Mode9          = 9,  // Reserved
        Mode10         = 10, // Reserved
        Mode11      = 11, // Reserved
        Mode12   = 12, // Reserved
        Mode13 = 13, // AES-128, CBC with CMAC calculation using NIST 800-38B CMAC; CBC and CMAC use separately derived keys; initialization vector used
        Mode14        = 14, // Reserved
        Mode15         = 15  // Reserved
    }

    public enum EncryptionMode
    {
        None = 0,
        En13757 = 1,
        OmsSecurityMode4 = 2,
        OmsSecurityMode5 = 3,
        OmsSecurityMode7 = 4,
        OmsSecurityMode13 = 5,
        Unknown = 6
    }
}
