/*
 * A modal dialog for editing one boolean register, showing caller-supplied texts for the enabled
 * and disabled states. The window binds to itself. Apply and Cancel only set DialogResult and
 * close the window. Neither writes Value back to the register, which leaves the caller to read
 * Value after an accepted result.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using DRATEVEX.Metering.LMN.BaseMeter;
using DRATEVEX.Metering.Obis;
using MahApps.Metro.Controls;


using DRATEVEX.BaseMeter.View.Annotations;

namespace DRATEVEX.BaseMeter.View.RegisterEditControls
{
    public partial class EditBooleanWindow : MetroWindow, INotifyPropertyChanged
    {
        private readonly RegisterValue register;
        private bool value;

        public event PropertyChangedEventHandler PropertyChanged;

        public EditBooleanWindow(RegisterValue register, string enabledText, string disabledText)
        {
            this.register = register;
            EnabledText = enabledText;
            DisabledText = disabledText;
            // A register whose value is not a bool leaves Value false. Value is set before
            // DataContext and InitializeComponent so that the bindings see the starting state when
            // the window loads.
            if (this.register.Value is bool)
            {
                Value = (bool)this.register.Value;
            }

            DataContext = this;
            this.InitializeComponent();
        }

        public ObisId Id => register.Id;

        public bool Value
        {
            get => value;
            set
            {
                // Assigning the current value returns early, so no PropertyChanged event is raised
                // for it.
                if (value == this.value) return;
                this.value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public string EnabledText { get; private set; }
        public string DisabledText { get; private set; }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// A true result tells the ShowDialog caller that the edit was accepted.
        /// </summary>
        private void OnApply(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
