// Stand-in for MahApps.Metro's ToggleSwitch: a check box that shows OnLabel when checked, else OffLabel.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// This stub overwrites Content with OnLabel or OffLabel whenever the check state or a label
    /// changes, so Content set in XAML is replaced.
    /// </summary>
    public class ToggleSwitch : CheckBox
    {
        public static readonly DependencyProperty OnLabelProperty = DependencyProperty.Register(
            nameof(OnLabel), typeof(string), typeof(ToggleSwitch), new PropertyMetadata("On", (d, e) => ((ToggleSwitch)d).UpdateLabel()));

        public static readonly DependencyProperty OffLabelProperty = DependencyProperty.Register(
            nameof(OffLabel), typeof(string), typeof(ToggleSwitch), new PropertyMetadata("Off", (d, e) => ((ToggleSwitch)d).UpdateLabel()));

        public ToggleSwitch()
        {
            Checked += (s, e) => UpdateLabel();
            Unchecked += (s, e) => UpdateLabel();
            UpdateLabel();
        }

        public string OnLabel
        {
            get => (string)GetValue(OnLabelProperty);
            set => SetValue(OnLabelProperty, value);
        }

        public string OffLabel
        {
            get => (string)GetValue(OffLabelProperty);
            set => SetValue(OffLabelProperty, value);
        }

        private void UpdateLabel()
        {
            Content = IsChecked == true ? OnLabel : OffLabel;
        }
    }
}
