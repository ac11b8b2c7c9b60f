using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace DRATEVEX.Metering.MBus.OMS
{
    /// <summary>
    /// When Fragmentiation is used, detecting missed preceding telegrams can only happen, if these telegrams
    /// are not received at all or if they reach the receiver in the wrong order. Because of the tamper protection
    /// considerations, detection of preceding telegrams missed by the receiver shall be possible in the next
    /// preceding telegram following them.
    /// </summary>
    public enum AuthenticationType : byte
    {
        /// <summary>
        /// No Authentication
        /// </summary>
        None = 0,

        /// <summary>
        /// MAC computed using CMAC-AES128, MAC length = 4 Byte
        /// </summary>
        CmacAes128Mac4 = 0b100,

        /// <summary>
        /// MAC computed using CMAC-AES128, MAC length = 8 Byte
        /// </summary>
        CmacAes128Mac8 = 0b101,

        /// <summary>
        /// MAC computed using CMAC-AES128, MAC length = 12 Byte
        /// </summary>
        CmacAes128Mac12 = 0b110,

        /// <summary>
        /// MAC computed using CMAC-AES128, MAC length = 16 Byte<br />
        /// MAC length is 2 Byte
        /// </summary>
        CmacAes128Mac16 = 0b111
    }

    /// <summary>
    /// Authentication Fragmentation Layer (AFL)
    ///
    /// The Authentication and Fragmentation Layer is used to carry security information, which is required for
    /// authentication of the message sender, and all other information belonging or related to authentication.
    /// </summary>
    public class AflHeader
    {
        /// <summary>
        /// 1 Byte lang<br />
        /// 1 Byte long
        /// </summary>
        public byte AFLLengthField { get; set; }

        /// <summary>
        /// 1 Byte lang<br />
        /// 1 Byte long
        /// </summary>
        public byte FragmentLengthField { get; set; }

        /// <summary>
        /// 1 Byte lang<br />
        /// 1 Byte long
        /// </summary>
        public byte MessageControlField { get; set; }

        /// <summary>
        /// Counter which is common for a complete message that may be fragmented into several telegrams. 4 Bytes lang <br />
        /// This counter shall be initialized to 0 on the Receiver side.
        ///
        /// 4 Bytes long
        /// </summary>
        public byte[] MessageCounter { get; set; }

        /// <summary>
        /// Length of the complete message, including also all protocol fields. 2 Bytes lang <br />
        /// Length is optional, has to be present in the first telegram for delayed authetication mode.
        /// Not allowed otherwise.
        ///
        /// 2 Bytes lang
        /// </summary>
        public byte[] MessageLengthField { get; set; }

        /// <summary>
        /// Message authentication code, its length is indicated by the Authentication Type field
        /// </summary>
        public byte[] MAC { get; set; }


        /// <summary>
        /// <para>
        /// Fragment Control Field<br />
        /// 0000 | 0101<br />
        /// ---- +---
        /// Byte | OMS No.
        /// Bit number
        /// </para>
        ///
        /// <para>
        /// This field is tested existing "&lt; 0x80" if
        /// <see cref="AflHeader.MessageControlField"/>
        /// "skip AFL part" is "0".
        /// </para>
        /// </summary>
        /// <example>
        /// 0x87
        /// 1000 0111
        /// Bit  | Value<br />
        /// -----+---------
        /// 0..5 | reserved<br />
        /// 6    | 1 Fragment<br />
        /// 7    | 0 Big Endian
        /// </example>
        public AflFragmentationControlField FCL
        {
            get;
            set;
        }

        public ulong FragmentLengthFieldInBytes => FragmentLengthField;

        /// <summary>
        /// The mask 0x0F also covers the authentication bits and the message-length bit, so any
        /// authentication setting makes a 4-byte counter count as present.
        /// </summary>
        public bool IsMessageCounterPresent => (MessageControlField & 0x0FU) != 0;

        /// <summary>
        /// Only bit 6 of the fragmentation control value marks a fragmented message. FCL is never
        /// assigned by Read, so this property stays false unless a caller sets it.
        /// </summary>
        public bool IsFragmented => FCL != null && (FCL.Value & 0x40) > 0;

        public AuthenticationType AuthenticationType => (AuthenticationType)(MessageControlField & 0x07U);

        public bool MessageLengthInMessagePresent => (MessageControlField & 0x08U) > 0;

        /// <summary>
        /// Returns the masked bits unshifted, which is why the enum values are written as multiples
        /// of 0x10.
        /// </summary>
        public AflMessageKeyType MessageKeyType => (AflMessageKeyType)(MessageControlField & 0x30U);

        public bool SkipAflPart => (MessageControlField & 0x80) != 0;

        public static bool IsAflHeader(byte ci) => ci == 0x90;

        /// <summary>
        /// Reads in field order: length, fragment length, message control, then the optional
        /// counter, the optional 2-byte length, and finally a MAC whose size is set by the
        /// authentication type. Reading out of this order shifts every following field.
        /// </summary>
        public void Read(byte ci, MemoryStream stream)
        {
            if(ci != 0x90)
                throw new ArgumentException($"CI = {ci:X2} not supported for AFL",nameof(ci));

            AFLLengthField = (byte)stream.ReadByte();
            FragmentLengthField = (byte)stream.ReadByte();

            MessageControlField = (byte)stream.ReadByte();

            if(IsMessageCounterPresent)
            {
                MessageCounter = new byte[4];
                // ReSharper disable once UnusedVariable
                var read = stream.Read(MessageCounter, 0, MessageCounter.Length);
                // ReSharper disable UnusedVariable
            }

            if(MessageLengthInMessagePresent)
            {
                MessageLengthField = new byte[2];
                var read = stream.Read(MessageLengthField, 0, MessageLengthField.Length);
            }

            var authenticationType = AuthenticationType;
            if(authenticationType != AuthenticationType.None)
            {
                int bytesToRead;

                switch(authenticationType)
                {
                    case AuthenticationType.CmacAes128Mac4:
                        bytesToRead = 4;
                        break;

                    case AuthenticationType.CmacAes128Mac8:
                        bytesToRead = 8;
                        break;

                    case AuthenticationType.CmacAes128Mac12:
                        bytesToRead = 12;
                        break;

                    case AuthenticationType.CmacAes128Mac16:
                        bytesToRead = 16;
                        break;

                    // Authentication types 1 to 3 have no defined MAC length and are rejected
                    // here.
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                MAC = new byte[bytesToRead];
                var read = stream.Read(MAC, 0, MAC.Length);
            }

            // Checked after all fields are read, so the stream has already advanced past the
            // header when this throws.
            if(IsFragmented)
            {
                throw new NotSupportedException("AFL fragmentation is not supported");
            }
        }

        public AflHeader()
        {
        }

        public enum AflMessageKeyType
        {
            /// <summary>
            /// No KEY used
            /// </summary>
            NotUsed = 0b00__0000,

            /// <summary>
            /// KEY of device (hard coded, provisioned, or derived from hard coded KEY)
            /// </summary>
            KeyOfDevice = 0b01__0000,

            /// <summary>
            /// KEY of communication module (provisioned)
            /// </summary>
            KeyOfCommunicationModule = 0b10__0000,

            /// <summary>
            /// Other KEY (e.g. gateway). Unspecified for this profile.
            /// </summary>
            OtherKey = 0b11__0000
        }

        public class AflFragmentationControlField
        {
            public AflFragmentationControlField(byte b)
            {
                Raw = b;
            }

            /// <summary>
            /// Raw is a byte, so the 10-bit mask can only ever return the low 8 bits.
            /// HasLastFragment tests bit 9, which a byte never has set, so it is always false.
            /// </summary>
            public ushort Value => (ushort) (Raw & 0b0000_0011_1111_1111);

            [SuppressMessage("ReSharper", "UnusedMember.Local")]
            private byte Raw { get; }

            public bool HasLastFragment => (Raw & 0b0000_0010_0000_0000) > 0;
            
            /// <summary>
            /// Shifts right by 2 and masks, which gives bits 2 to 7 of Raw, a value from 0 to 63.
            /// </summary>
            public int FragmentedFrameNumber => Raw >> 2 & 0b1111111111;

            /// <summary>
            /// 0 to 1024
            /// </summary>
            public ushort FragmentedFrameNumberTotal => (ushort) (Raw & 0b0000_0011_1111_1111);
        }
    }
}
