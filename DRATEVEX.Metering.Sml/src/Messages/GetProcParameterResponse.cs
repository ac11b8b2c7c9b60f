/*
 * Holds an SML_GetProcParameter.Res of three fields: the server id, the OBIS path and the
 * parameter tree. Read checks for a three-element sequence, and Write emits the fields in the same
 * order.
 */
using System.Collections.Generic;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Metering.Sml.ComplexTypes;
using DRATEVEX.Metering.Sml.Exceptions;
using DRATEVEX.Metering.Sml.Streams;

namespace DRATEVEX.Metering.Sml.Messages
{
    public class GetProcParameterResponse : ISmlType
    {
        public byte[] ServerId { get; set; }
        public List<ObisId> ParameterTreePath { get; set; }
        public Tree ParameterTree { get; set; }

        public void Read(SmlTypeReader reader)
        {
            if (reader.ReadSequenceLength() != 3)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_GetProcParameter.Res");

            ServerId = reader.ReadOctetstring(true);
            ParameterTreePath = reader.ReadObisIdList();
            ParameterTree = reader.ReadTree();
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(3);
            writer.WriteOctetstring(ServerId);
            writer.WriteObisIdList(ParameterTreePath);
            // A null ParameterTree is written as absent; otherwise the Tree writes itself through
            // this writer.
            writer.WriteTree(ParameterTree);
        }
    }
}
