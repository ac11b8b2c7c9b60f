/*
 * Converts between byte arrays and compact hex text for WPF bindings. Convert renders bytes as
 * uppercase hex pairs with no separators, and ConvertBack strips spaces, line breaks, dashes and
 * commas before parsing the pairs back into bytes. Empty text yields an empty array, and text that
 * cannot be parsed yields UnsetValue.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace DRATEVEX.BaseMeter.View.Converters
{
    public class BytesToHexStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ByteArrayToString(value as byte[]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = value as string;
            if (string.IsNullOrEmpty(str))
            {
                return new byte[0];
            }

            try
            {
                return StringToByteArray(str);
            }
            catch
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }
        }

        public static byte[] StringToByteArray(string hex)
        {
            hex = hex.Replace(" ", string.Empty);
            hex = hex.Replace("\r", string.Empty);
            hex = hex.Replace("\n", string.Empty);
            hex = hex.Replace("-", string.Empty);
            hex = hex.Replace(",", string.Empty);

            // Parses two characters in base 16 at each even index, so "0A 1f" becomes "0A1f" and
            // then bytes 0x0A and 0x1F. An odd remaining length makes Substring throw.
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => System.Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        public static string ByteArrayToString(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return string.Empty;
            }

            // BitConverter gives pairs such as "0A-1F", and removing the dashes leaves "0A1F".
            return BitConverter.ToString(data).Replace("-", string.Empty);
        }
    }
}
