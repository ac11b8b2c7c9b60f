/*
 * Dialog that collects crypto parameters: a 16-byte meter key and three file paths for the meter
 * certificate, its key and the gateway certificate. The constructor seeds them from the last saved
 * user settings. Each property setter raises PropertyChanged and reruns CheckParameters, and
 * ValidParameters tells the bound UI whether every input is usable. Apply writes the values back
 * to settings, saves them and closes with DialogResult true. Cancel closes with false and leaves
 * the settings untouched.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using DRATEVEX.BaseMeter.View.Annotations;

namespace DRATEVEX.BaseMeter.View
{
    /// <summary>
    /// Interaktionslogik für CryptoParamsSelectionWindow.xaml
    /// </summary>
    public partial class CryptoParamsSelectionWindow : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts at 16 bytes, the only length CheckParameters accepts, and is replaced when a
        /// saved key exists.
        /// </summary>
        private byte[] meterKey = new byte[16];
        private string meterCertKeyFile;
        private string meterCertFile;
        private string gatewayCertFile;
        private bool validParameters;

        public CryptoParamsSelectionWindow()
        {
            // The saved hex string is converted back to bytes without a length check, so a saved
            // key of another length leaves ValidParameters false.
            if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.LastMeterKey))
                meterKey = Converters.BytesToHexStringConverter.StringToByteArray(Properties.Settings.Default.LastMeterKey);
            meterCertFile = Properties.Settings.Default.LastMeterCertFile;
            meterCertKeyFile = Properties.Settings.Default.LastMeterCertKeyFile;
            gatewayCertFile = Properties.Settings.Default.LastGatewayCertFile;
            // Runs before DataContext is set and the XAML is loaded, so ValidParameters already
            // holds its first value when the bindings first read it.
            CheckParameters();
            DataContext = this;
            this.InitializeComponent();
        }


        public byte[] MeterKey
        {
            get { return meterKey; }
            set
            {
                // Equals on arrays compares references, so assigning a new array with the same
                // bytes still raises PropertyChanged and reruns the check.
                if (Equals(value, meterKey)) return;
                meterKey = value;
                OnPropertyChanged();
                CheckParameters();
            }
        }

        public string MeterCertFile
        {
            get { return meterCertFile; }
            set
            {
                if (value == meterCertFile) return;
                meterCertFile = value;
                OnPropertyChanged();
                CheckParameters();
            }
        }

        public string MeterCertKeyFile
        {
            get { return meterCertKeyFile; }
            set
            {
                if (value == meterCertKeyFile) return;
                meterCertKeyFile = value;
                OnPropertyChanged();
                CheckParameters();
            }
        }

        public string GatewayCertFile
        {
            get { return gatewayCertFile; }
            set
            {
                if (value == gatewayCertFile) return;
                gatewayCertFile = value;
                OnPropertyChanged();
                CheckParameters();
            }
        }

        /// <summary>
        /// File.Exists returns false for null or empty paths, so any unset path makes the result
        /// false. The key must be non-null and exactly 16 bytes long.
        /// </summary>
        private void CheckParameters()
        {
            ValidParameters  = 
                File.Exists(GatewayCertFile) && 
                File.Exists(MeterCertFile) && 
                File.Exists(MeterCertKeyFile) && 
                (MeterKey != null) && (MeterKey.Length == 16);
        }

        /// <summary>
        /// Unlike the other setters this one has no equality check, so every CheckParameters call
        /// raises PropertyChanged.
        /// </summary>
        public bool ValidParameters
        {
            get { return validParameters; }
            set
            {
                validParameters = value;
                OnPropertyChanged();
            }
        }

        private void OnApply(object sender, RoutedEventArgs e)
        {
            // The backing fields are persisted, and the key is stored as a hex string that the
            // constructor converts back to bytes.
            Properties.Settings.Default.LastMeterKey = Converters.BytesToHexStringConverter.ByteArrayToString(meterKey);
            Properties.Settings.Default.LastMeterCertFile = meterCertFile;
            Properties.Settings.Default.LastMeterCertKeyFile = meterCertKeyFile;
            Properties.Settings.Default.LastGatewayCertFile = gatewayCertFile;
            Properties.Settings.Default.Save();

            DialogResult = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
