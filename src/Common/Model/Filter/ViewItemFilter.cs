/*
 * Item view search criteria given as raw IDs, text and values. Most members are nullable and can
 * stay unset. SupplierId and VatId are plain longs that default to zero, and WithMenuCategory and
 * WithStock default to false.
 */
using Common.Enum;

namespace Common.Model.Filter
{
    public class ViewItemFilter : GenericFilter
    {
        public long? Balance { get; set; }

        public string Barcode { get; set; }

        public string Brand { get; set; }

        public long? CashCategory { get; set; }

        public long? Category { get; set; }

        public long? Department { get; set; }

        public string Description { get; set; }

        public int? Family { get; set; }

        public bool? InPromo { get; set; }

        public string ItemCode { get; set; }

        public ItemsType? ItemType { get; set; }

        public long? MenuCategory { get; set; }

        public long? MenuSubCategory { get; set; }

        public decimal? MRP { get; set; }

        /// <summary>
        /// Plu is a string here, whereas ItemsFilter holds it as a nullable int.
        /// </summary>
        public string Plu { get; set; }

        public long? PriceGroupId { get; set; }

        /// <summary>
        /// PriceVariation and PromoVariation are nullable ints here, whereas ItemsFilter uses
        /// nullable bools for them.
        /// </summary>
        public int? PriceVariation { get; set; }

        public int? PromoVariation { get; set; }

        public StandardHelper.Enum.SellType? SellType { get; set; }

        public ItemsState? State { get; set; }

        public long? SubCategory { get; set; }

        public long SupplierId { get; set; }

        public string SuppRef { get; set; }

        public bool? Trasmitted { get; set; }

        public UMs? UM { get; set; }

        public long VatId { get; set; }

        public long? WarehouseId { get; set; }

        public bool WithMenuCategory { get; set; }

        public bool WithStock { get; set; }
    }
}
