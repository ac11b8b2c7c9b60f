/*
 * Converts between fixed-length byte buffers and text for WPF bindings, storing one byte per
 * character rather than hex. Reading stops at the first zero byte. Writing back fills a
 * zero-initialized buffer of the requested length, so text shorter than the buffer ends with
 * zeros.
 */
namespace DRATEVEX.Converters.UiConverters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    public class PasswordConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-numeric string leaves 0, and with a count of 0 the result is always an empty
            // string.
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
            var byteCount = 0;
            if (parameter is int parameterInt)
            {
                byteCount = parameterInt;
            }
            else if (parameter is string)
            {
                // Here a non-numeric string throws rather than falling back to 0.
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
                    return StringToByteArray(str, byteCount);
                }
                catch
                {
                    return DependencyProperty.UnsetValue;
                }
            }
        }

        public static byte[] StringToByteArray(string inputStr, int byteCount)
        {
            // The same separators as in the hex converters are stripped, so spaces, colons,
            // dashes, commas and line breaks cannot be part of the stored text.
            inputStr = inputStr.Replace(" ", string.Empty);
            inputStr = inputStr.Replace(":", string.Empty);
            inputStr = inputStr.Replace("\r", string.Empty);
            inputStr = inputStr.Replace("\n", string.Empty);
            inputStr = inputStr.Replace("-", string.Empty);
            inputStr = inputStr.Replace(",", string.Empty);

            var chars = inputStr.ToArray();
            // Without a positive count no buffer is built, and the method returns null.
            if (byteCount > 0)
            {
                var data = new byte[byteCount];
                // Each char is cast to a byte. With byteCount 4, "abcdef" keeps only "abcd", and
                // "ab" gives 'a', 'b', 0, 0.
                for (int i = 0; i < Math.Min(chars.Length, byteCount); i++)
                {
                    data[i] = (byte)chars[i];
                }
                return data;
            }
            return null;
        }

        public static string ByteArrayToString(byte[] data, int byteCount)
        {
            if (data == null || data.Length == 0)
            {
                return string.Empty;
            }
            else
            {
                string text;
                if (byteCount > 0)
                {
                    if (data.Length < byteCount)
                    {
                        var newData = new byte[byteCount];
                        Array.Copy(data, 0, newData, 0, data.Length);
                        data = newData;
                    }
                }

                text = "";
                // Only the first byteCount bytes are read, after any padding. For the bytes 'a',
                // 'b', 0, 'c' and byteCount 4, the text is "ab".
                for (int i = 0; i < byteCount; i++)
                {
                    if (data[i] != 0)
                    {
                        text += ((char)data[i]).ToString();
                    }
                    else
                    {
                        break;
                    }
                }

                return text;
            }
        }
    }
}
