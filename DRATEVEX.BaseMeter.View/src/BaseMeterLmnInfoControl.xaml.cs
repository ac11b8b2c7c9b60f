/*
 * Wraps a BaseMeterInfo in a user control. The info object becomes the data context for the XAML
 * bindings, and once the XAML is loaded the status word and tariff panels are filled from it. The
 * device is only reached through that info object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DRATEVEX.Metering.LMN;
using DRATEVEX.Metering.LMN.BaseMeter;

namespace DRATEVEX.BaseMeter.View
{
    /// <summary>
    /// Interaktionslogik für BaseMeterLmnInfoControl.xaml
    /// </summary>
    public partial class BaseMeterLmnInfoControl: UserControl, IDisposable
    {
        public BaseMeterDevice Device => bmi.Device;
        public BaseMeterInfo BaseMeterInfo => bmi;

        private readonly BaseMeterInfo bmi;
        private readonly MainWindow mainWindow;

        public BaseMeterLmnInfoControl(MainWindow mainWindow, BaseMeterDevice device, bool useSecureCommunication, BaseMeterInfo bmi)
        {
            this.bmi = bmi;
            DataContext = this.bmi;
            // The named panels exist only after InitializeComponent has run, so the two panel
            // assignments below must stay after this call.
            InitializeComponent();
            StatusWordPanel.Value = bmi.StatusWord;
            TariffStatusPanel.SetSourceRegisters(bmi.TariffSet, bmi.TariffConfiguration);
        }

        public void Dispose()
        {
        }
    }
}
