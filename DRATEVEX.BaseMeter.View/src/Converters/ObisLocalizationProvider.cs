/*
 * Turns OBIS register codes into display labels for WPF localization bindings through the
 * WPFLocalizeExtension provider interface. Each key is parsed with ObisId.TryParseString.
 * GetFullyQualifiedResourceKey returns the parsed code's hex form as the resource key.
 * GetLocalizedObject switches on the code's packed ulong value to pick a named resource from
 * LocalizeDictionary, and otherwise falls back to the generic OBIS label. For some codes the
 * choice reads BaseMeterDeviceType at the moment of the lookup, so the same code can get different
 * labels as the device type changes.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using DRATEVEX.Metering.LMN.BaseMeter.Utils;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Metering.Obis.Labels;
using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Providers;

namespace DRATEVEX.BaseMeter.View.Converters
{
    /// <summary>
    /// Gives readable labels for OBIS register codes. Some codes get labels that depend on the
    /// connected device type, and all others fall back to the generic OBIS label.
    /// </summary>
    public class ObisLocalizationProvider : ILocalizationProvider
    {
        public ObisLocalizationProvider()
        {
            // Only the invariant culture is listed; the requested culture is passed through to
            // each lookup instead.
            AvailableCultures = new ObservableCollection<CultureInfo>();
            AvailableCultures.Add(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Keys are normalized to the OBIS hex form, so different spellings of one code map to the
        /// same key. Empty or non-OBIS keys give null.
        /// </summary>
        public FullyQualifiedResourceKeyBase GetFullyQualifiedResourceKey(string key, DependencyObject target)
        {
            // Only null or empty is rejected here, so a whitespace-only key still goes to the
            // parser. GetLocalizedObject returns null for such a key without parsing it.
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            // A key that does not parse falls through to the final null, and, unlike
            // GetLocalizedObject, no provider error is raised.
            if (ObisId.TryParseString(key, out var obis))
            {
                return new FQAssemblyDictionaryKey(obis.ToHexString());
            }

            return null;
        }

        /// <summary>
        /// Blank keys return null silently. Any other key that does not parse reports a provider
        /// error and returns null.
        /// </summary>
        public object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture)
        {
            // Null, empty and whitespace-only keys are all treated as blank, so bindings that are
            // not yet filled in raise no error.
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            // The key is parsed again on every lookup; no parsed result or label is cached between
            // calls.
            if (!ObisId.TryParseString(key, out var obis))
            {
                OnProviderError(target, key, "No valid OBIS as key provided.");
                // The error event is raised first, then null is returned, so a subscriber sees the
                // bad key before the binding gets its empty result.
                return null;
            }

            // The six OBIS groups are packed big-endian into the ulong, A in the top byte. For
            // example, 1.0.0.0.3.255 = 2^40 + 3*256 + 255 = 1099511628799.
            switch ((ulong)obis)
            {
                // 1.0.0.0.3.255
                case 1099511628799:
                    // Codes with a fixed label return it whatever the device type is; only the
                    // culture passed in selects the translation.
                    return LocalizeDictionary.Instance.GetLocalizedObject("Obis_ProductionId", null, culture);

                // 1.0.0.0.5.255
                case 1099511629311:
                    return LocalizeDictionary.Instance.GetLocalizedObject("Obis_ManufacturerSerialNumber", null, culture);

                // 1.0.0.0.6.255
                case 1099511629567:
                    return LocalizeDictionary.Instance.GetLocalizedObject("Obis_ManufacturerSerialNumberPlugin", null, culture);

                // 1.0.96.1.0.255
                case 1101122306303:
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_ServerId", null, culture);

                // 1.0.0.2.0.0
                case 1099511758848:
                    // Order matters: BZ is checked before the device-class flags. A device flagged
                    // as both DVS and EHZ gets the DVS label.
                    if (BaseMeterDeviceType.IsBz)
                    {
                        // BaseMeterDeviceType is read at lookup time, so the label reflects the
                        // device type in effect when the binding is evaluated.
                        return LocalizeDictionary.Instance.GetLocalizedObject("Obis_MeterFirmwareVersionBZ", null, culture);
                    }

                    if (BaseMeterDeviceType.DeviceClass.HasFlag(DeviceClass.Dvs))
                    {
                        return LocalizeDictionary.Instance.GetLocalizedObject("Obis_MeterFirmwareVersionDVS", null, culture);
                    }

                    if (BaseMeterDeviceType.DeviceClass.HasFlag(DeviceClass.Ehz))
                    {
                        return LocalizeDictionary.Instance.GetLocalizedObject("Obis_ApplicationFirmwareVersion", null, culture);
                    }

                    // A device matching none of the three falls through to the generic OBIS label.
                    break;

                // 1.0.0.2.0.1
                case 1099511758849:
                    // For 1.0.0.2.0.1, BZ and EHZ devices share the bootloader firmware label,
                    // while DVS, checked in between, gets the plug-in label. A device flagged as
                    // both DVS and EHZ therefore gets the plug-in label.
                    if (BaseMeterDeviceType.IsBz)
                    {
                        return LocalizeDictionary.Instance.GetLocalizedObject("Obis_BootloaderFirmwareVersion", null, culture);
                    }

                    if (BaseMeterDeviceType.DeviceClass.HasFlag(DeviceClass.Dvs))
                    {
                        return LocalizeDictionary.Instance.GetLocalizedObject("Obis_PlugInFirmwareVersion", null, culture);
                    }

                    if (BaseMeterDeviceType.DeviceClass.HasFlag(DeviceClass.Ehz))
                    {
                        return LocalizeDictionary.Instance.GetLocalizedObject("Obis_BootloaderFirmwareVersion", null, culture);
                    }

                    // No match among BZ, DVS and EHZ leaves the switch, and the generic OBIS label
                    // is used.
                    break;

                // 1.0.0.2.0.2
                case 1099511758850:
                    // Every non-EHZ device, BZ included, gets the bootloader version label here.
                    if (BaseMeterDeviceType.DeviceClass.HasFlag(DeviceClass.Ehz))
                    {
                        // IsBz is not consulted for this code, so a BZ device that also carries
                        // the EHZ flag gets the metering firmware label.
                        return LocalizeDictionary.Instance.GetLocalizedObject("Obis_MeteringFirmwareVersion", null, culture);
                    }

                    // This case always returns inside the switch, so 1.0.0.2.0.2 never reaches the
                    // generic fallback.
                    return LocalizeDictionary.Instance.GetLocalizedObject("Obis_BootloaderVersion", null, culture);

                // 1.1.96.96.20.255
                case 1105423504639:
                    // The three LMN push codes differ only in group E (20, 21, 22). Each step of E
                    // adds 256 to the packed value, and the order of the case labels has no effect
                    // on matching.
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_PushDataOnInfoInterface", null, culture);

                // 1.1.96.96.22.255
                case 1105423505151:
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_EnableLmnPushOption", null, culture);

                // 1.1.96.96.21.255
                case 1105423504895:
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_EnableLmnPush", null, culture);

                // 1.0.96.90.2.1
                case 1101128139265:
                    // The same BZ, then DVS, then EHZ order as the firmware version codes.
                    if (BaseMeterDeviceType.IsBz)
                    {
                        // For this checksum code, each of the three device kinds gets its own
                        // resource name.
                        return LocalizeDictionary.Instance.GetLocalizedObject("Label_FirmwareChecksum", null, culture);
                    }

                    if (BaseMeterDeviceType.DeviceClass.HasFlag(DeviceClass.Dvs))
                    {
                        return LocalizeDictionary.Instance.GetLocalizedObject("Obis_ChecksumPlugin", null, culture);
                    }

                    if (BaseMeterDeviceType.DeviceClass.HasFlag(DeviceClass.Ehz))
                    {
                        return LocalizeDictionary.Instance.GetLocalizedObject("Obis_ChecksumApplication", null, culture);
                    }

                    // A device of none of the three kinds gets the generic label for this checksum
                    // code.
                    break;

                // 1.0.96.90.2.3
                case 1101128139267:
                    // On BZ devices this code is labelled as a parameter read error, not a
                    // checksum.
                    if (BaseMeterDeviceType.IsBz)
                    {
                        return LocalizeDictionary.Instance.GetLocalizedObject("Label_GetParamError", null, culture);
                    }

                    if (BaseMeterDeviceType.DeviceClass.HasFlag(DeviceClass.Dvs))
                    {
                        return LocalizeDictionary.Instance.GetLocalizedObject("Obis_ChecksumMeter", null, culture);
                    }

                    if (BaseMeterDeviceType.DeviceClass.HasFlag(DeviceClass.Ehz))
                    {
                        return LocalizeDictionary.Instance.GetLocalizedObject("Label_Checksum2Ehz", null, culture);
                    }

                    // A device that is not BZ, DVS or EHZ falls back to the generic label here as
                    // well.
                    break;

                // 1.0.94.49.1.1
                case 1101091897601:
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_DisplayActivePowerWithPinProtection", null, culture);

                // 1.1.96.96.8.255
                case 1105423501567:
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_DisplayActivePowerWithoutPinProtection", null, culture);

                // 1.0.94.49.1.14
                case 1101091897614:
                    // This code differs from the one above only in group F, 1 versus 14, so its
                    // packed value is 13 higher: 1101091897601 + 13 = 1101091897614.
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_UseLastProtectionState", null, culture);

                // 1.1.96.96.5.254
                case 1105423500798:
                    // Group F here is 254, not 255. The same code with F = 255 packs to
                    // 1105423500799, which has no case and gets the generic label.
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_TariffConfigEhz", null, culture);

                // 1.1.96.96.144.255
                case 1105423536383:
                    // The Bluetooth codes use E = 144 to 147, so each next case is 256 higher, for
                    // example 1105423536383 + 256 = 1105423536639.
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_EhzEnableBluetoothProduction", null, culture);

                // 1.1.96.96.145.255
                case 1105423536639:
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_EhzBluetoothMode", null, culture);

                // 1.1.96.96.146.255
                case 1105423536895:
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_EhzBluetoothResetIntervalProduction", null, culture);

                // 1.1.96.96.147.255
                case 1105423537151:
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_EhzBluetoothNoComResetIntervalProduction", null, culture);

                // 1.1.96.96.151.255
                case 1105423538175:
                    // E values 148 to 150 have no case, so those codes get the generic label. The
                    // cases pick up again at 151: 1105423537151 (E = 147) + 4 × 256 =
                    // 1105423538175.
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_EhzDeviceType", null, culture);

                // 1.1.96.96.152.255
                case 1105423538431:
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_EhzTransparentModeMeterProduction", null, culture);

                // 1.1.96.96.153.255
                case 1105423538687:
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_EhzTransparentModeBluetooth", null, culture);

                // 1.1.96.96.154.255
                case 1105423538943:
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_InfoInterfaceMode", null, culture);

                // 1.1.96.96.155.255
                case 1105423539199:
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_InfoInterfaceBaudrate", null, culture);

                // 1.1.96.96.156.255
                case 1105423539455:
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_InfoInterfaceListConfiguration", null, culture);

                // 1.1.96.96.157.255
                case 1105423539711:
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_HDLCDeviceIdSwitch", null, culture);

                // 1.1.96.96.23.255
                case 1105423505407:
                    // E = 23 continues the 20 to 22 run above: 1105423505151 + 256 =
                    // 1105423505407.
                    return LocalizeDictionary.Instance.GetLocalizedObject("Label_DefaultTariffActivationByTerminalBz", null, culture);
            }

            // fallback: get OBIS label
            return obis.ToLabel(culture);
        }

        /// <summary>
        /// Filled once in the constructor and not changed afterwards by the code here.
        /// </summary>
        public ObservableCollection<CultureInfo> AvailableCultures { get; }

        public event ProviderChangedEventHandler ProviderChanged;
        /// <summary>
        /// Raised through OnProviderError when a non-blank key fails to parse in
        /// GetLocalizedObject.
        /// </summary>
        public event ProviderErrorEventHandler ProviderError;
        /// <summary>
        /// Raised only through OnValueChanged.
        /// </summary>
        public event ValueChangedEventHandler ValueChanged;

        /// <summary>
        /// Raised for keys that are not valid OBIS codes, so the binding can surface the problem.
        /// </summary>
        protected virtual void OnProviderError(DependencyObject target, string key, string message)
        {
            // With no subscribers, nothing happens, and the caller still receives null for the bad
            // key.
            ProviderError?.Invoke(this, new ProviderErrorEventArgs(target, key, message));
        }

        protected virtual void OnValueChanged(string key, object value, object tag)
        {
            // The key, value and tag are passed into the event arguments as they are given,
            // without checking.
            ValueChanged?.Invoke(this, new ValueChangedEventArgs(key, value, tag));
        }
    }
}
