/*
 * Adds a supplier name, item identity, a quantity, a unit of measure and an average price to
 * StatisticsModel for one supplier-and-item row.
 */
using Common.Enum;

namespace Common.Model.Statistics
{
    public class StatisticsSuppliersExtended : StatisticsModel
    {
        public string Supplier { get; set; }

        public long ItemID { get; set; }

        public string ItemCode { get; set; }

        public string Description { get; set; }

        public double Quantity { get; set; }

        public UMs UM { get; set; }

        public double AvgPrice { get; set; }
    }
}
