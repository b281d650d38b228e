/*
 * Extends PriceTableModel with the item's ItemCode string beside the inherited ItemID.
 */
namespace Common.Model
{
    public class PriceImportModel : PriceTableModel
    {
        public string ItemCode { get; set; }
    }
}
