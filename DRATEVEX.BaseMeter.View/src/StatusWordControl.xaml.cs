/*
 * Turns a meter status register into coloured indicators and energy-direction labels for its XAML
 * view, which binds to the control's own properties. Assigning Value subscribes to that register,
 * and every change raises PropertyChanged with a null name, so WPF re-reads all indicator
 * properties. Each getter re-decodes the register through StatusWord, so nothing is cached between
 * refreshes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media;
using DRATEVEX.BaseMeter.View.Annotations;
using DRATEVEX.Metering.LMN.BaseMeter;

namespace DRATEVEX.BaseMeter.View
{
  public partial class StatusWordControl : UserControl, INotifyPropertyChanged
  {
    private RegisterValue value;


    public StatusWordControl()
    {
      DataContext = this;
      InitializeComponent();
    }

    public RegisterValue Value { 
      get { return value; }
      set
      {
        if (this.value != null)
          this.value.PropertyChanged -= ValueOnPropertyChanged;
        this.value = value;
        // The value must not be null here. The register assigned gets a subscription so its
        // changes refresh the indicators; the one it replaces loses its own.
        this.value.PropertyChanged += ValueOnPropertyChanged;
        // A null property name tells bindings that every property changed, so all indicators
        // update at once.
        OnPropertyChanged(null);
      }
    }

    private void ValueOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
      OnPropertyChanged(null);
    }

    /// <summary>
    /// Only a ulong register value is decoded. A missing register, a null value or any other type
    /// gives 0, which turns every indicator off. The uint cast keeps the low 32 bits: 0x1_0000_0005
    /// becomes 0x5.
    /// </summary>
    public StatusWord StatusWord
    { 
      get {
        if (Value == null || Value.Value == null)
        { 
          return (StatusWord) 0;
        }

        if (Value.Value is ulong ) // Do not switch on type! Switching on types with constant null-pattern causes a compiler error!
        { 
          return (StatusWord)(uint) (ulong) Value.Value;
        }

        return (StatusWord) 0;
      }
    }

    /// <summary>
    /// Green when the phase bit is set, transparent (invisible) when it is clear; L2, L3 and Anlauf
    /// follow the same pattern.
    /// </summary>
    public Brush L1 => StatusWord.HasFlag(StatusWord.L1) ? Brushes.Green : Brushes.Transparent;

    public Brush L2 => StatusWord.HasFlag(StatusWord.L2) ? Brushes.Green : Brushes.Transparent;

    public Brush L3 => StatusWord.HasFlag(StatusWord.L3) ? Brushes.Green : Brushes.Transparent;

    public Brush Anlauf => StatusWord.HasFlag(StatusWord.Anlauf) ? Brushes.Green : Brushes.Transparent;

    /// <summary>
    /// The label is "-" unless the Anlauf bit is set. With Anlauf set, a set direction bit gives
    /// "-A" and a clear one gives "+A".
    /// </summary>
    public string EnergyDirectionTotal => StatusWord.HasFlag(StatusWord.Anlauf)
      ? (StatusWord.HasFlag(StatusWord.EnergyDirectionTotal) ? "-A" : "+A")
      : "-";

    /// <summary>
    /// A phase shows a direction only when both its own bit and Anlauf are set. For example, L1 set
    /// without Anlauf still shows "-".
    /// </summary>
    public string EnergyDirectionL1 => (StatusWord.HasFlag(StatusWord.L1) && StatusWord.HasFlag(StatusWord.Anlauf))
                                       ? (StatusWord.HasFlag(StatusWord.EnergyDirectionL1) ? "-A" : "+A")
                                       : "-";

    public string EnergyDirectionL2 => (StatusWord.HasFlag(StatusWord.L2) && StatusWord.HasFlag(StatusWord.Anlauf))
                                       ? (StatusWord.HasFlag(StatusWord.EnergyDirectionL2) ? "-A" : "+A")
                                       : "-";

    public string EnergyDirectionL3 => (StatusWord.HasFlag(StatusWord.L3) && StatusWord.HasFlag(StatusWord.Anlauf))
                                       ? (StatusWord.HasFlag(StatusWord.EnergyDirectionL3) ? "-A" : "+A")
                                       : "-";

    /// <summary>
    /// The fault indicators below use red instead of green, and transparent when the bit is clear.
    /// </summary>
    public Brush MechanicManipulation => StatusWord.HasFlag(StatusWord.MechanicManipulation) ? Brushes.Red : Brushes.Transparent;

    public Brush MagneticManipulation => StatusWord.HasFlag(StatusWord.MagneticManipulation) ? Brushes.Red : Brushes.Transparent;

    public Brush CalibrationRelatedError => StatusWord.HasFlag(StatusWord.CalibrationRelatedError) ? Brushes.Red : Brushes.Transparent;

    public Brush ReturnStop => StatusWord.HasFlag(StatusWord.ReturnStop) ? Brushes.Red : Brushes.Transparent;

    public Brush RotatingField => StatusWord.HasFlag(StatusWord.RotatingField) ? Brushes.Red : Brushes.Transparent;

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
