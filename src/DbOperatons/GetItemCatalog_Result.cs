/*
 * Holds one flat result row of the item catalog query, combining item, VAT, department, category,
 * price, stock, last purchase and warehouse data. Since each row carries only a single barcode, an
 * item with several barcodes appears in several rows sharing the same ID. Most amounts are
 * nullable decimals, while Price and LastBuyQuantity always hold a value.
 */
namespace DbManager.DbOperatons
{
    /// <summary>
    /// One row of DatabaseEntities.GetItemCatalog: an item of the page with one of its barcodes.
    /// </summary>
    public class GetItemCatalog_Result
    {
        public long ID { get; set; }
        public string ItemCode { get; set; }
        public string Description { get; set; }
        public decimal? PxC { get; set; }
        public string UM { get; set; }
        public string VatCode { get; set; }
        public decimal? VatValue { get; set; }
        public string Department { get; set; }
        public string CategoryItem { get; set; }
        public decimal Price { get; set; }
        public string PriceGroup { get; set; }
        public decimal? PricePromo { get; set; }
        public decimal? Stock { get; set; }
        public long? LastBuyDate { get; set; }
        public decimal LastBuyQuantity { get; set; }
        public string WarehouseName { get; set; }
        public string Barcode { get; set; }
        public decimal? Multiplier { get; set; }
        public int? TotalItems { get; set; }
    }
}
