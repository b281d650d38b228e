using System;
using System.Globalization;
using System.Text;

namespace Common.Helper.Extention
{
    public static class StringExtender
    {
        /// <summary>
        /// True when the text is null, empty or only white space.
        /// </summary>
        public static bool IsNullOrEmpties(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// The first length characters, or the whole text when it is shorter. Null stays null.
        /// </summary>
        public static string Left(this string value, int length)
        {
            if (value == null || value.Length <= length)
            {
                return value;
            }
            return value.Substring(0, Math.Max(0, length));
        }

        /// <summary>
        /// The last length characters, or the whole text when it is shorter. Null stays null.
        /// </summary>
        public static string Right(this string value, int length)
        {
            if (value == null || value.Length <= length)
            {
                return value;
            }
            return value.Substring(value.Length - Math.Max(0, length));
        }

        /// <summary>
        /// Replaces accented letters with their plain form, drops every other character outside
        /// printable ASCII and cuts the result to maxLength characters. Null stays null.
        /// </summary>
        public static string CleanForAscii(this string value, int maxLength)
        {
            if (value == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            foreach (char c in value.Normalize(NormalizationForm.FormD))
            {
                if (c >= 32 && c <= 126)
                {
                    sb.Append(c);
                }
                else if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark && char.IsWhiteSpace(c))
                {
                    sb.Append(' ');
                }
            }
            return sb.ToString().Left(maxLength);
        }

        /// <summary>
        /// Splits the text on the separator, dropping empty parts. Null or blank text gives an empty array.
        /// </summary>
        public static string[] ToArrayable(this string value, char separator)
        {
            if (string.IsNullOrEmpty(value))
            {
                return new string[0];
            }
            return value.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
        }

    
        /// <summary>
        /// The text as a whole number, or null when it is blank or not a number.
        /// </summary>
        public static int? ToIntOrNull(this string value)
        {
            int result;
            if (value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return null;
        }
    }
}
