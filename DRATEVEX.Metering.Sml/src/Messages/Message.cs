/*
 * Represents one SML message and converts it to and from a stream. Body holds the message-specific
 * payload. Type is computed from Body's runtime type rather than stored, and the typed accessors
 * and the credential and server-id properties dispatch on Type to reach the matching body fields.
 * Read parses the outer six-element sequence, chooses a body class from the choice tag, lets that
 * body read itself, then takes the CRC and the end marker. Write emits the same layout through a
 * CrcOutputStream and reads its CrcValue after the body, before writing the checksum field.
 */
using System;
using System.IO;
using DRATEVEX.Metering.Sml.Exceptions;
using DRATEVEX.Metering.Sml.Streams;

namespace DRATEVEX.Metering.Sml.Messages
{
	// ReSharper disable once InconsistentNaming
	public class Message
	{
		public byte[] TransactionId { get; set; }
		public byte GroupNo { get; set; }
		public AbortOnError AbortOnError { get; set; }
		/// <summary>
		/// Read fills this from the stream and Write overwrites it from the CRC stream, so a value
		/// set before Write has no effect on the output.
		/// </summary>
		public ushort Crc16 { get; set; }
		/// <summary>
		/// Any ISmlType can be assigned, but only the fourteen classes tested in Type map to a
		/// choice tag.
		/// </summary>
		public ISmlType Body { get; set; }

		/// <summary>
		/// The checks run top to bottom and the first match wins; a null Body or a type not listed
		/// yields None.
		/// </summary>
		public MessageBodyChoice Type
		{
			get
			{
				// Always switch based on the actual Body type.
				if (Body is OpenRequest)
					return MessageBodyChoice.OpenRequest;
				if (Body is OpenResponse)
					return MessageBodyChoice.OpenResponse;
				if (Body is AttentionResponse)
					return MessageBodyChoice.AttentionResponse;
				if (Body is CloseResponse)
					return MessageBodyChoice.CloseResponse;
				if (Body is CloseRequest)
					return MessageBodyChoice.CloseRequest;
				if (Body is GetProcParameterRequest)
					return MessageBodyChoice.GetProcParameterRequest;
				if (Body is GetProcParameterResponse)
					return MessageBodyChoice.GetProcParameterResponse;
				if (Body is SetProcParameterRequest)
					return MessageBodyChoice.SetProcParameterRequest;
				if (Body is GetListRequest)
					return MessageBodyChoice.GetListRequest;
				if (Body is GetListResponse)
					return MessageBodyChoice.GetListResponse;
				if (Body is GetProfileListRequest)
					return MessageBodyChoice.GetProfileListRequest;
				if (Body is GetProfileListResponse)
					return MessageBodyChoice.GetProfileListResponse;
				if (Body is GetProfilePackRequest)
					return MessageBodyChoice.GetProfilePackRequest;
				if (Body is GetProfilePackResponse)
					return MessageBodyChoice.GetProfilePackResponse;

				return MessageBodyChoice.None;
			}
		}

		/// <summary>
		/// Each typed getter returns null when Body holds another type, and each setter replaces
		/// Body outright, so assigning one body discards the previous one whatever its type.
		/// </summary>
		public OpenRequest OpenRequest { get { return Body as OpenRequest; } set { Body = value; } }
		public OpenResponse OpenResponse { get { return Body as OpenResponse; } set { Body = value; } }
		public CloseResponse CloseResponse { get { return Body as CloseResponse; } set { Body = value; } }
		public CloseRequest CloseRequest { get { return Body as CloseRequest; } set { Body = value; } }
		public AttentionResponse AttentionResponse { get { return Body as AttentionResponse; } set { Body = value; } }
		public GetProcParameterRequest GetProcParameterRequest { get { return Body as GetProcParameterRequest; } set { Body = value; } }
		public GetProcParameterResponse GetProcParameterResponse { get { return Body as GetProcParameterResponse; } set { Body = value; } }
		public SetProcParameterRequest SetProcParameterRequest { get { return Body as SetProcParameterRequest; } set { Body = value; } }
		public GetListRequest GetListRequest { get { return Body as GetListRequest; } set { Body = value; } }
		public GetListResponse GetListResponse { get { return Body as GetListResponse; } set { Body = value; } }
		public GetProfileListRequest GetProfileListRequest { get { return Body as GetProfileListRequest; } set { Body = value; } }
		public GetProfileListResponse GetProfileListResponse { get { return Body as GetProfileListResponse; } set { Body = value; } }
		public GetProfilePackRequest GetProfilePackRequest { get { return Body as GetProfilePackRequest; } set { Body = value; } }
		public GetProfilePackResponse GetProfilePackResponse { get { return Body as GetProfilePackResponse; } set { Body = value; } }


		/// <summary>
		/// Only the two close messages report false; every other Type, including None, reports
		/// true.
		/// </summary>
		public bool HasServerId
		{
			get
			{
				switch (Type)
				{
					case MessageBodyChoice.CloseRequest:
					case MessageBodyChoice.CloseResponse:
						return false;
				}
				return true;
			}
		}

		/// <summary>
		/// True for exactly the six request types whose bodies are reached by Password and Username
		/// below.
		/// </summary>
		public bool HasUserAndPassword
		{
			get
			{
				switch (Type)
				{
					case MessageBodyChoice.OpenRequest:
					case MessageBodyChoice.GetProfilePackRequest:
					case MessageBodyChoice.GetProfileListRequest:
					case MessageBodyChoice.GetProcParameterRequest:
					case MessageBodyChoice.SetProcParameterRequest:
					case MessageBodyChoice.GetListRequest:
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Reads through to the body's own Password. Other bodies give an empty string on read, and
		/// the setter leaves them unchanged.
		/// </summary>
		public string Password
		{
			get
			{
				switch (Type)
				{
					case MessageBodyChoice.OpenRequest:
						return OpenRequest.Password;
					case MessageBodyChoice.GetListRequest:
						return GetListRequest.Password;
					case MessageBodyChoice.GetProcParameterRequest:
						return GetProcParameterRequest.Password;
					case MessageBodyChoice.GetProfileListRequest:
						return GetProfileListRequest.Password;
					case MessageBodyChoice.GetProfilePackRequest:
						return GetProfilePackRequest.Password;
					case MessageBodyChoice.SetProcParameterRequest:
						return SetProcParameterRequest.Password;
				}

				return string.Empty;
			}
			set
			{
				switch (Type)
				{
					case MessageBodyChoice.OpenRequest:
						OpenRequest.Password = value; break;
					case MessageBodyChoice.GetListRequest:
						GetListRequest.Password = value; break;
					case MessageBodyChoice.GetProcParameterRequest:
						GetProcParameterRequest.Password = value; break;
					case MessageBodyChoice.GetProfileListRequest:
						GetProfileListRequest.Password = value; break;
					case MessageBodyChoice.GetProfilePackRequest:
						GetProfilePackRequest.Password = value; break;
					case MessageBodyChoice.SetProcParameterRequest:
						SetProcParameterRequest.Password = value; break;
				}
			}
		}

		/// <summary>
		/// Uses the same dispatch as Password: an empty string on read and no change on write for
		/// bodies outside the six credential-bearing requests.
		/// </summary>
		public string Username
		{
			get
			{
				switch (Type)
				{
					case MessageBodyChoice.OpenRequest:
						return OpenRequest.Username;
					case MessageBodyChoice.GetListRequest:
						return GetListRequest.Username;
					case MessageBodyChoice.GetProcParameterRequest:
						return GetProcParameterRequest.Username;
					case MessageBodyChoice.GetProfileListRequest:
						return GetProfileListRequest.Username;
					case MessageBodyChoice.GetProfilePackRequest:
						return GetProfilePackRequest.Username;
					case MessageBodyChoice.SetProcParameterRequest:
						return SetProcParameterRequest.Username;
				}

				return string.Empty;
			}
			set
			{
				switch (Type)
				{
					case MessageBodyChoice.OpenRequest:
						OpenRequest.Username = value; break;
					case MessageBodyChoice.GetListRequest:
						GetListRequest.Username = value; break;
					case MessageBodyChoice.GetProcParameterRequest:
						GetProcParameterRequest.Username = value; break;
					case MessageBodyChoice.GetProfileListRequest:
						GetProfileListRequest.Username = value; break;
					case MessageBodyChoice.GetProfilePackRequest:
						GetProfilePackRequest.Username = value; break;
					case MessageBodyChoice.SetProcParameterRequest:
						SetProcParameterRequest.Username = value; break;
				}
			}
		}

		/// <summary>
		/// Returns null for both close messages and for None. The setter has no close cases, so
		/// assigning there has no effect.
		/// </summary>
		public byte[] ServerId
		{
			get
			{
				switch (Type)
				{
					case MessageBodyChoice.OpenRequest:
						return OpenRequest.ServerId;
					case MessageBodyChoice.OpenResponse:
						return OpenResponse.ServerId;
					case MessageBodyChoice.CloseRequest:
						// Has no server id member.
						return null;
					case MessageBodyChoice.CloseResponse:
						return null;
					case MessageBodyChoice.GetProfilePackRequest:
						return GetProfilePackRequest.ServerId;
					case MessageBodyChoice.GetProfilePackResponse:
						return GetProfilePackResponse.ServerId;
					case MessageBodyChoice.GetProfileListRequest:
						return GetProfileListRequest.ServerId;
					case MessageBodyChoice.GetProfileListResponse:
						return GetProfileListResponse.ServerId;
					case MessageBodyChoice.GetProcParameterRequest:
						return GetProcParameterRequest.ServerId;
					case MessageBodyChoice.GetProcParameterResponse:
						return GetProcParameterResponse.ServerId;
					case MessageBodyChoice.SetProcParameterRequest:
						return SetProcParameterRequest.ServerId;
					case MessageBodyChoice.GetListRequest:
						return GetListRequest.ServerId;
					case MessageBodyChoice.GetListResponse:
						return GetListResponse.ServerId;
					case MessageBodyChoice.AttentionResponse:
						return AttentionResponse.ServerId;
				}

				return null;
			}
			set
			{
				switch (Type)
				{
					case MessageBodyChoice.OpenRequest:
						OpenRequest.ServerId = value; break;
					case MessageBodyChoice.OpenResponse:
						OpenResponse.ServerId = value; break;
					case MessageBodyChoice.GetProfilePackRequest:
						GetProfilePackRequest.ServerId = value; break;
					case MessageBodyChoice.GetProfilePackResponse:
						GetProfilePackResponse.ServerId = value; break;
					case MessageBodyChoice.GetProfileListRequest:
						GetProfileListRequest.ServerId = value; break;
					case MessageBodyChoice.GetProfileListResponse:
						GetProfileListResponse.ServerId = value; break;
					case MessageBodyChoice.GetProcParameterRequest:
						GetProcParameterRequest.ServerId = value; break;
					case MessageBodyChoice.GetProcParameterResponse:
						GetProcParameterResponse.ServerId = value; break;
					case MessageBodyChoice.SetProcParameterRequest:
						SetProcParameterRequest.ServerId = value; break;
					case MessageBodyChoice.GetListRequest:
						GetListRequest.ServerId = value; break;
					case MessageBodyChoice.GetListResponse:
						GetListResponse.ServerId = value; break;
					case MessageBodyChoice.AttentionResponse:
						AttentionResponse.ServerId = value; break;
				}
			}
		}

		/// <summary>
		/// Builds its own reader over the stream, so the stream must be positioned at the start of
		/// a message; fields are then consumed strictly in wire order.
		/// </summary>
		public void Read(Stream stream)
		{
			SmlTypeReader reader = new SmlTypeReader(stream);

			// The outer sequence must declare six elements. The body choice below is the fourth,
			// itself a two-element sequence of tag and body.
			if (reader.ReadSequenceLength() != 6)
				throw new UnexpectedSmlType(
					        "Invalid sequence length: not a valid SML_Message.");
			TransactionId = reader.ReadOctetstring(false);
			GroupNo = reader.ReadUInt8();
			// Any byte value is accepted and kept, even one with no named AbortOnError member.
			AbortOnError = (AbortOnError)reader.ReadUInt8();

			if (reader.ReadSequenceLength() != 2)
				throw new UnexpectedSmlType(
					        "Invalid sequence length: message body choice invalid");
			// The tag is read as a 32-bit unsigned number and cast, and values with no case below
			// reach the default branch.
			MessageBodyChoice choice = (MessageBodyChoice)reader.ReadUInt32();

			switch (choice)
			{
				case MessageBodyChoice.OpenRequest:
					Body = new OpenRequest();
					break;
				case MessageBodyChoice.OpenResponse:
					Body = new OpenResponse();
					break;
				case MessageBodyChoice.CloseRequest:
					Body = new CloseRequest();
					break;
				case MessageBodyChoice.CloseResponse:
					Body = new CloseResponse();
					break;
				case MessageBodyChoice.GetProfilePackRequest:
					Body = new GetProfilePackRequest();
					break;
				case MessageBodyChoice.GetProfilePackResponse:
					Body = new GetProfilePackResponse();
					break;
				case MessageBodyChoice.GetProfileListRequest:
					Body = new GetProfileListRequest();
					break;
				case MessageBodyChoice.GetProfileListResponse:
					Body = new GetProfileListResponse();
					break;
				case MessageBodyChoice.GetProcParameterRequest:
					Body = new GetProcParameterRequest();
					break;
				case MessageBodyChoice.GetProcParameterResponse:
					Body = new GetProcParameterResponse();
					break;
				case MessageBodyChoice.SetProcParameterRequest:
					Body = new SetProcParameterRequest();
					break;
				case MessageBodyChoice.GetListRequest:
					Body = new GetListRequest();
					break;
				case MessageBodyChoice.GetListResponse:
					Body = new GetListResponse();
					break;
				case MessageBodyChoice.AttentionResponse:
					Body = new AttentionResponse();
					break;
				default:
					// An unknown tag stops the parse with the tag in hex; for example, 0x0A01
					// prints as 0A01. The header fields have already been consumed by this point.
					throw new SmlException(String.Format("Invalid MessageBodyChoice: {0:X4}", (uint)choice));
			}
			// The new body reads its own fields from the same reader, so the CRC read next starts
			// right after them.
			Body.Read(reader);

			Crc16 = reader.ReadUInt16();

			// Consumes the end-of-message marker, which leaves the stream positioned after this
			// message.
			reader.ReadEndOfMessage();
		}

		/// <summary>
		/// When optimizedTypeSize is true (the default), SmlTypeWriterShort is used, otherwise
		/// SmlTypeWriterLong; both write through the CRC stream.
		/// </summary>
		public void Write(Stream stream, bool optimizedTypeSize = true)
		{
			CrcOutputStream crcStream = new CrcOutputStream(stream);
			SmlTypeWriter writer = !optimizedTypeSize ? new SmlTypeWriterLong(crcStream) : new SmlTypeWriterShort(crcStream);

			writer.WriteSequenceLength(6);
			writer.WriteOctetstring(TransactionId);
			writer.WriteUInt8(GroupNo);
			writer.WriteUInt8((byte)AbortOnError);
			writer.WriteSequenceLength(2);
			// The tag comes from Type, so it is derived from Body on each call and cannot disagree
			// with it for the fourteen known body classes.
			writer.WriteUInt32((uint)Type);
			Body.Write(writer);

			// CrcValue is taken after the body and before the checksum field is written, so the
			// checksum bytes themselves are not part of this value.
			Crc16 = crcStream.CrcValue;
			writer.WriteUInt16(Crc16, true);

			writer.WriteEndOfMessage();
		}

		public override string ToString()
		{
			// Prints only the message type name, for example GetListResponse.
			return String.Format("{0}", Type);
		}
	}
}
