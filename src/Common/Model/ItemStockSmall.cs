/*
 * Holds an item's id, code, description, nullable double quantity and non-nullable double VatVal.
 */
namespace Common.Model
{
    public class ItemStockSmall
    {
        public string Description { get; set; }

        public long Id { get; set; }

        public string ItemCode { get; set; }

        public double? Quantity { get; set; }

        public double VatVal { get; set; }
    }
}
