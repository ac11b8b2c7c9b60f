using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace DRATEVEX.Metering.Obis
{
    /// <summary>
    /// Represents an OBIS ID. Format is (A-B:C.D.E*F).
    /// </summary>
    [DebuggerDisplay("{ToHexString()}")]
    public struct ObisId
    {
        #region Private Constants

        /// <summary>
        /// All 64 bits set cannot come from the byte constructors or the part setters, which fill
        /// only the low 48 bits, so this marks "invalid" without using up any of the 2^48 six-part
        /// ids.
        /// </summary>
        private const ulong InvalidValue = ulong.MaxValue;
        private const int MaxObisValueMembers = 6;
        private const byte DefaultMedium = 1;
        private const byte DefaultChannel = 1;
        private const byte DefaultTariff = 0;
        private const byte DefaultPrevalue = 0xFF;

        #endregion

        #region Fields

        /// <summary>
        /// An invalid OBIS id.
        /// </summary>
        public static ObisId Invalid = new ObisId(InvalidValue);

        /// <summary>
        /// OBIS Value A..F
        /// </summary>
        private ulong obisValue;

        #endregion

        #region Operators

        /// <summary>
        /// Implicit conversion from string to OBIS id.
        /// </summary>
        /// <param name="value">A string containing an OBIS id.</param>
        /// <returns>OBIS id representing the converted string.</returns>
        public static implicit operator ObisId(string value)
		{
            return new ObisId(value);
        }

        /// <summary>
        /// Implicit conversion from integer to OBIS id.
        /// </summary>
        /// <param name="value">An integer number.</param>
        /// <returns>OBIS id representing the converted integer number.</returns>
        public static implicit operator ObisId(ulong value)
		{
            return new ObisId(value);
        }

        /// <summary>
        /// Implicit conversion from OBIS id to integer.
        /// </summary>
        /// <param name="value">An OBIS id.</param>
        /// <returns>An integer number representing the converted OBIS id.</returns>
        public static implicit operator ulong(ObisId value)
		{
            // Keeps only bits 0 to 47, the parts A to F. Invalid converts to 0xFFFFFFFFFFFF, the
            // same number as 255-255:255.255.255*255.
            return value.obisValue & 0x0000FFFFFFFFFFFF;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ObisId"/> struct.
        /// </summary>
        /// <param name="value">Value representing the OBIS ID.</param>
        public ObisId(string value)
        {
            this.obisValue = InvalidValue;
            this.Set(value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObisId"/> struct.
        /// </summary>
        /// <param name="value">The numeric representation of an obis id.</param>
        public ObisId(ulong value)
        {
            // Stores the value unmasked, so bits above 47 are kept and affect Valid and equality;
            // only ulong.MaxValue reads as invalid.
            this.obisValue = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObisId"/> struct.
        /// </summary>
        /// <param name="value">An array of 6 bytes out of which the obis id is built.</param>
        public ObisId(byte[] value)
        {
            // Exactly six bytes are required; value must not be null, since Length is read first.
            if (value.Length != MaxObisValueMembers)
            {
                throw new ArgumentException("value must be 6 bytes long", "value");
            }

            // Byte 0 becomes A in bits 40 to 47 and byte 5 becomes F in bits 0 to 7. For example,
            // {1, 0, 1, 8, 0, 255} gives 0x0100010800FF.
            this.obisValue = ((ulong)value[0] << 40)
                           | ((ulong)value[1] << 32)
                           | ((ulong)value[2] << 24)
                           | ((ulong)value[3] << 16)
                           | ((ulong)value[4] << 8)
                           | value[5];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObisId"/> struct.
        /// </summary>
        /// <param name="a">OBIS id part A</param>
        /// <param name="b">OBIS id part B</param>
        /// <param name="c">OBIS id part C</param>
        /// <param name="d">OBIS id part D</param>
        /// <param name="e">OBIS id part E</param>
        /// <param name="f">OBIS id part F</param>
        public ObisId(byte a, byte b, byte c, byte d, byte e, byte f)
        {
            this.obisValue = ((ulong)a << 40)
                           | ((ulong)b << 32)
                           | ((ulong)c << 24)
                           | ((ulong)d << 16)
                           | ((ulong)e << 8)
                           | f;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Parses the specified array into an OBIS id.
        /// </summary>
        /// <param name="value">The array of 6 bytes out of which the obis id is built.</param>
        /// <returns>OBIS id containing the parsed array.</returns>
        public static ObisId Parse(byte[] value)
        {
            return new ObisId(value);
        }

        /// <summary>
        /// Tries to parse the specified array into an OBIS id.
        /// </summary>
        /// <param name="value">The array of 6 bytes out of which the obis id is built.</param>
        /// <param name="result">OBIS id containing the parsed array.</param>
        /// <returns>True on success, otherwise false.</returns>
        public static bool TryParse(byte[] value, out ObisId result)
        {
            // Same length rule as the constructor, but a wrong length returns false instead of
            // throwing; value must still not be null.
            if (value.Length != MaxObisValueMembers)
            {
                result = ObisId.Invalid;
                return false;
            }

            result = new ObisId(value);
            return true;
        }

        /// <summary>
        /// Parses the specified string into an OBIS id.
        /// </summary>
        /// <param name="value">A string containing the OBIS id of a meter value.</param>
        /// <param name="result">OBIS id containing the parsed string.</param>
        /// <returns>True if the parsing succeeded, false otherwise.</returns>
        public static bool TryParseString(string value, out ObisId result)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                result = ObisId.Invalid;
                return false;
            }

            // Spaces are removed everywhere, not only between hex pairs. This lets ToHexString()
            // output such as "01 00 01 08 00 FF" parse back, and makes "1 - 0:1.8.0" parse like
            // "1-0:1.8.0".
            if (value.Contains(" "))
            {
                value = value.Replace(" ", string.Empty);
            }

            // Checked before the dotted form, so exactly 12 hex digits are always read as six hex
            // bytes. For example, "0100010800FF" is 1-0:1.8.0*255. Twelve digits fit in 48 bits,
            // so the top 16 bits stay zero.
            if (IsHexString(value))
            {
                result = new ObisId(ulong.Parse(value, NumberStyles.HexNumber));
                return true;
            }

            // Set invalidates first, so this zero start value is always overwritten; on failure
            // the result is reset to Invalid.
            result = new ObisId();
            if (!result.Set(value))
            {
                result = ObisId.Invalid;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets a value indicating whether the OBIS id is valid.
        /// </summary>
        public bool Valid
        {
            // True for every value except all 64 bits set, including the all-zero default of the
            // struct.
            get { return !(this.obisValue == InvalidValue); }
        }

        /// <summary>
        /// Provides access to the OBIS value A
        /// </summary>
        public byte MediumCode
        {
            get { return (byte)((this.obisValue & 0x0000FF0000000000L) >> 40); }
            // Every part setter's mask also zeroes bits 48 to 63, so writing any single part to an
            // invalid id removes the invalid marker. Here 0x000000FFFFFFFFFF keeps B to F, clears
            // A and the top 16 bits, then ORs in the new A.
            set { this.obisValue = this.obisValue & 0x000000FFFFFFFFFFL | (ulong)value << 40; }
        }

        /// <summary>
        /// Provides access to the OBIS value A as medium
        /// </summary>
        public ObisMedium Medium
        {
            get { return (ObisMedium)this.MediumCode; }
            set { this.MediumCode = (byte)value; }
        }

        /// <summary>
        /// Provides access to the OBIS value B
        /// </summary>
        public byte ChannelCode
        {
            get { return (byte)((this.obisValue & 0x000000FF00000000L) >> 32); }
            set { this.obisValue = this.obisValue & 0x0000FF00FFFFFFFFL | (ulong)value << 32; }
        }

        /// <summary>
        /// Provides access to the OBIS value C
        /// </summary>
        public byte MeasurandCode
        {
            get { return (byte)((this.obisValue & 0x00000000FF000000L) >> 24); }
            set { this.obisValue = this.obisValue & 0x0000FFFF00FFFFFFL | (ulong)value << 24; }
        }

        /// <summary>
        /// Provides access to the OBIS value D
        /// </summary>
        public byte MeasurementModeCode
        {
            get { return (byte)((this.obisValue & 0x0000000000FF0000L) >> 16); }
            set { this.obisValue = this.obisValue & 0x0000FFFFFF00FFFFL | (ulong)value << 16; }
        }

        /// <summary>
        /// Provides access to the OBIS value E
        /// </summary>
        public byte TariffCode
        {
            get { return (byte)((this.obisValue & 0x000000000000FF00L) >> 8); }
            set { this.obisValue = this.obisValue & 0x0000FFFFFFFF00FFL | (ulong)value << 8; }
        }

        /// <summary>
        /// Provides access to the OBIS value F
        /// </summary>
        public byte PreValue
        {
            get { return (byte)(this.obisValue & 0x00000000000000FF); }
            set { this.obisValue = this.obisValue & 0x0000FFFFFFFFFF00 | value; }
        }

        /// <summary>
        /// OBIS value A, see <see cref="MediumCode"/>
        /// </summary>
        public byte A
        {
            get { return this.MediumCode; }
            set { this.MediumCode = value; }
        }

        /// <summary>
        /// OBIS value B, see <see cref="ChannelCode"/>
        /// </summary>
        public byte B
        {
            get { return this.ChannelCode; }
            set { this.ChannelCode = value; }
        }

        /// <summary>
        /// OBIS value C, see <see cref="MeasurandCode"/>
        /// </summary>
        public byte C
        {
            get { return this.MeasurandCode; }
            set { this.MeasurandCode = value; }
        }

        /// <summary>
        /// OBIS value D, see <see cref="MeasurementModeCode"/>
        /// </summary>
        public byte D
        {
            get { return this.MeasurementModeCode; }
            set { this.MeasurementModeCode = value; }
        }

        /// <summary>
        /// OBIS value E, see <see cref="TariffCode"/>
        /// </summary>
        public byte E
        {
            get { return this.TariffCode; }
            set { this.TariffCode = value; }
        }

        /// <summary>
        /// OBIS value F, see <see cref="PreValue"/>
        /// </summary>
        public byte F
        {
            get { return this.PreValue; }
            set { this.PreValue = value; }
        }

        /// <summary>
        /// Marks the OBIS ID as invalid.
        /// </summary>
        public void Invalidate()
        {
            this.obisValue = InvalidValue;
        }

        /// <summary>
        /// Adapts the F part of the OBIS id.
        /// </summary>
        /// <param name="valueF">The F part of the OBIS id.</param>
        /// <returns>The ObisId.</returns>
        public ObisId Adapt(byte valueF)
        {
            // Returns a copy with F replaced and leaves this instance unchanged. The mask also
            // clears the top 16 bits, so adapting Invalid gives 255-255:255.255.255*valueF, which
            // is valid.
            return new ObisId { obisValue = this.obisValue & 0x0000FFFFFFFFFF00 | valueF };
        }

        public ObisId Adapt(byte valueE, byte valueF)
        {
            // Replaces E and F together, with the same copying and top-bit clearing as
            // Adapt(byte).
            return new ObisId { obisValue = this.obisValue & 0x0000FFFFFFFF0000 | (ulong)valueE << 8 | valueF };
        }

        /// <summary>
        /// Adapts the D part of the OBIS id.
        /// </summary>
        /// <param name="valueD">The D part of the OBIS id.</param>
        /// <returns>The ObisId.</returns>
        public ObisId AdaptD(byte valueD)
        {
            // Replaces only D, with the same copying and top-bit clearing as Adapt(byte).
            return new ObisId { obisValue = this.obisValue & 0x0000FFFFFF00FFFF | (ulong)valueD << 16 };
        }

        /// <summary>
        /// Sets the current ObisId from value.
        /// </summary>
        /// <param name="value">String to set from.</param>
        /// <returns>True on success, otherwise false.</returns>
        public bool Set(string value)
        {
            this.Invalidate();

            List<string> receivedMembers
                = new List<string>(MaxObisValueMembers);

            string receivedSeparators = string.Empty;

            string parsedMember = string.Empty;

            foreach (char element in value)
            {
                switch (element)
                {
                    case '*':    // fall through
                    case '-':    // fall through
                    case '.':    // fall through
                    case ':':
                        // Each separator closes one part, so N separators give N+1 parts. Parsing
                        // stops once seven parts are closed; six separators still reach SetValues
                        // and fail there because no layout has seven parts.
                        receivedMembers.Add(parsedMember);

                        if (receivedMembers.Count > MaxObisValueMembers)
                        {
                            return false;
                        }

                        receivedSeparators += element.ToString();
                        parsedMember = string.Empty;
                        break;
                    // '+' and ',' are kept as part text like any other character;
                    // CheckParsedMembers then rejects them, so input containing them fails.
                    case '+':    // undocumented
                    case ',':    // undocumented
                    default:
                        parsedMember += element.ToString();
                        break;
                }
            }

            // The text after the last separator is the final part. With no separator at all, the
            // whole string is one part and the empty separator string matches no layout.
            receivedMembers.Add(parsedMember);

            // A part that fails after others were set must not leave a valid id behind.
            if (!this.SetValues(receivedMembers, receivedSeparators))
            {
                this.Invalidate();
                return false;
            }

            return true;
        }

        public bool SetMedium(string medium)
        {
            // Accepts decimal 0 to 255 only; on failure the part is left unchanged.
            if (!byte.TryParse(medium, out byte value))
            {
                return false;
            }

            this.MediumCode = value;
            return true;
        }

        public bool SetChannel(string channel)
        {
            if (!byte.TryParse(channel, out byte value))
            {
                return false;
            }

            this.ChannelCode = value;
            return true;
        }

        public bool SetMeasurand(string measurand)
        {
            switch (measurand)
            {
                // C, F, L and P map to 96, 97, 98 and 99 (0x60 to 0x63). Only the single uppercase
                // letter matches; anything else must be decimal 0 to 255.
                case "C":
                    this.MeasurandCode = 0x60;
                    return true;
                case "F":
                    this.MeasurandCode = 0x61;
                    return true;
                case "L":
                    this.MeasurandCode = 0x62;
                    return true;
                case "P":
                    this.MeasurandCode = 0x63;
                    return true;
                default:
                    if (!byte.TryParse(measurand, out byte value))
                    {
                        return false;
                    }

                    this.MeasurandCode = value;
                    return true;
            }
        }

        public bool SetMeasurementMode(string measurementMode)
        {
            switch (measurementMode)
            {
                // Same letter mapping as SetMeasurand.
                case "C":
                    this.MeasurementModeCode = 0x60;
                    return true;
                case "F":
                    this.MeasurementModeCode = 0x61;
                    return true;
                case "L":
                    this.MeasurementModeCode = 0x62;
                    return true;
                case "P":
                    this.MeasurementModeCode = 0x63;
                    return true;
                default:
                    if (!byte.TryParse(measurementMode, out byte value))
                    {
                        return false;
                    }

                    this.MeasurementModeCode = value;
                    return true;
            }
        }

        public bool SetTariff(string tariff)
        {
            if (!byte.TryParse(tariff, out byte value))
            {
                return false;
            }

            this.TariffCode = value;
            return true;
        }

        public bool SetPreValue(string preValue)
        {
            if (!byte.TryParse(preValue, out byte value))
            {
                return false;
            }

            this.PreValue = value;
            return true;
        }

        /// <summary>
        /// Check two ObisId for content equality
        /// </summary>
        /// <param name="other">The other ObisId</param>
        /// <returns>True if the current ObisId is equal to the other, false otherwise</returns>
        public bool Equals(ObisId other)
        {
            // Compares all 64 bits, so an id built from a ulong with bits above 47 set differs
            // from one with the same six parts, even though both convert to the same ulong.
            return this.obisValue == other.obisValue;
        }

        /// <summary>
        /// Check two objects for content equality
        /// </summary>
        /// <param name="obj">The other object</param>
        /// <returns>True if the current ObisId is equal to the other, false otherwise</returns>
        public override bool Equals(object obj)
        {
            if (obj is ObisId other)
            {
                return this.Equals(other);
            }

            return false;
        }

        /// <summary>
        /// Gets a 32-bit integer that is used to determine the equivalence of two object instances.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            return this.obisValue.GetHashCode();
        }

        /// <summary>
        /// Converts the OBIS id to a human readable string.
        /// </summary>
        /// <returns>A string representing the OBIS id.</returns>
        public override string ToString()
        {
            // Prints each part in decimal in the "-:..*" layout, which Set reads back to the same
            // 48 bits, e.g. 1-0:1.8.0*255.
            return string.Format("{0}-{1}:{2}.{3}.{4}*{5}",
                this.MediumCode,
                this.ChannelCode,
                this.MeasurandCode,
                this.MeasurementModeCode,
                this.TariffCode,
                this.PreValue);
        }

        /// <summary>
        /// Converts the OBIS id to an array of bytes.
        /// </summary>
        /// <returns>An array of bytes representing the OBIS id.</returns>
        public byte[] ToArray()
        {
            // Uses the same order as the byte array constructor, so new ObisId(id.ToArray()) gives
            // back the same low 48 bits.
            return new byte[MaxObisValueMembers] { this.MediumCode, this.ChannelCode, this.MeasurandCode, this.MeasurementModeCode, this.TariffCode, this.PreValue };
        }

        /// <summary>
        /// Converts the OBIS ID to a human readable string of hex numbers separated with a space.
        /// Extra method which was added as a shortcut for ToHexString(" ");
        /// </summary>
        /// <returns>A string of hex numbers representing the OBIS id.</returns>
        public string ToHexString()
        {
            return this.ToHexString(" ");
        }

        /// <summary>
        /// Converts the OBIS ID to a human readable string of hex numbers separated with a
        /// the specified separator.
        /// </summary>
        public string ToHexString(string separator)
        {
            // Each part is printed as two uppercase hex digits. With an empty or space separator,
            // the result is accepted by TryParseString's hex path.
            return string.Format("{0:X2}{6}{1:X2}{6}{2:X2}{6}{3:X2}{6}{4:X2}{6}{5:X2}", this.MediumCode, this.ChannelCode, this.MeasurandCode, this.MeasurementModeCode, this.TariffCode, this.PreValue, separator);
        }

        /// <summary>
        /// Converts the OBIS ID to a human readable EDIS like string.
        /// </summary>
        /// <returns>A string containing the C, D and E parts of the OBIS id.</returns>
        public string ToEdisString()
        {
            // Leaves out A, B and F, so ids that differ only in those parts give the same text.
            return string.Format("{0}.{1}.{2}", this.MeasurandCode, this.MeasurementModeCode, this.TariffCode);
        }

        /// <summary>
        /// Checks if the content of two instances of ObisId equals each other.
        /// </summary>
        /// <param name="a">A ObisId.</param>
        /// <param name="b">Another ObisId.</param>
        /// <returns>True if the contents are identical, false otherwise.</returns>
        public static bool operator ==(ObisId a, ObisId b)
        {
            return a.obisValue == b.obisValue;
        }

        /// <summary>
        /// Checks if the content of two instances of ObisId differs from each other.
        /// </summary>
        /// <param name="a">A ObisId.</param>
        /// <param name="b">Another ObisId.</param>
        /// <returns>True if the contents are not identical, false otherwise.</returns>
        public static bool operator !=(ObisId a, ObisId b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Compares this with another OBIS ID.
        /// </summary>
        /// <param name="other">ObisId to compare this with.</param>
        /// <param name="membersToCompare">Combination of ObisIdMembers to compare.</param>
        /// <returns>True if both are equal, otherwise false.</returns>
        public bool CompareTo(ObisId other, ObisIdMembers membersToCompare)
        {
            // Returns equal or not equal, not an ordering, and checks only the parts whose group
            // flag is set. If no flag is set, the result is always true. Comparing only measurand,
            // mode and tariff treats 1-0:1.8.0*255 and 1-1:1.8.0*2 as equal.
            if ((membersToCompare & ObisIdMembers.MediumGroup) != 0 && !(this.MediumCode == other.MediumCode))
                return false;

            if ((membersToCompare & ObisIdMembers.ChannelGroup) != 0 && !(this.ChannelCode == other.ChannelCode))
                return false;

            if ((membersToCompare & ObisIdMembers.MeasurandGroup) != 0 && !(this.MeasurandCode == other.MeasurandCode))
                return false;

            if ((membersToCompare & ObisIdMembers.MeasurementModeGroup) != 0 && !(this.MeasurementModeCode == other.MeasurementModeCode))
                return false;

            if ((membersToCompare & ObisIdMembers.TariffGroup) != 0 && !(this.TariffCode == other.TariffCode))
                return false;

            if ((membersToCompare & ObisIdMembers.PreValueGroup) != 0 && !(this.PreValue == other.PreValue))
                return false;

            return true;
        }

        #endregion

        #region Private Methods

        private bool SetValues(List<string> members, string separators)
        {
            if (!CheckParsedMembers(members))
            {
                return false;
            }

            // The separator sequence alone picks the layout, and missing parts take the defaults
            // A=1, B=1, E=0, F=255. "1.8.0" becomes 1-1:1.8.0*255, "1.8*2" becomes 1-1:1.8.0*2 and
            // "2:1.8.0" becomes 1-2:1.8.0*255. Any other sequence fails.
            switch (separators)
            {
                case "-:..*":
                case "-:...":
                    return this.SetAllValues(members);
                case "-:..":
                    return this.SetValues5(members);
                case "..*":
                    return this.SetValues4(members);
                case ":..":
                    return this.SetValues4Channel(members);
                case "..":
                    return this.SetValues3(members);
                case ":.":
                    return this.SetValues3Channel(members);
                case ".*":
                    return this.SetValues3Prevalue(members);
                case ".":
                    return this.SetValues2(members);
                default:
                    return false;
            }
        }

        private bool SetValues3Prevalue(List<string> members)
        {
            if (members.Count != 3)
            {
                return false;
            }

            this.MediumCode = DefaultMedium;
            this.ChannelCode = DefaultChannel;

            if (!this.SetMeasurand(members[0]))
            {
                return false;
            }

            if (!this.SetMeasurementMode(members[1]))
            {
                return false;
            }

            this.TariffCode = DefaultTariff;

            if (!this.SetPreValue(members[2]))
            {
                return false;
            }

            return true;
        }

        private bool SetValues2(List<string> members)
        {
            if (members.Count != 2)
            {
                return false;
            }

            this.MediumCode = DefaultMedium;
            this.ChannelCode = DefaultChannel;

            if (!this.SetMeasurand(members[0]))
            {
                return false;
            }

            if (!this.SetMeasurementMode(members[1]))
            {
                return false;
            }

            // In the "." layout E defaults to 0 and F to 255, while the ".*" layout takes F from
            // the input.
            this.TariffCode = DefaultTariff;
            this.PreValue = DefaultPrevalue;

            return true;
        }

        private bool SetValues3(List<string> members)
        {
            if (members.Count != 3)
            {
                return false;
            }

            this.MediumCode = DefaultMedium;
            this.ChannelCode = DefaultChannel;

            if (!this.SetMeasurand(members[0]))
            {
                return false;
            }

            if (!this.SetMeasurementMode(members[1]))
            {
                return false;
            }

            if (!this.SetTariff(members[2]))
            {
                return false;
            }

            this.PreValue = DefaultPrevalue;

            return true;
        }

        private bool SetValues3Channel(List<string> members)
        {
            if (members.Count != 3)
            {
                return false;
            }

            this.MediumCode = DefaultMedium;

            if (!this.SetChannel(members[0]))
            {
                return false;
            }

            if (!this.SetMeasurand(members[1]))
            {
                return false;
            }

            if (!this.SetMeasurementMode(members[2]))
            {
                return false;
            }

            this.TariffCode = DefaultTariff;
            this.PreValue = DefaultPrevalue;

            return true;
        }

        private bool SetValues4(List<string> members)
        {
            if (members.Count != 4)
            {
                return false;
            }

            this.MediumCode = DefaultMedium;
            this.ChannelCode = DefaultChannel;

            if (!this.SetMeasurand(members[0]))
            {
                return false;
            }

            if (!this.SetMeasurementMode(members[1]))
            {
                return false;
            }

            if (!this.SetTariff(members[2]))
            {
                return false;
            }

            if (!this.SetPreValue(members[3]))
            {
                return false;
            }

            return true;
        }

        private bool SetValues4Channel(List<string> members)
        {
            if (members.Count != 4)
            {
                return false;
            }

            this.MediumCode = DefaultMedium;

            if (!this.SetChannel(members[0]))
            {
                return false;
            }

            if (!this.SetMeasurand(members[1]))
            {
                return false;
            }

            if (!this.SetMeasurementMode(members[2]))
            {
                return false;
            }

            if (!this.SetTariff(members[3]))
            {
                return false;
            }

            this.PreValue = DefaultPrevalue;

            return true;
        }

        private bool SetValues5(List<string> members)
        {
            if (members.Count != 5)
            {
                return false;
            }

            if (!this.SetMedium(members[0]))
            {
                return false;
            }

            if (!this.SetChannel(members[1]))
            {
                return false;
            }

            if (!this.SetMeasurand(members[2]))
            {
                return false;
            }

            if (!this.SetMeasurementMode(members[3]))
            {
                return false;
            }

            if (!this.SetTariff(members[4]))
            {
                return false;
            }

            this.PreValue = DefaultPrevalue;

            return true;
        }

        private bool SetAllValues(List<string> members)
        {
            if (members.Count != MaxObisValueMembers)
            {
                return false;
            }

            if (!this.SetMedium(members[0]))
            {
                return false;
            }

            if (!this.SetChannel(members[1]))
            {
                return false;
            }

            if (!this.SetMeasurand(members[2]))
            {
                return false;
            }

            if (!this.SetMeasurementMode(members[3]))
            {
                return false;
            }

            if (!this.SetTariff(members[4]))
            {
                return false;
            }

            if (!this.SetPreValue(members[5]))
            {
                return false;
            }

            return true;
        }

        private static bool CheckParsedMembers(ICollection<string> members)
        {
            if (members.Count == 0)
            {
                return false;
            }

            foreach (string element in members)
            {
                // Empty parts come from doubled, leading or trailing separators, such as "1..8",
                // ".8" or "1.8."; they fail here before any layout is tried.
                if (string.IsNullOrWhiteSpace(element))
                {
                    return false;
                }

                // Three characters are enough for 0 to 255. "256" passes this check but is
                // rejected later by byte.TryParse.
                if (element.Length > 3)
                {
                    return false;
                }

                foreach (char digit in element)
                {
                    // Letters pass here only so that measurand and mode can be given as C, F, L or
                    // P. A letter mixed with digits, such as "1C", or a letter in any other part
                    // still fails at byte.TryParse.
                    if ((digit < '0' || digit > '9') &&
                        digit != 'C' &&
                        digit != 'F' &&
                        digit != 'L' &&
                        digit != 'P')
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private static bool IsHexString(string value)
        {
            // Only exactly 12 characters count as hex, so a shorter form like "10800FF" goes to
            // the dotted parser and fails there.
            if (value.Length != 12)
            {
                return false;
            }

            foreach (char digit in value)
            {
                if ((digit < '0' || digit > '9') &&
                    (digit < 'a' || digit > 'f') &&
                    (digit < 'A' || digit > 'F'))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
