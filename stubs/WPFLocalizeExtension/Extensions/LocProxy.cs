// Stands in for LocProxy of the WPFLocalizeExtension package: Result is the localized text of Source.
using System.Windows;
using WPFLocalizeExtension.Engine;

namespace WPFLocalizeExtension.Extensions
{
    /// <summary>
    /// Gives the localized text of <see cref="Source"/> in <see cref="Result"/>, looked up by LocalizeDictionary
    /// with the provider set on this element, if any.
    /// </summary>
    public class LocProxy : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            nameof(Source), typeof(object), typeof(LocProxy), new PropertyMetadata(null));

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

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == SourceProperty || e.Property == LocalizeDictionary.ProviderProperty)
                Localize();
        }

        private void Localize()
        {
            Result = LocalizeDictionary.Instance.GetLocalizedObject(Source?.ToString(), this, LocalizeDictionary.Instance.Culture)?.ToString();
        }
    }
}
