/*
 * Holds the double quantity and double value of one item in one warehouse, with the code,
 * description and warehouse name beside the ids.
 */
namespace Common.Model
{
    public class ItemsValueStockModel
    {
        public long ID { get; set; }

        public string ItemCode { get; set; }

        public string ItemDescription { get; set; }

        public long ItemId { get; set; }

        public double Quantity { get; set; }

        public double Value { get; set; }

        public long WarehouseId { get; set; }

        public string WarehouseName { get; set; }
    }
}
