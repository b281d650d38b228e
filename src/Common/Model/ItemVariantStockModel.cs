/*
 * Holds an item's quantity in a warehouse for a pair of variants, with the ids, codes and
 * descriptions of both. Its variant ids are non-nullable long, unlike the nullable
 * Variant1/Variant2 of the stock models, so filling them from those needs a null check.
 */
namespace Common.Model
{
    public class ItemVariantStockModel
    {
        public string ItemDescription { get; set; }

        public long ItemID { get; set; }

        public long ItemVariant1ID { get; set; }

        public long ItemVariant2ID { get; set; }

        public long ItemVariantLine1ID { get; set; }

        public long ItemVariantLine2ID { get; set; }

        public double Quantity { get; set; }

        public string VariantCode1 { get; set; }

        public string VariantCode2 { get; set; }

        public string VariantDescription1 { get; set; }

        public string VariantDescription2 { get; set; }

        public string Warehouse { get; set; }

        public long WarehouseId { get; set; }
    }
}
