/*
 * Push-target and push-channel commands of IP-T, each as a request and a response class. A stream
 * constructor reads the body in a fixed order and WriteBody writes it back, mostly in the same
 * order; responses take a sequence number in their value constructor. Registering a target yields
 * a channel number, opening a channel yields the channel, data source id, packet size and window
 * size that data transfer messages then carry, and closing names the channel again.
 */
using System.IO;

namespace DRATEVEX.Metering.Ipt.Common.Messages
{
    public class PushTargetRegisterRequest : IptMessage
    {
        public string TargetName { get; }
        public ushort PacketSize { get; }
        public byte WindowSize { get; }

        public PushTargetRegisterRequest(string targetName, ushort packetSize, byte windowSize)
        {
            TargetName = targetName;
            PacketSize = packetSize;
            WindowSize = windowSize;
        }

        /// <summary>
        /// Body: zero-terminated target name, 16-bit packet size, then one window-size byte, read
        /// in that order.
        /// </summary>
        public PushTargetRegisterRequest(MemoryStream data)
        {
            var reader = new BinaryReader(data);
            TargetName = ReadString(reader);
            PacketSize = reader.ReadUInt16();
            WindowSize = reader.ReadByte();
        }

        public override CommandTag Tag => CommandTag.PushTargetRegisterRequest;

        public override void WriteBody(BinaryWriter writer)
        {
            // Same field order as the stream constructor reads.
            WriteString(writer, TargetName);
            writer.Write(PacketSize);
            writer.Write(WindowSize);
        }
    }

    public class PushTargetRegisterResponse : IptMessage
    {
        public PushTargetRegisterResponseTag Response { get; }
        public uint ChannelNumber { get; }

        /// <summary>
        /// The sequence number passed in is the one the response carries.
        /// </summary>
        public PushTargetRegisterResponse(byte sequenceNumber, PushTargetRegisterResponseTag response, uint channelNumber)
        {
            SequenceNumber = sequenceNumber;
            Response = response;
            ChannelNumber = channelNumber;
        }

        public PushTargetRegisterResponse(MemoryStream data)
        {
            var reader = new BinaryReader(data);
            // Body: one result byte, then a 32-bit channel number.
            Response = (PushTargetRegisterResponseTag)reader.ReadByte();
            ChannelNumber = reader.ReadUInt32();
        }

        public override CommandTag Tag => CommandTag.PushTargetRegisterResponse;

        public override void WriteBody(BinaryWriter writer)
        {
            writer.Write((byte)Response);
            writer.Write(ChannelNumber);
        }
    }

    /// <summary>
    /// Opens a push channel to a push target (target\0 account\0 number\0 version\0 deviceId\0 u16 timeout).
    /// </summary>
    public class PushChannelOpenRequest : IptMessage
    {
        public string TargetName { get; }
        public ushort Timeout { get; }

        /// <summary>
        /// Only the name and timeout are set; the four strings between them always go out empty.
        /// </summary>
        public PushChannelOpenRequest(string targetName, ushort timeout)
        {
            TargetName = targetName;
            Timeout = timeout;
        }

        /// <summary>
        /// Keeps only the target name and the timeout; the four strings between them are read to
        /// move past them and then dropped.
        /// </summary>
        public PushChannelOpenRequest(MemoryStream data)
        {
            var reader = new BinaryReader(data);
            TargetName = ReadString(reader);
            for (var i = 0; i < 4; i++)
            {
                ReadString(reader);
            }
            Timeout = reader.ReadUInt16();
        }

        public override CommandTag Tag => CommandTag.PushChannelOpenRequest;

        public override void WriteBody(BinaryWriter writer)
        {
            WriteString(writer, TargetName);
            // Four zero bytes are four empty strings, so the stream constructor's loop consumes
            // exactly these four terminators before reaching the timeout.
            writer.Write(new byte[4]);
            writer.Write(Timeout);
        }
    }

    public class PushChannelOpenResponse : IptMessage
    {
        public PushDataTransferResponseTag Response { get; }
        public uint ChannelNumber { get; }
        public uint DataSourceId { get; }
        public ushort PacketSize { get; }
        public byte WindowSize { get; }

        /// <summary>
        /// Builds the answer to an open request; the status and count written after WindowSize are
        /// not properties and always go out as zero.
        /// </summary>
        public PushChannelOpenResponse(byte sequenceNumber, PushDataTransferResponseTag response, uint channelNumber,
            uint dataSourceId, ushort packetSize, byte windowSize)
        {
            SequenceNumber = sequenceNumber;
            Response = response;
            ChannelNumber = channelNumber;
            DataSourceId = dataSourceId;
            PacketSize = packetSize;
            WindowSize = windowSize;
        }

        public PushChannelOpenResponse(MemoryStream data)
        {
            var reader = new BinaryReader(data);
            // Reads result, channel, data source id, packet size and window size, in that order.
            Response = (PushDataTransferResponseTag)reader.ReadByte();
            ChannelNumber = reader.ReadUInt32();
            DataSourceId = reader.ReadUInt32();
            PacketSize = reader.ReadUInt16();
            WindowSize = reader.ReadByte();
        }

        public override CommandTag Tag => CommandTag.PushChannelOpenResponse;

        public override void WriteBody(BinaryWriter writer)
        {
            writer.Write((byte)Response);
            writer.Write(ChannelNumber);
            writer.Write(DataSourceId);
            writer.Write(PacketSize);
            writer.Write(WindowSize);
            // Two trailing fields, both zero, follow the window size; the stream constructor stops
            // before reading them.
            writer.Write((byte)0); // status
            writer.Write(0u); // count
        }
    }

    public class PushChannelCloseRequest : IptMessage
    {
        public uint ChannelNumber { get; }

        public PushChannelCloseRequest(uint channelNumber)
        {
            ChannelNumber = channelNumber;
        }

        public PushChannelCloseRequest(MemoryStream data)
        {
            // The body is only the 32-bit channel number.
            ChannelNumber = new BinaryReader(data).ReadUInt32();
        }

        public override CommandTag Tag => CommandTag.PushChannelCloseRequest;

        public override void WriteBody(BinaryWriter writer)
        {
            writer.Write(ChannelNumber);
        }
    }

    public class PushChannelCloseResponse : IptMessage
    {
        public PushDataTransferResponseTag Response { get; }
        public uint ChannelNumber { get; }

        /// <summary>
        /// Takes the sequence number to answer with, plus the result and channel number that form
        /// the body.
        /// </summary>
        public PushChannelCloseResponse(byte sequenceNumber, PushDataTransferResponseTag response, uint channelNumber)
        {
            SequenceNumber = sequenceNumber;
            Response = response;
            ChannelNumber = channelNumber;
        }

        public PushChannelCloseResponse(MemoryStream data)
        {
            // Body: one result byte, then the 32-bit channel number.
            var reader = new BinaryReader(data);
            Response = (PushDataTransferResponseTag)reader.ReadByte();
            ChannelNumber = reader.ReadUInt32();
        }

        public override CommandTag Tag => CommandTag.PushChannelCloseResponse;

        public override void WriteBody(BinaryWriter writer)
        {
            writer.Write((byte)Response);
            writer.Write(ChannelNumber);
        }
    }

    public class PushDataTransferRequest : IptMessage
    {
        public uint ChannelNumber { get; }
        public uint DataSourceId { get; }
        public PushDataTransferStatus Status { get; }
        public byte BlockNumber { get; }
        public byte[] Data { get; }

        public PushDataTransferRequest(uint channelNumber, uint dataSourceId, PushDataTransferStatus status,
            byte blockNumber, byte[] data)
        {
            // The data array is kept as given, so later changes to it show in the message.
            ChannelNumber = channelNumber;
            DataSourceId = dataSourceId;
            Status = status;
            BlockNumber = blockNumber;
            Data = data;
        }

        public PushDataTransferRequest(MemoryStream data)
        {
            var reader = new BinaryReader(data);
            ChannelNumber = reader.ReadUInt32();
            DataSourceId = reader.ReadUInt32();
            Status = (PushDataTransferStatus)reader.ReadByte();
            BlockNumber = reader.ReadByte();
            // Data is length-prefixed: a 32-bit count, then that many bytes; a count of 5 reads
            // the next 5 bytes, a stream that ends early gives a shorter array, and a count above
            // Int32.MaxValue turns negative in the cast, which ReadBytes rejects.
            Data = reader.ReadBytes((int)reader.ReadUInt32());
        }

        public override CommandTag Tag => CommandTag.PushDataTransferRequest;

        public override void WriteBody(BinaryWriter writer)
        {
            // Field order here must match the stream constructor: channel, source id, status,
            // block, length, data.
            writer.Write(ChannelNumber);
            writer.Write(DataSourceId);
            writer.Write((byte)Status);
            writer.Write(BlockNumber);
            // The prefix is the array length, matching what the stream constructor reads back.
            writer.Write((uint)Data.Length);
            writer.Write(Data);
        }

        public override string ToString()
        {
            // Reports the payload length instead of its bytes.
            return $"{base.ToString()} channel {ChannelNumber}, block {BlockNumber}, {Data.Length} bytes";
        }
    }

    public class PushDataTransferResponse : IptMessage
    {
        public PushDataTransferResponseTag Response { get; }
        public uint ChannelNumber { get; }
        public uint DataSourceId { get; }
        public PushDataTransferStatus Status { get; }
        public byte BlockNumber { get; }

        /// <summary>
        /// The parameters take blockNumber before status, while the body puts Status before
        /// BlockNumber.
        /// </summary>
        public PushDataTransferResponse(byte sequenceNumber, PushDataTransferResponseTag response, uint channelNumber,
            uint dataSourceId, byte blockNumber, PushDataTransferStatus status)
        {
            SequenceNumber = sequenceNumber;
            Response = response;
            ChannelNumber = channelNumber;
            DataSourceId = dataSourceId;
            BlockNumber = blockNumber;
            Status = status;
        }

        public PushDataTransferResponse(MemoryStream data)
        {
            var reader = new BinaryReader(data);
            // Body: result byte, channel, data source id, status byte, block number; unlike the
            // request there is no payload.
            Response = (PushDataTransferResponseTag)reader.ReadByte();
            ChannelNumber = reader.ReadUInt32();
            DataSourceId = reader.ReadUInt32();
            Status = (PushDataTransferStatus)reader.ReadByte();
            BlockNumber = reader.ReadByte();
        }

        public override CommandTag Tag => CommandTag.PushDataTransferResponse;

        public override void WriteBody(BinaryWriter writer)
        {
            // Writes in the order the stream constructor reads, Status before BlockNumber.
            writer.Write((byte)Response);
            writer.Write(ChannelNumber);
            writer.Write(DataSourceId);
            writer.Write((byte)Status);
            writer.Write(BlockNumber);
        }
    }
}
