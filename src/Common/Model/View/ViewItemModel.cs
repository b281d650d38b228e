/*
 * Flattens one item for display: identity and codes; brand, category, department and menu
 * category; costs, price and promo price; quantity, VAT, unit, sell type, state and variants. It
 * has no behaviour.
 */
using Common.Enum;

namespace Common.Model.View
{
    public class ViewItemModel
    {
        /// <summary>
        /// Money and quantity values are decimal here, unlike the double fields in most other
        /// models, so mixing the two needs a cast.
        /// </summary>
        public decimal AvgCost { get; set; }

        public string Brand { get; set; }

        public string Category { get; set; }

        public long CategoryID { get; set; }

        public decimal CediCost { get; set; }

        /// <summary>
        /// CxS, PxC, SxP, MRP and Price are nullable decimals, so null marks a value not given,
        /// while the other costs default to 0.
        /// </summary>
        public decimal? CxS { get; set; }

        public string Department { get; set; }

        public long DepartmentId { get; set; }

        public string Description { get; set; }

        public long ID { get; set; }

        public string ItemCode { get; set; }

        public ItemsType ItemType { get; set; }

        public decimal LastCost { get; set; }

        public decimal ListCost { get; set; }

        public string MenuCategory { get; set; }

        public long MenuCategoryID { get; set; }

        public decimal? MRP { get; set; }

        public decimal? Price { get; set; }

        public long PriceGroupId { get; set; }

        public decimal PricePromo { get; set; }

        public long PriceTableId { get; set; }

        public bool PromoSell { get; set; }

        public decimal? PxC { get; set; }

        public decimal Quantity { get; set; }

        /// <summary>
        /// SellType is written with its full StandardHelper.Enum name because only Common.Enum is
        /// imported in this file.
        /// </summary>
        public StandardHelper.Enum.SellType SellType { get; set; }

        public ItemsState State { get; set; }

        public decimal? SxP { get; set; }

        public UMs UM { get; set; }

        public long? Variant1 { get; set; }

        public long? Variant2 { get; set; }

        public string VatCode { get; set; }

        public long VatId { get; set; }

        public decimal VatValue { get; set; }

        public long WarehouseId { get; set; }
    }
}
