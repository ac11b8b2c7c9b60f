/*
 * Dialog that lists devices reported by a device lookup and lets the user pick one. The lookup is
 * created with 7777 and queried once at construction, then again on every tick of a threading
 * timer. Each DeviceFound event is marshalled to the UI thread, where new devices are appended to
 * the bound list and the first one is preselected. Closing stops and disposes the timer before it
 * unhooks and disposes the lookup.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using NLog;

namespace DRATEVEX.BaseMeter.View
{
    /// <summary>
    /// Interaktionslogik für EthModSearchWindow.xaml
    /// </summary>
    public partial class EthModSearchWindow
    {
        public Utils.EthModR4Identification SelectedDevice { get; set; }
        public ObservableCollection<Utils.EthModR4Identification> Devices { get; } = new ObservableCollection<Utils.EthModR4Identification>();
        private Utils.UdpDeviceLookup deviceLookup;
        private readonly Timer updateTimer;

        public EthModSearchWindow()
        {
            DataContext = this;
            InitializeComponent();
            deviceLookup = new Utils.UdpDeviceLookup(7777);
            deviceLookup.DeviceFound += OnDeviceFound;
            deviceLookup.FindDevices();
            updateTimer = new Timer(UpdateTimerCallback);
            // First tick after 4000 ms, then every 4000 ms after that.
            updateTimer.Change(4000, 4000);
        }

        private void OnDeviceFound(Utils.EthModR4Identification device)
        {
            // FindDevices is also called from the timer's thread-pool callback. Invoke makes sure
            // the bound collection and SelectedDevice are changed on the UI thread. Contains uses
            // the type's Equals, so removing duplicates depends on how identifications compare.
            Dispatcher.Invoke(() =>
            {
                if (Devices.Contains(device)) return;
                Devices.Add(device);
                if (SelectedDevice == null)
                    SelectedDevice = Devices.FirstOrDefault();
            });
        }

        private void OnApply(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void UpdateTimerCallback(object state)
        {
            deviceLookup.FindDevices();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // The timer is stopped before the lookup is disposed, so no further tick calls
            // FindDevices on it.
            updateTimer.Change(Timeout.Infinite, Timeout.Infinite);
            updateTimer.Dispose();

            deviceLookup.DeviceFound -= OnDeviceFound;
            deviceLookup.Dispose();
        }
    }
}
