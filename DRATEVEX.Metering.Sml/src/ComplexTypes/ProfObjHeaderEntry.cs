/*
 * Serializes a three-field profile header entry (name, unit byte, signed scaler) in the same order
 * for reading and writing, and prints all three separated by commas.
 */
using DRATEVEX.Common.Units;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Metering.Sml.Exceptions;
using DRATEVEX.Metering.Sml.Streams;

namespace DRATEVEX.Metering.Sml.ComplexTypes
{
    public class ProfObjHeaderEntry : ISmlType
    {
        public ObisId Name { get; set; }
        public Unit Unit { get; set; }
        public sbyte Scaler { get; set; }

        public void Read(SmlTypeReader reader)
        {
            // Any sequence length other than three is rejected before fields are read.
            if (reader.ReadSequenceLength() != 3)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_ProfObjHeaderEntry");

			Name = reader.ReadObisId();
			Unit = (Unit)reader.ReadUInt8();
			Scaler = reader.ReadInt8();
		}

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(3);
			writer.WriteObisId(Name);
			writer.WriteUInt8((byte)Unit);
			writer.WriteInt8(Scaler);
        }

        public override string ToString()
        {
            // A unit value with no named enum member prints as its number.
            return $"{Name}, {Unit}, {Scaler}";
        }
    }
}
