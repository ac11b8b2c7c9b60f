/*
 * Converts one seven-field SML list entry between reader and writer and formats it for display.
 * Read and Write handle the fields in the same fixed order (name, status, time, unit, scaler,
 * value, signature), so a change to one must be matched in the other. Unit and Scaler are nullable
 * because they are read as optional fields. Value holds whatever object ReadValue returns.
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
    public class ListEntry : ISmlType
    {
        public ObisId Name { get; set; }
        public ulong? Status { get; set; }
        public Time Time { get; set; }
        public Unit? Unit { get; set; }
        public sbyte? Scaler { get; set; }
        public object Value { get; set; }
        public byte[] Signature { get; set; }

        public void Read(SmlTypeReader reader)
        {
            // A count other than seven means the stream does not hold a list entry here, so
            // parsing stops before any field is consumed.
            if (reader.ReadSequenceLength() != 7)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_ListEntry");

			Name = reader.ReadObisId();
			Status = reader.ReadOptionalUInt64();
			Time = reader.ReadTime();
			// An absent unit byte becomes null rather than a default enum value, so Write can emit
			// it as void again.
			var unit = reader.ReadOptionalUInt8();
			if (unit.HasValue)
				Unit = (Unit)unit.Value;
			else
				Unit = null;
			Scaler = reader.ReadOptionalInt8();
			Value = reader.ReadValue();
			Signature = reader.ReadOctetstring(false);
		}

		public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(7);
            writer.WriteObisId(Name);
            writer.WriteUInt64(Status);
            writer.WriteTime(Time);
			// A null Unit is written as void, so a read-then-write round trip keeps the field
			// absent.
			if (Unit.HasValue)
				writer.WriteUInt8((byte)Unit.Value);
	        else
				writer.WriteVoid();
			writer.WriteInt8(Scaler);
			writer.WriteValue(Value);
			writer.WriteOctetstring(Signature);
		}

        public override string ToString()
        {
			// For integer values a present scaler is printed instead of the unit; for example,
			// Scaler -1 gives "Name: 1234, Scaler: -1" with no unit text.
			if (Value is ulong || Value is long)
			{
				if (Scaler.HasValue)
					return $"{Name}: {Value}, Scaler: {Scaler}";
				return $"{Name}: {Value} {Unit}";
			}

			// Convert octet string to ascii string if all bytes are printable.
			if (Value is byte[])
			{
				byte[] array = Value as byte[];
				if(array.All(b => b >= 32 && b <= 126))
					return $"{Name}: { Encoding.ASCII.GetString(array)}";
				return $"{Name}: {BitConverter.ToString(array)}";
			}

			// A null Value or any other type prints only the name.
			return Name.ToString();
		}
    }
}
