/*
 * Holds one lot record of an item with a required received date, an optional expiration, decimal
 * Quantity and QuantityRemains, and nested supplier and warehouse models rather than their ids.
 */
using System;

namespace Common.Model
{
    public class ItemLotsAndExpirationModel
    {
        public bool Closed { get; set; }

        public DateTime DataRecived { get; set; }

        public long DocumentLineId { get; set; }

        public DateTime? Expiration { get; set; }

        public long ID { get; set; }

        public string ItemCode { get; set; }

        public string ItemDescription { get; set; }

        public long ItemId { get; set; }

        public string Lots { get; set; }

        public decimal Quantity { get; set; }

        public decimal QuantityRemains { get; set; }

        public SupplierModel Supplier { get; set; }

        public WarehouseModel Warehouse { get; set; }
    }
}
