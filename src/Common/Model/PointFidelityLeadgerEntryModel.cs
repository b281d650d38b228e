/*
 * Holds one entry with double Quantity and Value for an optional customer, document, line and
 * warehouse, typed by PointEntryType and DocumentType. WarehouseId is nullable here, unlike in
 * ItemLeadgerEntryModel.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class PointFidelityLeadgerEntryModel
    {
        public string Customer { get; set; }

        public long? CustomerId { get; set; }

        public string DocumentCode { get; set; }

        public long? DocumentId { get; set; }

        public long? DocumentLineId { get; set; }

        public DocumentType DocumentType { get; set; }

        public DateTime EntryDate { get; set; }

        public long ID { get; set; }

        public PointEntryType PointEntryType { get; set; }

        public bool Processed { get; set; }

        public double Quantity { get; set; }

        public double Value { get; set; }

        public string Warehouse { get; set; }

        public long? WarehouseId { get; set; }
    }
}
