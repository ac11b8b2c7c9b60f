/*
 * Parses one M-Bus data record. Parse reads the DIF, then the VIF, then the data bytes, whose
 * count comes either from the DIF type code or from a length byte for variable-length data. The
 * raw bytes stay in data and are decoded on demand. Type classifies them from the variable-length
 * kind if one was read, else from the DIF, and the GetData methods interpret them. Parse must run
 * first; before it, or for records without data, the getters return null, 0 or an empty string.
 */
using DRATEVEX.Common.Utils;
using System;
using System.Collections.Generic;
using System.Text;

namespace DRATEVEX.Metering.MBus
{
    /// <summary>
    /// Represents a M-Bus variable data block.
    /// 
    /// Contains a data information field (DIF) and value information field (VIF).
    /// </summary>
    public class VariableDataBlock
    {
        /// <summary>
        /// Null until data bytes are read. It stays null for no-data records and zero-length
        /// variable data, which is why each decoder checks it first.
        /// </summary>
        private byte[] data;
        DataInfoField dataInfoField = new DataInfoField();
        ValueInfoField valueInfoField = new ValueInfoField();
        /// <summary>
        /// Set only by ReadVariableData; None means the DIF type code alone decides Type.
        /// </summary>
        private VariableLengthType variableLengthType = VariableLengthType.None;
        /// <summary>
        /// Always overwritten by the constructor. Only the BCD decoding reads it, passing its
        /// inverse to BcdToLong.
        /// </summary>
        private bool lsbFirst = false;

        /// <summary>
        /// Ctor.
        /// </summary>
        public VariableDataBlock(bool lsbFirst = true)
        {
            this.lsbFirst = lsbFirst;
        }

        /// <summary>
        /// Get the data information field.
        /// </summary>
        public DataInfoField DataInfoField
        {
            get { return this.dataInfoField; }
        }

        /// <summary>
        /// Get the value information field.
        /// </summary>
        public ValueInfoField ValueInfoField
        {
            get { return this.valueInfoField; }
        }

        /// <summary>
        /// Get the type of the variable data block.
        /// </summary>
        public BaseType Type
        {
            get
            {
                // A variable-length kind takes precedence. For fixed-size records, and for a
                // variable-length record whose length byte matched no range, the DIF type code is
                // used. Anything not listed, such as special functions or no data, is Unknown.
                switch (this.variableLengthType)
                {
                    case VariableLengthType.AsciiString:
                        return BaseType.String;
                    case VariableLengthType.PositiveBcd:
                    case VariableLengthType.NegativBcd:
                    case VariableLengthType.BinaryNumber:
                        return BaseType.Integer;
                    case VariableLengthType.FloatingPointNumber:
                        return BaseType.Float;
                    default:
                        switch (this.dataInfoField.TypeLength)
                        {
                            case TypeLength.Integer8:
                            case TypeLength.Integer16:
                            case TypeLength.Integer24:
                            case TypeLength.Integer32:
                            case TypeLength.Integer48:
                            case TypeLength.Integer64:
                            case TypeLength.Bcd2Digit:
                            case TypeLength.Bcd4Digit:
                            case TypeLength.Bcd6Digit:
                            case TypeLength.Bcd8Digit:
                            case TypeLength.Bcd12Digit:
                                return BaseType.Integer;
                            case TypeLength.Real32:
                                return BaseType.Float;
                        }

                        return BaseType.Unknown;
                }
            }
        }

        /// <summary>
        /// Get a string-representation of the instance.
        /// </summary>
        /// <returns>A string.</returns>
        public override string ToString()
        {
            // X2 pads to at least two hex digits; multi-byte VIFs print in full, e.g. FD3A.
            return string.Format("VIF: {0:X2}, {1}", this.valueInfoField.GetAsUInt(), this.dataInfoField.TypeLength);
        }

        /// <summary>
        /// Get the data of the variable data block as string assuming it's of BaseType.String.
        /// </summary>
        /// <returns>A string or empty if it is no string.</returns>
        public string GetDataAsString()
        {
            if(data == null)
            {
                return string.Empty;
            }

            // Non-string records give an empty string. The text comes out in the order stored by
            // ReadVariableData, which reverses the wire bytes.
            if (this.Type == BaseType.String)
            {
                return Encoding.ASCII.GetString(this.data);
            }

            return string.Empty;
        }

        /// <summary>
        /// Get the data as C# DateTime object.
        /// </summary>
        /// <returns>Null or the date time object.</returns>
        public DateTime? GetDataAsDateTime()
        {
            if(this.data == null)
            {
                return null;
            }

            // Two-byte records decode as a date: bits 0–4 are the day, bits 8–11 the month, and a
            // 7-bit year is built from bits 12–15 (high part) and bits 5–7 (low part). Example:
            // 0x3511 gives day 17, month 5, year 24, so 2024-05-17; years above 80 are placed in
            // the 1900s.
            if(this.dataInfoField.TypeLength == TypeLength.Integer16)
            {
                long value = this.GetDataAsLong(); // Type G

                // All ones marks an unset date.
                if (value == 0xFFFF)
                {
                    return null;
                }

                var day = (int)(value & 0x001F);
                var month = (int)(value & 0x0F00) >> 8;
                var year = (int)((value & 0xF000) >> 9 | (value & 0xE0) >> 5);

                // A zero day or month gives null. Other out-of-range fields, such as month 13,
                // make the DateTime constructor throw.
                if(day == 0 || month == 0)
                {
                    return null;
                }

                return new DateTime((year <= 80) ? 2000 + year : 1900 + year, month, day);
            } else if(dataInfoField.TypeLength == TypeLength.Integer32)
            {
                long value = this.GetDataAsLong(); // Type F

                // 0xFFFFFFFF can match because GetDataAsLong returns Integer32 as unsigned.
                if (value == 0xFFFFFFFF)
                {
                    return null;
                }

                // The variables are passed to DateTime as year, day, minutes, hour, second. So
                // bits 24–27 become the month, bits 16–20 the day, bits 8–12 the hour and bits 0–5
                // the minute, and the second is always 0.
                var minutes = (int)(value & 0x001F0000) >> 16;
                var day = (int)(value & 0x0F000000) >> 24;
                var year = (int)((value & 0xF0000000) >> 25 | (value & 0x00E00000) >> 21);
                var hour = (int)(value & 0x00001F00) >> 8;
                var second = (int)(value & 0x0000003F);

                // A zero month field (bits 24–27) or day field (bits 16–20) gives null.
                if (day == 0 || minutes == 0)
                {
                    return null;
                }

                return new DateTime((year <= 80) ? 2000 + year : 1900 + year, day, minutes, hour, second, 0);
            }

            return null;
        }

        /// <summary>
        /// Get the data as C# DateTime object.
        /// </summary>
        /// <returns>Null or the date time object in a textual representation.</returns>
        public string GetDataAsDateTimeString()
        {
            var uncoded = GetDataAsDateTime();

            // Null passes through unchanged.
            if(uncoded == null)
            {
                return null;
            }

            // Two-byte records print the date only; four-byte ones add the time separated by
            // hyphens, e.g. 2024-05-17 13-45-00.
            if (dataInfoField.TypeLength == TypeLength.Integer16)
            {
                return string.Format("{0:D4}-{1:D2}-{2:D2}",
                    uncoded.Value.Year, uncoded.Value.Month, uncoded.Value.Day);
            }

            return string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}-{4:D2}-{5:D2}",
                    uncoded.Value.Year, uncoded.Value.Month, uncoded.Value.Day,
                    uncoded.Value.Hour, uncoded.Value.Minute, uncoded.Value.Second);
        }

        /// <summary>
        /// Get the data of the variable data block as Int64 assuming it's of BaseType.Integer.
        /// </summary>
        /// <returns>An long or 0.</returns>
        public long GetDataAsLong()
        {
            // Missing data and non-integer types both return 0, so 0 does not prove a zero
            // reading.
            if(this.data == null)
            {
                return 0;
            }

            if (this.Type != BaseType.Integer)
            {
                return 0;
            }

            switch (this.dataInfoField.TypeLength)
            {
                // Variable-length binary is little-endian: the loop starts at the last byte, so
                // bytes 34 12 give 0x1234. Up to 15 bytes can arrive; beyond 8, the
                // earlier-shifted high bytes fall off the 64-bit value.
                case TypeLength.VariableLength when this.variableLengthType == VariableLengthType.BinaryNumber:
                    long binary = 0;
                    for (int i = data.Length - 1; i >= 0; i--)
                    {
                        binary = (binary << 8) | data[i];
                    }
                    return binary;

                case TypeLength.Bcd2Digit:
                case TypeLength.Bcd4Digit:
                case TypeLength.Bcd6Digit:
                case TypeLength.Bcd8Digit:
                case TypeLength.Bcd12Digit:
                // Variable-length records reaching here are positive or negative BCD, since
                // strings and floats already returned 0 and binary was taken above.
                case TypeLength.VariableLength:

                    // Bcd to dec
                    byte[] dataCopy = new byte[data.Length];
                    // Works on a copy so that clearing the sign nibble leaves the stored bytes
                    // untouched.
                    Array.Copy(data, dataCopy, data.Length);

                    bool negative = this.variableLengthType == VariableLengthType.NegativBcd;
                    // Negative when the length byte said so or when the top nibble of the last
                    // byte is F. That nibble is then cleared so it passes the digit check.
                    if ((dataCopy[dataCopy.Length-1] & 0xF0) == 0xF0)
                    {
                        negative = true;
           
                        // remove possible led usage highest nibble
                        dataCopy[dataCopy.Length-1] = (byte) (dataCopy[dataCopy.Length-1] & 0x0F);
                    }

                    // Any nibble above 9 makes the whole value 0 rather than a partial number.
                    if(!CheckValidBcd(dataCopy, 0, dataCopy.Length))
                    {
                        return 0;
                    }

                    return negative ? -BcdConversion.BcdToLong(dataCopy, 0, dataCopy.Length, !this.lsbFirst)
                                        : BcdConversion.BcdToLong(dataCopy, 0, dataCopy.Length, !this.lsbFirst);

                case TypeLength.Integer8:
                    // Fixed-size integers are little-endian: byte 0 is least significant.
                    return data[0];
                case TypeLength.Integer16:
                    return (data[1] << 8) | (data[0]);
                case TypeLength.Integer24:
                    return (data[2] << 16) | (data[1] << 8) | (data[0]);
                case TypeLength.Integer32:
                    // The uint cast keeps a set top bit from turning the value negative, so all
                    // ones reads as 4294967295.
                    return (uint)((data[3] << 24) | (data[2] << 16) | (data[1] << 8) | (data[0]));
                case TypeLength.Integer48:
                    // Needs exactly six bytes, else the result is 0.
                    if (data.Length == 6)
                    {
                        return ((long)data[5] << 40) | ((long)data[4] << 32) |
                            ((long)data[3] << 24) |
                            (data[2] << 16) |
                            (data[1] << 8) |
                            data[0];
                    }
                    return 0;
                case TypeLength.Integer64:
                    // A set top bit in byte 7 yields a negative long.
                    return ((long)data[7] << 56) | ((long)data[6] << 48) | ((long)data[5] << 40) | ((long)data[4] << 32) |
                           ((long)data[3] << 24) |
                           (data[2] << 16) |
                           (data[1] << 8) |
                           data[0];

                case TypeLength.Real32:
                    return 0;
            }

            return 0;
        }

        private bool CheckValidBcd(IList<byte> data, int offset, int length)
        {
            // Each byte holds two digits, and both nibbles must be 0–9.
            for (int i = offset; i < offset + length; i++)
            {
                byte dataByte = data[i];

                if ((dataByte & 0x0F) > 9 ||
                    (dataByte >> 4) > 9)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Tries to parse a variable data block from a given input stream.
        /// </summary>
        /// <param name="input">The input stream.</param>
        /// <param name="start">The start position of the variable data block.</param>
        /// <returns>The amount of bytes consumed.</returns>
        public int Parse(IList<byte> input, int start)
        {
            // The DIF must be parsed first because its type code decides whether data follows, how
            // long it is, and whether a length byte is read.
            int offset = start;
            offset += this.dataInfoField.Parse(input, offset);
            offset += this.valueInfoField.Parse(input, offset);

            // Parse data now
            if (this.dataInfoField.TypeLength == TypeLength.NoData)
            {
                // No data bytes: only DIF and VIF are consumed, and data stays null.
                return offset - start; // done
            }

            if (this.dataInfoField.TypeLength != TypeLength.VariableLength)
            {
                offset = this.ReadFixedData(input, offset);
            }
            else
            {
                offset = this.ReadVariableData(input, offset);
            }

            // Returns the total bytes consumed, so callers add it to their position to reach the
            // next record.
            return offset - start;
        }

        private static int GetDataLength(TypeLength typeLength)
        {
            // Byte counts per DIF type code; codes not listed, including VariableLength, give 0.
            switch (typeLength)
            {
                case TypeLength.Integer8:
                case TypeLength.Bcd2Digit:
                    return 1;
                case TypeLength.Integer16:
                case TypeLength.Bcd4Digit:
                    return 2;
                case TypeLength.Integer24:
                case TypeLength.Bcd6Digit:
                    return 3;
                case TypeLength.Integer32:
                case TypeLength.Real32:
                case TypeLength.Bcd8Digit:
                    return 4;
                case TypeLength.Integer48:
                case TypeLength.Bcd12Digit:
                    return 6;
                case TypeLength.Integer64:
                case TypeLength.SpecialFunctions:
                    return 8;
                case TypeLength.NoData:
                case TypeLength.SelectionforReadout:
                    return 0;
            }

            return 0;
        }

        private int ReadVariableData(IList<byte> input, int offset)
        {
            /*
                   000 - Data not selected for readout
                   001 - Selection for Readout
                   00a - “String” (Variable length between 0…191 byte, see chapter 6.3.1 for details)
                   010 - Positive BCD (Variable length between 0…63 byte, see chapter 6.3.2)
                   100 - Binary number (Variable length between 0…63 byte)
                   110 - Floating point number (Variable length between 0…6 byte)
                   x11 - Manufacturer specific coding (Meaning of following variable length number 
                         is defined by Manufacturer). These codings should only be used by the 
                         instruction SND_UD1.
             */

            byte dataValue = input[offset];

            int dataLength = 0;

            // Length byte 0x00–0xBF is a text of that many bytes, written into data back to front,
            // so wire bytes 'A','B','C' are stored as 'C','B','A'. Length 0 consumes just the
            // length byte and leaves data as it was.
            if (dataValue <= 191)
            {
                this.variableLengthType = VariableLengthType.AsciiString;
                offset++;
                dataLength = dataValue;

                if (dataLength > 0)
                {
                    this.data = new byte[dataLength];
                    for (int i = 0; i < dataLength; i++)
                    {
                        this.data[dataLength - 1 - i] = input[offset + i];
                    }
                }

                return offset + dataLength; // done with string
            }
            else if (dataValue >= 0xC0 && dataValue <= 0xCF)
            {
                // From here the byte count is the low nibble of the length byte: 0xC0–0xCF is
                // positive BCD, 0xD0–0xDF negative BCD and 0xE0–0xEF binary, each 0 to 15 bytes;
                // 0xF0–0xFA is float, 0 to 10 bytes.
                this.variableLengthType = VariableLengthType.PositiveBcd;
                offset++;
                dataLength = dataValue - 192;
            }
            else if (dataValue >= 0xD0 && dataValue <= 0xDF)
            {
                this.variableLengthType = VariableLengthType.NegativBcd;
                offset++;
                dataLength = dataValue - 0xD0;
            }
            else if (dataValue >= 0xE0 && dataValue <= 0xEF)
            {
                this.variableLengthType = VariableLengthType.BinaryNumber;
                offset++;
                dataLength = dataValue - 0xE0;
            }
            else if (dataValue >= 0xF0 && dataValue <= 0xFA)
            {
                this.variableLengthType = VariableLengthType.FloatingPointNumber;
                offset++;
                dataLength = dataValue - 0xF0;
            }

            // Length bytes 0xFB–0xFF match no branch: the length byte is not consumed, nothing is
            // read, the kind stays None, and the returned offset equals the one passed in.
            // Non-string data keep wire order.
            if (dataLength > 0)
            {
                this.data = new byte[dataLength];
                for (int i = 0; i < dataLength; i++)
                {
                    this.data[i] = input[offset + i];
                }
            }

            return offset + dataLength; // done with rest
        }

        private int ReadFixedData(IList<byte> input, int offset)
        {
            // read data:
            int dataLength = GetDataLength(this.dataInfoField.TypeLength);
            // Always allocates, even zero bytes for SelectionforReadout, so data is non-null after
            // a fixed read.
            this.data = new byte[dataLength];
            for (int i = 0; i < dataLength; i++)
            {
                this.data[i] = input[offset + i];
            }
            offset += dataLength;
            return offset;
        }

        /// <summary>
        /// Returns the data as binary blob.
        /// </summary>
        /// <returns></returns>
        public byte[] GetDataAsBytes()
        {
            // Returns the stored array itself, not a copy, so changes made by the caller alter
            // this block; it is null when no data was read.
            return this.data;
        }
    }
}
