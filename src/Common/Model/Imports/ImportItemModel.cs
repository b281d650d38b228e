/*
 * Import record for an item row, adding descriptive text, category names, unit, plu, pricing and
 * cost values, and physical dimensions to the shared import fields. Most values are nullable so
 * that a row can omit them. Price, SupplierId and UM are value types and always hold something:
 * zero, or the enum's zero member, when missing.
 */
using Common.Enum;

namespace Common.Model.Imports
{
    public class ImportItemModel : ImportModel
    {
        public int? Balance { get; set; }

        public string Brand { get; set; }

        public string CaliberItem { get; set; }

        public string CashCategory { get; set; }

        public int? CashCategoryOrder { get; set; }

        public string Category { get; set; }

        public string CategoryItem { get; set; }

        /// <summary>
        /// CxS, PxC and SxP are nullable decimals, unlike the double-typed costs and dimensions, so
        /// any of them can be left empty.
        /// </summary>
        public decimal? CxS { get; set; }

        public int? Department { get; set; }

        public string Description { get; set; }

        public string DescriptionShort { get; set; }

        public double? Height { get; set; }

        /// <summary>
        /// Three separate ingredient text slots, each of which can be null independently.
        /// </summary>
        public string Ingredients1 { get; set; }

        public string Ingredients2 { get; set; }

        public string Ingredients3 { get; set; }

        public StandardHelper.Enum.SellType? ItemSellType { get; set; }

        public ItemsState? ItemState { get; set; }

        public ItemsType? ItemType { get; set; }

        public double? LastCost { get; set; }

        public double? Length { get; set; }

        public double? ListCost { get; set; }

        public string MainCategory { get; set; }

        public double? OldPrice { get; set; }

        public string OriginItem { get; set; }

        public int? Plu { get; set; }

        public PluType? PluType { get; set; }

        public double Price { get; set; }

        public decimal? PxC { get; set; }

        public string Reference { get; set; }

        public long SupplierId { get; set; }

        public decimal? SxP { get; set; }

        public double? Thickness { get; set; }

        public UMs UM { get; set; }

        public bool? VariablePricePlu { get; set; }

        public double? VatValue { get; set; }

        public double? Volume { get; set; }

        public double? Weight { get; set; }
    }
}
