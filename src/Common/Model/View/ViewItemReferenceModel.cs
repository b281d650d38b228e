/*
 * Carries one item reference row for display: codes and descriptions, supplier and department
 * names beside their ids, prices, promotion flags and VAT. The properties are plain and nothing
 * ties them together, so whoever fills an instance must keep each name consistent with its id.
 */
using Common.Enum;

namespace Common.Model.View
{
    public class ViewItemReferenceModel
    {
        public decimal AvgPrice { get; set; }

        public decimal CxS { get; set; }

        public string Department { get; set; }

        public string Description { get; set; }

        public long ID { get; set; }

        public bool InPromoBuy { get; set; }

        public bool InPromoSell { get; set; }

        public string ItemCode { get; set; }

        public long ItemId { get; set; }

        public ItemsType ItemType { get; set; }

        public decimal LastPrice { get; set; }

        public decimal ListPrice { get; set; }

        /// <summary>
        /// Nullable, unlike ListPrice, LastPrice and AvgPrice, so it can stay null where those
        /// default to zero; the same holds for Price, PricePromoBuy and PxC.
        /// </summary>
        public decimal? MRP { get; set; }

        public decimal? Price { get; set; }

        public long PriceGroupId { get; set; }

        public decimal? PricePromoBuy { get; set; }

        public long PriceTableId { get; set; }

        public decimal? PxC { get; set; }

        public decimal Quantity { get; set; }

        public string Reference { get; set; }

        public decimal SellPricePromo { get; set; }

        /// <summary>
        /// Its enum comes from StandardHelper.Enum, while ItemType, State and UM use Common.Enum.
        /// </summary>
        public StandardHelper.Enum.SellType SellType { get; set; }

        public decimal? SMax { get; set; }

        public decimal? SMin { get; set; }

        public ItemsState State { get; set; }

        public string Supplier { get; set; }

        public long SupplierId { get; set; }

        public decimal SxP { get; set; }

        public UMs UM { get; set; }

        public long? Variant1 { get; set; }

        public long? Variant2 { get; set; }

        public string VatCode { get; set; }

        public long VatId { get; set; }

        public decimal VatValue { get; set; }
    }
}
