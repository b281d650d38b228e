namespace DbManager.DbOperatons
{
    /// <summary>
    /// One row of DatabaseEntities.GenerateItemsForDevice: a barcode of an item with its price and stock.
    /// </summary>
    public class GenerateItemsForDevice_Result
    {
        public string ItemCode { get; set; }
        public string ShortDescription { get; set; }
        public int UM { get; set; }
        public string Barcode { get; set; }
        public decimal? Price { get; set; }
        public decimal? Quantity { get; set; }
    }
}
