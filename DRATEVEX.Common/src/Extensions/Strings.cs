using System;

namespace DRATEVEX.Extensions.Strings
{
    public static class StringExtensions
    {
        /// <summary>
        /// The bytes as hex text, two upper-case digits a byte ("0A1B").
        /// </summary>
        public static string AsHexString(this byte[] data)
        {
            return Convert.ToHexString(data);
        }

        /// <summary>
        /// Reads hex text as written by <see cref="AsHexString"/>.
        /// </summary>
        public static byte[] FromHexString(this string text)
        {
            return Convert.FromHexString(text);
        }
    }
}
