/*
 * Holds an order header with its lines, supplier, warehouse, send and receive dates and flags, and
 * double totals that are stored rather than computed from OrderLinesItem.
 */
using System;

namespace Common.Model
{
    public class OrderModel
    {
        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime? DateOrder { get; set; }

        public DateTime? DateRecived { get; set; }

        public DateTime? DateRecivedExp { get; set; }

        public DateTime? DateSent { get; set; }

        public long ID { get; set; }

        public bool InError { get; set; }

        public string OrderCode { get; set; }

        public OrderLineItemModel[] OrderLinesItem { get; set; }

        public bool Sent { get; set; }

        public SupplierModel Supplier { get; set; }

        public bool ToSend { get; set; }

        public int TotalItems { get; set; }

        public double TotalItemsWeight { get; set; }

        public double TotalNoVat { get; set; }

        public double TotalVat { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }

        public WarehouseModel Warehouse { get; set; }

        /// <summary>ID of the order's supplier (0 without one).</summary>
        public long _suppId
        {
            // Evaluated on every read and has no setter, so it follows any later change of
            // Supplier, and a supplier whose ID is 0 reads the same as no supplier.
            get { return Supplier == null ? 0 : Supplier.ID; }
        }
    }
}
