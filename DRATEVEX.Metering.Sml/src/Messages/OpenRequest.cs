/*
 * Serializes the seven-field open request in one fixed order shared by Read and Write: codepage,
 * client id, requested file id, server id, username, password and an optional version.
 */
using DRATEVEX.Metering.Sml.Exceptions;
using DRATEVEX.Metering.Sml.Streams;

namespace DRATEVEX.Metering.Sml.Messages
{
	public class OpenRequest : ISmlType
	{
		public string Codepage { get; set; }
		public byte[] ClientId { get; set; }
		public byte[] ReqFileId { get; set; }
		public byte[] ServerId { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public byte? Version { get; set; }

		public void Read(SmlTypeReader reader)
		{
			if (reader.ReadSequenceLength() != 7)
				throw new UnexpectedSmlType(
					        "Invalid sequence length: expected SML_Open.Req");

			Codepage = reader.ReadString();
			// Client id and requested file id pass true to ReadOctetstring, while server id here
			// passes false, as the signatures in the entry types do.
			ClientId = reader.ReadOctetstring(true);
			ReqFileId = reader.ReadOctetstring(true);
			ServerId = reader.ReadOctetstring(false);
			Username = reader.ReadString();
			Password = reader.ReadString();
			// Version stays null when the field is absent and is handed to WriteUInt8 as a
			// nullable value on output.
			Version = reader.ReadOptionalUInt8();
		}

		public void Write(SmlTypeWriter writer)
		{
			writer.WriteSequenceLength(7);
			writer.WriteString(Codepage);
			writer.WriteOctetstring(ClientId);
			writer.WriteOctetstring(ReqFileId);
			writer.WriteOctetstring(ServerId);
			writer.WriteString(Username);
			writer.WriteString(Password);
			writer.WriteUInt8(Version);
		}
	}
}
