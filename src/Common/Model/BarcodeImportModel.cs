/*
 * A barcode that also carries the _IsImport flag, as CustomerModel does.
 */
namespace Common.Model
{
    public class BarcodeImportModel : BarcodeModel
    {
        public bool _IsImport { get; set; }
    }
}
