/*
 * Formats serial-port data-bit counts and parity as text such as "8 Bits and Even" and parses that
 * text back. As a single-value converter it turns an array of (bits, parity) tuples into an array
 * of such strings. As a multi-value converter it joins two bound values into one string. Both
 * directions share the format of GetFormatedString.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Windows.Data;

namespace DRATEVEX.Converters.UiConverters
{
    public class DataBitsNParityToStringMultiConverters : IMultiValueConverter, IValueConverter
    {
        internal static string GetFormatedString(uint bits, Parity parity) => bits.ToString() + " Bits and " + parity.ToString();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Tuple<uint, Parity>[] paramArray)
            {
                var stringArray = new string[paramArray.Count()];
                for (int i = 0; i < paramArray.Count(); i++)
                {
                    stringArray[i] = GetFormatedString(paramArray[i].Item1, paramArray[i].Item2);
                }

                return stringArray;
            }

            // Any other input, including a single tuple, gives this message string instead of an
            // array.
            return "Cannot convert value.";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Needs at least two values in this order: the uint bit count, then the Parity. A
            // shorter array throws.
            if (values[0] is uint dataBits &&
                values[1] is Parity parity)
            {
                return GetFormatedString(dataBits, parity);
            }

            return "Cannot convert value.";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            if (value is string str)
            {
                var returnArray = new object[2];
                // Only the first character is parsed as the bit count, so "8 Bits and Even" gives
                // 8. A non-digit first character throws.
                returnArray[0] = uint.Parse(str.Substring(
                    0,
                    1));
                var split = str.Split(new[] { ' ' });
                // The last space-separated word is matched to a Parity name. An unknown word makes
                // the whole result null.
                switch (split.Last())
                {
                    case "Even":
                        returnArray[1] = Parity.Even;
                        break;

                    case "Mark":
                        returnArray[1] = Parity.Mark;
                        break;

                    case "None":
                        returnArray[1] = Parity.None;
                        break;

                    case "Odd":
                        returnArray[1] = Parity.Odd;
                        break;

                    case "Space":
                        returnArray[1] = Parity.Space;
                        break;

                    default:
                        return null;
                }

                return returnArray;
            }

            return null;
        }
    }
}
