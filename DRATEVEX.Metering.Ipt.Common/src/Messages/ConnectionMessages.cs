/*
 * Defines the IP-T messages that open and close a transparent connection. Each has one constructor
 * for sending and one that reads its body from a received MemoryStream. WriteBody writes the same
 * body back, so both sides agree on the layout.
 */
using System.IO;

namespace DRATEVEX.Metering.Ipt.Common.Messages
{
    /// <summary>
    /// Opens a transparent connection. The wire carries only the number (the target address).
    /// </summary>
    public class ConnectionOpenRequest : IptMessage
    {
        /// <summary>
        /// Neither written by WriteBody nor set by the parsing constructor, so these stay null on a
        /// received request.
        /// </summary>
        public string SourceAddress { get; set; }
        public string SubSourceAddress { get; set; }
        public string TargetAddress { get; set; }
        public string SubTargetAddress { get; set; }

        public ConnectionOpenRequest(string targetAddress)
        {
            TargetAddress = targetAddress;
        }

        public ConnectionOpenRequest(MemoryStream data)
        {
            // Reads the target address, the body's only field.
            TargetAddress = ReadString(new BinaryReader(data));
        }

        public override CommandTag Tag => CommandTag.ConnectionOpenRequest;

        public override void WriteBody(BinaryWriter writer)
        {
            WriteString(writer, TargetAddress);
        }

        public override string ToString()
        {
            return $"{base.ToString()} {TargetAddress}";
        }
    }

    public class ConnectionOpenResponse : IptMessage
    {
        public ConnectionOpenResponseTag Response { get; }

        public ConnectionOpenResponse(ConnectionOpenResponseTag response)
        {
            Response = response;
        }

        public ConnectionOpenResponse(MemoryStream data)
        {
            Response = (ConnectionOpenResponseTag)data.ReadByte();
        }

        public override CommandTag Tag => CommandTag.ConnectionOpenResponse;

        public override void WriteBody(BinaryWriter writer)
        {
            writer.Write((byte)Response);
        }

        public override string ToString()
        {
            return $"{base.ToString()} {Response}";
        }
    }

    public class ConnectionCloseRequest : IptMessage
    {
        public ConnectionCloseRequest()
        {
        }

        /// <summary>
        /// The close request has no body, so the received data is ignored.
        /// </summary>
        public ConnectionCloseRequest(MemoryStream data)
        {
        }

        public override CommandTag Tag => CommandTag.ConnectionCloseRequest;
    }

    public class ConnectionCloseResponse : IptMessage
    {
        /// <summary>1: closed.</summary>
        public byte Result { get; } = 1;

        /// <summary>
        /// The sequence number is copied from the close request being answered, since the encoder
        /// numbers only requests.
        /// </summary>
        public ConnectionCloseResponse(byte sequenceNumber)
        {
            SequenceNumber = sequenceNumber;
        }

        public ConnectionCloseResponse(MemoryStream data)
        {
            // An empty body makes ReadByte return -1, which the cast turns into 255.
            Result = (byte)data.ReadByte();
        }

        public override CommandTag Tag => CommandTag.ConnectionCloseResponse;

        public override void WriteBody(BinaryWriter writer)
        {
            writer.Write(Result);
        }
    }
}
