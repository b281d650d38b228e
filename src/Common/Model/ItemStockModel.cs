/*
 * Holds the stock quantity of one item in one warehouse, optionally per Variant1/Variant2, with
 * codes and names beside the ids, which ItemStocksModel leaves out.
 */
namespace Common.Model
{
    public class ItemStockModel
    {
        public long ID { get; set; }

        public string ItemCode { get; set; }

        public string ItemDescription { get; set; }

        public long ItemId { get; set; }

        public double Quantity { get; set; }

        public long? Variant1 { get; set; }

        public string Variant1Code { get; set; }

        public long? Variant2 { get; set; }

        public string Variant2Code { get; set; }

        public long WarehouseId { get; set; }

        public string WarehouseName { get; set; }
    }
}
