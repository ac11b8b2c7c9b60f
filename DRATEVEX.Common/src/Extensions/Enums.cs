using System;

namespace DRATEVEX.Extensions.Enums
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The underlying integer value of an enum value.
        /// </summary>
        public static long GetValue(this Enum value)
        {
            return Convert.ToInt64(value);
        }
    }
}
