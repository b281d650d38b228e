/*
 * Holds one stock row by ids only, and it can be built from the database ItemStocks type through
 * an explicit cast.
 */
namespace Common.Model
{
    public class ItemStocksModel
    {
        public long ID { get; set; }

        public long ItemId { get; set; }

        public long WarehouseId { get; set; }

        public long? Variant1 { get; set; }

        public long? Variant2 { get; set; }

        public double Quantity { get; set; }

        /// <summary>Copies a stock row of the database into the model.</summary>
        public static explicit operator ItemStocksModel(DbManager.DbOperatons.ItemStocks stock)
        {
            // A null row gives a null model, so casting null yields null instead of throwing, and
            // otherwise the six members are taken over one to one into a new instance.
            if (stock == null)
                return null;
            return new ItemStocksModel
            {
                ID = stock.ID,
                ItemId = stock.ItemId,
                WarehouseId = stock.WarehouseId,
                Variant1 = stock.Variant1,
                Variant2 = stock.Variant2,
                Quantity = stock.Quantity
            };
        }
    }
}
