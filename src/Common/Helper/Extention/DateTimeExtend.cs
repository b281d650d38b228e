/*
 * Turns DateTime, nullable DateTime and TimeSpan values into their Ticks counts, in 100-nanosecond
 * units. The nullable overloads pass null through unchanged instead of throwing.
 */
using System;

namespace Common.Helper.Extention
{
    /// <summary>
    /// Conversions of dates and times into the tick values the database stores.
    /// </summary>
    public static class DateTimeExtend
    {
        /// <summary>
        /// Never returns null, even though its return type is nullable.
        /// </summary>
        public static long? ToLongOrNull(this DateTime value)
        {
            return value.Ticks;
        }

        public static long? ToLongOrNull(this DateTime? value)
        {
            return value.HasValue ? value.Value.Ticks : (long?)null;
        }

        public static long ToTicks(this TimeSpan value)
        {
            return value.Ticks;
        }

        public static long ToTicks(this DateTime value)
        {
            return value.Ticks;
        }

        public static long? ToTicks(this DateTime? value)
        {
            return value.HasValue ? value.Value.Ticks : (long?)null;
        }
    }
}
