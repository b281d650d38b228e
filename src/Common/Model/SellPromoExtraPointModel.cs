/*
 * Extends SellPromoChild with a number of extra points held as a double.
 */
namespace Common.Model
{
    public class SellPromoExtraPointModel : SellPromoChild
    {
        public double ExtraPoint { get; set; }
    }
}
