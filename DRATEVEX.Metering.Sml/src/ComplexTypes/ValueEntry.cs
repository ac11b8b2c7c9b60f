/*
 * Reads and writes a two-field SML sequence holding one value of any SML type and its signature.
 */
using DRATEVEX.Metering.Sml.Exceptions;
using DRATEVEX.Metering.Sml.Streams;

namespace DRATEVEX.Metering.Sml.ComplexTypes
{
    /// <summary>
    /// SML_ValueEntry: one value of a profile period with its optional signature.
    /// </summary>
    public class ValueEntry : ISmlType
    {
        public object Value { get; set; }
        public byte[] Signature { get; set; }

        public void Read(SmlTypeReader reader)
        {
            // Any length other than 2 rejects the entry before a field is read; Value's type comes
            // from what ReadValue finds.
            if (reader.ReadSequenceLength() != 2)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_ValueEntry");

            Value = reader.ReadValue();
            Signature = reader.ReadOctetstring();
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(2);
            writer.WriteValue(Value);
            writer.WriteOctetstring(Signature);
        }
    }
}
