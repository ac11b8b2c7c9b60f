/*
 * Captures the application layer as raw bytes: Read accepts CI 102, 112, 113 or 120 (decimal) and
 * copies everything from the stream's current position to its end into Data, without interpreting
 * it.
 */
using System;
using System.IO;

namespace DRATEVEX.Metering.MBus.OMS
{
    public class AplHeader : IFrameHeader
    {
        public byte ControlInformationField { get; set; }

        public byte[] Data { get; set; }

        public static bool IsAplHeader(byte ci)
        {
            switch (ci)
            {
                case 102: return true; // old OMS
                case 112:
                case 113: return true;
                case 120: return true; // COSEM
            }

            return false;
        }

        public void Read(byte ci, MemoryStream stream)
        {
            if (IsAplHeader(ci) == false)
            {
                throw new ArgumentException(string.Format("CI = {0:X2} not supported for APL", ci));
            }

            // Data is exactly as long as the unread remainder; at the end of the stream it is an
            // empty array.
            long bytesLeft = stream.Length - stream.Position;
            byte[] data = new byte[bytesLeft];
            stream.Read(data, 0, data.Length);
            Data = data;
        }
    }
}
