/*
 * Extends SellPromoChild with Buy and Take counts and an OnlyOne flag.
 */
namespace Common.Model
{
    public class SellPromoTakeBuyModel : SellPromoChild
    {
        public int Buy { get; set; }

        public int Take { get; set; }

        public bool OnlyOne { get; set; }
    }
}
