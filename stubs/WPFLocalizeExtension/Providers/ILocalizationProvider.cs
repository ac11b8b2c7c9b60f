// Stand-in for WPFLocalizeExtension's provider interface, its key and event argument types and delegates.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;

namespace WPFLocalizeExtension.Providers
{
    public interface ILocalizationProvider
    {
        FullyQualifiedResourceKeyBase GetFullyQualifiedResourceKey(string key, DependencyObject target);

        object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture);

        ObservableCollection<CultureInfo> AvailableCultures { get; }

        event ProviderChangedEventHandler ProviderChanged;
        event ProviderErrorEventHandler ProviderError;
        event ValueChangedEventHandler ValueChanged;
    }

    public delegate void ProviderChangedEventHandler(object sender, ProviderChangedEventArgs args);
    public delegate void ProviderErrorEventHandler(object sender, ProviderErrorEventArgs args);
    public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs args);

    public abstract class FullyQualifiedResourceKeyBase
    {
    }

    /// <summary>
    /// Holds only the key: the library's key also carries an assembly and a dictionary name, which
    /// this stub cannot set.
    /// </summary>
    public class FQAssemblyDictionaryKey : FullyQualifiedResourceKeyBase
    {
        public FQAssemblyDictionaryKey(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public override string ToString() => Key;
    }

    public class ProviderChangedEventArgs : EventArgs
    {
    }

    public class ProviderErrorEventArgs : EventArgs
    {
        public ProviderErrorEventArgs(DependencyObject target, string key, string message)
        {
            Object = target;
            Key = key;
            Message = message;
        }

        public DependencyObject Object { get; }
        public string Key { get; }
        public string Message { get; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(string key, object value, object tag)
        {
            Key = key;
            Value = value;
            Tag = tag;
        }

        public string Key { get; }
        public object Value { get; }
        public object Tag { get; }
    }
}
