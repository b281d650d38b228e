using System.Collections.Concurrent;
using System;

namespace Common.MessageDictionary
{
    /// <summary>
    /// Display names of enum values. The host fills Names with keys "EnumName.ValueName"; a value
    /// with no display name is shown by its own name.
    /// </summary>
    public class MessageDictonaryManager
    {
        private static readonly MessageDictonaryManager instance = new MessageDictonaryManager();

        private MessageDictonaryManager()
        {
            Names = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public static MessageDictonaryManager Instance()
        {
            return instance;
        }

        public ConcurrentDictionary<string, string> Names { get; private set; }

        public string GetNameFromEnumValue(string enumName, string valueName)
        {
            string name;
            if (Names.TryGetValue(enumName + "." + valueName, out name))
            {
                return name;
            }
            return valueName;
        }
    }
}
