/*
 * Restaurant table search by name, hall ID, enabled state and an optional table status.
 */
using Common.Enum;

namespace Common.Model.Filter
{
    public class RestaurantTablesFilter : GenericFilter
    {
        public string Table { get; set; }

        public long? HallId { get; set; }

        public bool? Enabled { get; set; }

        public RestaurantTableStatus? Status { get; set; }
    }
}
