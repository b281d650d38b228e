using System;

namespace Common.Helper.Extention
{
    /// <summary>
    /// Conversions of the tick values the database stores for dates and times.
    /// </summary>
    public static class LongExtend
    {
        public static DateTime ToDateTime(this long ticks)
        {
            return new DateTime(ticks);
        }

        public static DateTime? ToDatetimeOrNull(this long ticks)
        {
            return new DateTime(ticks);
        }

        public static DateTime? ToDatetimeOrNull(this long? ticks)
        {
            return ticks.HasValue ? new DateTime(ticks.Value) : (DateTime?)null;
        }

        public static TimeSpan ToTimeSpan(this long ticks)
        {
            return new TimeSpan(ticks);
        }

    }
}
