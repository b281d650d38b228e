/*
 * Criteria for selecting import records: item and document identifiers, date bounds on the
 * document and on the import itself, an item type, and promo code and type.
 */
using System;
using Common.Enum;

namespace Common.Model.Filter
{
    public class ImportModelFilter : GenericFilter
    {
        public string Barcode { get; set; }

        public string BarrierCode { get; set; }

        public DateTime? DateDoc { get; set; }

        public DateTime? DateEnd { get; set; }

        public DateTime? DateStart { get; set; }

        public int?[] Departments { get; set; }

        public string Description { get; set; }

        public string DocumentCode { get; set; }

        public DateTime? FromImport { get; set; }

        public ImportItemType? ImportItemType { get; set; }

        /// <summary>
        /// An array, so several import states can be given at once; it is null until assigned.
        /// </summary>
        public ImportState[] ImportState { get; set; }

        public ImportType ImportType { get; set; }

        public string ItemCode { get; set; }

        public string PromoCode { get; set; }

        public PromoType? PromoType { get; set; }

        public DateTime? ToImport { get; set; }
    }
}
