/*
 * Import record for a barcode row, adding barcode, type, description, multiplier, supplier
 * reference, supplier ID and unit to the shared import fields.
 */
using Common.Enum;

namespace Common.Model.Imports
{
    public class ImportBarcodeModel : ImportModel
    {
        public string Barcode { get; set; }

        public BarcodeType BarcodeType { get; set; }

        public string Description { get; set; }

        public double? Multiplier { get; set; }

        public string Reference { get; set; }

        public long SupplierId { get; set; }

        public UMs UM { get; set; }
    }
}
