using System;
using System.Globalization;
using System.Windows.Data;
using DRATEVEX.BaseMeter.View.RegisterEditControls;
using DRATEVEX.Metering.LMN.BaseMeter;

namespace DRATEVEX.BaseMeter.View.Converters
{
    /// <summary>
    /// Fills a register row of BaseMeterLmnInfoControl: a register becomes its RegisterActionsControl,
    /// a byte array value hex text, any other value its own text.
    /// </summary>
    public class RegisterRowConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is RegisterValue register)
                return new RegisterActionsControl(register);
            if (value is byte[] bytes)
                return BytesToHexStringConverter.ByteArrayToString(bytes);
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
