/*
 * Drives the main window of the base meter tool. The two connect handlers each build a factory for
 * a meter stream, and Connect runs that factory on a worker thread, opens a BaseMeterDevice and
 * reads its info before showing the result in an info control. That info control is the connection
 * state: while it is set the meter counts as connected, Disconnect takes the device back from it,
 * and UpdateState derives every button and the status line from it and from the licence check. The
 * crypto parameter dialog only sets a flag that the next Connect passes on, and the symmetric key
 * dialog round-trips the last meter key through the user settings as hex.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Windows;
using DRATEVEX.BaseMeter.View.Converters;
using DRATEVEX.BaseMeter.View.Ipt;
using DRATEVEX.BaseMeter.View.Properties;
using DRATEVEX.Metering.Base;
using DRATEVEX.Metering.LMN.BaseMeter;
using DRATEVEX.Metering.LMN.BaseMeter.Utils;
using MahApps.Metro.Controls;
using NLog;

namespace DRATEVEX.BaseMeter.View
{
    /// <summary>
    /// The start: connects to a base meter over a serial port or IP-T and shows its registers, and
    /// opens the licence, crypto parameter and symmetric key windows. Connecting needs a valid licence.
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set only after a successful Connect and cleared by Disconnect; null means no meter is
        /// connected.
        /// </summary>
        private BaseMeterLmnInfoControl infoControl;
        /// <summary>
        /// Starts false and is only ever set to true in this class; it is read when a connection is
        /// made, so it affects the next Connect, not one already open.
        /// </summary>
        private bool useSecureCommunication;

        public MainWindow()
        {
            DataContext = this;
            InitializeComponent();
            PortBox.ItemsSource = SerialPort.GetPortNames();
            PortBox.SelectedIndex = 0;
            UpdateState();
        }

        public IptParams IptParams { get; } = new IptParams { ServerPort = 26862 };

        private void OnConnectSerial(object sender, RoutedEventArgs e)
        {
            var portName = (string)PortBox.SelectedItem;
            // The port name is captured now, on the UI thread; the SerialPort itself is only
            // created and opened when Connect runs the factory on a worker thread.
            Connect(() => new SerialMeterCommStreamAsync(new SerialPort(portName, App.Arguments.Baudrate)));
        }

        private void OnConnectIpt(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not bindable, so it is copied into IptParams by hand before
            // each connect.
            IptParams.Password = PasswordBox.Password;
            Connect(() =>
            {
                var stream = new IptMeterCommStreamAsync(IptParams);
                if (stream.Connect())
                    return stream;
                // A failed IP-T connect disposes the stream and throws, so Connect reports it the
                // same way as a serial failure.
                stream.Dispose();
                throw new IOException("The IP-T connection to " + IptParams.TargetAddress + " failed.");
            });
        }

        /// <summary>
        /// It is async void so the click handlers can call it, and every exception is caught inside
        /// because one escaping an async void method would be raised on the dispatcher rather than
        /// reach the caller.
        /// </summary>
        private async void Connect(Func<IMeterCommStreamAsync> openStream)
        {
            // Disabling the panel first keeps a second click from starting another connect while
            // this one runs; UpdateState at the end enables it again.
            ConnectPanel.IsEnabled = false;
            StatusText.Text = "Connecting...";
            try
            {
                // Opening the stream, opening the device and reading its info can block, so all
                // three run on the thread pool; the await resumes on the UI thread, where the
                // controls below may be touched.
                var info = await Task.Run(() =>
                {
                    var device = new BaseMeterDevice(openStream());
                    try
                    {
                        device.Open();
                        return device.ReadInfo();
                    }
                    catch
                    {
                        // On failure the device is disposed before the exception is rethrown, so
                        // only a device that answered ReadInfo is handed to the info control.
                        device.Dispose();
                        throw;
                    }
                });
                // These static fields describe the connected meter for the whole program; IsBz is
                // true exactly when the meter reports DeviceClass.None.
                BaseMeterDeviceType.DeviceClass = info.DeviceClass;
                BaseMeterDeviceType.IsBz = info.DeviceClass == DeviceClass.None;
                infoControl = new BaseMeterLmnInfoControl(this, info.Device, useSecureCommunication, info);
                InfoPanel.Content = infoControl;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Connect failed");
                MessageBox.Show(this, ex.Message, "Connect failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Runs after both success and failure, restoring the panel and the status line.
            UpdateState();
        }

        private void OnDisconnect(object sender, RoutedEventArgs e)
        {
            Disconnect();
        }

        private void Disconnect()
        {
            // Returns at once when not connected, which lets OnClosed call it in every case.
            if (infoControl == null)
                return;
            // The device is taken from the control before the control is disposed, so it can still
            // be closed afterwards.
            var device = infoControl.Device;
            InfoPanel.Content = null;
            infoControl.Dispose();
            infoControl = null;
            // A failing Close is only logged, so Dispose below still runs and the window returns
            // to the unconnected state.
            try
            {
                device.Close();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Closing the link failed");
            }
            device.Dispose();
            UpdateState();
        }

        protected override void OnClosed(EventArgs e)
        {
            Disconnect();
            base.OnClosed(e);
        }

        private void OnSearchModule(object sender, RoutedEventArgs e)
        {
            var dialog = new EthModSearchWindow { Owner = this };
            if (dialog.ShowDialog() == true && dialog.SelectedDevice != null)
                ServerAddressBox.Text = dialog.SelectedDevice.Address.ToString();
        }

        private void OnLicense(object sender, RoutedEventArgs e)
        {
            new LicenseWindow { Owner = this }.ShowDialog();
            UpdateState();
        }

        private void OnCryptoParams(object sender, RoutedEventArgs e)
        {
            if (new CryptoParamsSelectionWindow { Owner = this }.ShowDialog() == true)
                useSecureCommunication = true;
        }

        private void OnUpdateSymmetricKey(object sender, RoutedEventArgs e)
        {
            var dialog = new UpdateSymetricKeyWindow { Owner = this };
            // The saved key is stored as a hex string and turned back into bytes to preset the
            // dialog's current key.
            if (!string.IsNullOrWhiteSpace(Settings.Default.LastMeterKey))
                dialog.CurrentMeterKey = BytesToHexStringConverter.StringToByteArray(Settings.Default.LastMeterKey);
            // Only a confirmed dialog replaces the stored key; the new key is saved as hex and
            // written to user.config right away.
            if (dialog.ShowDialog() != true)
                return;
            Settings.Default.LastMeterKey = BytesToHexStringConverter.ByteArrayToString(dialog.NewMeterKey);
            Settings.Default.Save();
        }

        private void UpdateState()
        {
            // The licence is checked anew on every call, so closing the licence window updates the
            // buttons at once.
            var licensed = new LicenseWindowModel().IsValid;
            // Connecting needs a valid licence and no open connection; disconnecting only needs an
            // open connection.
            ConnectPanel.IsEnabled = licensed && infoControl == null;
            DisconnectButton.IsEnabled = infoControl != null;
            StatusText.Text = !licensed ? "No valid licence: connecting needs one (Licence...)."
                : infoControl == null ? "Not connected." : "Connected, meter class " + BaseMeterDeviceType.DeviceClass + ".";
        }
    }
}
