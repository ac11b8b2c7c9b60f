namespace DRATEVEX.BaseMeter.View.RegisterEditControls
{
    /// <summary>
    /// An entry of EditComboSelectionWindow: the text shown (a resource key, or the text itself where
    /// no resource has that key) and the value it stands for.
    /// </summary>
    public class ComboItem
    {
        public ComboItem(string labelKeyOrText, object value)
        {
            Label = DialogWindow.Localize(labelKeyOrText);
            Value = value;
        }

        public string Label { get; }

        public object Value { get; }

        public override string ToString() => Label;
    }
}
