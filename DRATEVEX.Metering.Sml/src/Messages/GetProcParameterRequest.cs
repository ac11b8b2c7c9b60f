/*
 * Holds an SML_GetProcParameter.Req of five fields, which are read after the sequence length is
 * checked and written in the same order. Username and Password are written as UTF-8 octet strings,
 * or as absent elements when null.
 */
using System.Collections.Generic;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Metering.Sml.Exceptions;
using DRATEVEX.Metering.Sml.Streams;

namespace DRATEVEX.Metering.Sml.Messages
{
    public class GetProcParameterRequest : ISmlType
    {
        public byte[] ServerId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public List<ObisId> ParameterTreePath { get; set; }
        public byte[] Attribute { get; set; }

        public void Read(SmlTypeReader reader)
        {
            if (reader.ReadSequenceLength() != 5)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_GetProcParameter.Req");

            ServerId = reader.ReadOctetstring();
            Username = reader.ReadString();
            Password = reader.ReadString();
            // ParameterTreePath is a list of OBIS ids. The writer turns a null list into an absent
            // element and writes each Obis.Void entry as an absent item.
            ParameterTreePath = reader.ReadObisIdList();
            Attribute = reader.ReadOctetstring();
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(5);
            writer.WriteOctetstring(ServerId);
            writer.WriteString(Username);
            writer.WriteString(Password);
            writer.WriteObisIdList(ParameterTreePath);
            writer.WriteOctetstring(Attribute);
        }
    }
}
