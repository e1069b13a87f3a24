using System;

namespace Talberex.Int.Script.Custom
{
    /// <summary>
    /// Conversions of setting values (strings from appSettings) to the key types of the tables.
    /// </summary>
    public static class Extension
    {
        /// <summary>
        /// The string as a long; null gives 0, text that is not a number throws.
        /// </summary>
        public static long ToLong(this string value)
        {
            return Convert.ToInt64(value);
        }
    }
}
