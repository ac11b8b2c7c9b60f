using DRATEVEX.Metering.LMN.BaseMeter;
using DRATEVEX.Metering.Obis;

namespace DRATEVEX.BaseMeter.View.RegisterEditControls
{
    /// <summary>
    /// Picks one of the given items for a register; the caller reads SelectedItem after ShowDialog
    /// returns true. SelectedItem is null when current is none of the items and nothing was picked.
    /// </summary>
    public partial class EditComboSelectionWindow : DialogWindow
    {
        private readonly RegisterValue register;

        public EditComboSelectionWindow(RegisterValue register, object[] items, object current)
        {
            this.register = register;
            Items = items;
            SelectedItem = current;
            DataContext = this;
            InitializeComponent();
        }

        public ObisId Id => register.Id;

        public object[] Items { get; }

        public object SelectedItem { get; set; }
    }
}
