/*
 * Adds an item code and description, a quantity, a unit of measure and an average price to
 * StatisticsModel for one item row.
 */
using Common.Enum;

namespace Common.Model.Statistics
{
    public class StatisticsItems : StatisticsModel
    {
        public string ItemCode { get; set; }

        public string Description { get; set; }

        public double Quantity { get; set; }

        public UMs UM { get; set; }

        public double AvgPrice { get; set; }
    }
}
