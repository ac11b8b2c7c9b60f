/*
 * Converts between byte arrays and colon-separated hex text for WPF bindings. The binding
 * parameter gives a byte count that pads the array for display, and on the way back also crops it.
 * Both directions go through the two public static helpers. A failed parse in ConvertBack becomes
 * DependencyProperty.UnsetValue, so the binding does not write to its source.
 */
namespace DRATEVEX.Converters.UiConverters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    public class BytesToHexStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // The count comes from an int or a numeric string. TryParse leaves 0 on bad text, and
            // 0 turns off padding. A value that is not a byte array becomes null and shows as an
            // empty string.
            var byteCount = 0;
            if (parameter is string parameterString)
            {
                int.TryParse(parameterString, out byteCount);
            }
            else if (parameter is int parameterInt)
            {
                byteCount = parameterInt;
            }

            return ByteArrayToString(value as byte[], byteCount);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return DependencyProperty.UnsetValue;
            }

            var byteCount = 0;
            if (parameter is int parameterInt)
            {
                byteCount = parameterInt;
            }
            else if (parameter is string)
            {
                // Unlike Convert, a non-numeric string parameter throws here instead of falling
                // back to 0.
                byteCount = int.Parse(parameter.ToString());
            }

            var str = value as string;
            if (string.IsNullOrEmpty(str))
            {
                // Cleared text gives an all-zero array of the requested length, or an empty array
                // when the count is 0.
                return new byte[byteCount];
            }
            else
            {
                try
                {
                    return StringToByteArray(str, byteCount);
                }
                catch
                {
                    return DependencyProperty.UnsetValue;
                }
            }
        }

        public static byte[] StringToByteArray(string hex, int byteCount)
        {
            hex = hex.Replace(" ", string.Empty);
            hex = hex.Replace(":", string.Empty);
            hex = hex.Replace("\r", string.Empty);
            hex = hex.Replace("\n", string.Empty);
            hex = hex.Replace("-", string.Empty);
            hex = hex.Replace(",", string.Empty);
            // After the separators are stripped, characters are read two at a time as base-16
            // pairs: "0A:FF" becomes "0AFF" and then {0x0A, 0xFF}. An odd length or a non-hex
            // character throws, and ConvertBack catches it.
            var buffer = Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => System.Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();

            // For that example, byteCount 4 pads to {0x0A, 0xFF, 0, 0} and byteCount 1 crops to
            // {0x0A}.
            if (byteCount > 0)
            {
                // Inflate
                if (buffer.Length < byteCount)
                {
                    var data = new byte[byteCount];
                    Array.Copy(buffer, 0, data, 0, buffer.Length);
                    return data;
                }

                // Crop
                if (buffer.Length > byteCount)
                {
                    var data = new byte[byteCount];
                    Array.Copy(buffer, 0, data, 0, byteCount);
                    return data;
                }
            }

            return buffer;
        }

        public static string ByteArrayToString(byte[] data, int byteCount)
        {
            if (data == null || data.Length == 0)
            {
                return string.Empty;
            }

            // Short arrays are zero-padded up to byteCount, but longer ones are shown whole and
            // never cropped.
            if (byteCount > 0)
            {
                if (data.Length < byteCount)
                {
                    var newData = new byte[byteCount];
                    Array.Copy(data, 0, newData, 0, data.Length);
                    data = newData;
                }
            }

            // BitConverter gives "0A-FF", which becomes "0A:FF".
            return BitConverter.ToString(data).Replace("-", ":");
        }
    }
}
