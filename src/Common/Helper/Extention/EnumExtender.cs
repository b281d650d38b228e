using System;

namespace Common.Helper.Extention
{
    public static class EnumExtender
    {
        /// <summary>
        /// The enum value's number, as stored in the database.
        /// </summary>
        public static int ToInt(this System.Enum value)
        {
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// The number of the value, or null for a null (nullable) enum.
        /// </summary>
        public static int? ToIntOrNull(this System.Enum value)
        {
            if (value == null)
            {
                return null;
            }
            return Convert.ToInt32(value);
        }
    }

    /// <summary>
    /// Static form of the enum conversions, for callers that name the class.
    /// </summary>
    public static class EnumsExtend
    {
        public static int ToInt(System.Enum value)
        {
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// The number rounded to the nearest whole number (halves to even).
        /// </summary>
        public static int ToInt(double value)
        {
            return Convert.ToInt32(value);
        }
    }
}
