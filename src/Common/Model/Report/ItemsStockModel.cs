/*
 * Carries one item-per-warehouse row of a stock report. Stock, UnitCost and Value are independent
 * doubles, so no product of them is computed here.
 */
namespace Common.Model.Report
{
    public class ItemsStockModel
    {
        public string Description { get; set; }

        public string ItemCode { get; set; }

        public long ItemID { get; set; }

        public double Stock { get; set; }

        public double VatVal { get; set; }

        public string Warehouse { get; set; }

        public long WarehouseID { get; set; }

        public double Value { get; set; }

        public double UnitCost { get; set; }
    }
}
