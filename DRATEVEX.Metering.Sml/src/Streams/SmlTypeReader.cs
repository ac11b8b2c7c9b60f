/*
 * Decodes SML type-length-value elements from a stream into .NET values and message objects. Every
 * scalar read goes through Read, which consumes one header and its payload into the shared
 * typeBytes and dataBytes buffers; the public methods then check the header's first byte and
 * convert the buffered payload. Lists carry an entry count instead of a payload, taken from
 * ReadSequenceLength or a list header, and the caller must then read exactly that many elements in
 * order. Composite readers for time, value, tree and list types call each other and ISmlType.Read,
 * so message classes pull their fields from this same reader. Buffer contents stay valid only
 * until the next element is read.
 */
using System;
using System.IO;
using System.Text;
using DRATEVEX.Common.Units;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Metering.Sml.Exceptions;
using DRATEVEX.Metering.Sml.ComplexTypes;
using DRATEVEX.Metering.Sml.Messages;
using DRATEVEX.Metering.Sml.Util;

namespace DRATEVEX.Metering.Sml.Streams
{
    /// <summary>
    /// Keeps per-element decoding state in instance fields, so one instance follows a single stream
    /// position and cannot serve concurrent readers.
    /// </summary>
    public class SmlTypeReader
    {
        /// <summary>
        /// Cap on header bytes per element. Both ReadTypeLengthData and ReadSequenceLength throw
        /// UnsupportedTypeLength once this many bytes have been consumed.
        /// </summary>
        private const int MaxTypeLengthBytes = 8;

        private readonly Stream stream;

        /// <summary>
        /// typeLength is the header size of the current element and dataLength its payload size.
        /// Read sets both, and the typed readers use dataLength for conversions and copies.
        /// </summary>
        private int typeLength;
        private int dataLength;

        /// <summary>
        /// typeBytes[0] is the first header byte that every type check inspects. dataBytes starts
        /// at 128 bytes and is replaced by a larger array when an element needs more, but it never
        /// shrinks.
        /// </summary>
        private readonly byte[] typeBytes = new byte[MaxTypeLengthBytes];
        private byte[] dataBytes = new byte[128];

        /// <summary>
        /// Nothing is read here. Every call consumes bytes from the stream's current position with
        /// no lookahead, so moving the stream between calls changes what is decoded.
        /// </summary>
        public SmlTypeReader(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Consumes exactly one byte, which must be zero. End of stream and any other value throw
        /// different exceptions.
        /// </summary>
        public void ReadEndOfMessage()
        {
            var v = stream.ReadByte();
            if (v == -1)
            {
                throw new UnexpectedEndOfSmlStream();
            }
            if (v != 0)
            {
                throw new UnexpectedSmlType("Expected EndOfSmlMsg");
            }
        }

        /// <summary>
        /// Optional variants return null for a void element, while the plain variants throw. For
        /// Boolean, Unsigned8 and Integer8 the whole first header byte must equal the FieldType
        /// value, so type and length are checked together.
        /// </summary>
        public bool? ReadOptionalBoolean()
        {
            if (!Read()) return null;

            if (typeBytes[0] != (byte)FieldType.Boolean)
                throw new UnexpectedSmlType("Expected Boolean");

            // Any non-zero payload byte counts as true.
            return dataBytes[0] != 0;
        }

        public bool ReadBoolean()
        {
            if (!Read()) throw new UnexpectedSmlType("Found void, expected Boolean");

            if (typeBytes[0] != (byte)FieldType.Boolean)
                throw new UnexpectedSmlType("Expected Boolean");

            return dataBytes[0] != 0;
        }

        public byte? ReadOptionalUInt8()
        {
            if (!Read()) return null;

            if (typeBytes[0] != (byte)FieldType.Unsigned8)
                throw new UnexpectedSmlType("Expected Unsigned8");

            return dataBytes[0];
        }

        public byte ReadUInt8()
        {
            if (!Read()) throw new UnexpectedSmlType("Found void, expected Unsigned8");

            if (typeBytes[0] != (byte)FieldType.Unsigned8)
                throw new UnexpectedSmlType("Expected Unsigned8");

            return dataBytes[0];
        }

        public UInt16? ReadOptionalUInt16()
        {
            if (!Read()) return null;

            // The type nibble must match and the length nibble, which counts the header byte too,
            // may be at most 3 here, allowing zero to two payload bytes. Multi-byte headers are
            // rejected.
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.UnsignedInteger ||
                (typeBytes[0] & FieldTypeMasks.LengthMask) > 3 ||
                (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0)
                throw new UnexpectedSmlType("Expected Unsigned16");

            // The payload may be shorter than the nominal width. IntegerHelper receives
            // dataLength, the real payload size.
            return IntegerHelper.ToUShort(dataBytes, dataLength);
        }

        public UInt16 ReadUInt16()
        {
            if (!Read()) throw new UnexpectedSmlType("Found void, expected Unsigned16");

            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.UnsignedInteger ||
                (typeBytes[0] & FieldTypeMasks.LengthMask) > 3 ||
                (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0)
                throw new UnexpectedSmlType("Expected Unsigned16");

            return IntegerHelper.ToUShort(dataBytes, dataLength);
        }

        public UInt32? ReadOptionalUInt32()
        {
            if (!Read()) return null;

            // Same check as the 16-bit readers, with a length nibble of up to 5, so up to four
            // payload bytes.
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.UnsignedInteger ||
                (typeBytes[0] & FieldTypeMasks.LengthMask) > 5 ||
                (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0)
                throw new UnexpectedSmlType("Expected Unsigned32");

            return IntegerHelper.ToUInt(dataBytes, dataLength);
        }

        public UInt32 ReadUInt32()
        {
            if (!Read()) throw new UnexpectedSmlType("Found void, expected Unsigned32");

            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.UnsignedInteger ||
                (typeBytes[0] & FieldTypeMasks.LengthMask) > 5 ||
                (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0)
                throw new UnexpectedSmlType("Expected Unsigned32");

            return IntegerHelper.ToUInt(dataBytes, dataLength);
        }

        public UInt64? ReadOptionalUInt64()
        {
            if (!Read()) return null;

            // Length nibble up to 9 admits up to eight payload bytes.
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.UnsignedInteger ||
                (typeBytes[0] & FieldTypeMasks.LengthMask) > 9 ||
                (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0)
                throw new UnexpectedSmlType("Expected Unsigned64");

            return IntegerHelper.ToULong(dataBytes, dataLength);
        }

        public UInt64 ReadUInt64()
        {
            if (!Read()) throw new UnexpectedSmlType("Found void, expected Unsigned64");

            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.UnsignedInteger ||
                (typeBytes[0] & FieldTypeMasks.LengthMask) > 9 ||
                (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0)
                throw new UnexpectedSmlType("Expected Unsigned64");

            return IntegerHelper.ToULong(dataBytes, dataLength);
        }

        public sbyte? ReadOptionalInt8()
        {
            if (!Read()) return null;

            if (typeBytes[0] != (byte)FieldType.Integer8)
                throw new UnexpectedSmlType("Expected Integer8");

            // The single payload byte is reinterpreted as two's complement, so 0xFF yields -1.
            return (sbyte)dataBytes[0];
        }

        public sbyte ReadInt8()
        {
            if (!Read()) throw new UnexpectedSmlType("Found void, expected Integer8");

            if (typeBytes[0] != (byte)FieldType.Integer8)
                throw new UnexpectedSmlType("Expected Integer8");

            return (sbyte)dataBytes[0];
        }

        public Int16? ReadOptionalInt16()
        {
            if (!Read()) return null;

            // The signed readers use the same nibble limits as the unsigned ones but require the
            // SignedInteger type. Sign handling of short payloads is left to IntegerHelper.
            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.SignedInteger ||
                (typeBytes[0] & FieldTypeMasks.LengthMask) > 3 ||
                (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0)
                throw new UnexpectedSmlType("Expected Integer16");

            return IntegerHelper.ToShort(dataBytes, dataLength);
        }

        public Int16 ReadInt16()
        {
            if (!Read()) throw new UnexpectedSmlType("Found void, expected Integer16");

            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.SignedInteger ||
                (typeBytes[0] & FieldTypeMasks.LengthMask) > 3 ||
                (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0)
                throw new UnexpectedSmlType("Expected Integer16");

            return IntegerHelper.ToShort(dataBytes, dataLength);
        }

        public Int32? ReadOptionalInt32()
        {
            if (!Read()) return null;

            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.SignedInteger ||
                (typeBytes[0] & FieldTypeMasks.LengthMask) > 5 ||
                (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0)
                throw new UnexpectedSmlType("Expected Integer32");

            return IntegerHelper.ToInt(dataBytes, dataLength);
        }

        public Int32 ReadInt32()
        {
            if (!Read()) throw new UnexpectedSmlType("Found void, expected Integer32");

            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.SignedInteger ||
                (typeBytes[0] & FieldTypeMasks.LengthMask) > 5 ||
                (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0)
                throw new UnexpectedSmlType("Expected Integer32");

            return IntegerHelper.ToInt(dataBytes, dataLength);
        }

        public Int64? ReadOptionalInt64()
        {
            if (!Read()) return null;

            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.SignedInteger ||
                (typeBytes[0] & FieldTypeMasks.LengthMask) > 9 ||
                (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0)
                throw new UnexpectedSmlType("Expected Integer64");

            return IntegerHelper.ToLong(dataBytes, dataLength);
        }

        public Int64 ReadInt64()
        {
            if (!Read()) throw new UnexpectedSmlType("Found void, expected Integer64");

            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.SignedInteger ||
                (typeBytes[0] & FieldTypeMasks.LengthMask) > 9 ||
                (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0)
                throw new UnexpectedSmlType("Expected Integer64");

            return IntegerHelper.ToLong(dataBytes, dataLength);
        }

        /// <summary>
        /// A void element yields null by default, or an empty array when treatVoidAsEmptyArray is
        /// set. AttentionResponse uses the empty array for ServerId.
        /// </summary>
        public byte[] ReadOctetstring(bool treatVoidAsEmptyArray = false)
        {
            if (!Read()) return treatVoidAsEmptyArray ? new byte[0] : null;

            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.OctetString)
                throw new UnexpectedSmlType("Expected Octet String");

            // The payload is copied out because dataBytes is overwritten by the next element.
            var value = new byte[dataLength];
            Array.Copy(dataBytes, value, dataLength);
            return value;
        }

        /// <summary>
        /// Void returns String.Empty instead of null. The payload is decoded as UTF-8.
        /// </summary>
        public String ReadString()
        {
            if (!Read()) return String.Empty;

            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.OctetString)
                throw new UnexpectedSmlType("Expected Octet String");

            return Encoding.UTF8.GetString(dataBytes, 0, dataLength);
        }

        /// <summary>
        /// Void yields Obis.Obis.Void instead of throwing. Otherwise exactly six payload bytes are
        /// required, and they map in order to A through F.
        /// </summary>
        public ObisId ReadObisId()
        {
            if (!Read()) return Obis.Obis.Void;

            if ((typeBytes[0] & FieldTypeMasks.TypeMask) != (byte)FieldType.OctetString)
                throw new UnexpectedSmlType("Expected Octet String");

            if (dataLength != 6)
                throw new UnexpectedSmlType("Expected Octet String with length of 6 bytes (OBIS id)");

            return new ObisId { A = dataBytes[0], B = dataBytes[1], C = dataBytes[2], D = dataBytes[3], E = dataBytes[4], F = dataBytes[5] };
        }

        /// <summary>
        /// Returns a boxed SML_Value: a bool, a long for any signed width, a ulong for any unsigned
        /// width, a copied byte array, or, for a two-entry list, a Time, TimestampedValue or
        /// CosemScalerUnit chosen by a leading UInt8 tag.
        /// </summary>
        public object ReadValue()
        {
            if (!Read()) return null;

            // Boolean is tested against the whole first byte before the switch on the type nibble.
            if (typeBytes[0] == (byte)FieldType.Boolean)
                return dataBytes[0] != 0;

            switch ((FieldType)(typeBytes[0] & FieldTypeMasks.TypeMask))
            {
                case FieldType.SignedInteger:
                    return IntegerHelper.ToLong(dataBytes, dataLength);

                case FieldType.UnsignedInteger:
                    return IntegerHelper.ToULong(dataBytes, dataLength);

                case FieldType.OctetString:
                    var value = new byte[dataLength];
                    Array.Copy(dataBytes, value, dataLength);
                    return value;

                // Read consumed only the list header, so the choice tag and the chosen item follow
                // as separate elements and are read here.
                case FieldType.ListOf:
                    if ((typeBytes[0] & FieldTypeMasks.LengthMask) != 2 || // choice type must consist of 2 entries
                        (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0)
                        throw new UnexpectedSmlType("Not a valid SML_Value: expected SML_ListType");

                    switch ((ListTypeChoice)ReadUInt8())
                    {
                        case ListTypeChoice.Time:
                            return ReadTime();
                        case ListTypeChoice.TimestampedValue:
                            return ReadTimestampedValue();
                        case ListTypeChoice.UndefinedCosemValue:
                            return ReadCosemScalerUnit();
                    }
                    // An unknown choice tag leaves the switch and reaches the exception below.
                    break;
            }

            throw new UnexpectedSmlType("Not a valid SML_Value type");
        }

        /// <summary>
        /// Reads a two-entry choice. Only the length nibble and continuation bit of the header are
        /// checked, then a UInt8 tag selects how the second entry is read. PeriodEntry, TupelEntry
        /// and ListEntry read themselves from this same reader.
        /// </summary>
        public object ReadProcParValue()
        {
            if (!Read())
                return null;

            if ((typeBytes[0] & FieldTypeMasks.LengthMask) != 2 || // choice type must consist of 2 entries
                (typeBytes[0] & FieldTypeMasks.AdditionalLengthByte) != 0)
                throw new UnexpectedSmlType("Expected SML_ProcParValue");

            switch ((ProcParValueChoice)ReadUInt8())
            {
                case ProcParValueChoice.Value:
                    return ReadValue();
                case ProcParValueChoice.PeriodEntry:
                    {
                        var pe = new PeriodEntry(); pe.Read(this); return pe;
                    }
                case ProcParValueChoice.TupelEntry:
                    {
                        var te = new TupelEntry(); te.Read(this); return te;
                    }
                case ProcParValueChoice.Time:
                    return ReadTime();
                case ProcParValueChoice.ListEntry:
                    {
                        var le = new ListEntry(); le.Read(this); return le;
                    }
                default:
                    throw new UnexpectedSmlType("Not a valid SML_ProcParValue choice");
            }
        }


        /// <summary>
        /// An empty sequence yields null. Otherwise exactly three entries follow: time, status as
        /// UInt64, and value.
        /// </summary>
        public TimestampedValue ReadTimestampedValue()
        {
            var elems = ReadSequenceLength();
            if (elems == 0)
                return null;

            if (elems != 3)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_TimestampedValue");

            // Object initializers run in the order written, so these assignments fix the read
            // order and must stay in wire order.
            return new TimestampedValue
            {
                Time = ReadTime(),
                Status = ReadUInt64(),
                Value = ReadValue()
            };
        }

        /// <summary>
        /// Expects an outer two-entry list holding a tag, then an inner two-entry list of an Int8
        /// scaler and a UInt8 unit. Only an empty outer list gives null; an empty inner list
        /// throws.
        /// </summary>
        public CosemScalerUnit ReadCosemScalerUnit()
        {
            var topElems = ReadSequenceLength();
            if (topElems == 0)
                return null;

            if (topElems != 2)
                throw new UnexpectedSmlType("Invalid sequence length for ScalerUnit struct: expected length = 2");

            // The tag must be exactly 1, encoded as an Unsigned8 element.
            byte tag = ReadUInt8();
            if (tag != 0x01) 
                throw new UnexpectedSmlType("Expected tag 'ScalerUnit' not found");

            var valueElems = ReadSequenceLength();
            if (valueElems != 2)
                throw new UnexpectedSmlType("Invalid sequence length for ScalerUnit values: expected length = 2");
            var scaler = ReadInt8();

            // The unit byte is cast with no range check, so unknown codes come through as unnamed
            // Unit values.
            var unit = (Unit)ReadUInt8();

            return new CosemScalerUnit(scaler, unit);
        }

        /// <summary>
        /// Reads a two-entry choice: a UInt8 time type, then either a UInt32 for BootTimestamp and
        /// LastBillTimestamp, or a nested three-entry list for LocalTimestamp. An unknown type
        /// throws after the type byte has been consumed.
        /// </summary>
        public Time ReadTime()
        {
            var elems = ReadSequenceLength();
            if (elems == 0)
                return null;

            if (elems != 2)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_Time");

            var r = new Time
            {
                Type = (TimeType)ReadUInt8(),
            };
            switch (r.Type)
            {
                case TimeType.BootTimestamp:
                case TimeType.LastBillTimestamp:
                    r.Timestamp = ReadUInt32();
                    break;
                case TimeType.LocalTimestamp:
                    // The nested list must hold exactly three entries: a UInt32 timestamp and two
                    // Int16 offsets, in that order.
                    if (ReadSequenceLength() != 3)
                        throw new UnexpectedSmlType();
                    r.Timestamp = ReadUInt32();
                    r.LocalOffset = ReadInt16();
                    r.SeasonTimeOffset = ReadInt16();
                    break;
                default:
                    throw new UnexpectedSmlType("Not a valid SML_Time choice");
            }
            return r;
        }

        /// <summary>
        /// Each item reads itself through ISmlType.Read on this reader, so each must consume
        /// exactly its own elements or every later item is misread. An empty list yields null, not
        /// an empty List.
        /// </summary>
        public System.Collections.Generic.List<T> ReadList<T>()
            where T : ISmlType, new()
        {
            int listLength = ReadSequenceLength();
            if (listLength == 0)
                return null;

            var values = new System.Collections.Generic.List<T>();
            for (int i = 0; i < listLength; ++i)
            {
                var item = new T();
                item.Read(this);
                values.Add(item);
            }

            return values;
        }

        public System.Collections.Generic.List<ObisId> ReadObisIdList()
        {
            int listLength = ReadSequenceLength();
            if (listLength == 0)
                return null;

            var values = new System.Collections.Generic.List<ObisId>();
            for (int i = 0; i < listLength; ++i)
            {
                // Void entries become Obis.Obis.Void instead of being skipped, so the list count
                // always equals the declared length.
                values.Add(ReadObisId());
            }

            return values;
        }

        public System.Collections.Generic.List<byte[]> ReadByteArrayList()
        {
            int listLength = ReadSequenceLength();
            if (listLength == 0)
                return null;

            var values = new System.Collections.Generic.List<byte[]>();
            for (int i = 0; i < listLength; ++i)
            {
                // Void entries are kept as null items.
                values.Add(ReadOctetstring());
            }

            return values;
        }

        /// <summary>
        /// Reads three entries: name bytes, a ProcParValue, then child trees read recursively
        /// through ReadList&lt;Tree&gt;. A node whose child list is empty gets null Childs.
        /// </summary>
        public Tree ReadTree()
        {
            var elems = ReadSequenceLength();
            if (elems == 0)
                return null;

            if (elems != 3)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_Tree");

            return new Tree
            {
                NameAsBytes = ReadOctetstring(),
                Value = ReadProcParValue(),
                Childs = ReadList<Tree>()
            };
        }

        /// <summary>
        /// Returns an entry count rather than a byte count, which is why it is not reduced by the
        /// header size as in Read. A 0x01 byte is reported as 0, which the readers above turn into
        /// null.
        /// </summary>
        public int ReadSequenceLength()
        {
            int v = stream.ReadByte();
            if (v == -1)
                throw new UnexpectedEndOfSmlStream();
            if (v == 0x01)
                return 0;

            if ((v & FieldTypeMasks.TypeMask) != (byte)FieldType.ListOf)
                throw new UnexpectedSmlType("Expected sequence length");

            // Each extra byte shifts the count left four bits and adds its low nibble. For
            // example, nibbles 1 then 2 give 0x12 = 18 entries. The loop runs while the latest
            // byte has the continuation bit set.
            int len = v & FieldTypeMasks.LengthMask;
            int lengthBytes = 1;
            while ((v & FieldTypeMasks.AdditionalLengthByte) == FieldTypeMasks.AdditionalLengthByte)
            {
                if (lengthBytes >= MaxTypeLengthBytes)
                    throw new UnsupportedTypeLength();

                v = stream.ReadByte();
                if (v == -1)
                    throw new UnexpectedEndOfSmlStream();
                lengthBytes++;

                // This is checked before shifting, so len cannot overflow int.
                if (len > (int.MaxValue >> 4))
                    throw new UnsupportedTypeLength();
                len <<= 4;
                len += (v & FieldTypeMasks.LengthMask);
            }

            return len;
        }

        /// <summary>
        /// Combines the low nibbles of the header bytes, most significant first, and stops at the
        /// first byte without the continuation bit. Stale bytes from an earlier, longer header past
        /// that point are never reached. The result counts header and payload bytes together.
        /// </summary>
        private static int GetTypeLength(byte[] data)
        {
            int value = 0;
            foreach (byte b in data)
            {
                value <<= 4;
                value |= (b & FieldTypeMasks.LengthMask);
                if ((b & FieldTypeMasks.AdditionalLengthByte) == 0)
                    return value;
            }
            return value;
        }

        /// <summary>
        /// Stores the first header byte, then keeps reading while the byte just read has the
        /// continuation bit set, leaving typeLength as the header size. It throws once eight bytes
        /// have been taken.
        /// </summary>
        private void ReadTypeLengthData(byte firstTypeLengthByte)
        {
            typeBytes[0] = firstTypeLengthByte;
            typeLength = 1;

            int next;
            do
            {
                if (typeLength >= MaxTypeLengthBytes)
                    throw new UnsupportedTypeLength();

                next = stream.ReadByte();
                if (next == -1)
                    throw new UnexpectedEndOfSmlStream();

                typeBytes[typeLength] = (byte)next;
                typeLength++;
            } while ((next & FieldTypeMasks.AdditionalLengthByte) != 0);
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than requested. A zero return means the
        /// stream ended inside an element.
        /// </summary>
        private void ReadData()
        {
            for (int done = 0; done < dataLength; )
            {
                int n = stream.Read(dataBytes, done, dataLength - done);
                if (n <= 0)
                    throw new UnexpectedEndOfSmlStream();
                done += n;
            }
        }

        /// <summary>
        /// Consumes one element header and, for non-list types, its payload into dataBytes. It
        /// returns false for a void element. For a list only the header is consumed and dataLength
        /// is 0, leaving the entries to the caller.
        /// </summary>
        private bool Read()
        {
            int v = stream.ReadByte();
            if (v == -1)
                throw new UnexpectedEndOfSmlStream();

            if (v == FieldTypeMasks.VoidElement)
                return false;

            if ((v & FieldTypeMasks.AdditionalLengthByte) == 0)
            {
                // The length nibble counts the header byte too. For example, a nibble of 5 means
                // four payload bytes.
                var len = v & FieldTypeMasks.LengthMask;
                typeBytes[0] = (byte)v;
                typeLength = 1;

                if ((typeBytes[0] & FieldTypeMasks.TypeMask) == (byte)FieldType.ListOf)
                {
                    dataLength = 0;
                    return true;
                }

                dataLength = len - 1;
                if (dataLength > dataBytes.Length)
                    dataBytes = new byte[dataLength];

                ReadData();
            }
            else
            {
                ReadTypeLengthData((byte)v);

                // All header bytes are subtracted from the combined length. For example, two
                // header bytes with nibbles 1 and 3 give 0x13 = 19 in total, leaving 17 payload
                // bytes.
                dataLength = GetTypeLength(typeBytes) - typeLength;

                if ((typeBytes[0] & FieldTypeMasks.TypeMask) == (byte)FieldType.ListOf)
                {
                    dataLength = 0;
                    return true;
                }

                if (dataLength > dataBytes.Length)
                {
                    // Payloads of 1 MB or more are rejected before any buffer is allocated.
                    if (dataLength >= 1024 * 1024) // 1 MB
                        throw new SmlException(String.Format("Unsupported content length: {0}", dataLength));

                    dataBytes = new byte[dataLength];
                }

                ReadData();
            }

            return true;
        }
    }
}
