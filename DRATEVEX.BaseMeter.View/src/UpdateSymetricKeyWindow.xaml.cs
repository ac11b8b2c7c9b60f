/*
 * A dialog in which the user enters the current meter key and Z1; it shows the new key derived
 * from them. Changing either input recomputes NewMeterKey with SymKeyCalculation.Calc, raises
 * change notifications and re-checks validity. ValidParameters is true only when both inputs are
 * 16 bytes long. Apply and Cancel close the window and set DialogResult to true or false
 * respectively.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using DRATEVEX.BaseMeter.View.Annotations;
using DRATEVEX.Metering.LMN.BaseMeter.Utils;

namespace DRATEVEX.BaseMeter.View
{
  /// <summary>
  /// Interaction logic for UpdateSymetricKeyWindow.xaml
  /// </summary>
  public partial class UpdateSymetricKeyWindow : INotifyPropertyChanged
  {
    private byte[] currentMeterKey;
    private byte[] newMeterKey;
    private byte[] z1;
    private bool validParameters;

    public UpdateSymetricKeyWindow()
    {
      DataContext = this;
      InitializeComponent();
    }

    public byte[] CurrentMeterKey
    {
      get => currentMeterKey;
      set
      {
        // Equals compares array references here. A new array holding the same bytes therefore
        // still counts as a change and triggers a recalculation.
        if (Equals(value, currentMeterKey)) return;
        currentMeterKey = value;
        // Assigning through the NewMeterKey property also raises that property's notification and
        // runs CheckParameters.
        NewMeterKey = SymKeyCalculation.Calc(currentMeterKey, z1);
        OnPropertyChanged();
        CheckParameters();
      }
    }

    public byte[] NewMeterKey
    {
      get => newMeterKey;
      set
      {
        if (Equals(value, newMeterKey)) return;
        newMeterKey = value;
        OnPropertyChanged();
        CheckParameters();
      }
    }

    public byte[] Z1
    {
      get => z1;
      set
      {
        if (Equals(value, z1)) return;
        z1 = value;
        // The new key is derived here and again whenever CurrentMeterKey changes, so the order of
        // entry does not matter.
        NewMeterKey = SymKeyCalculation.Calc(currentMeterKey, z1);
        OnPropertyChanged();
        CheckParameters();
      }
    }

    private void CheckParameters()
    {
      // If an input is missing, ?. yields null and null == 16 is false, so the inputs are invalid.
      // The derived NewMeterKey is not checked.
      ValidParameters = CurrentMeterKey?.Length == 16 && Z1?.Length == 16;
    }

    public bool ValidParameters
    {
      get => validParameters;
      set
      {
        // This raises a notification on every assignment, even when the value is unchanged.
        validParameters = value; 
        OnPropertyChanged();
      }
    }

    #region INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion


    private void OnApply(object sender, RoutedEventArgs e)
    {
      // True tells the code that opened the dialog that Apply was chosen.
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
