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

    /// <summary>
    /// Two-byte configuration field from the TPL header, with the low byte first as passed to the
    /// constructor.
    /// </summary>
    public class OmsConfigWord
    {
        public OmsConfigWord(byte ch, byte cl)
        {
            ContentHigh = ch;
            ContentLow  = cl;
        }

        public byte ContentLow { get; }
        public byte ContentHigh { get; }

		public byte ContentLowWithoutExtensionBits => (byte)((uint)ContentLow & 0x07);

        /// <summary>
        /// Takes the low 5 bits of ContentLow, so values 16 to 31 fall outside the named modes and
        /// EncryptionMode maps them to Unknown.
        /// </summary>
        public OmsEncryptionMode Mode => (OmsEncryptionMode)((uint)ContentLow & 0x1F);
        
        /// <summary>
        /// Encrypted blocks e2 (Mode 5) Decrypted Frames. DLA, CI (wenn vorhanden), ACC, Status, Cfg, Cfg Ext(wenn
        /// vorhanden) bleiben im mode 5 unverschlüsselt. (OMS ref S.6-3)
        ///
        /// Encrypted blocks e3 (Mode7) Data field of transport layer. Abb 6-3
        /// </summary>
        public uint NumberOfEncryptedBlocks => (uint)(ContentHigh & 0xF0) >> 4;

        /// <summary>
        /// When any of the low three bits of ContentHigh is set, TplHeader reads one more byte as
        /// the extension field.
        /// </summary>
        public bool HasExtensionField => (ContentHigh & 0x07) > 0;

        public void SetExtensionField(byte extensionField)
        {
            ExtensionField = extensionField;
        }

        public byte? ExtensionField { get; private set; }

        /// <summary>
        /// only Low
        /// </summary>
        public ushort Value => (byte)(ContentLow & 0x07);

    }
}
