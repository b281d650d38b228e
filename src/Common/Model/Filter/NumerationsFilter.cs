/*
 * Numeration search by name, prefix and suffix text, a numeration type, and optional
 * cash-operation, closed and default states.
 */
using Common.Enum;

namespace Common.Model.Filter
{
    public class NumerationsFilter : GenericFilter
    {
        public bool? CashOperation { get; set; }

        public bool? Closed { get; set; }

        public string Name { get; set; }

        public NumerationType? NumerationType { get; set; }

        public string Prefix { get; set; }

        public bool? SetDefault { get; set; }

        public string Suffix { get; set; }
    }
}
