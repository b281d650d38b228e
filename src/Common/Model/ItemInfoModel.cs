/*
 * Holds an item's id, code and description with two arrays, its price history and its prices, each
 * null until assigned.
 */
namespace Common.Model
{
    public class ItemInfoModel
    {
        public string Description { get; set; }

        public long ID { get; set; }

        public string ItemCode { get; set; }

        public PriceItemHistoryModel[] PriceItemHistoryModels { get; set; }

        public PriceTableModel[] Prices { get; set; }
    }
}
