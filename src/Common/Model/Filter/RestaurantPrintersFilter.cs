/*
 * Printer search by name text, an optional printer context and an enabled state.
 */
using Common.Enum;

namespace Common.Model.Filter
{
    public class RestaurantPrintersFilter : GenericFilter
    {
        public string Printer { get; set; }

        public PrinterContext? Context { get; set; }

        public bool? Enabled { get; set; }
    }
}
