/*
 * View model for entering a license. Holder and key load from user settings, and each change
 * reruns Check, which builds a LicenseKey for a fixed product id and publishes the result of
 * Verify through IsValid. SystemId reads a machine-protected value from settings and shows it as
 * four dash-separated hex bytes. Save writes the holder and key back.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using DRATEVEX.BaseMeter.View.Properties;
using DRATEVEX.Metering.LMN.BaseMeter.Annotations;

namespace DRATEVEX.BaseMeter.View
{
    public class LicenseWindowModel : INotifyPropertyChanged
    {
        private string licenseKey;
        private string licenseHolder;
        private bool isValid;

        public LicenseWindowModel()
        {
            LicenseHolder = Settings.Default.LicenseHolder;
            LicenseKey = Settings.Default.LicenseKey;
            Check();
        }

        public string SystemId
        {
            get
            {
                // The setting is Base64-decoded, then unprotected with LocalMachine scope. Nothing
                // here catches exceptions from a missing or malformed value.
                var decodedBytes = ProtectedData.Unprotect(Convert.FromBase64String(Settings.Default.LicenseSystemId), null, DataProtectionScope.LocalMachine);
                if (decodedBytes.Length == 4)
                    return BitConverter.ToUInt32(decodedBytes, 0).ToString("X8").Insert(6, "-").Insert(4, "-").Insert(2, "-");
                return string.Empty;
            }
        }

        /// <summary>
        /// Only IsValid raises PropertyChanged; this setter just reruns Check.
        /// </summary>
        public string LicenseKey
        {
            get { return licenseKey; }
            set
            {
                if (licenseKey == value) return;
                licenseKey = value;
                Check();
            }
        }


        public string LicenseHolder
        {
            get { return licenseHolder; }
            set
            {
                if (licenseHolder == value) return;
                licenseHolder = value;
                Check();
            }
        }

        private void Check()
        {
            // Both values must be non-blank before a LicenseKey is built. A malformed key makes
            // its constructor throw, and Check does not catch this, so the exception leaves the
            // setter.
            if (!string.IsNullOrWhiteSpace(LicenseKey) && !string.IsNullOrWhiteSpace((LicenseHolder)))
            {
                // The product id must equal the one used to create the key, since it feeds both
                // the AES key and the check hash.
                var lk = new LicenseKey("DRATEVEX.BaseMeter.View", LicenseKey, LicenseHolder);
                IsValid = lk.Verify();
            }
            else
                IsValid = false;
        }

        public void Save()
        {
            Settings.Default.LicenseHolder = LicenseHolder;
            Settings.Default.LicenseKey = LicenseKey;
            Settings.Default.Save();
        }

        public bool IsValid
        {
            get { return isValid; }
            set
            {
                // Notifies only on an actual change, so repeated checks with the same outcome stay
                // silent.
                if (value == isValid) return;
                isValid = value;
                OnPropertyChanged();

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
