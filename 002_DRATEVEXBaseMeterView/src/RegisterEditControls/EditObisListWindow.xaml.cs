using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using DRATEVEX.BaseMeter.View.Annotations;
using DRATEVEX.Metering.Obis;
using MahApps.Metro.Controls;

namespace DRATEVEX.BaseMeter.View.RegisterEditControls
{
    /// <summary>
    /// Edits a list of OBIS ids, one a line; OK is enabled only while every line is an OBIS id. The
    /// caller reads SelectedIds after ShowDialog returns true.
    /// </summary>
    public partial class EditObisListWindow : MetroWindow, INotifyPropertyChanged
    {
        private string text;

        public event PropertyChangedEventHandler PropertyChanged;

        public EditObisListWindow(List<ObisId> ids)
        {
            text = string.Join(Environment.NewLine, ids);
            DataContext = this;
            InitializeComponent();
        }

        public string Text
        {
            get => text;
            set
            {
                text = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        private IEnumerable<string> Lines => text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0);

        public bool IsValid => Lines.All(l => ObisId.TryParseString(l, out _));

        public List<ObisId> SelectedIds => Lines.Select(l => new ObisId(l)).ToList();

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnApply(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
