/*
 * Holds one flat result row of the supplier reference query, combining the reference with its
 * item's stock, price, department, VAT, supplier and promotion data. ID identifies the reference
 * row and ItemId its item, so an item referenced by two suppliers gives two rows with the same
 * ItemId and different SupplierID. Unlike GetItemCatalog_Result, UM is an int here and VatValue is
 * never null.
 */
namespace DbManager.DbOperatons
{
    /// <summary>
    /// One row of DatabaseEntities.GetItemsReference: a supplier reference with its item.
    /// </summary>
    public class GetItemsReference_Result
    {
        public long ID { get; set; }
        public long ItemId { get; set; }
        public string ItemCode { get; set; }
        public string Description { get; set; }
        public int UM { get; set; }
        public int ItemType { get; set; }
        public int State { get; set; }
        public decimal? MRP { get; set; }
        public decimal? PxC { get; set; }
        public decimal? CxS { get; set; }
        public decimal? SxP { get; set; }
        public decimal? SMax { get; set; }
        public decimal? SMin { get; set; }
        public int SellType { get; set; }
        public decimal? Price { get; set; }
        public long PriceGroupID { get; set; }
        public long PriceTableID { get; set; }
        public string Department { get; set; }
        public long VatID { get; set; }
        public string VatCode { get; set; }
        public decimal VatValue { get; set; }
        public decimal Quantity { get; set; }
        public string Reference { get; set; }
        public long SupplierID { get; set; }
        public string Supplier { get; set; }
        public decimal AvgPrice { get; set; }
        public decimal LastPrice { get; set; }
        public decimal ListPrice { get; set; }
        /// <summary>
        /// InPromoBuy and InPromoSell are plain flags, while the matching promotion prices are
        /// nullable.
        /// </summary>
        public bool InPromoBuy { get; set; }
        public decimal? PricePromoBuy { get; set; }
        public bool InPromoSell { get; set; }
        public decimal? SellPricePromo { get; set; }
        /// <summary>
        /// Variant1 and Variant2 are nullable, as they are on DocumentLines.
        /// </summary>
        public long? Variant1 { get; set; }
        public long? Variant2 { get; set; }
    }
}
