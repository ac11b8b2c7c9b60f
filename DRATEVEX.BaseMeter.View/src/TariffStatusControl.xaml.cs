/*
 * Derives the tariff display for its XAML view from two registers: a boolean "tariff set" flag and
 * a configuration bit field. Nothing is cached; each property re-reads the registers when it is
 * evaluated. A change to either register refreshes every property at once. Before
 * SetSourceRegisters is called, TariffSet is false and the configuration is 0. That gives
 * TariffConfig.None, ActiveTariff 1 and HasTariffFunction false.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DRATEVEX.BaseMeter.View.Annotations;
using DRATEVEX.Metering.LMN.BaseMeter;
using DRATEVEX.Metering.LMN.BaseMeter.Utils;

namespace DRATEVEX.BaseMeter.View
{
  public partial class TariffStatusControl : UserControl, INotifyPropertyChanged
  {
    private RegisterValue tariffConfigurationRegister;
    private RegisterValue tariffSetRegister;


    public TariffStatusControl()
    {
      DataContext = this;
      InitializeComponent();
    }


    /// <summary>
    /// Both registers must be non-null. The properties below depend on both, so either one changing
    /// refreshes them all; registers set before are let go.
    /// </summary>
    public void SetSourceRegisters(RegisterValue tariffSetRegister, RegisterValue tariffConfigurationRegister)
    {
      // This method always assigns the two registers together, so checking one of them is enough
      // to know both hold subscriptions to remove.
      if (this.tariffSetRegister != null)
      {
        this.tariffSetRegister.PropertyChanged -= TariffSetRegisterOnPropertyChanged;
        this.tariffConfigurationRegister.PropertyChanged -= TariffConfigurationRegisterOnPropertyChanged;
      }
      this.tariffSetRegister = tariffSetRegister;
      this.tariffConfigurationRegister = tariffConfigurationRegister;
      this.tariffSetRegister.PropertyChanged += TariffSetRegisterOnPropertyChanged;
      this.tariffConfigurationRegister.PropertyChanged += TariffConfigurationRegisterOnPropertyChanged;
      // A null name makes every derived property refresh against the new pair.
      OnPropertyChanged(null);
    }

    public bool TariffSet
    { 
      get { 
        if (tariffSetRegister == null || tariffSetRegister.Value == null)
        { 
          return false;
        }

        // Any non-bool value counts as not set.
        return tariffSetRegister.Value is bool b ? b : false;
      }
    }

    public TariffConfiguration TariffConfiguration
    { 
      get {
        if (tariffConfigurationRegister == null || tariffConfigurationRegister.Value == null)
        { 
          return 0;
        }

        if (tariffConfigurationRegister.Value is ulong ) // Do not switch on type! Switching on types with constant null-pattern causes a compiler error!
        { 
          // Only the low byte is kept: 0x105 becomes 0x05.
          return (TariffConfiguration)(byte) (ulong) tariffConfigurationRegister.Value;
        }

        return 0;
      }
    }

    /// <summary>
    /// Both tariff bits give Electricity_Gas. Only one of them gives that single type. Neither
    /// gives None.
    /// </summary>
    public TariffConfig TariffConfig =>
      TariffConfiguration.HasFlag(TariffConfiguration.ElectricityTariff) &&
      TariffConfiguration.HasFlag(TariffConfiguration.GasTariff)
        ? TariffConfig.Electricity_Gas
        : TariffConfiguration.HasFlag(TariffConfiguration.ElectricityTariff)
          ? TariffConfig.Electricity
          : TariffConfiguration.HasFlag(TariffConfiguration.GasTariff)
            ? TariffConfig.Gas
            : TariffConfig.None;

    /// <summary>
    /// With AlternateTariffOrder clear, TariffSet true gives tariff 2 and false gives 1. With
    /// AlternateTariffOrder set, the mapping is swapped.
    /// </summary>
    public int ActiveTariff => TariffConfiguration.HasFlag(TariffConfiguration.AlternateTariffOrder)
      ? (TariffSet ? 1 : 2)
      : (TariffSet ? 2 : 1);

    /// <summary>
    /// True when at least one of the electricity or gas tariff bits is set.
    /// </summary>
    public bool HasTariffFunction =>
      TariffConfiguration.HasFlag(TariffConfiguration.ElectricityTariff) ||
      TariffConfiguration.HasFlag(TariffConfiguration.GasTariff);


    /// <summary>
    /// Both register handlers raise the same refresh for all properties, because every derived
    /// property reads the configuration and ActiveTariff also reads the flag.
    /// </summary>
    private void TariffSetRegisterOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      OnPropertyChanged(null);
    }

    private void TariffConfigurationRegisterOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
      OnPropertyChanged(null);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
