/*
 * Holds a flat view of one item in which category, department, price group, VAT and warehouse are
 * plain strings or values rather than ids or nested models, with barcodes as
 * ItemCatalogBarcodeModel entries.
 */
using System;

namespace Common.Model
{
    public class ItemCatalogModel
    {
        public ItemCatalogBarcodeModel[] Barcodes { get; set; }

        public string CategoryItem { get; set; }

        public string Department { get; set; }

        public string Description { get; set; }

        public long ID { get; set; }

        public string ItemCode { get; set; }

        /// <summary>
        /// Nullable, unlike ItemModel.LastBuyDate, and LastBuyQuantity below is decimal where
        /// ItemModel's is double, so copying between them needs an explicit cast.
        /// </summary>
        public DateTime? LastBuyDate { get; set; }

        public decimal LastBuyQuantity { get; set; }

        public decimal Price { get; set; }

        public string PriceGroup { get; set; }

        public decimal? PricePromo { get; set; }

        public decimal? PxC { get; set; }

        public decimal? Stock { get; set; }

        public string UM { get; set; }

        public string VatCode { get; set; }

        public decimal? VatValue { get; set; }

        public string WarehouseName { get; set; }
    }
}
