/*
 * Dialog around a LicenseWindowModel that serves as its data context. Apply saves the model's
 * holder and key to settings and closes with DialogResult true. Cancel closes with false without
 * saving.
 */
using System.Windows;
using DRATEVEX.BaseMeter.View.Properties;
using System.Security.Cryptography;
using DRATEVEX.BaseMeter.View.Annotations;

namespace DRATEVEX.BaseMeter.View
{
    /// <summary>
    /// Interaktionslogik für LicenseWindow.xaml
    /// </summary>
    public partial class LicenseWindow
    {
        /// <summary>
        /// Built as a field initializer, so it exists when the constructor assigns DataContext
        /// before InitializeComponent.
        /// </summary>
        private readonly LicenseWindowModel model = new LicenseWindowModel();

        public LicenseWindow()
        {
            DataContext = model;
            InitializeComponent();
        }

        private void OnApply(object sender, RoutedEventArgs e)
        {
            model.Save();
            DialogResult = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
