namespace DRATEVEX.BaseMeter.View.RegisterEditControls
{
    /// <summary>
    /// Asks to confirm the action the message names; ShowDialog returns true on OK.
    /// </summary>
    public partial class EditResetRegisterWindow : DialogWindow
    {
        public EditResetRegisterWindow(string messageKey)
        {
            Message = Localize(messageKey);
            DataContext = this;
            InitializeComponent();
        }

        public string Message { get; }
    }
}
