/*
 * Reads and writes a five-field SML period entry and formats it as text. Unlike a list entry, unit
 * and scaler are required here and held as plain values, so Write emits both unconditionally.
 */
using System;
using System.Linq;
using System.Text;
using DRATEVEX.Common.Units;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Metering.Sml.Exceptions;
using DRATEVEX.Metering.Sml.Streams;

namespace DRATEVEX.Metering.Sml.ComplexTypes
{
    public class PeriodEntry : ISmlType
    {
        public ObisId Name { get; set; }
        public Unit Unit { get; set; }
        public sbyte Scaler { get; set; }
        public object Value { get; set; }
        public byte[] Signature { get; set; }

        public void Read(SmlTypeReader reader)
        {
            // Five is the fixed field count, and it is checked before any field is read.
            if (reader.ReadSequenceLength() != 5)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_PeriodEntry");

			Name = reader.ReadObisId();
			// The byte is cast straight to the enum, so a code with no named member is kept and
			// written back by Write as the same byte.
			Unit = (Unit)reader.ReadUInt8();
			Scaler = reader.ReadInt8();
			Value = reader.ReadValue();
			Signature = reader.ReadOctetstring(false);
		}

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(5);
			writer.WriteObisId(Name);
			writer.WriteUInt8((byte)Unit);
			writer.WriteInt8(Scaler);
			writer.WriteValue(Value);
			writer.WriteOctetstring(Signature);
		}

		public override string ToString()
        {
			// expected types: int64_t or uint64_t
			if (Value is ulong || Value is long)
				return $"{Name}: {Value} {Unit}, Scaler: {Scaler}";

			// Convert octet string to ascii string if all bytes are printable.
			if (Value is byte[])
			{
				byte[] array = Value as byte[];
				if (array.All(b => b >= 32 && b <= 126))
					return $"{Name}: { Encoding.ASCII.GetString(array)}";
				return $"{Name}: {BitConverter.ToString(array)}";
			}

			// A null Value or any other value type falls back to just the name.
			return Name.ToString();
		}
    }
}
