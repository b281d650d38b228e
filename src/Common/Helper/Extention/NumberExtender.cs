using System;
using System.Globalization;

namespace Common.Helper.Extention
{
    /// <summary>
    /// Conversions between the numeric types the models and the database use. Whole-number
    /// conversions round to the nearest number (halves to even); null gives 0.
    /// </summary>
    public static class NumberExtender
    {
        public static int ToInt(this double value)
        {
            return Convert.ToInt32(value);
        }

        public static int ToInt(this int? value)
        {
            return value.GetValueOrDefault();
        }

        public static int ToInt(this long value)
        {
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// A value read from a query row: a number, or a text holding one. Null and DBNull give 0.
        /// </summary>
        public static int ToInt(this object value)
        {
            if (value == null || value is DBNull)
            {
                return 0;
            }
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A value read from a query row as a double. Null and DBNull give 0.
        /// </summary>
        public static double ToDouble(this object value)
        {
            if (value == null || value is DBNull)
            {
                return 0d;
            }
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public static int? ToIntOrNull(this int? value)
        {
            return value;
        }

        public static long? ToLongOrNull(this double? value)
        {
            return value.HasValue ? (long?)Convert.ToInt64(value.Value) : null;
        }
    }
}
