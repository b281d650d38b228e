/*
 * Holds an item's barcode, code, description, nullable decimal price and quantity, and a
 * non-nullable UM that reads as the enum's zero value when unset.
 */
using Common.Enum;

namespace Common.Model
{
    public class ItemForExportDeviceModel
    {
        public string Barcode { get; set; }

        public string Description { get; set; }

        public string ItemCode { get; set; }

        public decimal? Price { get; set; }

        public decimal? Quantity { get; set; }

        public UMs UM { get; set; }
    }
}
