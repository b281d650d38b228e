/*
 * Item search criteria together with a set of plain bool With flags. Nullable members can be left
 * unset, and every bool flag defaults to false. Because the class has only one constructor, each
 * caller must choose the OR-logic, all and default-only settings up front. The first two of these
 * are stored in inherited base members.
 */
using Common.Enum;

namespace Common.Model.Filter
{
    public class ItemsFilter : GenericFilter
    {
        public long? Balance { get; set; }

        public string Barcode { get; set; }

        public string Brand { get; set; }

        public long? CashCategoryId { get; set; }

        public long? CategoryId { get; set; }

        public string Description { get; set; }

        public int? Family { get; set; }

        public Genders? Gender { get; set; }

        public string ItemCode { get; set; }

        public ItemsState? ItemsState { get; set; }

        public ItemsType? ItemsType { get; set; }

        public long? MainCategoryId { get; set; }

        public long? MenuCategoryId { get; set; }

        public bool? OnlyActivePromo { get; set; }

        /// <summary>
        /// Also set by the constructor's onlyDefault argument, but it can be reassigned afterwards
        /// through the public setter.
        /// </summary>
        public bool OnlyDefault { get; set; }

        public int? Plu { get; set; }

        public long? PriceGroupID { get; set; }

        public bool? PriceVariation { get; set; }

        /// <summary>
        /// An array of promo types rather than a single nullable value; it is null until assigned.
        /// </summary>
        public PromoType[] PromoTypes { get; set; }

        public bool? PromoVariation { get; set; }

        public string Reference { get; set; }

        public StandardHelper.Enum.SellType? SellType { get; set; }

        public long? SuppID { get; set; }

        public bool? Trasmitted { get; set; }

        public UMs? UM { get; set; }

        public long? VatId { get; set; }

        public bool WithBarcode { get; set; }

        public bool WithBillOfMaterials { get; set; }

        public bool WithImage { get; set; }

        public bool WithItemCost { get; set; }

        public bool WithItemStock { get; set; }

        public bool WithItemValueStock { get; set; }

        public bool WithLastBuy { get; set; }

        public bool WithLotAndExp { get; set; }

        public bool WithPlu { get; set; }

        public bool WithPricingInfo { get; set; }

        public bool WithRestaurantIngredients { get; set; }

        public bool WithSellPromo { get; set; }

        public bool WithSellPromoSpecial { get; set; }

        public bool WithSuppRef { get; set; }

        public bool WithSuppRefPromo { get; set; }

        /// <summary>
        /// Because this is the only constructor, the class has no parameterless one, so derived
        /// classes such as ItemsReferenceFilter must call it explicitly with all three arguments.
        /// </summary>
        public ItemsFilter(bool isOrLogic, bool all, bool onlyDefault)
        {
            IsOrLogic = isOrLogic;
            All = all;
            OnlyDefault = onlyDefault;
        }
    }
}
