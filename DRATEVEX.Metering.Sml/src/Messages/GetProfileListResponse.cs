/*
 * Holds an SML_GetProfileList.Res of nine fields. Read takes them from a nine-element sequence and
 * Write puts them back in the same order. The stream carries no field names, so any reordering on
 * one side must be matched on the other.
 */
using System.Collections.Generic;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Metering.Sml.ComplexTypes;
using DRATEVEX.Metering.Sml.Exceptions;
using DRATEVEX.Metering.Sml.Streams;

namespace DRATEVEX.Metering.Sml.Messages
{
    public class GetProfileListResponse : ISmlType
    {
        public byte[] ServerId { get; set; }
        public Time ActTime { get; set; }
        public uint RegPeriod { get; set; }
        public List<ObisId> ParameterTreePath { get; set; }
        public Time ValTime { get; set; }
        public ulong Status { get; set; }
        public List<PeriodEntry> PeriodList { get; set; }
        public byte[] Rawdata { get; set; }
        public byte[] PeriodSignature { get; set; }

        public void Read(SmlTypeReader reader)
        {
            if (reader.ReadSequenceLength() != 9)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_GetProfileList.Res");

            ServerId = reader.ReadOctetstring(true);
            ActTime = reader.ReadTime();
            // RegPeriod and Status are non-nullable, so they are always written as integers and
            // never as absent. RegPeriod has a four-byte full width and Status an eight-byte one,
            // and a short writer may shrink either.
            RegPeriod = reader.ReadUInt32();
            ParameterTreePath = reader.ReadObisIdList();
            ValTime = reader.ReadTime();
            Status = reader.ReadUInt64();
            // Each PeriodEntry in PeriodList reads and writes itself, and a null list is written
            // as absent.
            PeriodList = reader.ReadList<PeriodEntry>();
            Rawdata = reader.ReadOctetstring();
            PeriodSignature = reader.ReadOctetstring();
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(9);
            writer.WriteOctetstring(ServerId);
            writer.WriteTime(ActTime);
            writer.WriteUInt32(RegPeriod);
            writer.WriteObisIdList(ParameterTreePath);
            writer.WriteTime(ValTime);
            writer.WriteUInt64(Status);
            writer.WriteList(PeriodList);
            writer.WriteOctetstring(Rawdata);
            writer.WriteOctetstring(PeriodSignature);
        }
    }
}
