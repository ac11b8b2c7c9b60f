/*
 * Reports whether a byte array is non-empty and holds only printable ASCII (32 to 126); null or
 * empty arrays give false.
 */
using System.Linq;


namespace DRATEVEX.Metering.MBus.Utils
{
    public static class ArrayExtensions
    {
        public static bool IsAscii(this byte[] bytesToCheck)
        {
            if (bytesToCheck == null || bytesToCheck.Length == 0)
            {
                return false;
            }

            return bytesToCheck.All(b => b >= 32 && b <= 126);
        }
    }
}
