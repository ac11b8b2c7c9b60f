using System.Text.RegularExpressions;
using System.Windows;

namespace DRATEVEX.BaseMeter.View.RegisterEditControls
{
    /// <summary>
    /// Edits a text; OK is enabled only while the text matches the pattern, else the error text is
    /// shown. The caller reads Value after ShowDialog returns true.
    /// </summary>
    public partial class EditTextWindow : DialogWindow
    {
        private readonly string pattern;
        private string input;

        public EditTextWindow(string titleKey, string text, string pattern, int maxLength, string errorKey)
        {
            this.pattern = pattern;
            Title = Localize(titleKey);
            ErrorText = Localize(errorKey);
            MaxLength = maxLength;
            input = text;
            DataContext = this;
            InitializeComponent();
        }

        public string Value => input;

        public string Input
        {
            get => input;
            set
            {
                input = value;
                // Refreshes IsValid and ErrorVisibility as well.
                OnPropertyChanged(null);
            }
        }

        public int MaxLength { get; }

        public string ErrorText { get; }

        public bool IsValid => input != null && Regex.IsMatch(input, pattern);

        public Visibility ErrorVisibility => IsValid ? Visibility.Collapsed : Visibility.Visible;
    }
}
