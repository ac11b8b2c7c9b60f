/*
 * Edits a register's tariff configuration as three check boxes over one flags value, which the
 * dialog's caller reads back afterwards.
 */
using DRATEVEX.Metering.LMN.BaseMeter;
using DRATEVEX.Metering.LMN.BaseMeter.Utils;
using DRATEVEX.Metering.Obis;

namespace DRATEVEX.BaseMeter.View.RegisterEditControls
{
    /// <summary>
    /// Edits the tariff configuration flags of a register; the caller reads Value after ShowDialog
    /// returns true. A register holding no ulong starts with no flag set.
    /// </summary>
    public partial class EditTariffConfigurationWindow : DialogWindow
    {
        private readonly RegisterValue register;

        public EditTariffConfigurationWindow(RegisterValue register)
        {
            this.register = register;
            // Only the low byte of a ulong is kept, so a value of 0x105 starts as 0x05; it is set
            // before InitializeComponent so the bindings show it from the start.
            if (register.Value is ulong value)
                Value = (TariffConfiguration)(byte)value;
            DataContext = this;
            InitializeComponent();
        }

        public ObisId Id => register.Id;

        public TariffConfiguration Value { get; private set; }

        public bool ElectricityTariff
        {
            get => Value.HasFlag(TariffConfiguration.ElectricityTariff);
            set => SetFlag(TariffConfiguration.ElectricityTariff, value);
        }

        public bool GasTariff
        {
            get => Value.HasFlag(TariffConfiguration.GasTariff);
            set => SetFlag(TariffConfiguration.GasTariff, value);
        }

        public bool AlternateTariffOrder
        {
            get => Value.HasFlag(TariffConfiguration.AlternateTariffOrder);
            set => SetFlag(TariffConfiguration.AlternateTariffOrder, value);
        }

        private void SetFlag(TariffConfiguration flag, bool set)
        {
            // Setting ORs the flag in and clearing ANDs with its complement, so other bits of
            // Value, including any not exposed here, stay as they were.
            Value = set ? Value | flag : Value & ~flag;
        }
    }
}
