/*
 * Converts between IPAddress values and their text form for WPF bindings.
 */
using System;
using System.Globalization;
using System.Net;
using System.Windows;
using System.Windows.Data;

namespace DRATEVEX.Converters.UiConverters
{
    public class IpAddressConverter : IValueConverter
    {
        /// <summary>
        /// UnsetValue makes the binding use its fallback value when the source is null or not an
        /// IPAddress.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is IPAddress ip ? ip.ToString() : DependencyProperty.UnsetValue;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = value as string;
            // Empty text clears the address to null. Unparsable text leaves the source unchanged.
            if (string.IsNullOrWhiteSpace(str))
            {
                return null;
            }
            // IPAddress.TryParse accepts both IPv4 and IPv6 text.
            return IPAddress.TryParse(str, out IPAddress ip) ? ip : DependencyProperty.UnsetValue;
        }
    }
}
