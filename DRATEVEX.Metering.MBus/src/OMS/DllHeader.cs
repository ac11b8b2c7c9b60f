/*
 * Decodes the data link layer header at the start of a frame: a control byte, a two-byte
 * manufacturer field and a six-byte address field. The manufacturer id, identification number,
 * version and device type are then derived from those raw fields.
 */
using System;
using System.IO;
using DRATEVEX.Common.Utils;
using DRATEVEX.Metering.MBus.Utils;

namespace DRATEVEX.Metering.MBus.OMS
{
    public class DllHeader
    {
        public byte ControlField { get; set; }

        public byte[] ManufacturerField { get; set; }

        public byte[] AddressField { get; set; }

        public string Manufacturer { get; set; }

        public uint Ident { get; set; }

        public byte Version { get; set; }

        public MBusMedium DeviceType { get; set; }

        public void Read(MemoryStream stream)
        {
            ControlField = (byte)stream.ReadByte();
            ManufacturerField = MemoryStreamExtensions.ReadBytes(stream, 2);
            AddressField = MemoryStreamExtensions.ReadBytes(stream, 6);

            Manufacturer = FixedDataHeader.GetManufacturerId(ManufacturerField, 0);
            // Address bytes 0 to 3 are read as BCD, so Ident holds at most eight decimal digits.
            Ident = BcdConversion.BcdToUInt(AddressField, 0, 4,false);
            Version = AddressField[4];
            DeviceType = (MBusMedium)AddressField[5];
        }
    }
}
