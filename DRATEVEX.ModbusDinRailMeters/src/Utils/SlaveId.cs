/*
 * Builds a slave address from the last two characters of a device id, read as hex, plus one; for
 * example "...0A" gives 11. An input of "*", a blank or too-short id, or non-hex text gives 0.
 */
namespace DRATEVEX.ModbusDinRailMeters.Utils
{
    public static class SlaveId
    {
        public static byte Create(string deviceId)
        {
            if (deviceId == "*")
                return 0;
            if (string.IsNullOrWhiteSpace(deviceId) || deviceId.Length < 2)
                return 0;

            string input = deviceId.Substring(deviceId.Length - 2, 2);
            if (!byte.TryParse(input, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out byte value))
                return 0;

            return (byte)(value + 1);
        }
    }
}
