/*
 * Holds a subset of ItemModel's attributes under the same names, but every value-type property
 * here is nullable, while most of ItemModel's matching properties are not (BlockedUpdate,
 * CategoryId, VatId, ItemsState, ItemsType, SellType, UM, the dimensions). Copying into an
 * ItemModel therefore needs a HasValue check or GetValueOrDefault, and reading .Value of an unset
 * property throws InvalidOperationException.
 */
using Common.Enum;

namespace Common.Model
{
    public class ItemBulkUpdateModel
    {
        public bool? BlockedUpdate { get; set; }

        public string Brand { get; set; }

        public string CaliberItem { get; set; }

        public long? CashCategoryId { get; set; }

        public int? CashCategoryOrder { get; set; }

        public long? CategoryId { get; set; }

        public long? DepartmentId { get; set; }

        public int? ExpirationDays { get; set; }

        public Genders? Gender { get; set; }

        public double? Height { get; set; }

        public string Ingredients1 { get; set; }

        public string Ingredients2 { get; set; }

        public string Ingredients3 { get; set; }

        public ItemsState? ItemsState { get; set; }

        public ItemsType? ItemsType { get; set; }

        public double? Length { get; set; }

        public ItemModel MainItem { get; set; }

        public decimal? MRP { get; set; }

        public string OriginItem { get; set; }

        public decimal? PxC { get; set; }

        /// <summary>
        /// SellType comes from StandardHelper.Enum, not Common.Enum, so it is written fully
        /// qualified.
        /// </summary>
        public StandardHelper.Enum.SellType? SellType { get; set; }

        public decimal? SMax { get; set; }

        public decimal? SMin { get; set; }

        public double? Thickness { get; set; }

        public UMs? UM { get; set; }

        public long? VatId { get; set; }

        public double? Volume { get; set; }

        public double? Weight { get; set; }
    }
}
