namespace DRATEVEX.BaseMeter.View.RegisterEditControls
{
    /// <summary>
    /// Asks for the four-digit PIN; the caller reads Pin after ShowDialog returns true.
    /// </summary>
    public class EditPinWindow : EditTextWindow
    {
        public EditPinWindow()
            : base("Label_Pin", string.Empty, "^[0-9]{4}$", 4, "Label_InvalidValue")
        {
        }

        public int Pin => int.Parse(Value);
    }
}
