/*
 * Extends SellPromoChild with a price discount, a piece count and a code.
 */
namespace Common.Model
{
    public class SellPromoLastCallModel : SellPromoChild
    {
        public double PriceDiscount { get; set; }

        public int Pieces { get; set; }

        public string Code { get; set; }
    }
}
