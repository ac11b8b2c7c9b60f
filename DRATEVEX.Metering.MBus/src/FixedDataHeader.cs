using DRATEVEX.Common.Utils;
using System.Collections.Generic;



namespace DRATEVEX.Metering.MBus
{
    public class FixedDataHeader
    {
       // fixed data header precedes the data information block(s)

        public FixedDataHeader()
        {
            Signature = 0;
            Status = MBusStatus.NoError;
            AccessNumber = 0;
            Medium = MBusMedium.Others;
            Version = 0;
            Manufacturer = string.Empty;
            IdentNumber = 0;
        }

        /// <summary>
        /// »Identification number of this Meter device«
        /// </summary>
        public uint IdentNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Unique manufacturer acronym as defined in Part 3
        /// </summary>
        public string Manufacturer
        {
            get;
            set;
        }

        public byte Version
        {
            get;
            set;
        }

        public MBusMedium Medium
        {
            get;
            set;
        }

        /// <summary>
        /// Is incremented whenever a real new event occurs.
        /// </summary>
        public byte AccessNumber
        {
            get;
            set;
        }

        public MBusStatus Status
        {
            get;
            set;
        }
        /// <summary>
        /// Flickering signal in certain applications, 0x00 is the default value.
        /// </summary>
        public ushort Signature
        {
            get;
            set;
        }

        /// <summary>
        /// The extracted three letter acronym code of the manufacturer of this unit
        /// </summary>
        public static string GetManufacturerId(IList<byte> input, int start)
        {
            // Two bytes, low byte first, packed as three 5-bit letters, each offset by 64 so 1
            // maps to 'A'.
            ushort manData = (ushort)(input[start] | (input[start + 1] << 8));

            var manId = new string(
                new char[] { (char)(((manData & 0x7c00) >> 10) + 64),
                      (char)(((manData & 0x3e0) >> 5) + 64),
                      (char)((manData & 0x1f) + 64)
                }
                );
            return manId;
        }

        public int Parse(IList<byte> input, int start)
        {
            // Bytes 0-3 hold the ident number as BCD; the header is always 12 bytes and the
            // offsets below rely on that layout.
            IdentNumber = BcdConversion.BcdToUInt(input, start, 4, false);
            Manufacturer = GetManufacturerId(input, start + 4);
            Version = input[start + 6];
            Medium = (MBusMedium)input[start + 7];
            AccessNumber = input[start + 8];
            Status = (MBusStatus)input[start + 9];
            Signature = (ushort)(input[start + 10] | (input[start + 11] << 8));

            return 12;
        }
    }

}
