/*
 * Register search criteria. The enum, the bool and the warehouse ID are nullable, so each can be
 * left unset.
 */
using Common.Enum;

namespace Common.Model.Filter
{
    public class CashBarrierFilter : GenericFilter
    {
        public string CashName { get; set; }

        public CashType? CashType { get; set; }

        public bool? Enabled { get; set; }

        public long? WarehouseID { get; set; }
    }
}
