using System.Collections.Generic;
using System.Linq;

namespace DRATEVEX.Metering.MBus
{
  
    public class MBusTelegram : IMBusTelegram
    {
        public MBusTelegram()
        {
        }

        public MBusTelegram(byte controlField, byte addressField)
        {
            this.controlField = controlField;
            this.addressField = addressField;
            var frame = new List<byte>();
            SerializeShortFrame(frame);
            rawData = frame.ToArray();

            TelegramFormat = TelegramFormat.ShortFrame;
        }

        // from IMBusTelegram

        /// <summary>
        /// NOTE setter added to get a more generic code for parse tests.
        /// </summary>
        public byte[] RawData
        {
            get { return rawData; }

            protected set { rawData = value; }
        }

        /// <summary>
        /// a one of a kind id for the meter, can be used for unique device identification
        /// </summary>
        public uint IdentNumber
        {
            get { return fixedDataHeader.IdentNumber; }
        }

        /// <summary>
        /// true if there is a transmission error with the data
        /// </summary>
        public bool CrcError
        {
            get;
            private set;
        }

        /// <summary>
        /// Collection of the parsed variable data blocks.
        /// </summary>
        public List<VariableDataBlock> VariableDataBlocks
        {
            get { return variableDataBlocks; }
        }

        /// <summary>
        /// Telegram format as detected from the received data
        /// </summary>
        public TelegramFormat Format
        {
            get { return TelegramFormat; }
        }

        /// <summary>
        ///  Gets the FixedDataHeader of this Telegram. Only valid for MBusFormat=LongFrame
        /// </summary>
        public FixedDataHeader FixedDataHeader
        {
            get
            {
                return fixedDataHeader;
            }
        }

        /// <summary>
        /// Get the medium of the meter, set on the sending meter and transmitted.
        /// </summary>
        public MBusMedium MeterMedium
        {
            get
            {
                return fixedDataHeader.Medium;
            }
        }

        /// <summary>
        /// Get the medium of the meter, set on the sending meter and transmitted.
        /// </summary>
        public MBusMedium Medium
        {
            get
            {
                return fixedDataHeader.Medium;
            }
        }

        /// <summary>
        /// Manufacturer of the meter, 3 latin signs or spaces.
        /// </summary>
        public string Manufacturer
        {
            get
            {
                return fixedDataHeader.Manufacturer;
            }
        }


        /// <summary>
        /// Version of the meter hardware, set on the sending meter and transmitted.
        /// </summary>
        public byte Version
        {
            get
            {
                return fixedDataHeader.Version;
            }
        }

        /// <summary>
        /// Device type as a synonym for Medium
        /// </summary>
        public MBusMedium DeviceType
        {
            get
            {
                return fixedDataHeader.Medium;
            }
        }
   

        public TelegramDirection Direction
        {
            get
            {
                switch (TelegramFormat)
                {
                    case TelegramFormat.Invalid:
                    case TelegramFormat.SingleCharacter:
                        return TelegramDirection.Unknown;

                    case TelegramFormat.ShortFrame:
                        // Bit 6 of the control field is set in master-to-slave telegrams; it sits
                        // at byte 1 in a short frame and byte 4 in framed telegrams.
                        return ((rawData[1] & 0x40) != 0) ? TelegramDirection.MasterToSlave : TelegramDirection.SlaveToMaster;

                    default:
                        return ((rawData[4] & 0x40) != 0) ? TelegramDirection.MasterToSlave : TelegramDirection.SlaveToMaster;
                }
            }

        }


        /// <summary>
        /// Device address. Primary adress is used by default.
        /// </summary>
        public byte Address
        {
            get {
                // Single character and invalid telegrams carry no address, so 0 is returned and
                // writes are ignored.
                if (TelegramFormat == TelegramFormat.Invalid || (TelegramFormat == TelegramFormat.SingleCharacter))
                    return 0;
                else if (TelegramFormat == TelegramFormat.ShortFrame)
                    return rawData[2];
                else
                    return rawData[5];
            }
            set {
                if ( !(TelegramFormat == TelegramFormat.Invalid || (TelegramFormat == TelegramFormat.SingleCharacter)) )
                {
                    if (TelegramFormat == TelegramFormat.ShortFrame)
                        rawData[2] = value;
                    else
                        rawData[5] = value;
                }
            }
        }
        // end IMBusTelegram implementantion
        
        /// <summary>
        /// set byte array data for parsing, when more data available than drc and packet length indicate, this data is evaluated
        /// acceoting to a missing transmission error, which means a single acknowledge telegarm is accepted even if its length is not 16 byte. 
        /// could be a problem for another device
        /// </summary>
        /// <param name="data">
        /// The data array
        /// </param>
        /// <returns>
        /// true if valid M-Bus data
        /// </returns>
        public bool SetData(IList<byte> data)
        {
            try
            {
                // The format must be known before rawData is touched, since the address and
                // direction offsets depend on it.
                TelegramFormat = CheckTelegramFormat(data);

                CrcError = false;
                variableDataBlocks.Clear();

                switch (TelegramFormat)
                {
                    case TelegramFormat.LongFrame:
                        rawData = data.ToArray();
                        int totalLength = 0;
                        
                        // Repeats until the parsed lengths add up to the buffer length, so
                        // concatenated long frames are read one after another into the same block
                        // list.
                        do 
                        {
                            int length = ParseLongFrame(rawData, totalLength);
                            if(length == -1)
                                break;
                            
                            totalLength += length;

                        } while (totalLength != rawData.Length);

                        return true;

                    // A frame with a bad checksum still keeps its bytes, but ParseLongFrame stops
                    // after the header because CrcError is set.
                    case TelegramFormat.LongFrameInvalidCrc:
                        CrcError = true;
                        rawData = data.ToArray();
                        if (ParseLongFrame(rawData, 0) == -1)
                            return false;
                        return true;

                    default:
                        if (TelegramFormat == TelegramFormat.Invalid)
                            return false;
                        rawData = data.ToArray();
                        return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The serialized format of the telegram
        /// </summary>
        /// <param name="output">
        /// The output.
        /// </param>
        public void Serialize(List<byte> output)
        {
            switch (TelegramFormat)
            {
                case TelegramFormat.ShortFrame:
                    SerializeShortFrame(output);
                    break;
            }
        }
        
        /// <summary>
        /// This method decides whether used byte order is lsb or msb. Used for time encoding.
        /// </summary>
        /// <param name="ci">
        /// The ci.
        /// </param>
        /// <returns>
        /// bool : true if not msb (=lsb) formated
        /// </returns>
        private static bool IsLsbFirstData(byte ci)
        {
            switch (ci)
            {
                // These CI values mark data sent most significant byte first.
                case 0x55:
                case 0x56:
                case 0x76:
                case 0x77:
                    return false;
            }

            return true;
        }

        private static bool IsSingleCharacterTelegram(IList<byte> rawData)
        {
            if (rawData.Count != 1)
            {
                return false;
            }

            return rawData[0] == 0xE5;
        }


        private static bool IsShortFrameTelegram(IList<byte> rawData)
        {
            if (rawData.Count != 5)
            {
                return false;
            }

            if ((rawData[0] != 0x10) || (rawData[4] != 0x16))
            {
                return false;
            }

            // The checksum covers control and address fields (bytes 1 and 2).
            return rawData[3] == CalcCheckSum(rawData, 1, rawData.Count - 3);
        }


        private static bool IsControlFrameTelegram(IList<byte> rawData)
        {
            if (rawData.Count != 9)
            {
                return false;
            }

            if ((rawData[0] != 0x68) ||
                (rawData[1] != 3) ||
                (rawData[2] != 3) ||
                (rawData[3] != 0x68))
            {
                return false;
            }

            if (rawData[8] != 0x16)
            {
                return false;
            }

            // Checksum covers bytes 4 to 6: control, address and CI fields.
            return rawData[7] == CalcCheckSum(rawData, 4, rawData.Count - 3);
        }


        private static bool IsLongFrameTelegram(IList<byte> rawData, int offset = 0)
        {
            // Nine bytes or fewer is a short, control or single-character telegram, never a long
            // frame.
            if (rawData.Count <= 9)
            {
                return false;
            }
            if ((rawData[offset] != 0x68) || (rawData[offset + 3] != 0x68))
            {
               return false;
            }

            var length = rawData[offset + 1];
            if (length != rawData[offset + 2])
            {
                return false; 
            }

            // The stop byte sits after the four start bytes, the L data bytes and the checksum:
            // with L = 0x0b, index 16.
            if (rawData[offset + 5 + length] != 0x16)
            {
                return false;
            }

            return true;
        }
   

        /// <summary>
        /// End is inclusive; the sum wraps modulo 256 as a byte.
        /// </summary>
        public static byte CalcCheckSum(IList<byte> data, int start, int end)
        {
            byte result = 0;
            for (int i = start; i <= end; i++)
            {
                result += data[i];
            }

            return result;
        }

        private static TelegramFormat CheckTelegramFormat(IList<byte> rawData)
        {
            if (rawData == null)
            {
                return TelegramFormat.Invalid;
            }

            // Order matters: short and control frames are tested first, because the long frame
            // test would also accept a control frame.
            if (IsSingleCharacterTelegram(rawData))
            {
                return TelegramFormat.SingleCharacter;
            }

            if (IsShortFrameTelegram(rawData))
            {
                return TelegramFormat.ShortFrame;
            }

            if (IsControlFrameTelegram(rawData))
            {
                return TelegramFormat.ControlFrame;
            }

            if (IsLongFrameTelegram(rawData))
            {
                // Total length is L plus 6 framing bytes; the checksum is at length - 2 and covers
                // bytes 4 to length - 3.
                int length = rawData[1] + 6;

                var calculatedChecksum = CalcCheckSum(rawData, 4, length - 3);
                var checksumField = rawData[length - 2];

                if (checksumField != calculatedChecksum)
                {
                    return TelegramFormat.LongFrameInvalidCrc;
                }

                return TelegramFormat.LongFrame;
            }

            return TelegramFormat.Invalid;
        }


        public bool AccessDemand
        {
            get
            {
                return (controlField & 0x20) > 0;
            }
        }


        public bool DataFlowControl
        {
            get
            {
                return (controlField & 0x10) > 0;
            }
        }

        /// <summary>
        /// TRUE if there are more records in a consecutive telegram.
        /// </summary>
        public bool MoreRecordsInNextTelegram { get; private set; }

        /// <returns>
        /// "parsed bytes" -1 on format error
        /// </returns>
        private int ParseLongFrame(IList<byte> rawData, int offset)
        {
            MoreRecordsInNextTelegram = false;

            // The fixed header always starts at byte 7, after the four start bytes and C, A and
            // CI.
            var fdhbytes = fixedDataHeader.Parse(rawData, offset + 7);
            int pos = fdhbytes + 7;

            controlField = rawData[offset + 4];
            addressField = rawData[offset + 5];
            controlInfoField = rawData[offset + 6];

            int packetLength = rawData[offset + 1] + 6;

            if (CrcError)
                return -1;

            var defaultByteOrderLsb = IsLsbFirstData(controlInfoField);

            // Records stop before the checksum and stop byte at the end of the packet.
            while (pos < packetLength-2)
            {
                // 0x1F: more records follow in the next telegram
                if (rawData[offset + pos ] == 0x1F)
                {
                    MoreRecordsInNextTelegram = true;
                }

                // A DIF with low nibble 0x0F starts manufacturer data, which is not decoded into
                // blocks.
                if ((rawData[offset + pos] & 0x0f) == 0x0f)
                {
                    // Manufacturer specific data follows
                    return packetLength;
                }

                var block = new VariableDataBlock(defaultByteOrderLsb);
                int length = block.Parse(rawData, offset + pos);
                // A zero-length block would never advance pos, so parsing stops here.
                if (length == 0)
                {
                    break;
                }

                variableDataBlocks.Add(block);

                pos = pos + length;
            }

            return packetLength;
        }


        private void SerializeShortFrame(List<byte>  output)
        {
            int startPosition = output.Count;


            output.Add(0x10);
            output.Add(controlField);
            output.Add(addressField);
            // Checksum spans only the control and address bytes just written, measured from where
            // this frame starts in output.
            output.Add(CalcCheckSum(output, startPosition + 1, output.Count - 1));
            output.Add(0x16);
        }


        protected TelegramFormat TelegramFormat = TelegramFormat.Invalid;


        private byte[] rawData;
        private readonly FixedDataHeader fixedDataHeader = new FixedDataHeader();
        private readonly List<VariableDataBlock> variableDataBlocks = new List<VariableDataBlock>();


        private byte controlField = 0;
        private byte addressField = 0;
        private byte controlInfoField = 0;
    }

}
