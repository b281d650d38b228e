using System;
using System.Collections.Concurrent;
using System.Globalization;

namespace Common.Helper
{
    /// <summary>
    /// Settings the host provides. A value is looked up in Settings under "Section:Key" (or the
    /// bare key when there is no section) and, when absent there, in the environment variable
    /// "Section__Key" (or the bare key).
    /// </summary>
    public static class ConfigHelper
    {
        /// <summary>
        /// Filled by the host. Keys ignore case.
        /// </summary>
        public static readonly ConcurrentDictionary<string, string> Settings = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// True when the flag is set to "true", "1" or "yes"; false when it is missing or has any other value.
        /// </summary>
        public static bool Check(string key)
        {
            string value = read(null, key);
            if (value == null)
            {
                return false;
            }
            value = value.Trim();
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("yes", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The setting's text, or null when it is not set.
        /// </summary>
        public static string GetValue(string section, string key)
        {
            return read(section, key);
        }

        /// <summary>
        /// The setting as a number, or 0 when it is not set or is not a whole number.
        /// </summary>
        public static int GetValueInt(string section, string key)
        {
            int result;
            string value = read(section, key);
            if (value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return 0;
        }

        private static string read(string section, string key)
        {
            string name = string.IsNullOrEmpty(section) ? key : section + ":" + key;
            string value;
            if (Settings.TryGetValue(name, out value))
            {
                return value;
            }
            return Environment.GetEnvironmentVariable(string.IsNullOrEmpty(section) ? key : section + "__" + key);
        }
    }
}
