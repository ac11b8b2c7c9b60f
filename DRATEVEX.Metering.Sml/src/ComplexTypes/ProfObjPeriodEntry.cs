/*
 * Reads and writes one four-field profile period entry: a time, a status word, a nested list of
 * value entries and a signature. Both directions use the same order.
 */
using System.Collections.Generic;
using DRATEVEX.Metering.Sml.Exceptions;
using DRATEVEX.Metering.Sml.Streams;

namespace DRATEVEX.Metering.Sml.ComplexTypes
{
    public class ProfObjPeriodEntry : ISmlType
    {
        public Time ValTime { get; set; }
        public ulong Status { get; set; }
        public List<ValueEntry> ValueList { get; set; }
        public byte[] Signature { get; set; }

        public void Read(SmlTypeReader reader)
        {
            if (reader.ReadSequenceLength() != 4)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_ProfObjPeriodEntry");

            ValTime = reader.ReadTime();
            Status = reader.ReadUInt64();
            // The nested list is read as ValueEntry items through the reader's generic list
            // routine, so the number of items comes from the stream.
            ValueList = reader.ReadList<ValueEntry>();
            Signature = reader.ReadOctetstring(false);
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(4);
            writer.WriteTime(ValTime);
            writer.WriteUInt64(Status);
            // The same list object is handed to WriteList, so entries appear in the order they
            // hold in ValueList.
            writer.WriteList(ValueList);
            writer.WriteOctetstring(Signature);
        }
    }
}
