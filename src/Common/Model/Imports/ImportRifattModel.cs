/*
 * Import record for a Rifatt row, pairing the item's own reference with RifattReference,
 * RifattSuppCode and RifattSuppName, alongside descriptions, categories, brand, unit, pricing and
 * VAT. Only SupplierId and UM are value types; every other member can be null.
 */
using Common.Enum;

namespace Common.Model.Imports
{
    public class ImportRifattModel : ImportModel
    {
        public string Brand { get; set; }

        public string Category { get; set; }

        public decimal? CxS { get; set; }

        public string Description { get; set; }

        public string DescriptionShort { get; set; }

        public double? ListCost { get; set; }

        public string MainCategory { get; set; }

        public double? Price { get; set; }

        public decimal? PxC { get; set; }

        public string Reference { get; set; }

        public string RifattReference { get; set; }

        public string RifattSuppCode { get; set; }

        public string RifattSuppName { get; set; }

        public long SupplierId { get; set; }

        public decimal? SxP { get; set; }

        public UMs UM { get; set; }

        public double? VatValue { get; set; }
    }
}
