namespace Common.Model
{
    public class ItemStockSmall
    {
        public string Description { get; set; }

        public long Id { get; set; }

        public string ItemCode { get; set; }

        public decimal? Quantity { get; set; }

        public decimal VatVal { get; set; }
    }
}
