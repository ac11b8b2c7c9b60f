/*
 * Shows a uint duration stored in one unit as "hh:mm:ss" with an optional fraction, and parses
 * such text back into that unit. The converter parameter names the unit as a TimeSpanKind. Convert
 * splits the value into fields by repeated division and remainder and passes them to
 * GetPeriodString. ConvertBack splits the text on ':' and '.' and passes the fields to
 * GetSingleTimeValue, which sums them in the chosen unit. Text produced by Convert for a uint
 * value parses back to the same number.
 */
namespace DRATEVEX.Converters.UiConverters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    public class UIntToTimeConverter : IValueConverter
    {
        /// <summary>
        /// Enum.TryParse matches these names case-sensitively against the parameter string. It also
        /// accepts numeric strings, so "7" parses to an undefined kind and reaches the default
        /// branches that throw.
        /// </summary>
        public enum TimeSpanKind
        {
            Microseconds,
            Milliseconds,
            Seconds,
            Minutes,
            Hours,
        };

        private const uint MINUTES_IN_HOUR = 60;
        private const uint SECONDS_IN_MINUTE = 60;
        private const uint SECONDS_IN_HOUR = 60 * SECONDS_IN_MINUTE;
        private const uint MILLISECONDS_IN_SECOND = 1000;
        private const uint MILLISECONDS_IN_MINUTE = 60 * MILLISECONDS_IN_SECOND;
        private const uint MILLISECONDS_IN_HOUR = 60 * MILLISECONDS_IN_MINUTE;
        private const uint MICROSECONDS_IN_MILLISECOND = 1000;
        private const uint MICROSECONDS_IN_SECOND = 1000 * MICROSECONDS_IN_MILLISECOND;
        private const uint MICROSECONDS_IN_MINUTE = 60 * MICROSECONDS_IN_SECOND;
        /// <summary>
        /// This is 3,600,000,000, still below uint.MaxValue of 4,294,967,295, so the largest
        /// microsecond value shows as "01:11:34.967295".
        /// </summary>
        private const uint MICROSECONDS_IN_HOUR = 60 * MICROSECONDS_IN_MINUTE;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter names the unit of the bound uint, e.g. "Milliseconds"; 90500 then
            // shows as "00:01:30.500".
            if (value is uint nVal && Enum.TryParse<TimeSpanKind>(parameter as string, out TimeSpanKind spanKind))
            {
                uint uHours = 0, uMinutes = 0, uSeconds = 0, uMilliseconds = 0, uMicroseconds = 0;

                switch (spanKind)
                {
                    case TimeSpanKind.Microseconds:
                        // Example: uint.MaxValue, 4,294,967,295 µs, gives 1 hour, then 11 minutes,
                        // 34 seconds, 967 ms and 295 µs.
                        uHours = nVal / MICROSECONDS_IN_HOUR;
                        nVal %= MICROSECONDS_IN_HOUR;

                        uMinutes = nVal / MICROSECONDS_IN_MINUTE;
                        nVal %= MICROSECONDS_IN_MINUTE;

                        uSeconds = nVal / MICROSECONDS_IN_SECOND;
                        nVal %= MICROSECONDS_IN_SECOND;

                        // At this point nVal is below one second in microseconds, so dividing by
                        // 1000 gives milliseconds. Example: 1500 µs gives 1 ms with 500 µs left
                        // over.
                        uMilliseconds = nVal / MICROSECONDS_IN_MILLISECOND;
                        nVal %= MICROSECONDS_IN_MILLISECOND;

                        uMicroseconds = nVal;
                        break;

                    case TimeSpanKind.Milliseconds:
                        // Example: 3,723,004 ms gives 1 h, 2 min, 3 s and 4 ms, shown as
                        // "01:02:03.004".
                        uHours = nVal / MILLISECONDS_IN_HOUR;
                        nVal %= MILLISECONDS_IN_HOUR;

                        uMinutes = nVal / MILLISECONDS_IN_MINUTE;
                        nVal %= MILLISECONDS_IN_MINUTE;

                        uSeconds = nVal / MILLISECONDS_IN_SECOND;
                        nVal %= MILLISECONDS_IN_SECOND;

                        uMilliseconds = nVal;
                        break;

                    case TimeSpanKind.Seconds:
                        // Example: 3725 s gives 1 h with 125 s left, then 2 min and 5 s, shown as
                        // "01:02:05".
                        uHours = nVal / SECONDS_IN_HOUR;
                        nVal %= SECONDS_IN_HOUR;

                        uMinutes = nVal / SECONDS_IN_MINUTE;
                        nVal %= SECONDS_IN_MINUTE;

                        uSeconds = nVal;
                        break;

                    case TimeSpanKind.Minutes:
                        // Example: 125 min gives "02:05:00"; the seconds stay 0.
                        uHours = nVal / MINUTES_IN_HOUR;
                        nVal %= MINUTES_IN_HOUR;

                        uMinutes = nVal;
                        break;

                    case TimeSpanKind.Hours:
                        // Hours is not limited, so the hour field can run past 24 or past two
                        // digits.
                        uHours = nVal;
                        break;

                    default:
                        // Only an undefined numeric kind parsed from the parameter gets here, and
                        // the exception is not caught inside Convert.
                        throw new InvalidOperationException($"The time span kind is unknown: {spanKind}");
                }

                return GetPeriodString(uHours, uMinutes, uSeconds, uMilliseconds, uMicroseconds);
            }

            // Reached when the value is not a boxed uint, such as a boxed int, or when the
            // parameter does not parse as a TimeSpanKind.
            return "";
        }

        /// <summary>
        /// Expects "hh:mm:ss", optionally followed by ".fff" or ".ffffff". Any other shape gives 0,
        /// and a failure returns -1.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A value that is not a string, or a parameter that does not parse as a
                // TimeSpanKind, skips to the -1 return.
                if (value is string strVal && Enum.TryParse<TimeSpanKind>(parameter as string, out TimeSpanKind spanKind))
                {
                    // uMicrosecondsExtra holds only the part below one millisecond, from 0 to 999.
                    uint uHours = 0, uMinutes = 0, uSeconds = 0, uMilliseconds = 0, uMicrosecondsExtra = 0;

                    // 00:00:30.300000
                    var splitted = strVal.Split(new[] { ':' });
                    // Text without exactly two colons leaves every field at 0, so the result is 0
                    // rather than an error.
                    if (splitted.Length == 3)
                    {
                        // TryParse sets the field to 0 when the text is not a uint, so "xx:05:00"
                        // reads as 5 minutes. Fields are not range-checked, so "00:90:00" in
                        // Minutes gives 90.
                        uint.TryParse(splitted[0], out uHours);
                        uint.TryParse(splitted[1], out uMinutes);

                        if (splitted[2].Contains("."))
                        {
                            // With more than one dot, the parts after the second are ignored.
                            var splittedSeconds = splitted[2].Split(new[] { '.' });

                            uint.TryParse(splittedSeconds[0], out uSeconds);
                            // A short fraction is right-padded, so ".3" reads as 300 ms rather
                            // than 3.
                            if (splittedSeconds[1].Length <= 3)
                            {
                                // An empty fraction, as in "00:00:05.", is padded to "000" and
                                // reads as 0.
                                var millisecondsString = splittedSeconds[1];
                                while (millisecondsString.Length < 3) millisecondsString += "0";
                                uint.TryParse(millisecondsString, out uMilliseconds);
                            }
                            else
                            {
                                // More than six fraction digits are cut off. Example: ".1234567"
                                // gives 123 ms and 456 µs.
                                if (splittedSeconds[1].Length > 6) splittedSeconds[1] = splittedSeconds[1].Substring(0, 6);

                                var millisecondsString = splittedSeconds[1].Substring(0, 3);
                                // Example: ".1234" gives "123" as milliseconds and "4", padded to
                                // "400", as microseconds.
                                var microsecondsString = splittedSeconds[1].Substring(3, splittedSeconds[1].Length - 3);
                                while (microsecondsString.Length < 3) microsecondsString += "0";

                                uint.TryParse(microsecondsString, out uMicrosecondsExtra);
                                uint.TryParse(millisecondsString, out uMilliseconds);
                            }
                        }
                        else
                        {
                            uint.TryParse(splitted[2], out uSeconds);
                        }
                    }

                    // Microseconds and milliseconds are passed even for coarser units. In those
                    // units GetSingleTimeValue drops them, so "00:00:01.500" in Seconds gives 1.
                    return GetSingleTimeValue(spanKind, uHours, uMinutes, uSeconds, uMilliseconds, uMicrosecondsExtra);
                }
            }
            catch
            {
            }

            // Also reached when GetSingleTimeValue throws for an undefined numeric kind, because
            // the empty catch swallows the exception.
            return -1;
        }

        /// <summary>
        /// Converts each field to the target unit and sums them in ulong. Example: Milliseconds
        /// with 0 h, 1 min, 30 s and 500 ms gives 60000 + 30000 + 500 = 90500.
        /// </summary>
        private uint GetSingleTimeValue(TimeSpanKind kind, uint hours, uint minutes, uint seconds, uint milliseconds, uint microseconds)
        {
            // Example of the clamp: "02:00:00" in Microseconds is 7,200,000,000, above
            // uint.MaxValue, so 4,294,967,295 is returned. The Hours arm returns hours unchanged
            // and so cannot exceed uint.
            var time = kind switch
            {
                TimeSpanKind.Microseconds => (ulong)microseconds + (ulong)milliseconds * MICROSECONDS_IN_MILLISECOND + (ulong)seconds * MICROSECONDS_IN_SECOND + (ulong)minutes * MICROSECONDS_IN_MINUTE + (ulong)hours * MICROSECONDS_IN_HOUR,
                TimeSpanKind.Milliseconds => (ulong)milliseconds + (ulong)seconds * MILLISECONDS_IN_SECOND + (ulong)minutes * MILLISECONDS_IN_MINUTE + (ulong)hours * MILLISECONDS_IN_HOUR,
                TimeSpanKind.Seconds => (ulong)seconds + (ulong)minutes * SECONDS_IN_MINUTE + (ulong)hours * SECONDS_IN_HOUR,
                TimeSpanKind.Minutes => (ulong)minutes + (ulong)hours * MINUTES_IN_HOUR,
                TimeSpanKind.Hours => hours,
                _ => throw new InvalidOperationException($"The time span kind is unknown: {kind}"),
            };

            // Sums are computed in ulong and clamp to uint.MaxValue instead of wrapping.
            return time > uint.MaxValue ? uint.MaxValue : (uint)time;
        }

        /// <summary>
        /// D2 sets a minimum width, so 125 hours prints as "125:00:00". Minutes and seconds would
        /// also widen, but Convert always keeps them below 60.
        /// </summary>
        private string GetPeriodString(uint hours, uint minutes, uint seconds, uint milliseconds, uint microseconds)
        {
            // The fractional part is printed only when it is non-zero. Microseconds force all six
            // digits, e.g. "00:00:00.000500".
            if (microseconds != 0)
            {
                return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}{4:D3}", hours, minutes, seconds, milliseconds, microseconds);
            }
            else if (milliseconds != 0)
            {
                // The fraction has exactly three digits, so 5 ms prints as ".005" and not ".5",
                // which ConvertBack would read as 500 ms.
                return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}", hours, minutes, seconds, milliseconds);
            }
            else
            {
                return string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
            }
        }
    }
}
