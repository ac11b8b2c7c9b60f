/*
 * Maps an enum-valued binding to a boolean that is true only for the enum member named by the
 * converter parameter, and maps true back to that member.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DRATEVEX.BaseMeter.View.Converters
{
    public class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var parameterString = parameter as string;
            // A false input or a missing parameter returns UnsetValue, so the binding keeps its
            // current value.
            if (parameterString == null || value.Equals(false))
                return System.Windows.DependencyProperty.UnsetValue;

            if (!Enum.IsDefined(value.GetType(), value))
                return System.Windows.DependencyProperty.UnsetValue;

            // Enum.Parse throws if the parameter names no member of the value's enum type.
            var parameterValue = Enum.Parse(value.GetType(), parameterString);

            return parameterValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var parameterString = parameter as string;
            if (parameterString == null || value.Equals(false))
                return System.Windows.DependencyProperty.UnsetValue;

            return Enum.Parse(targetType, parameterString);
        }
    }
}
