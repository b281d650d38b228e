/*
 * Holds one entry for an item and warehouse like ItemLeadgerEntryModel, but adds a double Value
 * beside Quantity and drops lot, expiration and item description. Document, line, bill-of-material
 * and supplier ids are nullable, while the item and warehouse ids are required.
 */
using System;
using Common.Enum;

namespace Common.Model
{
    public class ItemValueLeadgerEntryModel
    {
        public long? BillOfMaterial { get; set; }

        public string DocumentCode { get; set; }

        public long? DocumentId { get; set; }

        public long? DocumentLineId { get; set; }

        public DocumentType DocumentType { get; set; }

        public DateTime EntryDate { get; set; }

        public EntryType EntryType { get; set; }

        public long ID { get; set; }

        public string ItemCode { get; set; }

        public long ItemId { get; set; }

        public bool Processed { get; set; }

        public double Quantity { get; set; }

        public string Supplier { get; set; }

        public long? SupplierId { get; set; }

        public double Value { get; set; }

        public string Warehouse { get; set; }

        public long WarehouseId { get; set; }
    }
}
