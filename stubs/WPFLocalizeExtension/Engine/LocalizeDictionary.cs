// Stand-in for WPFLocalizeExtension's LocalizeDictionary: the current culture, the Provider attached property and
// the lookup of a key. Without a provider on the target, the key is read from the entry assembly's
// Properties.Resources; a key it does not hold comes back as itself.
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using WPFLocalizeExtension.Providers;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary : DependencyObject
    {
        public static readonly DependencyProperty ProviderProperty = DependencyProperty.RegisterAttached(
            "Provider", typeof(ILocalizationProvider), typeof(LocalizeDictionary),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        private static readonly ResourceManager resources = FindResources(Assembly.GetEntryAssembly());

        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;

        public static ILocalizationProvider GetProvider(DependencyObject obj) => (ILocalizationProvider)obj.GetValue(ProviderProperty);

        public static void SetProvider(DependencyObject obj, ILocalizationProvider value) => obj.SetValue(ProviderProperty, value);

        public object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture)
        {
            var provider = target == null ? null : GetProvider(target);
            if (provider != null)
                return provider.GetLocalizedObject(key, target, culture);
            if (string.IsNullOrEmpty(key) || resources == null)
                return key;
            return resources.GetObject(key, culture ?? Culture) ?? key;
        }

        private static ResourceManager FindResources(Assembly assembly)
        {
            var name = assembly?.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(".Properties.Resources.resources"));
            return name == null ? null : new ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly);
        }
    }
}
