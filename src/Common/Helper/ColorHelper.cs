using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Common.Helper
{
    public static class ColorHelper
    {
        /// <summary>
        /// The named colours (web colours, without the system colours and Transparent), by name.
        /// </summary>
        public static readonly List<ColorItem> ColorsListExtend = System.Enum.GetValues(typeof(KnownColor))
            .Cast<KnownColor>()
            .Select(k => Color.FromKnownColor(k))
            .Where(c => !c.IsSystemColor && c.A == 255)
            .Select(c => new ColorItem(c.Name))
            .ToList();
    }

    public class ColorItem
    {
        public ColorItem(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
