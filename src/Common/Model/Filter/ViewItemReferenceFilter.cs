/*
 * Item reference view criteria; the only constructor requires a supplier ID and takes an optional
 * warehouse ID, leaving the text fields null and OnlyOne false.
 */
namespace Common.Model.Filter
{
    public class ViewItemReferenceFilter : GenericFilter
    {
        public string Barcode { get; set; }

        public string Description { get; set; }

        public string ItemCode { get; set; }

        public bool OnlyOne { get; set; }

        public string Plu { get; set; }

        public string Reference { get; set; }

        /// <summary>
        /// Non-nullable, so a supplier value is always present.
        /// </summary>
        public long SupplierId { get; set; }

        public long? WarehouseID { get; set; }

        public ViewItemReferenceFilter(long supplierId, long? warehouseId)
        {
            SupplierId = supplierId;
            WarehouseID = warehouseId;
        }
    }
}
