/*
 * Item value ledger entry criteria, the same as the item ledger filter minus the lot: item,
 * document, supplier and warehouse identifiers, an entry type, a processed state and a date range.
 */
using System;
using Common.Enum;

namespace Common.Model.Filter
{
    public class ItemValueLeadgerEntryFilter : GenericFilter
    {
        public string Barcode { get; set; }

        public string DocumentCode { get; set; }

        public long? DocumentId { get; set; }

        public EntryType? EntryType { get; set; }

        public DateTime? FromDatetime { get; set; }

        public string ItemCode { get; set; }

        public long? ItemId { get; set; }

        public bool? Processed { get; set; }

        public long? SupplierId { get; set; }

        public DateTime? ToDatetime { get; set; }

        public long? WarehouseId { get; set; }
    }
}
