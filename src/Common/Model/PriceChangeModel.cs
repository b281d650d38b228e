/*
 * Names an item and price group by code strings, not ids, with a double Price and UpdateBy.
 */
namespace Common.Model
{
    public class PriceChangeModel
    {
        public string ItemCode { get; set; }

        public string PriceGroup { get; set; }

        public string UpdateBy { get; set; }

        public double Price { get; set; }
    }
}
