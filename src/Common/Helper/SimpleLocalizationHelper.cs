using System;
using System.Collections.Concurrent;

namespace Common.Helper
{
    /// <summary>
    /// Texts shown to the user, by key. The host fills Texts for its language; a key with no
    /// text is shown as itself.
    /// </summary>
    public static class SimpleLocalizationHelper
    {
        public static readonly ConcurrentDictionary<string, string> Texts = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static string getValue(string key)
        {
            string text;
            if (key != null && Texts.TryGetValue(key, out text))
            {
                return text;
            }
            return key;
        }
    }
}
