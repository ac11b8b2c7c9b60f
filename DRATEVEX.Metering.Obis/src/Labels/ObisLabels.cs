using System.Globalization;

namespace DRATEVEX.Metering.Obis.Labels
{
    /// <summary>
    /// Generic labels of OBIS ids.
    /// </summary>
    public static class ObisLabelExtension
    {
        /// <summary>
        /// The generic label of an OBIS id: its <see cref="ObisToTextExtension.ToText"/> text, or the
        /// id's text form when that gives none. The texts are not translated yet, so culture does
        /// not change them.
        /// </summary>
        public static string ToLabel(this ObisId obisId, CultureInfo culture)
        {
            var text = obisId.ToText();
            return string.IsNullOrEmpty(text) ? obisId.ToString() : text;
        }
    }
}
