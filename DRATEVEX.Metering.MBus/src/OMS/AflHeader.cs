/*
 * Parses the authentication and fragmentation layer header of a wireless M-Bus frame from a
 * MemoryStream, filling public properties that the caller reads afterwards. Read first checks the
 * CI with IsAflHeader. It then reads three bytes: one that is not kept, the fragment id, and a
 * field-control byte whose bits decide which optional fields follow. Optional fields are consumed
 * in a fixed order: message control, fragmentation control, message counter, MAC and message
 * length.
 */
using System;
using System.IO;
using DRATEVEX.Metering.MBus.Utils;


namespace DRATEVEX.Metering.MBus.OMS
{
    public partial class AflHeader : IFrameHeader
    {
        public byte ControlInformationField { get; set; }

        public byte FragmentId { get; set; }

        public bool MoreFragments { get; set; }

        public AuthenticationType AuthenticationType { get; set; }

        public byte[] MessageCounter { get; set; }

        public byte[] MAC { get; set; }

        public bool MessageLengthInMessagePresent { get; set; }

        public bool MessageCounterInMessagePresent { get; set; }

        public bool KeyInformationFieldInMessagePresent { get; set; }

        public int MessageLength { get; set; }

        public byte[] MessageLengthField { get; set; }

        public int HeaderLength { get; set; }

        public byte MessageControlField { get; set; }



        /// <summary>
        /// Only 0x90 is accepted; every other CI value returns false.
        /// </summary>
        public static bool IsAflHeader(byte ci)
        {
            switch (ci)
            {
                case 0x90: return true;
            }

            return false;
        }

        public void Read(byte ci, MemoryStream stream)
        {
            // Throws before any byte is read, so a rejected CI leaves the stream position
            // unchanged.
            if (IsAflHeader(ci) == false)
            {
                throw new ArgumentException(string.Format("CI = {0:X2} not supported for AFL", ci));
            }
            int data = stream.ReadByte();

            FragmentId = (byte)stream.ReadByte();
            data = stream.ReadByte();
            // Bit 6 means more fragments follow, and bits 5 to 1 flag optional fields; for example
            // 0x24 marks only the message control field (0x20) and the MAC (0x04) as present.
            MoreFragments = (data & 0x40) != 0;
            var messageControlFieldPresent = (data & 0x20) != 0;
            var messageLengthFieldPresent = (data & 0x10) != 0;
            var messageCounterFieldPresent = (data & 0x08) != 0;
            var macFieldPresent = (data & 0x04) != 0;
            var fragmentationControlFieldPresent = (data & 0x02) != 0;

            // AuthenticationType is only assigned here, so without a message control field it
            // keeps its earlier value, and the MAC switch below depends on it.
            if (messageControlFieldPresent)
            {
                MessageControlField = (byte)stream.ReadByte();
                MessageLengthInMessagePresent = (MessageControlField & 0x40) != 0;
                MessageCounterInMessagePresent = (MessageControlField & 0x20) != 0;
                KeyInformationFieldInMessagePresent = (MessageControlField & 0x10) != 0;
                AuthenticationType = (AuthenticationType)(MessageControlField & 0x0f);
            }

            if (fragmentationControlFieldPresent)
            {
                // The two fragmentation control bytes are consumed to keep later fields aligned
                // but are not stored.
                stream.ReadBytes(2);
            }
            if (messageCounterFieldPresent)
            {
                MessageCounter = stream.ReadBytes(4);
            }

            if (macFieldPresent)
            {
                // The MAC length is chosen by AuthenticationType; for any other type no bytes are
                // read and MAC keeps its earlier value.
                switch (AuthenticationType)
                {
                    case AuthenticationType.CmacAes128Mac4:
                        MAC = stream.ReadBytes(4);
                        break;
                    case AuthenticationType.CmacAes128Mac8:
                        MAC = stream.ReadBytes(8);
                        break;
                    case AuthenticationType.CmacAes128Mac12:
                        MAC = stream.ReadBytes(12);
                        break;
                    case AuthenticationType.CmacAes128Mac16:
                        MAC = stream.ReadBytes(16);
                        break;
                }
            }
            if (messageLengthFieldPresent)
            {
                MessageLengthField = stream.ReadBytes(2);
                // Little-endian: the bytes 0x34, 0x12 give 0x1234, which is 4660.
                MessageLength = (MessageLengthField[1] << 8 | MessageLengthField[0]);
            }
        }
    }
}
