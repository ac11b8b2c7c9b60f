/*
 * Parses a wireless M-Bus/OMS frame into its layered headers and its decoded data records,
 * decrypting first when needed. SetData reads the data link header, then ReadHeaders walks the CI
 * bytes and builds extended link, authentication/fragmentation, transport and application header
 * objects, each consuming its own part of the stream. If the frame is not encrypted, the transport
 * data (or else the application data) is parsed into VariableDataBlocks at once. Otherwise SetData
 * leaves the blocks untouched, and the caller must call Decrypt with a key afterwards. Decrypt
 * picks the extended link path or a transport security mode, checks the plaintext and only then
 * parses it. Identity properties prefer a long transport header over the data link header.
 */
using DRATEVEX.Common.Utils;
using DRATEVEX.Metering.MBus.Utils;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Pc_Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace DRATEVEX.Metering.MBus.OMS
{
    /// <summary>
    /// Represents the OMS telegram format
    ///
    /// Source http://oms-group.org/de/spezifikation/
    /// </summary>
    public class OmsTelegram : IMBusTelegram
    {
        /// <summary>
        /// Filled by SetData and ReadHeaders. Each header except dataLinkLayer stays null when the
        /// frame lacks that layer. A later header of the same kind, for example one found again in
        /// the plaintext of an extended-link decryption, replaces the earlier one.
        /// </summary>
        private DllHeader dataLinkLayer;
        private EllHeader extendedLinkLayer;
        private AflHeader authentificationFragmentationLayer;
        private TplHeader transportLayer;
        private AplHeader applicationLayer;

        /// <summary>
        /// Null until SetData has read the data link header.
        /// </summary>
        public string Manufacturer => this.dataLinkLayer?.Manufacturer;

        public uint IdentNumber
        {
            get
            {
                // A long transport header carries the meter's own ident, so it wins over the data
                // link ident. The result is 0 before SetData.
                if(transportLayer != null && !transportLayer.IsShort)
                    return transportLayer.Ident;

                return this.dataLinkLayer?.Ident ?? 0; 
            }
        }

        public byte Version => this.dataLinkLayer?.Version ?? 0;

        public MBusMedium DeviceType
        {
            get
            {
                // Same preference as IdentNumber. A short transport header falls through to the
                // data link header's device type.
                if(transportLayer != null && !transportLayer.IsShort)
                    return transportLayer.DeviceType;

                return this.dataLinkLayer?.DeviceType ?? MBusMedium.Others;
            }
        }

        /// <summary>
        /// Taken only from the transport header. A short header never sets DeviceType, so it stays
        /// at the enum default, Others.
        /// </summary>
        public MBusMedium MeterMedium => transportLayer?.DeviceType ?? MBusMedium.Others;
        public MBusMedium Medium => this.DeviceType;
        public TplHeader TransportLayerHeader => transportLayer;

        /// <summary>
        /// M and A fields of the meter for the IV and the key derivation: a long TPL header (e.g. behind a
        /// radio adapter) carries the meter's own identity (ident 4, M 2, version, type), else the DLL's.
        /// </summary>
        private byte[] MeterManufacturerField => transportLayer != null && !transportLayer.IsShort
            ? transportLayer.HeaderData.Skip(5).Take(2).ToArray() : dataLinkLayer.ManufacturerField;

        /// <summary>
        /// Gives six bytes. From a long transport header these are HeaderData[1..4], the ident
        /// after the CI byte at index 0, followed by HeaderData[7..8], the version and device type.
        /// Otherwise the data link address field is used. Mode 5 uses all six bytes; Mode 7 uses
        /// only the first four.
        /// </summary>
        private byte[] MeterAddressField => transportLayer != null && !transportLayer.IsShort
            ? transportLayer.HeaderData.Skip(1).Take(4).Concat(transportLayer.HeaderData.Skip(7).Take(2)).ToArray()
            : dataLinkLayer.AddressField;

        /// <summary>
        /// Returns true after parsing plain data, and also true for an encrypted frame, which gets
        /// no blocks until Decrypt runs. Returns false when no layer carried data.
        /// </summary>
        public bool SetData(IList<byte> rawData)
        {
            MemoryStream ms = new MemoryStream(rawData.ToArray());

            // The data link header is always read first, before any CI byte is examined.
            this.dataLinkLayer = new DllHeader();
            this.dataLinkLayer.Read(ms);

            if(!ReadHeaders(ms))
                return false;

            if(IsEncrypted)
                return true;

            // Transport data takes precedence over application data. It is null for a transport
            // header with CI 0x8A or 0x8B, because those headers read no data.
            var data = transportLayer?.Data ?? applicationLayer?.Data;
            if(data != null)
            {
                // Only the first byte is tested. For example, data 2F 2F 04 13 … starts parsing at
                // index 2, while 04 13 … starts at index 0.
                var start = data.Length > 0 && data[0] == 0x2F ? 2 : 0;
                ParseApplicationData(data, start);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The same list instance is kept for the object's lifetime. ParseApplicationData clears
        /// and refills it.
        /// </summary>
        public List<VariableDataBlock> VariableDataBlocks { get; } = new List<VariableDataBlock>();

        private bool ReadHeaders(MemoryStream ms)
        {
            // Each pass reads one CI byte. A recognized header reads its own fields from the
            // stream; an unrecognized byte is simply skipped. The checks run in the order extended
            // link, authentication, transport, application, so a CI matched earlier is never tried
            // later. A transport header with data consumes the rest of the stream and so normally
            // ends the loop. The method always returns true.
            while(ms.HasMoreData())
            {
                var ci = (byte)ms.ReadByte();

                if(EllHeader.IsEllHeader(ci))
                {
                    this.extendedLinkLayer = new EllHeader();
                    extendedLinkLayer.Read(ci, ms);
                    continue;
                }

                if(AflHeader.IsAflHeader(ci))
                {
                    this.authentificationFragmentationLayer = new AflHeader();
                    this.authentificationFragmentationLayer.Read(ci, ms);
                    continue;
                }

                if(TplHeader.IsTplHeader(ci))
                {
                    this.transportLayer = new TplHeader();
                    this.transportLayer.Read(ci, ms);
                    continue;
                }

                if(AplHeader.IsAplHeader(ci))
                {
                    this.applicationLayer = new AplHeader();
                    this.applicationLayer.Read(ci, ms);
                }
            }

            return true;
        }

        /// <summary>
        /// With no transport header, the status is 0, which is NoError.
        /// </summary>
        public MBusStatus MeterStatus => (MBusStatus)(transportLayer?.Status ?? 0);

        /// <summary>
        /// &amp;&amp; binds tighter than ||. Either an extended link Enc value other than 0 or a
        /// transport configuration mode other than NoEncryption marks the frame as encrypted.
        /// </summary>
        public bool IsEncrypted =>
            extendedLinkLayer != null && extendedLinkLayer.Enc != 0 ||
            transportLayer != null && transportLayer.ConfigurationField.Mode != 0;

        public EncryptionMode EncryptionMode
        {
            get
            {
                if(!IsEncrypted)
                    return EncryptionMode.None;

                // The extended link layer is checked first, mirroring the branch order in Decrypt.
                if(extendedLinkLayer != null && extendedLinkLayer.Enc != 0)
                    return EncryptionMode.En13757;

                if(transportLayer != null)
                {
                    switch(transportLayer.ConfigurationField.Mode)
                    {
                        case OmsEncryptionMode.NoEncryption:
                            return EncryptionMode.None;
                        case OmsEncryptionMode.Mode4:
                            return EncryptionMode.OmsSecurityMode4;
                        case OmsEncryptionMode.Mode5:
                            return EncryptionMode.OmsSecurityMode5;
                        case OmsEncryptionMode.Mode7:
                            return EncryptionMode.OmsSecurityMode7;
                        case OmsEncryptionMode.Mode13:
                            return EncryptionMode.OmsSecurityMode13;
                    }
                }

                // Reached for transport modes not listed above, such as the reserved modes.
                return EncryptionMode.Unknown;
            }
        }

        /// <summary>
        /// The filler byte a correct decryption must produce at the start of the plaintext.
        /// </summary>
        private const byte EncryptionVerification = 0x2F;

        /// <summary>
        /// Call this only after SetData. An unencrypted frame returns true without reparsing,
        /// because SetData already parsed it. Mode 4 and every mode other than 5 and 7 return
        /// false.
        /// </summary>
        public bool Decrypt(byte[] key)
        {
            if(!IsEncrypted)
                return true;

            // This path is taken whenever the extended link header holds encrypted data, even if
            // the transport layer also declares a mode.
            if (extendedLinkLayer?.EncryptedData != null)    // EN13757-3 !!
                return DecryptExtendedLinkLayerFrame(key);

            if(transportLayer == null || transportLayer.Data == null)
                return false;

            switch(transportLayer.ConfigurationField.Mode)
            {
                case OmsEncryptionMode.Mode4:
                    return false;

                case OmsEncryptionMode.Mode5:
                    return DecryptOmsMode5(key);

                case OmsEncryptionMode.Mode7:
                    return DecryptOmsMode7(key);
            }

            return false;
        }

        /// <summary>
        /// The MAC input is the AFL message control field, the 4-byte counter, the optional 2-byte
        /// length, then the TPL header bytes and the still-encrypted data, so the MAC is verified
        /// before decryption. Byte 0 of macData selects the derived key: 0x01 gives the MAC key and
        /// 0x00 gives the encryption key. The remaining bytes are the counter, the meter's four ident
        /// bytes and 0x07 padding up to 16 bytes.
        /// </summary>
        private bool DecryptOmsMode7(byte[] key)
        {
            byte[] messageWithoutEncryption;

            int dataStart;

            // transportLayer is already known to be non-null here, because Decrypt checked it
            // before choosing Mode 7.
            if(authentificationFragmentationLayer == null ||
               authentificationFragmentationLayer.MessageCounter == null ||
               authentificationFragmentationLayer.MAC == null ||
               (authentificationFragmentationLayer.MessageLengthInMessagePresent && authentificationFragmentationLayer.MessageLengthField == null) ||
               transportLayer.HeaderData == null ||
               transportLayer.Data == null)
                return false;

            // The MAC input prefix is 1 control byte plus 4 counter bytes, plus 2 length bytes
            // when present: 5 or 7. For example, an 11-byte transport header with 32 data bytes
            // and no length field gives a 48-byte buffer, with the header at 5..15 and the data at
            // 16..47.
            if(authentificationFragmentationLayer.MessageLengthInMessagePresent)
            {
                messageWithoutEncryption = new byte[transportLayer.HeaderData.Length + transportLayer.Data.Length + 7];
                dataStart                = 7;
            }
            else
            {
                messageWithoutEncryption = new byte[transportLayer.HeaderData.Length + transportLayer.Data.Length + 5];
                dataStart                = 5;
            }

            messageWithoutEncryption[0] = authentificationFragmentationLayer.MessageControlField;
            messageWithoutEncryption[1] = authentificationFragmentationLayer.MessageCounter[0];
            messageWithoutEncryption[2] = authentificationFragmentationLayer.MessageCounter[1];
            messageWithoutEncryption[3] = authentificationFragmentationLayer.MessageCounter[2];
            messageWithoutEncryption[4] = authentificationFragmentationLayer.MessageCounter[3];

            if(authentificationFragmentationLayer.MessageLengthInMessagePresent)
            {
                messageWithoutEncryption[5] = authentificationFragmentationLayer.MessageLengthField[0];
                messageWithoutEncryption[6] = authentificationFragmentationLayer.MessageLengthField[1];
            }

            Array.Copy(
                transportLayer.HeaderData, 0,
                messageWithoutEncryption, dataStart, transportLayer.HeaderData.Length);
            Array.Copy(
                transportLayer.Data, 0, messageWithoutEncryption, dataStart + transportLayer.HeaderData.Length, transportLayer.Data.Length
            );
            
            // Mode 7 additional parameter for 1st K_Mac Key
            var address = MeterAddressField;
            var macData = new byte[]
            {
                0x01, // Mode 7 additional parameter
                authentificationFragmentationLayer.MessageCounter[0],
                authentificationFragmentationLayer.MessageCounter[1],
                authentificationFragmentationLayer.MessageCounter[2],
                authentificationFragmentationLayer.MessageCounter[3],
                address[0],
                address[1],
                address[2],
                address[3],
                0x07,
                0x07,
                0x07,
                0x07,
                0x07,
                0x07,
                0x07
            };

            // Two CMAC steps. The first derives K_Mac from the master key; the second computes the
            // tag over the message with K_Mac. Only the first MAC.Length bytes of the 16-byte tag
            // are compared, so a 4, 8 or 12-byte MAC still matches.
            var k_Mac         = Aes128.Cmac(key, macData);
            var check_mac_tag = Aes128.Cmac(k_Mac, messageWithoutEncryption);

            if(!check_mac_tag.Take(authentificationFragmentationLayer.MAC.Length).SequenceEqual(authentificationFragmentationLayer.MAC))
                return false;

            // The same derivation input is reused with only byte 0 changed, so K_Enc differs from
            // K_Mac solely by that byte.
            macData[0]  = 0x00; // Mode 7 additional parameter
            var k_Enc   = Aes128.Cmac(key, macData);
            // Mode 7 decrypts with an all-zero IV and the derived key, not the master key.
            var payload = DecryptData(transportLayer.Data, k_Enc, new byte[16], transportLayer.ConfigurationField.NumberOfEncryptedBlocks);

            // An empty list means DecryptData caught an exception.
            if(payload.Count == 0)
                return false;

            // A first byte other than 0x2F is taken as a failed decryption, with no blocks parsed.
            if(payload[0] != EncryptionVerification)
                return false;

            // Two bytes are skipped here, although only the first one was checked above.
            ParseApplicationData(payload, 2);

            return true;
        }

        private bool DecryptOmsMode5(byte[] key)
        {
            // The 16-byte IV is the meter's 2 manufacturer bytes and 6 address bytes, and the access
            // number repeated 8 times.
            var manufacturer = MeterManufacturerField;
            var address = MeterAddressField;
            var iv = new[]
            {
                manufacturer[0],
                manufacturer[1],
                address[0],
                address[1],
                address[2],
                address[3],
                address[4],
                address[5],
                transportLayer.AccessNumber,
                transportLayer.AccessNumber,
                transportLayer.AccessNumber,
                transportLayer.AccessNumber,
                transportLayer.AccessNumber,
                transportLayer.AccessNumber,
                transportLayer.AccessNumber,
                transportLayer.AccessNumber
            };

            // Mode 5 uses the master key directly, with no derivation step.
            var payload =
                DecryptData(
                    transportLayer.Data,
                    key,
                    iv,
                    transportLayer.ConfigurationField.NumberOfEncryptedBlocks);

            if(payload.Count == 0)
                return false;

            // A wrong key gives no leading 2F 2F.
            if(payload[0] != EncryptionVerification || payload[1] != EncryptionVerification)
                return false;

            ParseApplicationData(payload, 2);

            return true;
        }

        /// <summary>
        /// Decrypts the first numberOfEncryptedBlocks 16-byte blocks of the data with AES-CBC and
        /// no padding. It then appends the remaining bytes unchanged, as plaintext. For example, 3
        /// blocks over 52 data bytes give 48 decrypted bytes followed by the last 4 bytes as they
        /// are. With 0 blocks the result is a copy of the input. Any exception, for example a key
        /// of the wrong length, yields an empty list, which callers treat as failure.
        /// </summary>
        private List<byte> DecryptData(byte[] encryptedData, byte[] key, byte[] initializationVector, int numberOfEncryptedBlocks)
        {
            var decryptedData = new List<byte>();

            if(numberOfEncryptedBlocks > 0)
            {
                try
                {
                    RijndaelManaged rijndaelManaged = new RijndaelManaged();
                    rijndaelManaged.Mode         = CipherMode.CBC;
                    rijndaelManaged.Padding      = PaddingMode.None;
                    rijndaelManaged.KeySize      = 128;
                    rijndaelManaged.Key          = key;
                    rijndaelManaged.IV           = initializationVector;
                    var availableBytesToDecrypt = 16 * numberOfEncryptedBlocks;

                    using(var cryptoTransform = rijndaelManaged.CreateDecryptor(rijndaelManaged.Key, rijndaelManaged.IV))
                    {
                        using(var memoryStream = new MemoryStream(encryptedData))
                        {
                            using(var cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read))
                            {
                                byte[] buffer = new byte[16];

                                for(int i = 0; i < numberOfEncryptedBlocks; i++)
                                {
                                    availableBytesToDecrypt = cryptoStream.Read(buffer, 0, buffer.Length);
                                    // The full 16-byte buffer is appended on each pass, whatever
                                    // count Read returned.
                                    decryptedData.AddRange(buffer);
                                }

                                memoryStream.Close();
                                cryptoStream.Close();
                            }
                        }
                    }
                }
                catch(Exception)
                {
                    return new List<byte>();
                }
            }

            // Bytes after the encrypted blocks pass through as plaintext, appended after the
            // decrypted part.
            if(encryptedData.Length > decryptedData.Count)
                decryptedData.AddRange(encryptedData.Skip(decryptedData.Count));

            return decryptedData;
        }

        private bool DecryptExtendedLinkLayerFrame(byte[] key)
        {
            // The extended link header decrypts using the data link manufacturer and address
            // fields, never the transport header's identity.
            var decryptedFrame = extendedLinkLayer.Decrypt(key, dataLinkLayer.ManufacturerField, dataLinkLayer.AddressField);

            if(decryptedFrame == null)
                return false;

            var ms = new MemoryStream(decryptedFrame);

            // The plaintext is walked again for headers. Any transport or application header found
            // there replaces the ones read by SetData.
            if(!ReadHeaders(ms))
                return false;

            var data = transportLayer?.Data ?? applicationLayer?.Data;
            if(data == null)
                return false;

            // Parsing starts at index 0 here; no 2F check or skip is applied to this path.
            ParseApplicationData(data, 0);

            return true;
        }

        /// <summary>
        /// Replaces any previous blocks. Parsing stops at a 0x2F filler byte, at DIF 0x0F/0x1F
        /// (manufacturer specific data follows) or when a block consumes 0 bytes, because otherwise
        /// the loop would never advance. The last byte on its own is never parsed as a block.
        /// </summary>
        private void ParseApplicationData(IList<byte> data, int start)
        {
            this.VariableDataBlocks.Clear();

            var nextStart = start;

            while(nextStart < data.Count - 1)
            {
                if(data[nextStart] == 0x2F || data[nextStart] == 0x0F || data[nextStart] == 0x1F)
                    break;

                // Each block advances nextStart by the count Parse returns.
                VariableDataBlock variableDataBlock = new VariableDataBlock(lsbFirst : true);
                var               readBytes         = variableDataBlock.Parse(data, nextStart);
                if(readBytes == 0)
                    break;
                nextStart += readBytes;

                // Blocks of Unknown type are still consumed; they are just not added to the list.
                if(variableDataBlock.Type == BaseType.Unknown)
                    continue;

                this.VariableDataBlocks.Add(variableDataBlock);
            }
        }
    }
}
