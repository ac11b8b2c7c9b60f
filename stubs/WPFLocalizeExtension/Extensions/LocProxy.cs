// Stands in for LocProxy of the WPFLocalizeExtension package: Result is the localized text of Source.
using System.Windows;

namespace WPFLocalizeExtension.Extensions
{
    /// <summary>
    /// Gives the localized text of <see cref="Source"/> in <see cref="Result"/>; for now the text of Source itself.
    /// </summary>
    public class LocProxy : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            nameof(Source), typeof(object), typeof(LocProxy), new PropertyMetadata(null, OnSourceChanged));

        public static readonly DependencyProperty ResultProperty = DependencyProperty.Register(
            nameof(Result), typeof(string), typeof(LocProxy), new PropertyMetadata(null));

        public object Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public string Result
        {
            get => (string)GetValue(ResultProperty);
            set => SetValue(ResultProperty, value);
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LocProxy)d).Result = e.NewValue?.ToString();
        }
    }
}
