/*
 * Base class for IP-T commands: subclasses give their command tag and write their body, and use
 * the shared helpers for zero-terminated Latin-1 strings that the login and push messages read and
 * write.
 */
using System.IO;
using System.Text;

namespace DRATEVEX.Metering.Ipt.Common.Messages
{
    /// <summary>
    /// An IP-T command. Subclasses write their body; those read from a stream get it positioned behind the header.
    /// </summary>
    public abstract class IptMessage
    {
        public byte SequenceNumber { get; set; }

        public abstract CommandTag Tag { get; }

        /// <summary>
        /// The top bit of the 16-bit tag marks a request; response tags leave it clear.
        /// </summary>
        public bool IsRequest => ((ushort)Tag & 0x8000) != 0;

        public bool IsLogin => Tag == CommandTag.PublicLoginRequest || Tag == CommandTag.ScrambledLoginRequest
            || Tag == CommandTag.PublicLoginResponse || Tag == CommandTag.ScrambledLoginResponse;

        public virtual void WriteBody(BinaryWriter writer)
        {
        }

        public override string ToString()
        {
            return $"{Tag} (#{SequenceNumber})";
        }

        protected static string ReadString(BinaryReader reader)
        {
            var bytes = new MemoryStream();
            // Reads up to a zero byte, which is consumed but not kept.
            for (var b = reader.ReadByte(); b != 0; b = reader.ReadByte())
            {
                bytes.WriteByte(b);
            }
            return Encoding.Latin1.GetString(bytes.ToArray());
        }

        protected static void WriteString(BinaryWriter writer, string text)
        {
            // Null goes out as just the terminator.
            writer.Write(Encoding.Latin1.GetBytes(text ?? ""));
            writer.Write((byte)0);
        }
    }
}
