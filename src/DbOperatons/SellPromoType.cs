namespace DbManager.DbOperatons
{
    /// <summary>
    /// SellPromo.SellPromoType values as plain ints, for the files that compare the column without a cast
    /// or that do not import Common.Enum. The values are those of Common.Enum.SellPromoType; Quantita is
    /// the quantity price discount, stored as Discount.
    /// </summary>
    public static class SellPromoType
    {
        public const int Discount = (int)global::Common.Enum.SellPromoType.Discount;
        public const int Quantita = Discount;
        public const int ValueDiscount = (int)global::Common.Enum.SellPromoType.ValueDiscount;
        public const int Promotions = (int)global::Common.Enum.SellPromoType.Promotions;
    }
}
