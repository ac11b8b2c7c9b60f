/*
 * Maps an enum value to Visible or Collapsed for one-way WPF bindings. It compares the value's
 * GetValue result with a byte number given as the converter parameter, optionally negated with a
 * leading "!".
 */
namespace DRATEVEX.Converters.UiConverters
{
    using DRATEVEX.Extensions.Enums;
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class EnumToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A parameter such as "3" shows the element when the enum value equals 3. A parameter
            // such as "!3" shows it when the value is not 3.
            if (byte.TryParse((string)parameter, out byte param1) &&
                value is Enum valueEnum1 &&
                valueEnum1.GetValue() == param1)
            {
                return Visibility.Visible;
            }
            else if (parameter.ToString().StartsWith("!") && byte.TryParse(parameter.ToString().Remove(0, 1), out byte param2) &&
                value is Enum valueEnum2 &&
                valueEnum2.GetValue() != param2)
            {
                return Visibility.Visible;
            }
            else
            {
                // Collapsed is returned when the value is not an Enum, or when the parameter is
                // not a byte number, such as "300" or "!x".
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Visibility cannot be mapped back to an enum value, so the binding must be one-way.
            throw new NotSupportedException();
        }
    }
}
