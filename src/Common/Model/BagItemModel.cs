namespace Common.Model
{
    /// <summary>
    /// One item held in a bag (BagModel.BagItem).
    /// </summary>
    public class BagItemModel
    {
        public long BagID { get; set; }

        public long ItemID { get; set; }

        public decimal Qty { get; set; }

        public decimal SalePrice { get; set; }

        public string UM { get; set; }

        public string Descr { get; set; }
    }
}
