/*
 * Criteria for item lots and expirations: item, supplier and warehouse identifiers, lot text,
 * closed and expired states, a lower expiration date and an ExpNext time span.
 */
using System;

namespace Common.Model.Filter
{
    public class ItemLotsAndExpirationsFilter : GenericFilter
    {
        public string Barcode { get; set; }

        public bool? Closed { get; set; }

        public bool? Expired { get; set; }

        public TimeSpan? ExpNext { get; set; }

        public DateTime? FromExp { get; set; }

        public string ItemCode { get; set; }

        public string ItemDescr { get; set; }

        public long? ItemId { get; set; }

        public string Lots { get; set; }

        public long? SupplierId { get; set; }

        public long? WarehouseId { get; set; }
    }
}
