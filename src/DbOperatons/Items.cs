/*
 * Items is an Entity Framework entity mapped to the Items table: scalar properties map to its
 * columns, and virtual navigation properties link each item to its VAT rate, categories,
 * department, variants and many child tables. Foreign key and inverse property attributes name the
 * column or back-reference for each relation, since several relations point to the same type. The
 * constructor creates every collection empty, so a new item can have children added before it is
 * saved or loaded.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("Items")]
    public partial class Items
    {
        /// <summary>
        /// Each collection starts as an empty HashSet so callers can Add to a new, unsaved item
        /// without null checks; Entity Framework fills these sets when it loads related rows.
        /// </summary>
        public Items()
        {
            Barcodes = new HashSet<Barcodes>();
            PriceTable = new HashSet<PriceTable>();
            PLUTable = new HashSet<PLUTable>();
            SuppliersReference = new HashSet<SuppliersReference>();
            BillOfMaterials = new HashSet<BillOfMaterials>();
            BillOfMaterials1 = new HashSet<BillOfMaterials>();
            ItemsCost = new HashSet<ItemsCost>();
            ItemStocks = new HashSet<ItemStocks>();
            ItemValueStocks = new HashSet<ItemValueStocks>();
            ItemLotsAndExpirations = new HashSet<ItemLotsAndExpirations>();
            ItemPriceHistory = new HashSet<ItemPriceHistory>();
            ItemsServerMap = new HashSet<ItemsServerMap>();
            RestaurantItemIngredients = new HashSet<RestaurantItemIngredients>();
            SellPromoDiscount = new HashSet<SellPromoDiscount>();
            SellPromoExtraPoint = new HashSet<SellPromoExtraPoint>();
            SellPromoLastCall = new HashSet<SellPromoLastCall>();
            SellPromoTakeBuy = new HashSet<SellPromoTakeBuy>();
            SellPromoTrigger = new HashSet<SellPromoTrigger>();
            TrCodes = new HashSet<TrCode>();
        }

        /// <summary>
        /// The database assigns the identity value on insert, so a new item's ID stays 0 until the
        /// context saves it.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public bool? AllowHalf { get; set; }
        public int? BalanceList { get; set; }
        public bool BlockedUpdate { get; set; }
        public string Brand { get; set; }
        public string CaliberItem { get; set; }
        public long? CashCategory { get; set; }
        public int? CashCategoryOrder { get; set; }
        public long? Category { get; set; }
        public string CategoryItem { get; set; }
        public int? CostEnhancement { get; set; }
        public decimal? CostEnhancementParam { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public decimal? CxS { get; set; }
        public long? Department { get; set; }
        public string Description { get; set; }
        public int? ExpirationDays { get; set; }
        public long? FormatGroupId { get; set; }
        public double Height { get; set; }
        public string ImagePath { get; set; }
        public string Ingredients1 { get; set; }
        public string Ingredients2 { get; set; }
        public string Ingredients3 { get; set; }
        public string Ingredients4 { get; set; }
        public string Ingredients5 { get; set; }
        public string Ingredients6 { get; set; }
        public string Ingredients7 { get; set; }
        public string Ingredients8 { get; set; }
        public string Ingredients9 { get; set; }
        public string Ingredients10 { get; set; }
        public string ItemCode { get; set; }
        /// <summary>
        /// Entity Framework stores this enum property as its underlying integer value.
        /// </summary>
        public Common.Enum.ItemsQuantityType ItemsQuantityType { get; set; }
        public double Length { get; set; }
        public long? MainItem { get; set; }
        public long? MenuCategory { get; set; }
        public decimal? MRP { get; set; }
        public long NumerationID { get; set; }
        public string OriginItem { get; set; }
        public bool? PriceVariation { get; set; }
        public bool Promo { get; set; }
        public bool? PromoVariation { get; set; }
        public decimal PxC { get; set; }
        public int? SelfOrderMaxPerCover { get; set; }
        public int SellType { get; set; }
        public long ServerID { get; set; }
        public int? Sex { get; set; }
        public string ShortDescription { get; set; }
        public decimal? SMax { get; set; }
        public decimal? SMin { get; set; }
        public int State { get; set; }
        public decimal? SxP { get; set; }
        public double Thickness { get; set; }
        public bool ToProcess { get; set; }
        public bool Trasmitted { get; set; }
        public int Type { get; set; }
        public int UM { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
        public long? Variant1 { get; set; }
        public long? Variant2 { get; set; }
        public long VAT { get; set; }
        public double Volume { get; set; }
        public double Weight { get; set; }

        /// <summary>
        /// VAT is a non-nullable long, so every item must reference a VAT row; because the foreign
        /// key column already uses the name VAT, the navigation is named VAT1.
        /// </summary>
        [ForeignKey("VAT")]
        public virtual VAT VAT1 { get; set; }
        /// <summary>
        /// Category and MenuCategory both point to ItemsCategories, so each navigation names its
        /// own foreign key column; without the attributes the two relations to the same type could
        /// not be told apart.
        /// </summary>
        [ForeignKey("Category")]
        public virtual ItemsCategories ItemsCategories { get; set; }
        [ForeignKey("MenuCategory")]
        public virtual ItemsCategories MenuItemsCategories { get; set; }
        [ForeignKey("Department")]
        public virtual Departments Departments { get; set; }
        /// <summary>
        /// Variant1 and Variant2 both reference ItemVariant; ItemVariant follows Variant1 and
        /// ItemVariant1 follows Variant2.
        /// </summary>
        [ForeignKey("Variant1")]
        public virtual ItemVariant ItemVariant { get; set; }
        [ForeignKey("Variant2")]
        public virtual ItemVariant ItemVariant1 { get; set; }
        /// <summary>
        /// InverseProperty pairs this collection with the Items navigation on Barcodes, so both
        /// ends describe one relation rather than two.
        /// </summary>
        [InverseProperty("Items")]
        public virtual ICollection<Barcodes> Barcodes { get; set; }
        [InverseProperty("Items")]
        public virtual ICollection<PriceTable> PriceTable { get; set; }
        [InverseProperty("Items")]
        public virtual ICollection<PLUTable> PLUTable { get; set; }
        [InverseProperty("Items")]
        public virtual ICollection<SuppliersReference> SuppliersReference { get; set; }
        /// <summary>
        /// BillOfMaterials has two navigations back to Items; this collection gathers rows whose
        /// Items navigation points here, while BillOfMaterials1 gathers those whose Items1 does.
        /// </summary>
        [InverseProperty("Items")]
        public virtual ICollection<BillOfMaterials> BillOfMaterials { get; set; }
        [InverseProperty("Items1")]
        public virtual ICollection<BillOfMaterials> BillOfMaterials1 { get; set; }
        [InverseProperty("Items")]
        public virtual ICollection<ItemsCost> ItemsCost { get; set; }
        [InverseProperty("Items")]
        public virtual ICollection<ItemStocks> ItemStocks { get; set; }
        [InverseProperty("Items")]
        public virtual ICollection<ItemValueStocks> ItemValueStocks { get; set; }
        [InverseProperty("Items")]
        public virtual ICollection<ItemLotsAndExpirations> ItemLotsAndExpirations { get; set; }
        [InverseProperty("Items")]
        public virtual ICollection<ItemPriceHistory> ItemPriceHistory { get; set; }
        [InverseProperty("Items")]
        public virtual ICollection<ItemsServerMap> ItemsServerMap { get; set; }
        /// <summary>
        /// These promotion and ingredient collections carry no InverseProperty, so Entity Framework
        /// pairs each with its back-reference by its own conventions.
        /// </summary>
        public virtual ICollection<RestaurantItemIngredients> RestaurantItemIngredients { get; set; }
        public virtual ICollection<SellPromoDiscount> SellPromoDiscount { get; set; }
        public virtual ICollection<SellPromoExtraPoint> SellPromoExtraPoint { get; set; }
        public virtual ICollection<SellPromoLastCall> SellPromoLastCall { get; set; }
        public virtual ICollection<SellPromoTakeBuy> SellPromoTakeBuy { get; set; }
        public virtual ICollection<SellPromoTrigger> SellPromoTrigger { get; set; }
        /// <summary>
        /// TrCodes pairs with the Items navigation on TrCode; its property name is plural although
        /// the element type is TrCode.
        /// </summary>
        [InverseProperty("Items")]
        public virtual ICollection<TrCode> TrCodes { get; set; }
    }
}
