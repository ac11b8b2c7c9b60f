using System.IO;

namespace DRATEVEX.Metering.Ipt.Common
{
    /// <summary>
    /// The 8-byte command header: u16 command, u8 sequence, u8 reserved, u32 total length (little-endian).
    /// </summary>
    public class Header
    {
        public const int Size = 8;

        public CommandTag Tag { get; set; }
        public byte SequenceNumber { get; set; }

        public static Header Read(MemoryStream data)
        {
            var reader = new BinaryReader(data);
            var header = new Header { Tag = (CommandTag)reader.ReadUInt16(), SequenceNumber = reader.ReadByte() };
            reader.ReadByte();
            reader.ReadUInt32();
            return header;
        }
    }
}
