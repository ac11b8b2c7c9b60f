/*
 * Parses a transport-layer header from a stream positioned just after its CI byte. The CI picks
 * the short form, which holds the access number, status, configuration word and an optional
 * extension byte. The long form reads ident, manufacturer, version and device type first, then the
 * same short fields. Read keeps the raw header bytes, CI first, in HeaderData for use as MAC input
 * and in IV building. It then takes every remaining stream byte as Data, except when the CI is
 * 0x8A or 0x8B.
 */
using DRATEVEX.Common.Utils;
using System;
using System.IO;

namespace DRATEVEX.Metering.MBus.OMS
{
    /// <summary>
    /// Transport layer
    /// </summary>
    public class TplHeader: IFrameHeader
    {
        /// <summary>
        /// Identification number  MSB !!
        /// 
        /// Address of device  MSB !!<br />
        /// 
        /// Long format header<br />
        /// e.g.: 04 01 00 10
        /// </summary>
        public bool IsShort { get; set; }

        /// <summary>
        /// Control Information<br />
        /// e.g.: 0x8C
        /// </summary>
        public byte ControlInformationField { get; set; }

        /// <summary>
        /// The raw 4 bytes as read, and their BCD-decoded value. Both are set only by the long
        /// form.
        /// </summary>
        public byte[] IdentificationNumber { get; set; }
        public uint Ident { get; set; }
        /// <summary>
        /// Manufacturer, Version and DeviceType are set only by the long form; a short header
        /// leaves them at their defaults.
        /// </summary>
        public string Manufacturer { get; set; }
        public byte Version { get; set; }
        public MBusMedium DeviceType { get; set; }
        public byte AccessNumber { get; set; }
        public byte Status { get; set; }

        /// <summary>
        /// Set by ReadShortHeader, which both forms run, so it is non-null after any successful
        /// Read.
        /// </summary>
        public OmsConfigWord ConfigurationField { get;  private set; }
        public byte[] Data { get; set; }
        public byte[] HeaderData { get; set; }

        /// <summary>
        /// The short and long CI sets are disjoint, so Read takes exactly one branch for an
        /// accepted CI.
        /// </summary>
        public static bool IsTplHeader(byte ci) => IsShortTplHeader(ci) || IsLongTplHeader(ci);

        private static bool IsShortTplHeader(byte ci)
        {
            switch(ci)
            {
                case 0x67: // Short format header
                case 0x6E:
                case 0x74:
                case 0x7A:
                case 0x7D:
                case 0x7F:
                case 0x9E:
                    return true;

                // ReSharper disable once RedundantCaseLabel
                case 0x8A: //OMS Header
                    return true;
            }

            return false;
        }

        private static bool IsLongTplHeader(byte ci)
        {
            switch(ci)
            {
                case 0x68: // Long format header
                case 0x6F:
                case 0x72:
                case 0x75:
                case 0x7C:
                case 0x7E:
                case 0x9F:
                    return true;

                // ReSharper disable once RedundantCaseLabel
                case 0x8B: //OMS Header
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Headers with CI 0x8A or 0x8B read no payload, and Data stays null.
        /// </summary>
        private static bool HasData(byte ci)
        {
            return ci != 0x8A && ci != 0x8B;
        }

        public void Read(byte ci, MemoryStream stream)
        {
            // Throws ArgumentException for any CI outside the two sets.
            if(!IsTplHeader(ci))
                throw new ArgumentException($"CI = {ci:X2} not supported for TPL");

            ControlInformationField = ci;

            var headerPosition = stream.Position;

            if(IsShortTplHeader(ControlInformationField))
            {
                IsShort = true;
                ReadShortHeader(stream);
            }
            else if(IsLongTplHeader(ControlInformationField))
            {
                IsShort = false;
                ReadLongHeader(stream);
            }
            
            // The stream is rewound to the header start and the header is read again into
            // HeaderData, with the CI added at index 0. A short header without an extension byte
            // is 4 bytes, so HeaderData is 5 bytes. A long one is 8 + 4 = 12 bytes, giving 13.
            var headerLength = stream.Position - headerPosition;
            stream.Position = headerPosition;
            var headerData = new byte[headerLength + 1];
            headerData[0]   = ci;
            stream.Read(headerData, 1, (int)headerLength);
            HeaderData = headerData;

            if(HasData(ControlInformationField))
                ReadData(stream);
        }


        private void ReadShortHeader(MemoryStream stream)
        {
            AccessNumber = (byte)stream.ReadByte();
            Status       = (byte)stream.ReadByte();

            // The configuration word is built from the next two bytes, in the order they are read.
            ConfigurationField = new OmsConfigWord((byte)stream.ReadByte(), (byte)stream.ReadByte());

            // The extension byte is read only when the configuration word reports one; it adds one
            // byte to the header length.
            if(ConfigurationField.HasExtensionField)
                ConfigurationField.SetExtensionField((byte)stream.ReadByte());
        }

        private void ReadLongHeader(MemoryStream stream)
        {
            var bytes = new byte[4];
            stream.Read(bytes, 0, bytes.Length);

            IdentificationNumber = bytes;
            Ident                = BcdConversion.BcdToUInt(bytes, 0, 4);

            bytes = new byte[2];
            stream.Read(bytes, 0, bytes.Length);

            Manufacturer = FixedDataHeader.GetManufacturerId(bytes, 0);

            Version = (byte)stream.ReadByte();

            DeviceType = (MBusMedium) stream.ReadByte();

            // The long form ends with exactly the short-form fields.
            ReadShortHeader(stream);
        }

        private void ReadData(MemoryStream stream)
        {
            // Everything to the end of the stream becomes Data, so any further headers or trailing
            // bytes are included in it.
            var restLength = stream.Length - stream.Position;
            var bytes      = new byte[restLength];
            stream.Read(bytes, 0, bytes.Length);

            Data = bytes;
        }
    }
}
