/*
 * Carries the search values for looking up item references: barcode, CodInt, description,
 * reference text, and a supplier id and a warehouse id.
 */
namespace Common.Model.View
{
    public class GetViewItemReferenceRequest
    {
        public string Barcode { get; set; }

        public string CodInt { get; set; }

        public string Description { get; set; }

        public string Reference { get; set; }

        public long SupplierId { get; set; }

        public long WarehouseID { get; set; }
    }
}
