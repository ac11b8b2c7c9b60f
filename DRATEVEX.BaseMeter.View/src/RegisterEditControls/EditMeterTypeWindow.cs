namespace DRATEVEX.BaseMeter.View.RegisterEditControls
{
    /// <summary>
    /// Edits the meter type, a number from 0 to 255; the caller reads Value after ShowDialog returns
    /// true.
    /// </summary>
    public class EditMeterTypeWindow : EditTextWindow
    {
        public EditMeterTypeWindow(byte value)
            : base("Label_MeterType", value.ToString(), "^([01]?[0-9]?[0-9]|2[0-4][0-9]|25[0-5])$", 3, "Label_InvalidValue")
        {
        }

        public new byte Value => byte.Parse(base.Value);
    }
}
