/*
 * A flat result shape that gathers item, price, VAT, department, category, stock, cost and variant
 * values into one object per row. It carries no key or navigation attributes, so every value
 * arrives already resolved as a plain column instead of through related entities.
 */
namespace DbManager.DbOperatons
{
    /// <summary>
    /// One row of DatabaseEntities.GetItems: an item with the price, stock and costs of the requested
    /// price group and warehouse.
    /// </summary>
    public class GetItems_Result
    {
        public long ID { get; set; }
        public string ItemCode { get; set; }
        public string Description { get; set; }
        public string Brand { get; set; }
        public int UM { get; set; }
        public int Type { get; set; }
        public int State { get; set; }
        public bool Promo { get; set; }
        public decimal? MRP { get; set; }
        public decimal? PxC { get; set; }
        public decimal? SxP { get; set; }
        public decimal? CxS { get; set; }
        public int SellType { get; set; }
        /// <summary>
        /// Price and PriceDiscount are nullable decimals, so a row can have no price, and callers
        /// must handle null before doing arithmetic on them.
        /// </summary>
        public decimal? Price { get; set; }
        public long PriceGroupID { get; set; }
        public long PriceTableId { get; set; }
        public long DepartmentID { get; set; }
        public string Department { get; set; }
        public long VatId { get; set; }
        public string VatCode { get; set; }
        public decimal VatValue { get; set; }
        public decimal Quantity { get; set; }
        public long WarehouseId { get; set; }
        /// <summary>
        /// The cost columns are double while prices and VatValue are decimal, so combining them,
        /// for example Price minus AvgCost for a margin, needs an explicit cast.
        /// </summary>
        public double AvgCost { get; set; }
        public double LastCost { get; set; }
        public double ListCost { get; set; }
        public decimal? PriceDiscount { get; set; }
        public long CategoryID { get; set; }
        public string Category { get; set; }
        public long MenuCategoryID { get; set; }
        public string MenuCategory { get; set; }
        public double CediCost { get; set; }
        /// <summary>
        /// Both variant ids are nullable, matching the optional Variant1 and Variant2 columns of
        /// ItemStocks.
        /// </summary>
        public long? Variant1 { get; set; }
        public long? Variant2 { get; set; }
    }
}
