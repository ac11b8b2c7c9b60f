/*
 * A WPF control offering the edit actions for one meter register. OnChangeClicked branches on the
 * register id to choose a dialog that suits the register's value: an OBIS list editor, a tariff
 * window, a combo choice, validated text, a confirmation or an on/off choice. It turns the current
 * Value into the dialog's starting state and, when the dialog is accepted, converts the result
 * back for register.WriteValue. Other handlers set a four-digit PIN and save a byte value to a
 * file. Each write happens only after its dialog returns true, and the Visibility properties
 * decide which buttons appear for the register.
 */
using DRATEVEX.BaseMeter.View.Converters;
using DRATEVEX.LMN.BaseMeter.Managing;
using DRATEVEX.Metering.LMN.BaseMeter;
using DRATEVEX.Metering.LMN.BaseMeter.Utils;
using DRATEVEX.Metering.Obis;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using WPFLocalizeExtension.Engine;
using Trace = System.Diagnostics.Trace;

namespace DRATEVEX.BaseMeter.View.RegisterEditControls
{
    /// <summary>
    /// Interaction logic for RegisterActionsControl.xaml
    /// </summary>
    public partial class RegisterActionsControl : UserControl
    {
        #region Membervariables, Constructor

        /// <summary>
        /// The register that all handlers and visibility properties read. It is set once in the
        /// constructor.
        /// </summary>
        private readonly RegisterValue register;
        private readonly DRATEVEX.Metering.Base.Data.DeviceInfo device;

        #endregion

        #region Constructor
        public RegisterActionsControl(RegisterValue register)
        {
            Trace.WriteLine("RegisterActionsControl... " + register.Id);

            this.register = register;
            this.device = device;
            // DataContext is set before InitializeComponent, so the XAML bindings to Edit,
            // PasswordEdit, SaveValue, ResetCounterValue and Register resolve against this
            // control.
            DataContext = this;
            InitializeComponent();
        } 
        #endregion

        #region Button Click Event Methods
        private void OnChangeClicked(object sender, RoutedEventArgs e)
        {
            // The three OBIS list registers use the same round trip: bytes from Value are decoded
            // into ids, edited in a list window, and encoded back to bytes only when the window is
            // accepted.
            if (register.Id == VendorSpecificRegisterIds.DratevexBabVendorSpecificList3)
            {
                var ids = ObisIdListUtils.Deserialize(register.Value as byte[]);
                var editDialog = new EditObisListWindow(ids);
                if (editDialog.ShowDialog() == true)
                    register.WriteValue(ObisIdListUtils.Serialize(editDialog.SelectedIds));
            }
            else if (register.Id == VendorSpecificRegisterIds.InfoInterfaceListConfiguration)
            {
                var ids = ObisIdInfoInterfaceListUtils.Deserialize(register.Value as byte[]);
                var editDialog = new EditObisInfoInterfaceListWindow(ids);
                if (editDialog.ShowDialog() == true)
                    register.WriteValue(ObisIdInfoInterfaceListUtils.Serialize(editDialog.SelectedIds));
            }
            else if (register.Id == VendorSpecificRegisterIds.DratevexVendorSpecificInfoList)
            {
                var ids = ObisIdInfoListUtils.Deserialize(register.Value as byte[]);
                var editDialog = new EditObisInfoListWindow(ids);
                if (editDialog.ShowDialog() == true)
                    register.WriteValue(ObisIdInfoListUtils.Serialize(editDialog.SelectedIds));
            }
            else if (register.Id == RegisterIds.SetTariffConfiguration)
            {
                // Three tariff registers share this window. Its result is narrowed to a single
                // byte before it is written.
                var dialog = new EditTariffConfigurationWindow(register);
                if (dialog.ShowDialog() == true)
                    register.WriteValue((byte)dialog.Value);
            }
            else if (register.Id == VendorSpecificRegisterIds.DefaultTariffActivationByTerminalBz)
            {
                var dialog = new EditTariffConfigurationWindow(register);
                if (dialog.ShowDialog() == true)
                    register.WriteValue((byte)dialog.Value);
            }
            else if (register.Id == VendorSpecificRegisterIds.TariffEnabledEhz)
            {
                var dialog = new EditTariffConfigurationWindow(register);
                if (dialog.ShowDialog() == true)
                    register.WriteValue((byte)dialog.Value);
            }
            else if (register.Id == VendorSpecificRegisterIds.MeasurementMode)
            {
                ComboItem[] items = new[]{
                    new ComboItem("Label_MeasurementMode_ImportReverseLocking", 0x8ul),
                    new ComboItem("Label_MeasurementMode_ImportExport", 0xAul),
                    new ComboItem("Label_MeasurementMode_ExportLocking", 0x2ul),
                    new ComboItem("Label_MeasurementMode_Export", 0x1ul)};
                // A missing value, a non-ulong value or a stored zero all preselect 0x8, the first
                // item.
                var currentValue = 0x8ul;
                if (register.Value is ulong)
                {
                    currentValue = (ulong)register.Value;
                    if (currentValue == 0)
                        currentValue = 0x8ul;
                }
                // If the stored value matches none of the four items, current is null and the
                // dialog opens with nothing preselected.
                var current = items.FirstOrDefault(i => (ulong)i.Value == currentValue);
                var dialog = new EditComboSelectionWindow(register, items, current);
                if (dialog.ShowDialog() == true && dialog.SelectedItem != null)
                    register.WriteValue((ulong)((ComboItem)dialog.SelectedItem).Value);
                return;
            }
            else if (register.Id == RegisterIds.ImpulseConstant)
            {
                // The labels are the constants formatted with N0 in the current culture, for
                // example "5,000" or "5.000". What is stored is the item's index 0 to 5, not the
                // constant itself.
                var items = new[]
                {
                    new ComboItem((200).ToString("N0"), 0ul),
                    new ComboItem((500).ToString("N0"), 1ul),
                    new ComboItem((1000).ToString("N0"), 2ul),
                    new ComboItem((5000).ToString("N0"), 3ul),
                    new ComboItem((10000).ToString("N0"), 4ul),
                    new ComboItem((100000).ToString("N0"), 5ul)
                };
                // Index 3 (5000) is the default when the value is missing.
                var currentValue = 0x3ul;
                if (register.Value is ulong)
                {
                    currentValue = (ulong)register.Value;
                }
                // A stored index above 5 matches no item and leaves the selection empty.
                var current = items.FirstOrDefault(i => (ulong)i.Value == currentValue);
                var dialog = new EditComboSelectionWindow(register, items, current);
                if (dialog.ShowDialog() == true && dialog.SelectedItem != null)
                    register.WriteValue((ulong)((ComboItem)dialog.SelectedItem).Value);
                return;
            }
            else if (register.Id == RegisterIds.Baudrate)
            {
                // Unlike the indexed combos, these items are the raw baud rates, and the chosen
                // one is written as is. A zero or non-ulong value preselects 921600.
                var current = 921600ul;
                if (register.Value is ulong)
                {
                    current = (ulong)register.Value;
                    if (current == 0)
                        current = 921600ul;
                }
                var dialog = new EditComboSelectionWindow(register, new object[]
                    {
                        9600ul, 115200ul, 921600ul
                    },
                    current);
                if (dialog.ShowDialog() == true)
                    register.WriteValue((ulong)dialog.SelectedItem);
            }
            else if (register.Id == RegisterIds.InfoInterfaceBaudrate)
            {
                // The info interface offers its own rate set. Zero or a missing value falls back
                // to 9600.
                var current = 9600ul;
                if (register.Value is ulong)
                {
                    current = (ulong)register.Value;
                    if (current == 0)
                        current = 9600ul;
                }
                var dialog = new EditComboSelectionWindow(register, new object[]
                    {
                        9600ul, 19200ul, 115200ul
                    },
                    current);
                if (dialog.ShowDialog() == true)
                    register.WriteValue((ulong)dialog.SelectedItem);
            }
            else if (register.Id == RegisterIds.InfoInterfaceMode)
            {
                // The stored number becomes a protocol name: zero shows "IEC1107" and any other
                // value shows "SML".
                var current = 0ul;
                if (register.Value is ulong)
                {
                    current = (ulong)register.Value;
                }
                var dialog = new EditComboSelectionWindow(register, new object[]
                    {
                        "IEC1107", "SML"
                    },
                    current == 0 ? "IEC1107" : "SML");
                if (dialog.ShowDialog() == true)
                {
                    // The name is mapped back to a byte, 0 for IEC1107 and 1 for SML. Any other
                    // selection, such as null, writes 0.
                    switch (dialog.SelectedItem as string)
                    {
                        case "IEC1107":
                            register.WriteValue((byte)0);
                            break;
                        case "SML":
                            register.WriteValue((byte)1);
                            break;
                        default:
                            register.WriteValue((byte)0);
                            break;
                    }
                }
            }
            else if (register.Id == RegisterIds.DeviceId)
            {
                var text = string.Empty;
                if (register.Value is byte[] value)
                {
                    // BitConverter.ToString gives uppercase hex pairs joined by hyphens, so ten
                    // bytes become 29 characters, e.g. "0A-01-…". This is accepted by the hex
                    // alternative and fits in the limit of 30.
                    text = BitConverter.ToString(value);
                }

                // The length of 30 allows ten hex pairs with separators, and the DRATEVEX text form.
                var dialog = new EditTextWindow("Label_ServerId", text, @"1-DRATEVEX-([0-9]{3})-([0-9]{8})|(([0-9A-F]{2})[\s\-]?){10}", 30, "Label_InvalidValue");
                if (dialog.ShowDialog() == true)
                {
                    // The input matched the combined pattern in the dialog, so it is either the
                    // DRATEVEX text form or ten hex bytes. The text form is tried first because its
                    // digits would also partly satisfy the hex pattern.
                    var match = Regex.Match(dialog.Value, @"1-DRATEVEX-([0-9]{3})-([0-9]{8})", RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        // The first five bytes are a fixed prefix. Positions 5 to 9 are filled
                        // from the two captured number groups.
                        var newValue = new byte[] { 0x0a, 0x01, 0x44, 0x5a, 0x47, 0, 0, 0, 0, 0 };
                        // The three-digit group is cast to a single byte, so 123 becomes 0x7B,
                        // while values above 255 keep only their low byte, e.g. 999 becomes 231.
                        newValue[5] = (byte)uint.Parse(match.Groups[1].Value);
                        // The eight-digit group fills four bytes in reversed BitConverter order,
                        // which on a little-endian machine is most significant first. For example,
                        // 12345678 is 0x00BC614E, so positions 6 to 9 become 00 BC 61 4E.
                        Array.Copy(BitConverter.GetBytes(uint.Parse(match.Groups[2].Value)).Reverse().ToArray(), 0, newValue, 6, 4);
                        register.WriteValue(newValue, VendorSpecificRegisterIds.DeviceId);
                    }
                    else
                    {
                        match = Regex.Match(dialog.Value, @"(([0-9A-F]{2})[\s\-]?){10}", RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            // The whole entered text, separators included, is handed to
                            // StringToByteArray, and the bytes are written with the
                            // vendor-specific DeviceId id.
                            register.WriteValue(BytesToHexStringConverter.StringToByteArray(dialog.Value), VendorSpecificRegisterIds.DeviceId);
                        }
                    }
                }
            }
            else if (register.Id == RegisterIds.SymmetricInitialKey)
            {
                var text = string.Empty;
                if (register.Value is byte[] value)
                {
                    text = BitConverter.ToString(value);
                }
                // The key is sixteen hex pairs. The limit of 48 leaves room for a separator after
                // each pair, since 32 digits plus 15 hyphens make 47 characters.
                var dialog = new EditTextWindow("Label_InitialMeterKey", text, @"(([0-9A-F]{2})[\s\-]?){16}", 48, "Label_InvalidValue");
                if (dialog.ShowDialog() == true)
                {
                    register.WriteValue(BytesToHexStringConverter.StringToByteArray(dialog.Value));
                }
            }
            else if (register.Id == RegisterIds.MeterType)
            {
                // Only the low byte of a ulong value is passed to the meter type window. Any other
                // value type starts it at zero.
                byte value = 0x0;
                if (register.Value is ulong)
                    value = (byte)(ulong)register.Value;
                var dialog = new EditMeterTypeWindow(value);
                if (dialog.ShowDialog() == true)
                {
                    register.WriteValue(dialog.Value);
                }
            }
            else if (register.Id == RegisterIds.HardwareVersion)
            {
                var text = string.Empty;
                if (register.Value is byte[] value)
                {
                    text = Encoding.ASCII.GetString(value);
                }

                // The version is exactly four letters, digits or dots, written as four ASCII bytes
                // together with the vendor-specific HardwareVersion id.
                var dialog = new EditTextWindow("Label_HardwareVersion", text, @"^[0-9A-Za-z.]{4}$", 4, "Label_InvalidValue");
                if (dialog.ShowDialog() == true)
                {
                    register.WriteValue(Encoding.ASCII.GetBytes(dialog.Value), VendorSpecificRegisterIds.HardwareVersion);
                }
            }
            else if (register.Id == VendorSpecificRegisterIds.ManufacturerSerialNumber)
            {
                var text = string.Empty;
                if (register.Value is byte[] value)
                {
                    text = Encoding.ASCII.GetString(value);
                }

                // The serial number must be exactly ten digits, stored as ten ASCII bytes.
                var dialog = new EditTextWindow("Obis_ManufacturerSerialNumber", text, @"^[0-9]{10}$", 10, "Label_InvalidValue");
                if (dialog.ShowDialog() == true)
                {
                    register.WriteValue(Encoding.ASCII.GetBytes(dialog.Value));
                }
            }
            else if (register.Id == VendorSpecificRegisterIds.ManufacturerSerialNumberPlugin)
            {
                var text = string.Empty;
                if (register.Value is byte[] value)
                {
                    text = Encoding.ASCII.GetString(value);
                }

                // Same ten-digit rule as the main serial number, for the plugin's own register.
                var dialog = new EditTextWindow("Obis_ManufacturerSerialNumberPlugin", text, @"^[0-9]{10}$", 10, "Label_InvalidValue");
                if (dialog.ShowDialog() == true)
                {
                    register.WriteValue(Encoding.ASCII.GetBytes(dialog.Value));
                }
            }

            else if (register.Id == RegisterIds.PublicKeySignature)
            {
                // The signature value itself is not edited. Confirming writes true together with
                // the GenerateKeys id.
                var dialog = new EditResetRegisterWindow("Label_GenerateNewPrivatePublicKey");
                if (dialog.ShowDialog() == true)
                {
                    register.WriteValue(true, VendorSpecificRegisterIds.GenerateKeys);
                }
            }
            else if (register.Id == RegisterIds.HistoricConsumptionDay)
            {
                // Confirmation resets the day history by writing 0 under its own id.
                var dialog = new EditResetRegisterWindow("Label_ResetHistoricConsumption");
                if (dialog.ShowDialog() == true)
                    register.WriteValue(0, RegisterIds.HistoricConsumptionDay);
            }
            else if (register.Id == RegisterIds.HistoricConsumptionUser)
            {
                // Same confirm-then-zero action for the user history.
                var dialog = new EditResetRegisterWindow("Label_ResetHistoricConsumptionUser");
                if (dialog.ShowDialog() == true)
                    register.WriteValue(0, RegisterIds.HistoricConsumptionUser);
            }
            else if (register.Id == RegisterIds.VendorId)
            {
                var text = string.Empty;
                if (register.Value is byte[] value)
                {
                    text = Encoding.ASCII.GetString(value);
                }
                // The pattern allows exactly three uppercase letters. They are written as ASCII
                // bytes together with the ManufacturerId id.
                var dialog = new EditTextWindow("Obis_VendorId", text, @"^[A-Z]{3}$", 10, "Label_InvalidValue");
                if (dialog.ShowDialog() == true)
                {
                    register.WriteValue(Encoding.ASCII.GetBytes(dialog.Value), VendorSpecificRegisterIds.ManufacturerId);
                }
            }
            else if (register.Id == RegisterIds.DisplayPowerForOneHourAfterPowerUp)
            {
                // The register can hold either a bool or a level. A bool gets an on/off dialog,
                // and any other value a choice of the levels 0 to 2, preselected where it is a ulong.
                if (register.Value is bool)
                {
                    var dialog = new EditBooleanWindow(register, Properties.Resources.Label_On, Properties.Resources.Label_Off);
                    if (dialog.ShowDialog() == true)
                        register.WriteValue(dialog.Value);
                }
                else
                {
                    var items = new[]
                    {
                        new ComboItem("Label_Off", 0ul),
                        new ComboItem("Label_OneHour", 1ul),
                        new ComboItem("DisplayPower_Permanent", 2ul)
                    };
                    // The preselection is found only when Value is a ulong equal to an item's
                    // level. Otherwise current is null.
                    var current = items.FirstOrDefault(i => register.Value is ulong && (ulong)i.Value == (ulong)register.Value);
                    var dialog = new EditComboSelectionWindow(register, items, current);
                    if (dialog.ShowDialog() == true && dialog.SelectedItem != null)
                        register.WriteValue((ulong)((ComboItem)dialog.SelectedItem).Value);
                }
            }
            else if (register.Id == VendorSpecificRegisterIds.EhzTransparentModeBluetooth)
            {
                // The value zero is a listed choice here and is kept as it is. Only a non-ulong
                // value falls back to 9600.
                var current = 9600ul;
                if (register.Value is ulong)
                {
                    current = (ulong)register.Value;
                }
                var dialog = new EditComboSelectionWindow(register, new object[]
                    {
                        0ul, 9600ul, 19200ul, 115200ul, 921600ul
                    },
                    current);
                if (dialog.ShowDialog() == true)
                    register.WriteValue((ulong)dialog.SelectedItem);
            }
            else if (register.Id == VendorSpecificRegisterIds.EhzBluetoothMode)
            {
                ComboItem[] items = new[]{
                    new ComboItem("Label_BluetoothMode_Off", 0x0ul),
                    new ComboItem("Label_BluetoothMode_On", 0x1ul),
                    new ComboItem("Label_BluetoothMode_OnIfExtendedInfo", 0x2ul)};
                // A missing value or any level above 2 preselects Off, so out-of-range readings
                // still open with a valid choice.
                var currentValue = 0x0ul;
                if (register.Value is ulong)
                {
                    currentValue = (ulong)register.Value;
                    if (currentValue > 2)
                        currentValue = 0ul;
                }
                var current = items.FirstOrDefault(i => (ulong)i.Value == currentValue);
                var dialog = new EditComboSelectionWindow(register, items, current);
                if (dialog.ShowDialog() == true && dialog.SelectedItem != null)
                    register.WriteValue((ulong)((ComboItem)dialog.SelectedItem).Value);
                return;
            }

            else if (register.Id == VendorSpecificRegisterIds.EhzTransparentModeMeterProduction)
            {
                // Production rate choice. Zero is listed, and 19200 is preselected when Value is
                // not a ulong.
                var current = 19200ul;
                if (register.Value is ulong)
                {
                    current = (ulong)register.Value;
                }
                var dialog = new EditComboSelectionWindow(register, new object[]
                    {
                        0ul, 9600ul, 19200ul
                    },
                    current);
                if (dialog.ShowDialog() == true)
                    register.WriteValue((ulong)dialog.SelectedItem);
            }
            else if (register.Id == VendorSpecificRegisterIds.EhzBluetoothNoComResetIntervalProduction)
            {
                // The interval is either 0 or 1500. A stored value outside these leaves the list
                // without a matching preselection.
                var current = 1500ul;
                if (register.Value is ulong)
                {
                    current = (ulong)register.Value;
                }
                var dialog = new EditComboSelectionWindow(register, new object[]
                    {
                        0ul, 1500ul
                    },
                    current);
                if (dialog.ShowDialog() == true)
                    register.WriteValue((ulong)dialog.SelectedItem);
            }
            else if (register.Id == VendorSpecificRegisterIds.EhzDeviceType)
            {
                var text = string.Empty;
                if (register.Value is byte[] value)
                {
                    text = Encoding.ASCII.GetString(value);
                }

                // The device type is one to nine letters, digits or dots, written as ASCII bytes
                // with the EhzDeviceType id.
                var dialog = new EditTextWindow("Obis_DeviceType", text, @"^[0-9A-Za-z.]{1,9}$", 10, "Label_InvalidValue");
                if (dialog.ShowDialog() == true)
                {
                    register.WriteValue(Encoding.ASCII.GetBytes(dialog.Value), VendorSpecificRegisterIds.EhzDeviceType);
                }
            }
            else
            {
                // Every remaining register is treated as a two-way switch. RlmLedActiveReactive
                // labels its sides active and reactive energy, while all others get On and Off,
                // resolved in the current localization culture.
                var dialog = register.Id == RegisterIds.RlmLedActiveReactive ? new EditBooleanWindow(register, (string)LocalizeDictionary.Instance.GetLocalizedObject("Label_ActiveEnergy", null, LocalizeDictionary.Instance.Culture), (string)LocalizeDictionary.Instance.GetLocalizedObject("Label_ReactiveEnergy", null, LocalizeDictionary.Instance.Culture)) : new EditBooleanWindow(register, (string)LocalizeDictionary.Instance.GetLocalizedObject("Label_On", null, LocalizeDictionary.Instance.Culture), (string)LocalizeDictionary.Instance.GetLocalizedObject("Label_Off", null, LocalizeDictionary.Instance.Culture));
                if (dialog.ShowDialog() == true)
                    register.WriteValue(dialog.Value);
            }
        }

        private void OnSetPinClicked(object sender, RoutedEventArgs e)
        {
            // The PIN is formatted with D4 and sent as ASCII digits with the PinCode id. For
            // example, 42 becomes "0042", the bytes 0x30 0x30 0x34 0x32.
            var dialog = new EditPinWindow();
            if (dialog.ShowDialog() == true)
            {
                register.WriteValue(Encoding.ASCII.GetBytes(dialog.Pin.ToString("D4")), RegisterIds.PinCode);
            }
        }

        private void OnSaveClicked(object sender, RoutedEventArgs e)
        {
            // Only byte array values can be saved. For any other value the click does nothing.
            if (register.Value is byte[] value)
            {
                var dialog = new SaveFileDialog
                {
                    Filter = (string)LocalizeDictionary.Instance.GetLocalizedObject("FileFilter_DER", null, LocalizeDictionary.Instance.Culture)
                };
                // Cancelling ends the handler. Otherwise the raw bytes are written to the chosen
                // path, replacing any existing file.
                if (dialog.ShowDialog() == false)
                    return;
                File.WriteAllBytes(dialog.FileName, value);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Decides whether the change button shows, checked in order; the first rule that matches
        /// wins.
        /// </summary>
        public Visibility Edit
        {
            get
            {
                // In production mode these identity and key registers always get the button, even
                // when their category is not writeable.
                if (App.Arguments.ProductionMode == true)
                {
                    if (register.Id == RegisterIds.PublicKeySignature ||
                        register.Id == RegisterIds.DeviceId ||
                        register.Id == RegisterIds.HardwareVersion ||
                        register.Id == RegisterIds.MeterType ||
                        register.Id == RegisterIds.VendorId ||
                        register.Id == RegisterIds.SymmetricInitialKey)
                    {
                        return Visibility.Visible;
                    }
                    else if (register.Id == VendorSpecificRegisterIds.ManufacturerSerialNumber)
                    {
                        return Visibility.Visible;
                    }
                }


                // A Baudrate whose Value holds AccessDenied hides the button, because the read
                // result is a ResultCode rather than a rate.
                if (register.Id == RegisterIds.Baudrate &&
                    register.Value is ResultCode && (ResultCode)register.Value == ResultCode.AccessDenied)
                    return Visibility.Collapsed;

                else if (register.Id == RegisterIds.HistoricConsumptionDay || register.Id == RegisterIds.HistoricConsumptionUser)
                {
                    // The two history registers are reset through a confirmation, so they show the
                    // button regardless of category.
                    return Visibility.Visible;
                }
                else if ((register.Category & RegisterCategory.Writeable) == RegisterCategory.None &&
                    (register.Category & RegisterCategory.WriteOnly) == RegisterCategory.None)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility PasswordEdit
        {
            get
            {
                // The PIN button appears only for the PinCodeEnabled register.
                return (register.Id == RegisterIds.PinCodeEnabled) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility SaveValue
        {
            get
            {
                // Saving to a file is offered only for the two certificate registers, matching the
                // DER file filter used in OnSaveClicked.
                if (register.Id == RegisterIds.MeterCertificate ||
                    register.Id == RegisterIds.SmartMeterGatewayCertificate)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Visibility ResetCounterValue
        {
            get
            {
                // The counter reset action appears only for the two manipulation counters.
                if (register.Id == RegisterIds.MechanicManipulationCount ||
                    register.Id == RegisterIds.MagnetManipulationCount)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Exposes the register to the XAML bindings through the control's DataContext.
        /// </summary>
        public RegisterValue Register => register;
        #endregion
    }
}
