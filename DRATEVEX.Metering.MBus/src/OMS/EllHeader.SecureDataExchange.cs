using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
#nullable enable
namespace DRATEVEX.Metering.MBus.OMS
{
    public enum ExtendedLinkLayerEncryption
    {
        None = 0,
        Aes128Ctr = 1
    }

    public enum ExtendedLinkLayerHeaderType : byte
    {
        Type1 = 0x8C,
        Type2 = 0x8D,
        Type3 = 0x8E,
        Type4 = 0x8F
    }

    /// <summary>
    /// Extended Link Layer (ELL)
    /// <p></p>
    /// The Extended Link Layer is used to transport addressing/identification information for
    /// communication addressing and radio subnet identification, communication parameters like the
    /// encryption key and the encryption type, and encryption synchronization information, which is
    /// transferred between the Gateway (or an M-Bus unit converter connected to it) and M-Bus slaves
    /// which are connected by the event of implementation to different media.
    /// </summary>
    public partial class EllHeader
    {
        /// <summary>
        /// CMD 1 Byte long
        /// </summary>
        public byte      Cmd { get; set; }
        /// <summary>
        /// CC 1 Byte long
        /// </summary>
        public byte      Cc  { get; set; }
        /// <summary>
        /// ACC 1 Byte long
        /// </summary>
        public byte      Acc { get; set; }
        /// <summary>
        /// <see cref="Pri"/>
        /// </summary>
        public byte      Pr  { get; set; }
        /// <summary>
        /// <see cref="Enc"/>
        /// </summary>
        public byte      Kr  { get; set; }
        
        /// <summary>
        /// ICH_K
        /// </summary>
        public byte[]?    Key { get; set; }
        /// <summary>
        /// if flag&0x20 &gt; 0
        /// </summary>
        public byte?     Rsp { get; set; }
        
        /// <summary>
        /// Initialisation Vector. <p></p>
        /// (Info code) OK  for no backward frame
        /// </summary>
        public byte[]?    Iv  { get; set; }
        /// <summary>
        /// Because Cmd is the CI byte, these flags test bits of the CI itself. For example, CI 0x8E
        /// has bit 0x02 set, so it takes the session-number path.
        /// </summary>
        public bool ContainsSessionNumber => (Cmd & 0x02) > 0;
        public bool SyncronizationField => (Cmd & 0x04) > 0;
        public bool ContainsResponseField => (Cmd & 0b000100000) > 0;
        public bool IsMessageCounterPresent => (Cc & 0x10) > 0;
        public bool      ContainsAccessibilityCounter => (Cc & 0x20) != 0;
        /// <summary>
        /// Priority 0 (low), 1 (high)
        /// </summary>
        public byte Pri => (byte) ((Cc & 0x08) >> 3);

        /// <summary>
        /// Tests the same bit as ContainsAccessibilityCounter.
        /// </summary>
        public bool HasPayloadCrc => (Cc & 0x20) > 0;
        
        /// <summary>
        /// IV + Data
        /// </summary>
        public byte[]? EncryptedPayload { get; set; }
        
        /// <summary>
        /// The 4-byte session number field (SN) as Read takes it; 0 for the ELL variants without one.
        /// </summary>
        public int SessionNumber => (int)SN;

        /// <summary>
        /// A 16-byte buffer built from 12 IV bytes and 4 key bytes, to which a 6-byte server id is
        /// appended to form a 22-byte result.
        /// </summary>
        public class SecureDataExchangeInitializationVector
        {
            public SecureDataExchangeInitializationVector(byte accessibilityCounter, byte[] key, byte[] iv)
            {
                // The accessibility counter is written into bytes 12 to 15 first. The key loop
                // that follows overwrites those same bytes, so the key bytes win.
                AccessibilityCounter = accessibilityCounter;
                
                for (int i = 0; i < 12; i++)
                    this[i] = iv[i];

                for (int i = 0; i < 4; i++)
                    this[i + 12] = key[i];
            }

            public byte this[int index]
            {
                get => Payload[index];
                set => Payload[index] = value;
            }

            /// <param name="serverId">Device ID - 6 bytes</param>
            public byte[] BuildInitialisVector(byte[] serverId)
            {
                if (serverId.Length != 6)
                    throw new InvalidDataException($"{nameof(serverId)}: length has to be 6");

                // Copies the 16-byte payload and appends the 6-byte id, giving 22 bytes. The
                // stored payload is left untouched.
                var payload = new List<byte>(Payload);
                payload.AddRange(serverId);
                
                return payload.ToArray();
            }

            private byte[] Payload { get; } = new byte[16];
            private byte accessibilityCounter;

            public byte AccessibilityCounter
            {
                get
                {
                    return accessibilityCounter;
                }
                set
                {
                    accessibilityCounter = value;

                    this[12] = this.accessibilityCounter;
                    this[13] = this.accessibilityCounter;
                    this[14] = this.accessibilityCounter;
                    this[15] = this.accessibilityCounter;
                }
            }

            public ushort Crc
            {
                get
                {
                    return (ushort) (
                        this[0] |
                        this[1] << 8);
                }
            }

            public byte ApplicationErrorCode
            {
                get
                {
                    return this[2];
                }
                // ReSharper disable once UnusedMember.Local
                set
                {
                    this[2] = value;
                }
            }

            public bool PowerLow
            {
                get
                {
                    return (this[3] & 0x80) != 0;
                }
            }

            /// <summary>
            /// identify situationswhere data was accessed on the wireless link (a link alert, not an alarm state necessarily)
            /// </summary>
            public bool PermanentError
            {
                get { return (this[3] & 0x40) != 0; }
            }

            public bool TemporaryError
            {
                get { return (this[3] & 0x20) != 0; }
            }

            public uint Reserved
            {
                get
                {
                    // Combines bytes 3 to 5 as a big-endian 24-bit value. Byte 3 here also carries
                    // the PowerLow and error flag bits.
                    return (uint) (
                        this[3] << 16 |
                        this[4] << 8 |
                        this[5] << 0);
                }
            }
        }
    }
}
