using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Common.Helper.Extention
{
    public static class CollectionExtender
    {
        /// <summary>
        /// Joins the values with the separator (a comma unless given), for example into an SQL IN
        /// list or a stored text field. Null gives null.
        /// </summary>
        public static string ToStringable<T>(this IEnumerable<T> values, char separator = ',')
        {
            if (values == null)
            {
                return null;
            }
            return string.Join(separator.ToString(), values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// True when the array is null or has no elements.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this T[] values)
        {
            return values == null || values.Length == 0;
        }
    }
}
