/*
 * Holds an SML_GetList.Res, whose seven fields are read and written in one fixed order through
 * SmlTypeReader and SmlTypeWriter. Read rejects any sequence whose length is not seven before
 * touching a property, and Write mirrors it field for field.
 */
using System.Collections.Generic;
using DRATEVEX.Metering.Sml.ComplexTypes;
using DRATEVEX.Metering.Sml.Exceptions;
using DRATEVEX.Metering.Sml.Streams;

namespace DRATEVEX.Metering.Sml.Messages
{
    public class GetListResponse : ISmlType
    {
        public byte[] ClientId { get; set; }
        public byte[] ServerId { get; set; }
        public byte[] ListName { get; set; }
        public Time ActSensorTime { get; set; }
        public List<ListEntry> ValList { get; set; }
        public byte[] ListSignature { get; set; }
        public Time ActGatewayTime { get; set; }

        public void Read(SmlTypeReader reader)
        {
            if (reader.ReadSequenceLength() != 7)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_GetList.Res");

            ClientId = reader.ReadOctetstring();
            ServerId = reader.ReadOctetstring(true);
            ListName = reader.ReadOctetstring();
            ActSensorTime = reader.ReadTime();
            // Each element of ValList is decoded by ListEntry. On the writer side a null list is
            // written as an absent element.
            ValList = reader.ReadList<ListEntry>();
            ListSignature = reader.ReadOctetstring();
            ActGatewayTime = reader.ReadTime();
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(7);
            writer.WriteOctetstring(ClientId);
            writer.WriteOctetstring(ServerId);
            writer.WriteOctetstring(ListName);
            // Null Time values and null byte arrays are written as absent elements rather than
            // causing a failure.
            writer.WriteTime(ActSensorTime);
            writer.WriteList(ValList);
            writer.WriteOctetstring(ListSignature);
            writer.WriteTime(ActGatewayTime);
        }
    }
}
