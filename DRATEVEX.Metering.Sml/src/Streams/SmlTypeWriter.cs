/*
 * Serialises SML values onto a Stream, where every element starts with a type-length field. Lists
 * carry their element count in that field, while octet strings and integers carry their total byte
 * count including the header. Message classes call the public methods in wire order, and composite
 * writers such as WriteTime, WriteValue and WriteList recurse into the same primitives, turning
 * every null into the void element. The only state is the stream. GetIntegerSize is the one hook a
 * subclass supplies, and it decides how many bytes each integer takes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Metering.Sml.ComplexTypes;
using DRATEVEX.Metering.Sml.Exceptions;

namespace DRATEVEX.Metering.Sml.Streams
{
    /// <summary>
    /// Writes SML types, the mirror of SmlTypeReader. Subclasses choose how many bytes an integer
    /// takes: SmlTypeWriterShort the fewest, SmlTypeWriterLong the type's full width.
    /// </summary>
    public abstract class SmlTypeWriter
    {
        private readonly Stream stream;

        protected SmlTypeWriter(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Number of data bytes (1..fullSize) an integer of the given width is written with.
        /// </summary>
        protected abstract int GetIntegerSize(ulong value, bool signed, int fullSize);

        public void WriteEndOfMessage()
        {
            // A single zero byte closes a message; it is written raw, not through WriteTypeLength.
            stream.WriteByte(0x00);
        }

        public void WriteVoid()
        {
            stream.WriteByte(FieldTypeMasks.VoidElement);
        }

        public void WriteSequenceLength(int length)
        {
            // Lists do not count their own header bytes, so a five-field sequence gets a single
            // header byte holding ListOf and 5.
            WriteTypeLength(FieldType.ListOf, length, false);
        }

        public void WriteOctetstring(byte[] value)
        {
            if (value == null)
            {
                WriteVoid();
                return;
            }
            // The length written covers both the header and the data. Three data bytes give one
            // header byte holding 4, while fifteen data bytes need a two-byte header holding 17.
            WriteTypeLength(FieldType.OctetString, value.Length, true);
            stream.Write(value, 0, value.Length);
        }

        public void WriteString(string value)
        {
            // The string is encoded as UTF-8, so the encoded byte count, not the character count,
            // sets the length.
            WriteOctetstring(value == null ? null : Encoding.UTF8.GetBytes(value));
        }

        public void WriteBoolean(bool value)
        {
            // The FieldType.Boolean value is written as the whole type-length byte, with no length
            // OR'd in here, followed by 1 or 0.
            stream.WriteByte((byte)FieldType.Boolean);
            stream.WriteByte(value ? (byte)1 : (byte)0);
        }

        public void WriteBoolean(bool? value)
        {
            if (value.HasValue) WriteBoolean(value.Value); else WriteVoid();
        }

        /// <summary>
        /// Each overload passes its type's full width, and the subclass may shrink it. The cast to
        /// ulong sign-extends signed values, so their low bytes stay correct.
        /// </summary>
        public void WriteUInt8(byte value) { WriteInteger(FieldType.UnsignedInteger, value, 1); }
        public void WriteUInt8(byte? value) { if (value.HasValue) WriteUInt8(value.Value); else WriteVoid(); }
        public void WriteInt8(sbyte value) { WriteInteger(FieldType.SignedInteger, (ulong)value, 1); }
        public void WriteInt8(sbyte? value) { if (value.HasValue) WriteInt8(value.Value); else WriteVoid(); }
        /// <summary>
        /// forceFullSize bypasses GetIntegerSize, so even the short writer then emits both bytes.
        /// </summary>
        public void WriteUInt16(ushort value, bool forceFullSize = false) { WriteInteger(FieldType.UnsignedInteger, value, 2, forceFullSize); }
        public void WriteInt16(short value) { WriteInteger(FieldType.SignedInteger, (ulong)value, 2); }
        public void WriteUInt32(uint value) { WriteInteger(FieldType.UnsignedInteger, value, 4); }
        public void WriteUInt64(ulong value) { WriteInteger(FieldType.UnsignedInteger, value, 8); }
        public void WriteUInt64(ulong? value) { if (value.HasValue) WriteUInt64(value.Value); else WriteVoid(); }
        public void WriteInt64(long value) { WriteInteger(FieldType.SignedInteger, (ulong)value, 8); }

        /// <summary>
        /// Obis.Void (as ReadObisId returns for an absent field) is written as absent.
        /// </summary>
        public void WriteObisId(ObisId value)
        {
            if (value.Equals(Obis.Obis.Void))
            {
                WriteVoid();
                return;
            }
            WriteOctetstring(value.ToArray());
        }

        public void WriteTime(Time time)
        {
            if (time == null)
            {
                WriteVoid();
                return;
            }
            // A time is a two-element sequence of the type tag and its payload. For a local
            // timestamp the payload is itself a three-element sequence of the timestamp and two
            // signed offsets; for every other type it is just the timestamp.
            WriteSequenceLength(2);
            WriteUInt8((byte)time.Type);
            if (time.Type == TimeType.LocalTimestamp)
            {
                WriteSequenceLength(3);
                WriteUInt32(time.Timestamp);
                WriteInt16(time.LocalOffset);
                WriteInt16(time.SeasonTimeOffset);
            }
            else
            {
                WriteUInt32(time.Timestamp);
            }
        }

        /// <summary>
        /// SML_Value: bool, long, ulong (smaller integers are widened) and byte[]; Time,
        /// TimestampedValue and CosemScalerUnit as the SML_ListType choice; null as absent.
        /// </summary>
        public void WriteValue(object value)
        {
            // The integer patterns catch all signed and unsigned CLR integers and pass them with
            // full width 8, which a short writer then trims; for example, an int 5 is written with
            // one data byte.
            switch (value)
            {
                case null: WriteVoid(); break;
                case bool b: WriteBoolean(b); break;
                case byte[] bytes: WriteOctetstring(bytes); break;
                case sbyte or short or int or long: WriteInteger(FieldType.SignedInteger, (ulong)Convert.ToInt64(value), 8); break;
                case byte or ushort or uint or ulong: WriteInteger(FieldType.UnsignedInteger, Convert.ToUInt64(value), 8); break;
                case Time time:
                    WriteListTypeChoice(ListTypeChoice.Time);
                    WriteTime(time);
                    break;
                case TimestampedValue tv:
                    WriteListTypeChoice(ListTypeChoice.TimestampedValue);
                    WriteSequenceLength(3);
                    WriteTime(tv.Time);
                    WriteUInt64(tv.Status);
                    WriteValue(tv.Value);
                    break;
                case CosemScalerUnit su:
                    WriteListTypeChoice(ListTypeChoice.UndefinedCosemValue);
                    WriteSequenceLength(2);
                    // A constant 1 is written as the first element of the pair, independent of su.
                    // The scaler and unit follow as their own two-element sequence.
                    WriteUInt8(0x01);
                    WriteSequenceLength(2);
                    WriteInt8(su.Scaler);
                    WriteUInt8((byte)su.Unit);
                    break;
                default:
                    // Any other type throws, including string and any boxed enum, so callers must
                    // convert such values before calling.
                    throw new SmlException("Not a valid SML_Value type: " + value.GetType().Name);
            }
        }

        /// <summary>
        /// SML_ProcParValue, the mirror of ReadProcParValue; a Time is written as the Time choice.
        /// </summary>
        public void WriteProcParValue(object value)
        {
            if (value == null)
            {
                WriteVoid();
                return;
            }
            // Every non-null value is written as a two-element sequence of a choice tag and the
            // payload.
            WriteSequenceLength(2);
            switch (value)
            {
                // The Time case must stay ahead of the default case. Otherwise a Time would reach
                // WriteValue and be wrapped a second time in a ListTypeChoice.
                case PeriodEntry pe: WriteUInt8((byte)ProcParValueChoice.PeriodEntry); pe.Write(this); break;
                case TupelEntry te: WriteUInt8((byte)ProcParValueChoice.TupelEntry); te.Write(this); break;
                case Time time: WriteUInt8((byte)ProcParValueChoice.Time); WriteTime(time); break;
                case ListEntry le: WriteUInt8((byte)ProcParValueChoice.ListEntry); le.Write(this); break;
                default: WriteUInt8((byte)ProcParValueChoice.Value); WriteValue(value); break;
            }
        }

        public void WriteTree(Tree tree)
        {
            if (tree == null)
                WriteVoid();
            else
                tree.Write(this);
        }

        /// <summary>
        /// A null list is written as absent, which ReadList reads back as null.
        /// </summary>
        public void WriteList<T>(List<T> values) where T : ISmlType
        {
            if (values == null)
            {
                WriteVoid();
                return;
            }
            WriteSequenceLength(values.Count);
            foreach (var value in values)
                value.Write(this);
        }

        public void WriteObisIdList(List<ObisId> values)
        {
            if (values == null)
            {
                WriteVoid();
                return;
            }
            // An empty list is still written, as a zero-length sequence, which differs from the
            // absent element written for null.
            WriteSequenceLength(values.Count);
            foreach (var value in values)
                WriteObisId(value);
        }

        public void WriteByteArrayList(List<byte[]> values)
        {
            if (values == null)
            {
                WriteVoid();
                return;
            }
            WriteSequenceLength(values.Count);
            foreach (var value in values)
                WriteOctetstring(value);
        }

        private void WriteListTypeChoice(ListTypeChoice choice)
        {
            WriteSequenceLength(2);
            WriteUInt8((byte)choice);
        }

        private void WriteInteger(FieldType type, ulong value, int fullSize, bool forceFullSize = false)
        {
            // The header's length nibble is size + 1 because the header counts itself. For
            // example, WriteUInt32(300) on the short writer gives size 2, nibble 3 and data 0x01
            // 0x2C, while the long writer gives nibble 5 and data 00 00 01 2C, written most
            // significant byte first.
            int size = forceFullSize ? fullSize : GetIntegerSize(value, type == FieldType.SignedInteger, fullSize);
            stream.WriteByte((byte)((byte)type | (size + 1)));
            for (int i = size - 1; i >= 0; i--)
                stream.WriteByte((byte)(value >> (8 * i)));
        }

        /// <summary>
        /// Writes the type-length field: one nibble of the length per byte, all but the last byte
        /// flagged with AdditionalLengthByte. For non-list types the length counts the
        /// type-length bytes too.
        /// </summary>
        private void WriteTypeLength(FieldType type, int length, bool countsItself)
        {
            int bytes = 1;
            // Adds header bytes until the length fits in one nibble per byte. When the length
            // counts itself, the candidate byte count is added first: with 15 data bytes, 15 + 1 =
            // 16 needs a second nibble, and 15 + 2 = 17 fits in two.
            while (((countsItself ? length + bytes : length) >> (4 * bytes)) != 0)
                bytes++;
            if (countsItself)
                length += bytes;
            for (int i = bytes - 1; i >= 0; i--)
            {
                int b = (length >> (4 * i)) & FieldTypeMasks.LengthMask;
                // The type bits go only into the first, most significant byte, and every byte
                // except the last carries the continuation flag.
                if (i == bytes - 1)
                    b |= (byte)type;
                if (i > 0)
                    b |= FieldTypeMasks.AdditionalLengthByte;
                stream.WriteByte((byte)b);
            }
        }
    }

    /// <summary>
    /// Writes every integer with the fewest bytes that hold its value.
    /// </summary>
    public class SmlTypeWriterShort : SmlTypeWriter
    {
        public SmlTypeWriterShort(Stream stream) : base(stream) { }

        /// <summary>
        /// Picks the smallest size up to fullSize whose range holds the value. A signed value must
        /// lie in [-2^(8n-1), 2^(8n-1)), so -200 needs two bytes; an unsigned value may have
        /// nothing above its low n bytes, so 256 needs two.
        /// </summary>
        protected override int GetIntegerSize(ulong value, bool signed, int fullSize)
        {
            int size = 1;
            if (signed)
            {
                long v = (long)value;
                while (size < fullSize && (v < -(1L << (8 * size - 1)) || v >= (1L << (8 * size - 1))))
                    size++;
            }
            else
            {
                while (size < fullSize && (value >> (8 * size)) != 0)
                    size++;
            }
            return size;
        }
    }

    /// <summary>
    /// Writes every integer with its type's full width.
    /// </summary>
    public class SmlTypeWriterLong : SmlTypeWriter
    {
        public SmlTypeWriterLong(Stream stream) : base(stream) { }

        protected override int GetIntegerSize(ulong value, bool signed, int fullSize)
        {
            // Always returns the full width, so a uint takes four data bytes even when it is zero.
            return fullSize;
        }
    }
}
