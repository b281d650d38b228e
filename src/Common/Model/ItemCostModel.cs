/*
 * Holds three double cost figures for one item, with the item's code, description and id and a
 * nested WarehouseModel instead of a warehouse id.
 */
namespace Common.Model
{
    public class ItemCostModel
    {
        public double AvgCost { get; set; }

        public long ID { get; set; }

        public string ItemCode { get; set; }

        public string ItemDescription { get; set; }

        public long ItemId { get; set; }

        public double LastCost { get; set; }

        public double ListCost { get; set; }

        public WarehouseModel Warehouse { get; set; }
    }
}
