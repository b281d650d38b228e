/*
 * Pairs a format id with the price of an item in that format.
 */
namespace Common.Model
{
    public class RestaurantItemFormatPriceModel
    {
        public long FormatId { get; set; }

        public double Price { get; set; }
    }
}
