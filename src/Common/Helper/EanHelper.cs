using System;
using System.Globalization;

namespace Common.Helper
{
    /// <summary>
    /// In-store codes for "last call" promotions: prefix 29 (a range reserved for internal codes)
    /// followed by the promotion row id on 10 digits.
    /// </summary>
    public static class EanHelper
    {
        private const string LastCallPrefix = "29";

        /// <summary>
        /// The 12 digits of the code, without the check digit. Ids above 10 digits do not fit and throw.
        /// </summary>
        public static string EanNumForLastCall(long id)
        {
            if (id < 0 || id > 9999999999L)
            {
                throw new ArgumentOutOfRangeException("id", id, "A last call code holds ids from 0 to 9999999999.");
            }
            return LastCallPrefix + id.ToString("D10", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The full EAN-13 code: the 12 digits of EanNumForLastCall and the check digit.
        /// </summary>
        public static string EanForLastCall(long id)
        {
            string body = EanNumForLastCall(id);
            return body + CheckDigit(body);
        }

        /// <summary>
        /// EAN check digit of the given digits: from the right, weights 3 and 1 alternate.
        /// </summary>
        private static int CheckDigit(string digits)
        {
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                int digit = digits[digits.Length - 1 - i] - '0';
                sum += i % 2 == 0 ? digit * 3 : digit;
            }
            return (10 - sum % 10) % 10;
        }
    }
}
