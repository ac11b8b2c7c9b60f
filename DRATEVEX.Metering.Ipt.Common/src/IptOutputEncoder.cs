/*
 * Encodes outgoing IP-T traffic. One lock covers the scrambler key, its byte stream and the
 * request sequence number, so each message or data block from any thread is encoded in one piece.
 */
using System.IO;
using DRATEVEX.Metering.Ipt.Common.Messages;

namespace DRATEVEX.Metering.Ipt.Common
{
    /// <summary>
    /// Turns messages and transparent data into the bytes sent on an IP-T link: commands behind ESC
    /// (but the login messages), ESC doubled in data, everything scrambled once a key is set.
    /// </summary>
    public class IptOutputEncoder
    {
        public const byte Esc = 0x1B;

        private readonly object sync = new object();
        private readonly Scrambler scrambler = new Scrambler();
        private byte sequence;

        public byte[] ScrambleKey
        {
            set
            {
                lock (sync)
                {
                    scrambler.Key = value;
                }
            }
        }

        public void Reset()
        {
            lock (sync)
            {
                scrambler.Key = null;
                sequence = 0;
            }
        }

        public byte[] EncodeMessage(IptMessage msg)
        {
            lock (sync)
            {
                if (msg.IsRequest)
                {
                    // Requests are numbered 1 to 255 and wrap back to 1, never 0: after 255 comes
                    // 1. Responses keep the number their constructor copied from the request.
                    sequence = (byte)(sequence == 255 ? 1 : sequence + 1);
                    msg.SequenceNumber = sequence;
                }

                var body = new MemoryStream();
                msg.WriteBody(new BinaryWriter(body));

                var output = new MemoryStream();
                var writer = new BinaryWriter(output);
                // Login messages go out without ESC because the receiving decoder reads the first
                // message raw.
                if (!msg.IsLogin)
                {
                    writer.Write(Esc);
                }
                writer.Write((ushort)msg.Tag);
                writer.Write(msg.SequenceNumber);
                writer.Write((byte)0);
                // The length counts header and body together, matching the decoder's length check.
                writer.Write((uint)(Header.Size + body.Length));
                body.WriteTo(output);
                return Scramble(output.ToArray());
            }
        }

        public byte[] EncodeData(byte[] buffer, int offset, int count)
        {
            lock (sync)
            {
                // Sized for the data plus a few doubled ESC bytes; the stream grows if more are
                // needed.
                var output = new MemoryStream(count + 8);
                for (var i = offset; i < offset + count; i++)
                {
                    output.WriteByte(buffer[i]);
                    // Each ESC in the data is doubled: 0x41 1B 42 goes out as 0x41 1B 1B 42,
                    // before scrambling.
                    if (buffer[i] == Esc)
                    {
                        output.WriteByte(Esc);
                    }
                }
                return Scramble(output.ToArray());
            }
        }

        private byte[] Scramble(byte[] data)
        {
            for (var i = 0; i < data.Length; i++)
            {
                // Scrambled in place after escaping, so the receiver descrambles before it
                // unescapes.
                data[i] = scrambler.Next(data[i]);
            }
            return data;
        }
    }
}
