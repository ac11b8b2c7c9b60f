/*
 * Holds an SML_GetProfilePack.Res. Read checks for an eight-element sequence and fills the fields
 * in wire order, and Write mirrors it, so the two methods define the layout together.
 */
using System.Collections.Generic;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Metering.Sml.ComplexTypes;
using DRATEVEX.Metering.Sml.Exceptions;
using DRATEVEX.Metering.Sml.Streams;

namespace DRATEVEX.Metering.Sml.Messages
{
    public class GetProfilePackResponse : ISmlType
    {
        public byte[] ServerId { get; set; }
        public Time ActTime { get; set; }
        public uint RegPeriod { get; set; }
        public List<ObisId> ParameterTreePath { get; set; }
        public List<ProfObjHeaderEntry> HeaderList { get; set; }
        public List<ProfObjPeriodEntry> PeriodList { get; set; }
        public byte[] Rawdata { get; set; }
        public byte[] ProfileSignature { get; set; }

        public void Read(SmlTypeReader reader)
        {
            if (reader.ReadSequenceLength() != 8)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_GetProfilePack.Res");

            ServerId = reader.ReadOctetstring(true);
            ActTime = reader.ReadTime();
            RegPeriod = reader.ReadUInt32();
            ParameterTreePath = reader.ReadObisIdList();
            // The header list and the period list are two separate sequences, decoded in turn by
            // ProfObjHeaderEntry and ProfObjPeriodEntry. The order of these two calls is the order
            // on the wire.
            HeaderList = reader.ReadList<ProfObjHeaderEntry>();
            PeriodList = reader.ReadList<ProfObjPeriodEntry>();
            Rawdata = reader.ReadOctetstring();
            ProfileSignature = reader.ReadOctetstring();
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(8);
            writer.WriteOctetstring(ServerId);
            writer.WriteTime(ActTime);
            writer.WriteUInt32(RegPeriod);
            writer.WriteObisIdList(ParameterTreePath);
            writer.WriteList(HeaderList);
            writer.WriteList(PeriodList);
            // Rawdata and ProfileSignature are plain octet strings. A null array is written as an
            // absent element, not as an empty string.
            writer.WriteOctetstring(Rawdata);
            writer.WriteOctetstring(ProfileSignature);
        }
    }
}
