namespace ZalriVo.Struct
{
    public static class SellPromo
    {
        /// <summary>
        /// Kind of promotion as stored in SellPromo.SellPromoType: Articolo is a discount on an item.
        /// </summary>
        public enum SellPromoType
        {
            Articolo = 0
        }
    }
}
