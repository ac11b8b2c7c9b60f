/*
 * Turns an ObisId into a German display label, returning an empty string when no rule matches and
 * never null. ToText tries its rules in a fixed order: exact matches on the whole 64-bit value,
 * then any id whose C and D are both zero, then matches on only the low 32 bits, and finally a
 * decoder chosen by Medium. The electricity decoder builds its label from three independent
 * lookups on C, D and E. The gas and heat decoders look up C and D together and may append a
 * "Vorwert" suffix taken from F. No state is shared; every method depends only on the id it is
 * given.
 */
namespace DRATEVEX.Metering.Obis
{
    /// <summary>
    /// Extensions to create a human readable text from a <see cref="ObisId"/> 
    /// </summary>
    public static class ObisToTextExtension
    {
        /// <summary>
        /// Converts a <see cref="ObisId"/> to a human readable text
        /// </summary>
        /// <param name="obisId">object to convert</param>
        /// <returns>human readable text for the desired <see cref="ObisId"/></returns>
        public static string ToText(this ObisId obisId)
        {
            // The whole identifier is compared here, so these labels take precedence over every
            // later rule; two different values both map to "Herstellerkennung".
            switch ((ulong)obisId)
            {
                case 0x00008181C78205FFu: return "Public Key";
                case 0x00000100600505FFu: return "Statuswort";
                case 0x0000010000090B00u: return "Zeit";
                case 0x00008181C78203FFu: return "Herstellerkennung";
                case 0x0000010060320101u: return "Herstellerkennung";
                case 0x00000100000009FFu: return "Server-ID";
            }

            // This check runs before the low-32-bit table and the medium decoders, so any id with
            // C and D both zero is labelled as a device ID whatever its medium or other fields;
            // for example E = 3 gives "Geräte-ID 3", and E = 255 gives "Geräte-ID 255".
            if (obisId.C == 0 && obisId.D == 0)
            {
                if (obisId.E == 0)
                    return "Geräte-ID";
                else
                    return $"Geräte-ID {obisId.E}";
            }

            // Masking keeps only the low 32 bits, so the upper 32 bits of the value do not affect
            // these matches.
            switch ((ulong)obisId & 0xFFFFFFFFu)
            {
                case 0x000901FFu: return "Uhrzeit";
                case 0x000902FFu: return "Datum";
                case 0x616100FFu: return "Fehlerstatus";
                case 0x600101FFu: return "Geräteadresse";
                case 0x600109FFu: return "Eigentumsnummer";
                case 0x60010AFFu: return "Zählpunktbezeichnung";
                case 0x600100FFu: return "Seriennummer";
                default:
                    // Only ids that matched none of the rules above reach this dispatch; media
                    // other than these three produce an empty label.
                    switch (obisId.Medium)
                    {
                        case ObisMedium.Electricity:
                            return ConvertElectricity(obisId);
                        case ObisMedium.Heat:
                            return ConvertHeat(obisId);
                        case ObisMedium.Gas:
                            return ConvertGas(obisId);
                        default:
                            return string.Empty;
                    }
            }
        }

        private static string ConvertGas(ObisId obisId)
        {
            string firstPart;
            // C is shifted above the low eight bits so that C and D form a single key; for example
            // C = 3 and D = 0x15 give 0x0315, which is "Betriebsvolumen+ (Zählerstandsdifferenz)".
            switch (obisId.C << 8 | obisId.D)
            {
                case 0x0300: firstPart = "Betriebsvolumen+ (Zählerstand)"; break;
                case 0x0315: firstPart = "Betriebsvolumen+ (Zählerstandsdifferenz)"; break;
                case 0x0301: firstPart = "Betriebsvolumen+ temperaturkompensiert (Zählerstand)"; break;
                case 0x0316: firstPart = "Betriebsvolumen+ temperaturkompensiert (Zählerstandsdifferenz)"; break;
                case 0x0302: firstPart = "Normvolumen+ gemessen (Zählerstand)"; break;
                case 0x0317: firstPart = "Normvolumen+ gemessen (Zählerstandsdifferenz)"; break;
                case 0x0D02: firstPart = "Normvolumen+ umgewertet (Zählerstand)"; break;
                case 0x0D15: firstPart = "Normvolumen+ umgewertet (Zählerstandsdifferenz)"; break;
                case 0x0600: firstPart = "Betriebsvolumen- (Zählerstand)"; break;
                case 0x0615: firstPart = "Betriebsvolumen- (Zählerstandsdifferenz)"; break;
                case 0x0601: firstPart = "Betriebsvolumen- temperaturkompensiert (Zählerstand)"; break;
                case 0x0616: firstPart = "Betriebsvolumen- temperaturkompensiert (Zählerstandsdifferenz)"; break;
                case 0x0602: firstPart = "Normvolumen- gemessen (Zählerstand)"; break;
                case 0x0617: firstPart = "Normvolumen- gemessen (Zählerstandsdifferenz)"; break;
                case 0x1002: firstPart = "Normvolumen- umgewertet (Zählerstand)"; break;
                case 0x1015: firstPart = "Normvolumen- umgewertet (Zählerstandsdifferenz)"; break;
                case 0x2B0F: firstPart = "Durchfluss"; break;
                case 0x2B10: firstPart = "Durchfluss temperaturkompensiert"; break;
                case 0x2B11: firstPart = "Durchfluss gemessen"; break;
                case 0x2902: firstPart = "Temperatur"; break;
                case 0x2A02: firstPart = "Druck"; break;
                default: firstPart = string.Empty; break;
            }

            var prevalue = GetPrevalue(obisId);
            // The suffix is added only when both parts exist. An unknown C/D pair returns an empty
            // label even if F is set, and F = 0 or 255 returns the bare label. With F = 2 the
            // result is the label followed by ", Vorwert 2".
            if (string.IsNullOrEmpty(prevalue) || string.IsNullOrEmpty(firstPart))
                return firstPart;

            return firstPart + ", " + prevalue;
        }

        private static string ConvertHeat(ObisId obisId)
        {
            string firstPart;
            // This uses the same C/D key as the gas decoder, but every entry here has D = 0. For
            // example, C = 10 and D = 0 (key 0x0A00) give "Temperatur", and any nonzero D yields
            // an empty label.
            switch (obisId.C << 8 | obisId.D)
            {
                case 0x0100: firstPart = "Energie (Zählerstand)"; break;
                case 0x0200: firstPart = "Volumen (Zählerstand)"; break;
                case 0x0800: firstPart = "Leistung"; break;
                case 0x0900: firstPart = "Durchfluss"; break;
                case 0x0A00: firstPart = "Temperatur"; break;
                case 0x0B00: firstPart = "Temperatur (Rücklauf)"; break;
                default: firstPart = string.Empty; break;
            }

            // The same combining rule as for gas applies: there is no suffix without a known
            // label, and no "Vorwert" part when F is 0 or 255.
            var prevalue = GetPrevalue(obisId);
            if (string.IsNullOrEmpty(prevalue) || string.IsNullOrEmpty(firstPart))
                return firstPart;

            return firstPart + ", " + prevalue;
        }

        private static string ConvertElectricity(ObisId obisId)
        {
            // These keys are handled before the measurand lookup because C = 15 and C = 16 have no
            // entry there; without this case they would produce an empty label. The tariff in E is
            // ignored for them.
            switch (obisId.C << 8 | obisId.D)
            {
                case 0x0F07:
                case 0x1007:
                    return "Aktuelle Wirkleistung";
            }

            // The three parts are looked up independently from C, D and E and then joined. An
            // unknown C makes the whole label empty, while an unknown D or an E of 255 only drops
            // that part.
            var measurand = GetElectricityMeasurand(obisId);
            var mode = GetElectricityMeasurementMode(obisId);
            var tariff = GetElectricityTariff(obisId);

            if (string.IsNullOrEmpty(measurand))
                return string.Empty;

            // For example, C = 1, D = 8, E = 1 gives "Σ Wirkleistung+, Zeitintegral 1 (Tarif 1)".
            // With D = 0 and E = 255 it gives just "Σ Wirkleistung+", and with D = 7 and E = 0 it
            // gives "Σ Wirkleistung+, Momentanwert (total)".
            if (string.IsNullOrEmpty(tariff) && string.IsNullOrEmpty(mode))
                return measurand;

            if (string.IsNullOrEmpty(tariff))
                return $"{measurand}, {mode}";

            if (string.IsNullOrEmpty(mode))
                return $"{measurand} ({tariff})";

            return $"{measurand}, {mode} ({tariff})";
        }

        private static string GetElectricityMeasurementMode(ObisId obisId)
        {
            // D selects the measurement mode. D = 0 and unlisted values such as 17 to 20 map to an
            // empty string, which ConvertElectricity treats as "no mode" and leaves out.
            switch (obisId.D)
            {
                case 1: return "Kumulativ-Minimum 1";
                case 2: return "Kumulativ-Maximum 1";
                case 3: return "Minimum 1";
                case 4: return "Aktueller Mittelwert";
                case 5: return "Letzter Mittelwert";
                case 6: return "Maximum";
                case 7: return "Momentanwert";
                case 8: return "Zeitintegral 1";
                case 9: return "Zeitintegral 2";
                case 10: return "Zeitintegral 3";
                case 11: return "Kumulativ-Minimum 2";
                case 12: return "Kumulativ-Maximum 2";
                case 13: return "Minimum 2";
                case 14: return "Aktueller Mittelwert 2";
                case 15: return "Letzter Mittelwert 2";
                case 16: return "Maximum 2";
                case 21: return "Kumulativ-Minimum 3";
                case 22: return "Kumulativ-Maximum 3";
                case 23: return "Minimum 3";
                case 24: return "Aktueller Mittelwert 3";
                case 25: return "Letzter Mittelwert 3";
                case 26: return "Maximum 3";
                case 29: return "Zeitintegral 5";
                case 55: return "Prüfmittelwert";
                case 58: return "Prüf-Zeitintegral";
                default: return string.Empty;
            }
        }

        private static string GetElectricityMeasurand(ObisId obisId)
        {
            // C selects the measured quantity. The Σ entries use 1 to 14, with 11 and 12
            // unassigned, and each phase block repeats one order of entries 20 apart; for example
            // C = 43 is the L2 counterpart of C = 23. Any C not listed yields an empty string,
            // which makes the whole electricity label empty.
            switch (obisId.C)
            {
                // Active Electric
                case 1: return "Σ Wirkleistung+";
                case 2: return "Σ Wirkleistung-";

                // Reactive Electric -
                case 3: return "Σ Blindleistung+";
                case 4: return "Σ Blindleistung-";
                case 5: return "Σ Blindleistung Q I";
                case 6: return "Σ Blindleistung Q II";
                case 7: return "Σ Blindleistung Q III";
                case 8: return "Σ Blindleistung+ IV";
                case 9: return "Σ Scheinleistung+";
                case 10: return "Σ Scheinleistung-";
                case 13: return "Leistungsfaktor";
                case 14: return "Frequenz";

                // L1

                case 21: return "L1 Wirkleistung+";
                case 22: return "L1 Wirkleistung-";
                case 23: return "L1 Blindleistung+";
                case 24: return "L1 Blindleistung-";
                case 25: return "L1 Blindleistung Q I";
                case 26: return "L1 Blindleistung Q II";
                case 27: return "L1 Blindleistung Q III";
                case 28: return "L1 Blindleistung+ IV";
                case 29: return "L1 Scheinleistung+";
                case 30: return "L1 Scheinleistung-";
                case 31: return "L1 Strom";
                case 32: return "L1 Spannung";
                case 33: return "L1 Leistungsfaktor";

                // L2
                case 41: return "L2 Wirkleistung+";
                case 42: return "L2 Wirkleistung-";
                case 43: return "L2 Blindleistung+";
                case 44: return "L2 Blindleistung-";
                case 45: return "L2 Blindleistung Q I";
                case 46: return "L2 Blindleistung Q II";
                case 47: return "L2 Blindleistung Q III";
                case 48: return "L2 Blindleistung+ IV";
                case 49: return "L2 Scheinleistung+";
                case 50: return "L2 Scheinleistung-";
                case 51: return "L2 Strom";
                case 52: return "L2 Spannung";
                case 53: return "L2 Leistungsfaktor";

                // L3
                case 61: return "L3 Wirkleistung+";
                case 62: return "L3 Wirkleistung-";
                case 63: return "L3 Blindleistung+";
                case 64: return "L3 Blindleistung-";
                case 65: return "L3 Blindleistung Q I";
                case 66: return "L3 Blindleistung Q II";
                case 67: return "L3 Blindleistung Q III";
                case 68: return "L3 Blindleistung+ IV";
                case 69: return "L3 Scheinleistung+";
                case 70: return "L3 Scheinleistung-";
                case 71: return "L3 Strom";
                case 72: return "L3 Spannung";
                case 73: return "L3 Leistungsfaktor";

                default: return string.Empty;
            }
        }

        private static string GetElectricityTariff(ObisId obisId)
        {
            // E = 0 is labelled "total", and every value other than 0 and 255 becomes a numbered
            // tariff; for example E = 2 gives "Tarif 2".
            switch (obisId.E)
            {
                case 0x00: return "total";
                // 255 yields an empty tariff, so ConvertElectricity leaves out the parenthesised
                // part.
                case 255: return string.Empty;
                default: return $"Tarif {obisId.E}";
            }
        }

        private static string GetPrevalue(ObisId obisId)
        {
            // Both 0 and 255 in F mean no suffix; any other F, such as 4, gives "Vorwert 4", which
            // the gas and heat decoders append after a comma.
            return obisId.F == 0xFF || obisId.F == 0 ? string.Empty : $"Vorwert {obisId.F}";
        }
    }
}
