/*
 * Reads and writes the SML tuple entry as one flat sequence of 23 fields, in a fixed order both
 * methods share. The six unit, scaler and value triples are kept as TupelValue objects that read
 * and write their three fields inline, with no sequence header.
 */
using DRATEVEX.Common.Units;
using DRATEVEX.Metering.Sml.Exceptions;
using DRATEVEX.Metering.Sml.Streams;

namespace DRATEVEX.Metering.Sml.ComplexTypes
{
    /// <summary>
    /// SML_TupelEntry: 23 fields, the six unit/scaler/value triples (+A, R1, R4, -A, R2, R3) grouped in
    /// TupelValue.
    /// </summary>
    public class TupelEntry : ISmlType
    {
        public byte[] ServerId { get; set; }
        public Time SecIndex { get; set; }
        public ulong Status { get; set; }
        /// <summary>
        /// Created up front so Read can fill the triples in place without null checks.
        /// </summary>
        public TupelValue PA { get; set; } = new TupelValue();
        public TupelValue R1 { get; set; } = new TupelValue();
        public TupelValue R4 { get; set; } = new TupelValue();
        public byte[] SignaturePAR1R4 { get; set; }
        public TupelValue MA { get; set; } = new TupelValue();
        public TupelValue R2 { get; set; } = new TupelValue();
        public TupelValue R3 { get; set; } = new TupelValue();
        public byte[] SignatureMAR2R3 { get; set; }

        public void Read(SmlTypeReader reader)
        {
            // 23 = server id, time, status (3), three triples (9), signature (1), three triples
            // (9), signature (1).
            if (reader.ReadSequenceLength() != 23)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_TupelEntry");

            // Fields must be read in exactly this order, and Write mirrors it.
            ServerId = reader.ReadOctetstring();
            SecIndex = reader.ReadTime();
            Status = reader.ReadUInt64();
            PA.Read(reader);
            R1.Read(reader);
            R4.Read(reader);
            SignaturePAR1R4 = reader.ReadOctetstring();
            MA.Read(reader);
            R2.Read(reader);
            R3.Read(reader);
            SignatureMAR2R3 = reader.ReadOctetstring();
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(23);
            writer.WriteOctetstring(ServerId);
            writer.WriteTime(SecIndex);
            writer.WriteUInt64(Status);
            // Each triple writes its three fields directly into this sequence.
            PA.Write(writer);
            R1.Write(writer);
            R4.Write(writer);
            writer.WriteOctetstring(SignaturePAR1R4);
            MA.Write(writer);
            R2.Write(writer);
            R3.Write(writer);
            writer.WriteOctetstring(SignatureMAR2R3);
        }
    }

    /// <summary>
    /// One unit, scaler and Integer64 value of a TupelEntry; these are three fields of the tuple, not a
    /// sequence of their own.
    /// </summary>
    public class TupelValue
    {
        /// <summary>
        /// Value and Scaler are stored as read; nothing here combines them.
        /// </summary>
        public Unit Unit { get; set; }
        public sbyte Scaler { get; set; }
        public long Value { get; set; }

        internal void Read(SmlTypeReader reader)
        {
            // The unit is a single unsigned byte cast to Unit; the scaler is signed.
            Unit = (Unit)reader.ReadUInt8();
            Scaler = reader.ReadInt8();
            Value = reader.ReadInt64();
        }

        internal void Write(SmlTypeWriter writer)
        {
            writer.WriteUInt8((byte)Unit);
            writer.WriteInt8(Scaler);
            writer.WriteInt64(Value);
        }
    }
}
