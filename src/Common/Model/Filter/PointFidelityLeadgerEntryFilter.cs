/*
 * Fidelity point ledger criteria: customer, document and warehouse identifiers, a processed state,
 * a FromDatetime/ToDatetime range and an optional point entry type.
 */
using System;
using Common.Enum;

namespace Common.Model.Filter
{
    public class PointFidelityLeadgerEntryFilter : GenericFilter
    {
        public long? CustomerId { get; set; }

        public string DocumentCode { get; set; }

        public long? DocumentId { get; set; }

        public bool? Processed { get; set; }

        public long? WarehouseId { get; set; }

        public DateTime? FromDatetime { get; set; }

        public DateTime? ToDatetime { get; set; }

        public PointEntryType? PointEntryType { get; set; }
    }
}
