/*
 * Holds the per-user values the tool remembers between runs: licence data, the last meter key and
 * the last certificate file paths, each stored in user.config under its own property name.
 */
using System.Configuration;

namespace DRATEVEX.BaseMeter.View.Properties
{
    /// <summary>
    /// The user settings of the View, kept in the user's user.config.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so its values can be read and written from
        /// several threads; all callers go through Default.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool CallUpgrade
        {
            // nameof keeps the indexer key equal to the property name, which is how
            // ApplicationSettingsBase matches the value to the attribute's default.
            get => (bool)this[nameof(CallUpgrade)];
            set => this[nameof(CallUpgrade)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LicenseHolder
        {
            get => (string)this[nameof(LicenseHolder)];
            set => this[nameof(LicenseHolder)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LicenseKey
        {
            get => (string)this[nameof(LicenseKey)];
            set => this[nameof(LicenseKey)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LicenseSystemId
        {
            get => (string)this[nameof(LicenseSystemId)];
            set => this[nameof(LicenseSystemId)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LastMeterKey
        {
            // Holds a meter key as a hex string; MainWindow writes it and then calls Save, since
            // changes stay in memory until Save runs.
            get => (string)this[nameof(LastMeterKey)];
            set => this[nameof(LastMeterKey)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LastMeterCertFile
        {
            get => (string)this[nameof(LastMeterCertFile)];
            set => this[nameof(LastMeterCertFile)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LastMeterCertKeyFile
        {
            get => (string)this[nameof(LastMeterCertKeyFile)];
            set => this[nameof(LastMeterCertKeyFile)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LastGatewayCertFile
        {
            get => (string)this[nameof(LastGatewayCertFile)];
            set => this[nameof(LastGatewayCertFile)] = value;
        }
    }
}
