/*
 * Defines the IP-T messages for querying a device, plus the vendor messages for listing connected
 * devices and pushing live data. Requests carry little or no body. Responses echo the request's
 * sequence number through their sending constructor and write their value in WriteBody, which the
 * MemoryStream constructor reads back in the same order.
 */
using System.Collections.Generic;
using System.IO;

namespace DRATEVEX.Metering.Ipt.Common.Messages
{
    /// <summary>
    /// An empty request the master sends to query one property of a device.
    /// </summary>
    public class DeviceQueryRequest : IptMessage
    {
        /// <summary>
        /// The tag is given per instance, so one class serves every body-less query; the subclasses
        /// below only fix the tag.
        /// </summary>
        public DeviceQueryRequest(CommandTag tag)
        {
            Tag = tag;
        }

        public override CommandTag Tag { get; }
    }

    public class DeviceSoftwareRequest : DeviceQueryRequest
    {
        /// <summary>
        /// The query has no body, so the received data is not read.
        /// </summary>
        public DeviceSoftwareRequest(MemoryStream data) : base(CommandTag.DeviceSoftwareRequest)
        {
        }
    }

    public class DeviceIdentifierRequest : DeviceQueryRequest
    {
        public DeviceIdentifierRequest(MemoryStream data) : base(CommandTag.DeviceIdentifierRequest)
        {
        }
    }

    public class ProtocolVersionResponse : IptMessage
    {
        public const byte CurrentVersion = 1;

        /// <summary>
        /// A sent response always reports CurrentVersion; a parsed one holds the byte received.
        /// </summary>
        public byte Version { get; } = CurrentVersion;

        public ProtocolVersionResponse(byte sequenceNumber)
        {
            SequenceNumber = sequenceNumber;
        }

        public ProtocolVersionResponse(MemoryStream data)
        {
            // On an empty body ReadByte gives -1, and Version becomes 255.
            Version = (byte)data.ReadByte();
        }

        public override CommandTag Tag => CommandTag.ProtocolVersionResponse;

        public override void WriteBody(BinaryWriter writer)
        {
            writer.Write(Version);
        }
    }

    public class DeviceSoftwareResponse : IptMessage
    {
        public string Text { get; }

        public DeviceSoftwareResponse(byte sequenceNumber, string text)
        {
            SequenceNumber = sequenceNumber;
            Text = text;
        }

        public DeviceSoftwareResponse(MemoryStream data)
        {
            // The body is one string, read with the helper that WriteString pairs with.
            Text = ReadString(new BinaryReader(data));
        }

        public override CommandTag Tag => CommandTag.DeviceSoftwareResponse;

        public override void WriteBody(BinaryWriter writer)
        {
            WriteString(writer, Text);
        }
    }

    /// <summary>
    /// Shares the software response's one-string body; only the tag differs.
    /// </summary>
    public class DeviceIdentifierResponse : DeviceSoftwareResponse
    {
        public DeviceIdentifierResponse(byte sequenceNumber, string text) : base(sequenceNumber, text)
        {
        }

        public DeviceIdentifierResponse(MemoryStream data) : base(data)
        {
        }

        public override CommandTag Tag => CommandTag.DeviceIdentifierResponse;
    }

    public class UnknownCommandResponse : IptMessage
    {
        public CommandTag UnknownCommand { get; }

        public UnknownCommandResponse(byte sequenceNumber, CommandTag unknownCommand)
        {
            SequenceNumber = sequenceNumber;
            UnknownCommand = unknownCommand;
        }

        public UnknownCommandResponse(MemoryStream data)
        {
            // BinaryReader reads the rejected tag as a little-endian u16, the same order
            // BinaryWriter uses in WriteBody.
            UnknownCommand = (CommandTag)new BinaryReader(data).ReadUInt16();
        }

        public override CommandTag Tag => CommandTag.UnknownCommandResponse;

        public override void WriteBody(BinaryWriter writer)
        {
            writer.Write((ushort)UnknownCommand);
        }
    }

    /// <summary>
    /// Vendor command: lists the devices logged in on the master whose account or identifier contains the filter.
    /// </summary>
    public class ConnectedDevicesRequest : IptMessage
    {
        /// <summary>
        /// Null unless set by the sender or read from a received request.
        /// </summary>
        public string DeviceIdentFilter { get; set; }

        public ConnectedDevicesRequest()
        {
        }

        public ConnectedDevicesRequest(MemoryStream data)
        {
            DeviceIdentFilter = ReadString(new BinaryReader(data));
        }

        public override CommandTag Tag => CommandTag.ConnectedDevicesRequest;

        public override void WriteBody(BinaryWriter writer)
        {
            WriteString(writer, DeviceIdentFilter);
        }
    }

    /// <summary>
    /// Vendor command: u16 count, then per device account\0 identifier\0 software\0 u8 protocol version.
    /// </summary>
    public class ConnectedDeviceResponse : IptMessage
    {
        public class DeviceInfo
        {
            public string Account { get; set; }
            public string Identifier { get; set; }
            public string Software { get; set; }
            public byte ProtocolVersion { get; set; }
        }

        public List<DeviceInfo> Devices { get; } = new List<DeviceInfo>();

        public ConnectedDeviceResponse(byte sequenceNumber, IEnumerable<DeviceInfo> devices)
        {
            SequenceNumber = sequenceNumber;
            Devices.AddRange(devices);
        }

        public ConnectedDeviceResponse(MemoryStream data)
        {
            var reader = new BinaryReader(data);
            // Reads the u16 count and then that many entries; ReadUInt16 and ReadByte throw
            // EndOfStreamException when the body ends before the count is reached.
            for (int i = reader.ReadUInt16(); i > 0; i--)
            {
                Devices.Add(new DeviceInfo
                {
                    Account = ReadString(reader), Identifier = ReadString(reader), Software = ReadString(reader),
                    ProtocolVersion = reader.ReadByte()
                });
            }
        }

        public override CommandTag Tag => CommandTag.ConnectedDeviceResponse;

        public override void WriteBody(BinaryWriter writer)
        {
            // The count is written as a u16, so it matches the entries that follow only while
            // there are fewer than 65536 devices; 65536 would be written as 0.
            writer.Write((ushort)Devices.Count);
            foreach (var device in Devices)
            {
                WriteString(writer, device.Account);
                WriteString(writer, device.Identifier);
                WriteString(writer, device.Software);
                // The fields go out in the order the parsing constructor reads them: account,
                // identifier, software, version.
                writer.Write(device.ProtocolVersion);
            }
        }
    }

    /// <summary>
    /// Vendor command: data a device pushes live to the master, unasked.
    /// </summary>
    public class LivePushResponse : IptMessage
    {
        /// <summary>
        /// Raw bytes with no length prefix; the end of the body marks their end.
        /// </summary>
        public byte[] Data { get; set; }

        public LivePushResponse()
        {
        }

        public LivePushResponse(MemoryStream data)
        {
            // Takes everything from the current position to the end: a 20-byte stream at position
            // 0 gives all 20 bytes.
            Data = new BinaryReader(data).ReadBytes((int)(data.Length - data.Position));
        }

        public override CommandTag Tag => CommandTag.LivePushResponse;

        public override void WriteBody(BinaryWriter writer)
        {
            // Write(byte[]) writes the bytes without a prefix and throws ArgumentNullException
            // when Data was never set.
            writer.Write(Data);
        }
    }
}
