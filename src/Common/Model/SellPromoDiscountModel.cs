/*
 * Adds a price discount, an optional maximum quantity, CediCost and a reference with its supplier
 * to the base data of SellPromoChild.
 */
namespace Common.Model
{
    public class SellPromoDiscountModel : SellPromoChild
    {
        public double PriceDiscount { get; set; }

        public double? MaxQuantity { get; set; }

        public double? CediCost { get; set; }

        public long? ReferenceId { get; set; }

        public string Reference { get; set; }

        public string Supplier { get; set; }
    }
}
