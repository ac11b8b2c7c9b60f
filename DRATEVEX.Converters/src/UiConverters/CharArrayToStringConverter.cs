/*
 * Maps fixed-length char arrays to strings and back for WPF bindings. The binding parameter must
 * be a numeric string giving the length.
 */
namespace DRATEVEX.Converters.UiConverters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    public class CharArrayToStringConverter : IValueConverter
    {
        public object Convert(object value, Type? targetType, object? parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return DependencyProperty.UnsetValue;
            }

            if (value is char[] charArray && parameter is string byteCountString)
            {
                // int.Parse throws on a non-numeric parameter. Longer arrays are cut to that
                // length, and shorter ones are shown as they are.
                var byteCount = int.Parse(byteCountString);
                if (charArray.Length > byteCount)
                {
                    charArray = charArray.Take(byteCount).ToArray();
                }

                return new string(charArray);
            }

            // Also reached when the value is not a char array or the parameter is not a string.
            return "";
        }

        public object ConvertBack(object value, Type? targetType, object? parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return DependencyProperty.UnsetValue;
            }

            if (value is string str && parameter is string byteCountString)
            {
                var byteCount = int.Parse(byteCountString);
                // The result always has exactly byteCount chars. Longer text is cut, and shorter
                // text is padded with '\0' by Array.Resize, so "AB" with "4" gives
                // {'A','B','\0','\0'}.
                if (str.Length >= byteCount)
                {
                    return str.Take(byteCount).ToArray();
                }
                else
                {
                    var newArray = str.ToArray();
                    Array.Resize(ref newArray, byteCount);
                    return newArray;
                }
            }

            return new char[0];
        }
    }
}
