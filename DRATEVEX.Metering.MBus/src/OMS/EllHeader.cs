/*
 * Parses the extended link layer header of a wireless M-Bus frame and, when its payload is
 * encrypted, decrypts it. Read accepts CI 0x8C to 0x8F, splits the communication-control byte into
 * flags, reads the access number and then branches on Type. Type1 stops there, Type2 reads the
 * session field, Type3 reads manufacturer, ident, version and device type, and any other type
 * reads both. Reading the session field either skips two CRC bytes or captures the rest of the
 * stream as EncryptedData, which Decrypt later turns into plain bytes with a caller-supplied key.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using DRATEVEX.Metering.MBus.Utils;

namespace DRATEVEX.Metering.MBus.OMS
{
    public partial class EllHeader : IFrameHeader
    {
        public byte ControlInformationField { get; set; }

        public byte[] EncryptedData { get; set; }


        public ExtendedLinkLayerHeaderType Type { get; set; }
        public ExtendedLinkLayerEncryption Enc { get; set; }
        public bool Bidirectional { get; set; }
        public bool ResponseDelay { get; set; }
        public bool Synchronized { get; set; }
        public bool Hop { get; set; }
        public bool Priority { get; set; }
        public bool Reachability { get; set; }
        public bool RepeatedAccess { get; set; }
        public byte CC { get; set; }
        public byte ACC { get; set; }
        public uint SN { get; set; }
        public byte CI { get; set; }
        public byte[] Manufacturer { get; set; }
        public byte[] Ident { get; set; }
        public byte Version { get; set; }
        public MBusMedium DeviceType { get; set; }
        public uint OperatingTime { get; set; }
        public uint Session { get; set; }


        public static bool IsEllHeader(byte ci)
        {
            switch (ci)
            {
                case 0x8c: return true;
                case 0x8d: return true;
                case 0x8e: return true;
                case 0x8f: return true;
            }

            return false;
        }

        public void Read(byte ci, MemoryStream stream)
        {
            if (IsEllHeader(ci) == false)
            {
                throw new ArgumentException(string.Format("CI = {0:X2} not supported for ELL", ci));
            }

            ControlInformationField = ci;
            Type = (ExtendedLinkLayerHeaderType)ci;

            CC = (byte)stream.ReadByte();
            // Bit 0 of CC is not decoded; for example CC 0x44 sets Reachability and ResponseDelay
            // and leaves all other flags false.
            RepeatedAccess = (CC & 0x02) > 0;
            Reachability = (CC & 0x04) > 0;
            Priority = (CC & 0x08) > 0;
            Hop = (CC & 0x10) > 0;
            Synchronized = (CC & 0x20) > 0;
            ResponseDelay = (CC & 0x40) > 0;
            Bidirectional = (CC & 0x80) > 0;

            ACC = (byte)stream.ReadByte();

            switch (Type)
            {
                case ExtendedLinkLayerHeaderType.Type1:
                    break;

                case ExtendedLinkLayerHeaderType.Type2:
                    ReadEncryptedData(stream);
                    break;

                default:
                    Manufacturer = MemoryStreamExtensions.ReadBytes(stream, 2);
                    Ident = MemoryStreamExtensions.ReadBytes(stream, 4);
                    Version = (byte)stream.ReadByte();
                    DeviceType = (MBusMedium)stream.ReadByte();
                    // Type3 ends after the address fields; other types reaching this point go on
                    // to the session field.
                    if (Type == ExtendedLinkLayerHeaderType.Type3)
                    {
                        break;
                    }
                    ReadEncryptedData(stream);
                    break;
            }
        }

        private void ReadEncryptedData(MemoryStream stream)
        {
            // Little-endian uint: the top three bits give Enc, bits 4 to 28 OperatingTime and the
            // low four bits Session; for example 0x20000013 gives Enc value 1, OperatingTime 1 and
            // Session 3.
            SN = MemoryStreamExtensions.ReadUInt(stream);
            Enc = (ExtendedLinkLayerEncryption)((SN & 0xE0000000) >> 29);
            OperatingTime = (SN & 0x1FFFFFF0) >> 4;
            Session = SN & 0x0F;
            if (Enc == ExtendedLinkLayerEncryption.None)
            {
                // Plain payload: skip the PayloadCRC and leave the rest to the following layers.
                stream.Position += 2;
                return;
            }

            // EncryptedData runs from after the session field to the end of the stream, including
            // the two leading CRC bytes that Decrypt checks and strips.
            long bytesLeft = stream.Length - stream.Position;
            byte[] data = new byte[bytesLeft];
            stream.Read(data, 0, data.Length);
            EncryptedData = data;
        }

        /// <summary>
        /// AES-128 in counter mode. The counter block is manufacturer (2 bytes), ident (6 bytes),
        /// CC with bits 0x10 and 0x02 cleared, SN in little-endian order and three zero bytes. Read
        /// must already have set EncryptedData, CC and SN.
        /// </summary>
        public byte[] Decrypt(byte[] key, byte[] manufacturer, byte[] ident)
        {
            byte[] decrypted = new byte[EncryptedData.Length];

            var IV = new byte[]
            {
                manufacturer[0], manufacturer[1],
                ident[0], ident[1], ident[2], ident[3], ident[4], ident[5],
                (byte) (CC & ~(0b10000 | 0b10)),
                (byte) (SN & 0xFF),
                (byte) ((SN & 0xFF00) >> 8),
                (byte) ((SN & 0xFF0000) >> 16),
                (byte) ((SN & 0xFF000000) >> 24),
                0, 0, 0
            };

            // ECB without padding on a single 16-byte block is a raw AES block encryption; the
            // counter block is encrypted to form a keystream that is XORed with the data, so the
            // encryptor is used even though this decrypts.
            var aes = new RijndaelManaged();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            aes.KeySize = 128;
            aes.Key = key;

            // i advances only in the inner loop, by up to 16 bytes per keystream block, so a final
            // partial block uses only the keystream bytes it needs; 20 bytes use two blocks, the
            // second for 4 bytes.
            for (int i = 0; i < EncryptedData.Length;)
            {
                using (ICryptoTransform decryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                {
                    byte[] IVEncrypted = new byte[16];
                    decryptor.TransformBlock(IV, 0, IV.Length, IVEncrypted, 0);

                    for (int ii = 0; ii < 16 && i < EncryptedData.Length; ii++, i++)
                    {
                        decrypted[i] = (byte)(EncryptedData[i] ^ IVEncrypted[ii]);
                    }
                }
                // Only the last counter byte is incremented, once per 16-byte block.
                IV[15]++;
            }

            // check CRC
            ushort crc = Crc16.Calc(decrypted.Skip(2));
            // The first two decrypted bytes hold a little-endian CRC over the rest; a mismatch,
            // such as from a wrong key, returns null instead of throwing.
            if (crc != ((decrypted[1] << 8) | decrypted[0]))
            {
                return null;
            }

            // On success the CRC bytes are dropped, so the result is two bytes shorter than
            // EncryptedData.
            return decrypted.Skip(2).ToArray();
        }
    }
}
