/*
 * Pairs a barcode string with a decimal Multiplier, which is 0 until set.
 */
namespace Common.Model
{
    public class ItemCatalogBarcodeModel
    {
        public string Barcode { get; set; }

        public decimal Multiplier { get; set; }
    }
}
