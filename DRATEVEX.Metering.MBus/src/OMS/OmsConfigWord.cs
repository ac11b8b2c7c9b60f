/*
 * Decodes the 16-bit OMS configuration word and its optional extension byte. Every property first
 * reads Mode from bits 8 to 11, and Mode decides which bits the property uses; fields that do not
 * exist in that mode come back as null, 0 or false. SetExtensionField must be called before KeyId
 * or KeyDerivationFunction can give meaningful values, since until then the extension reads as 0.
 */
namespace DRATEVEX.Metering.MBus.OMS
{
    public class OmsConfigWord
    {
        private ushort configWord = 0x0000;
        private byte extension = 0;

        /// <summary>
        /// Bytes arrive low byte first: lsb 0x10 and msb 0x05 give 0x0510, so Mode is the enum
        /// value 5.
        /// </summary>
        public OmsConfigWord(byte lsbByte, byte msbByte)
        {
            configWord = (ushort)((msbByte << 8) | lsbByte);
        }

        public void SetExtensionField(byte cfe)
        {
            extension = cfe;
        }

        /// <summary>
        /// Bits 15, 14 and 13 are flags only in NoEncryption and Mode5 words; in Mode7 and Mode13
        /// bits 14 and 15 carry ContentOfTelegram instead, so these properties return null there.
        /// </summary>
        public bool? BidirectionalCommunication
        {
            get
            {
                switch (Mode)
                {
                    case OmsEncryptionMode.NoEncryption:
                    case OmsEncryptionMode.Mode5:
                        return (configWord & 0x8000) == 0x8000;
                }

                return null;
            }
        }

        public bool? Accessibility
        {
            get
            {
                switch (Mode)
                {
                    case OmsEncryptionMode.NoEncryption:
                    case OmsEncryptionMode.Mode5:
                        return (configWord & 0x4000) == 0x4000;
                }

                return null;
            }
        }

        public bool? Synchronous
        {
            get
            {
                switch (Mode)
                {
                    case OmsEncryptionMode.NoEncryption:
                    case OmsEncryptionMode.Mode5:
                        return (configWord & 0x2000) == 0x2000;
                }

                return null;
            }
        }

        /// <summary>
        /// For example, word 0x0700 gives enum value 7.
        /// </summary>
        public OmsEncryptionMode Mode => (OmsEncryptionMode)((configWord & 0x0F00) >> 8);


        /// <summary>
        /// NoEncryption, Mode5 and Mode7 take bits 4 to 7, while Mode13 takes the whole low byte; a
        /// low byte of 0x20 therefore means 2 blocks in Mode5 but 32 in Mode13, and any other mode
        /// gives 0.
        /// </summary>
        public int NumberOfEncryptedBlocks
        {
            get
            {
                switch (Mode)
                {
                    case OmsEncryptionMode.NoEncryption:
                    case OmsEncryptionMode.Mode5:
                    case OmsEncryptionMode.Mode7:
                        return (configWord & 0x000F0) >> 4;
                    case OmsEncryptionMode.Mode13:
                        // use only one byte for count of encrypted blocks
                        return ((configWord & 0x00FF) & 0xff);
                }

                return 0;
            }
        }

        /// <summary>
        /// Bits 2 and 3 are used for NoEncryption and Mode5, bits 14 and 15 for Mode7 and Mode13;
        /// any other mode yields enum value 0.
        /// </summary>
        public MeterTelegramContents ContentOfTelegram
        {
            get
            {
                switch (Mode)
                {
                    case OmsEncryptionMode.NoEncryption:
                    case OmsEncryptionMode.Mode5:
                        return (MeterTelegramContents)((configWord & 0x000C) >> 2);
                    case OmsEncryptionMode.Mode7:
                    case OmsEncryptionMode.Mode13:
                        return (MeterTelegramContents)((configWord & 0xC000) >> 14);
                }

                return 0;
            }
        }

        /// <summary>
        /// Only the low two bits, so the range is 0 to 3.
        /// </summary>
        public int? HopCounter
        {
            get
            {
                switch (Mode)
                {
                    case OmsEncryptionMode.NoEncryption:
                    case OmsEncryptionMode.Mode5:
                        return (configWord & 0x0003);
                }

                return null;
            }
        }

        /// <summary>
        /// Comes from the extension byte, not the word: the low nibble is KeyId and bits 4 and 5
        /// are the key derivation function, both for Mode7 only; extension 0x13 gives KeyId 3 and
        /// function 1.
        /// </summary>
        public byte? KeyId
        {
            get
            {
                switch (Mode)
                {
                    case OmsEncryptionMode.Mode7:
                        return (byte)(extension & 0xF);
                }

                return null;
            }
        }

        public byte? KeyDerivationFunction
        {
            get
            {
                switch (Mode)
                {
                    case OmsEncryptionMode.Mode7:
                        return (byte)((extension & 0x30) >> 4);
                }

                return null;
            }
        }

        /// <summary>
        /// True only for Mode7 and Mode13, though only Mode7 has properties here that decode the
        /// extension.
        /// </summary>
        public bool HasExtensionField
        {
            get
            {
                switch (Mode)
                {
                    case OmsEncryptionMode.Mode7:
                    case OmsEncryptionMode.Mode13:
                        return true;
                }

                return false;
            }
        }
    }
}
