/*
 * Shows byte-array keys as colon-separated hex for WPF bindings, but replaces any key equal to
 * SecretKey with a fixed mask. Its static helpers repeat the parsing and formatting of
 * BytesToHexStringConverter, and ConvertBack parses edited text with them.
 */
namespace DRATEVEX.Converters.UiConverters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    public class KeyToHexStringConverter : IValueConverter
    {
        /// <summary>
        /// Static and shared by all instances; IsSecretKey reads it at each call.
        /// </summary>
        public static byte[] SecretKey = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F };

        public static bool IsSecretKey(byte[] key)
        {
            if (key is null)
            {
                return false;
            }

            // Compares the length and each element; a null key counts as no match.
            return key.SequenceEqual(SecretKey);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only an int parameter sets the count here. A string parameter is ignored and leaves
            // 0, unlike in ConvertBack.
            var byteCount = 0;
            if (parameter is int paramData)
            {
                byteCount = paramData;
            }

            if (value is byte[] bytes && IsSecretKey(bytes))
            {
                // The mask has sixteen groups, matching the length of SecretKey.
                return "**:**:**:**:**:**:**:**:**:**:**:**:**:**:**:**";
            }

            // A value that is null or not a byte array shows as an empty string.
            return ByteArrayToString(value as byte[], byteCount);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var byteCount = 0;
            if (parameter is int paramData)
            {
                byteCount = paramData;
            }
            else if (parameter is string)
            {
                // A null parameter leaves the count at 0, while a non-numeric string throws.
                byteCount = int.Parse(parameter.ToString());
            }

            var str = value as string;
            if (string.IsNullOrEmpty(str))
            {
                return new byte[byteCount];
            }
            else
            {
                try
                {
                    // The mask does not parse back: its colons are removed and "**" is not hex.
                    // ConvertBack then returns UnsetValue, and the source key stays as it was.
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
            // Pairs of characters are parsed as base-16, so "01-0A" gives {0x01, 0x0A}. An odd
            // length or bad characters throw.
            var buffer = Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => System.Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();

            // A positive count pads with zeros or crops, so the result has exactly that many
            // bytes.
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
            else
            {
                if (byteCount > 0)
                {
                    // Padding only; longer arrays are shown in full.
                    if (data.Length < byteCount)
                    {
                        var newData = new byte[byteCount];
                        Array.Copy(data, 0, newData, 0, data.Length);
                        data = newData;
                    }
                }

                return BitConverter.ToString(data).Replace("-", ":");
            }
        }
    }
}
