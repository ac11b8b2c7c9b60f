using System;
using System.Collections.Generic;
using System.Linq;
using DRATEVEX.Metering.Obis;

namespace DRATEVEX.BaseMeter.View.RegisterEditControls
{
    /// <summary>
    /// Edits a list of OBIS ids, one a line; OK is enabled only while every line is an OBIS id. The
    /// caller reads SelectedIds after ShowDialog returns true.
    /// </summary>
    public partial class EditObisListWindow : DialogWindow
    {
        private string text;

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
    }
}
