/*
 * Holds the full record of one item: its identity and codes, category and department ids beside
 * their names, measurements and VAT, and arrays of barcodes, bills of material, costs, lots,
 * stocks, prices, promotions, PLUs, supplier references and server maps, each null until assigned.
 * MainItem is another ItemModel, so one item can refer to another. Numeric fields mix decimal
 * (PxC, CxS, SxP, MRP) and double (dimensions, VatValue, LastBuyQuantity), so moving values into
 * differently typed fields of other models needs explicit casts.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class ItemModel
    {
        /// <summary>
        /// _CanBeHalved, _FormatGroupId and _UsesFormats are separate properties from AllowHalf and
        /// FormatGroupId, and nothing here derives one from the other, so each must be set on its
        /// own.
        /// </summary>
        public bool _CanBeHalved { get; set; }

        public long? _FormatGroupId { get; set; }

        public bool _UsesFormats { get; set; }

        public bool? AllowHalf { get; set; }

        public int BalanceList { get; set; }

        public BarcodeModel[] Barcodes { get; set; }

        public BillOfMaterialModel[] BillOfMaterials { get; set; }

        public bool BlockedUpdate { get; set; }

        public string Brand { get; set; }

        /// <summary>
        /// BuyPromoModels uses the same SellPromoDiscountModel type as the SellPromoDiscountModel
        /// array further down.
        /// </summary>
        public SellPromoDiscountModel[] BuyPromoModels { get; set; }

        public string CaliberItem { get; set; }

        public long? CashCategoryId { get; set; }

        public int? CashCategoryOrder { get; set; }

        public string CategoryAlias { get; set; }

        /// <summary>
        /// CategoryId is non-nullable while CashCategoryId, DepartmentId and MenuCategoryId are
        /// nullable, so an item always carries some category id, which is 0 when unset.
        /// </summary>
        public long CategoryId { get; set; }

        public string CategoryItem { get; set; }

        public string CategoryNames { get; set; }

        public CostEnhancement CostEnhancement { get; set; }

        public decimal? CostEnhancementParam { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public decimal CxS { get; set; }

        public string Department { get; set; }

        public long? DepartmentId { get; set; }

        public string Description { get; set; }

        public int? ExpirationDays { get; set; }

        public long? FormatGroupId { get; set; }

        public RestaurantItemFormatPriceModel[] FormatPrices { get; set; }

        public Genders? Gender { get; set; }

        public double Height { get; set; }

        public long ID { get; set; }

        public byte[] Image { get; set; }

        public string Ingredients1 { get; set; }

        public string Ingredients10 { get; set; }

        public string Ingredients2 { get; set; }

        public string Ingredients3 { get; set; }

        public string Ingredients4 { get; set; }

        public string Ingredients5 { get; set; }

        public string Ingredients6 { get; set; }

        public string Ingredients7 { get; set; }

        public string Ingredients8 { get; set; }

        public string Ingredients9 { get; set; }

        public string ItemCode { get; set; }

        public ItemCostModel[] ItemCost { get; set; }

        public ItemLotsAndExpirationModel[] ItemLotsAndExpiration { get; set; }

        public ItemsState ItemsState { get; set; }

        public ItemStockModel[] ItemStocks { get; set; }

        public ItemsType ItemsType { get; set; }

        public ItemsValueStockModel[] ItemValueStocks { get; set; }

        /// <summary>
        /// Non-nullable, so it defaults to DateTime.MinValue, unlike the nullable LastBuyDate of
        /// ItemCatalogModel.
        /// </summary>
        public DateTime LastBuyDate { get; set; }

        public double LastBuyQuantity { get; set; }

        public double Length { get; set; }

        public ItemModel MainItem { get; set; }

        public long? MenuCategoryId { get; set; }

        public string MenuCategoryNames { get; set; }

        public decimal? MRP { get; set; }

        public long NumerationID { get; set; }

        public string OriginItem { get; set; }

        public PluModel[] PluModels { get; set; }

        public PriceTableModel[] PriceTable { get; set; }

        public bool PriceVariation { get; set; }

        public bool Promo { get; set; }

        public bool PromoVariation { get; set; }

        public decimal PxC { get; set; }

        public RestaurantItemIngredientModel[] RestaurantIngredients { get; set; }

        public int? SelfOrderMaxPerCover { get; set; }

        public SellPromoDiscountModel[] SellPromoDiscountModel { get; set; }

        public SellPromoExtraPointModel[] SellPromoExtraPointModel { get; set; }

        public SellPromoLastCallModel[] SellPromoLastCallModel { get; set; }

        public SellPromoTakeBuyModel[] SellPromoTakeBuyModel { get; set; }

        public SellPromoTriggerModel[] SellPromoTriggerModel { get; set; }

        /// <summary>
        /// Fully qualified because it comes from StandardHelper.Enum, while the other enums here
        /// come from Common.Enum.
        /// </summary>
        public StandardHelper.Enum.SellType SellType { get; set; }

        /// <summary>
        /// ServerID sits beside ServerMaps, as in ItemsCategoryModel, PriceGroupsModel and the
        /// payment models.
        /// </summary>
        public long ServerID { get; set; }

        public ServerMapModel[] ServerMaps { get; set; }

        public string ShortDescription { get; set; }

        public decimal? SMax { get; set; }

        public decimal? SMin { get; set; }

        public SupplierReferenceModel[] SupplierReferences { get; set; }

        public decimal SxP { get; set; }

        public double tempPriceForBag { get; set; }

        public double Thickness { get; set; }

        public bool ToProcess { get; set; }

        public bool Trasmitted { get; set; }

        public UMs UM { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }

        /// <summary>
        /// Variant1 and Variant2 are nullable ids, matching ItemStockModel, while
        /// ItemVariantStockModel uses non-nullable ones.
        /// </summary>
        public long? Variant1 { get; set; }

        public long? Variant2 { get; set; }

        public string VatCode { get; set; }

        /// <summary>
        /// VatId, VatCode and the double VatValue are kept side by side, and nothing here keeps
        /// them consistent.
        /// </summary>
        public long VatId { get; set; }

        public double VatValue { get; set; }

        public double Volume { get; set; }

        public double Weight { get; set; }
    }
}
