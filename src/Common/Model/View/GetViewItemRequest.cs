/*
 * Carries the keys for fetching one item view: barcode, CodInt, item id and price group id.
 */
namespace Common.Model.View
{
    public class GetViewItemRequest
    {
        public string Barcode { get; set; }

        public string CodInt { get; set; }

        public long ItemId { get; set; }

        public long PriceGroupId { get; set; }
    }
}
