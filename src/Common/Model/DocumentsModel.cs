/*
 * Represents a document header: type, numbering, parties, warehouses, payment amounts and totals,
 * with its lines in DocLinesModel. Customer, Supplier and Warehouse are held as nested models.
 * _custId, _suppId and _warehouseId read their IDs, with 0 meaning none, and the last two can also
 * be set from a bare ID. Only DocLinesModel and MeatControls start as empty lists; every other
 * reference field is null until filled.
 */
using System;
using System.Collections.Generic;
using Common.Enum;

namespace Common.Model
{
    public class DocumentsModel
    {
        public bool? Associated { get; set; }

        public double AvgBag { get; set; }

        public double AvgTicket { get; set; }

        public long CashBarrierId { get; set; }

        public double? CashIn { get; set; }

        /// <summary>
        /// No initializer, unlike DocLinesModel, so it needs a null check before use.
        /// </summary>
        public List<CashOperationModel> CashOperationModels { get; set; }

        public double? CashOut { get; set; }

        public string ClientGuid { get; set; }

        public bool Closed { get; set; }

        public string CommercialDocNo { get; set; }

        public bool Confirmed { get; set; }

        public int? Covers { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDate { get; set; }

        public double? Credits { get; set; }

        public CustomerModel Customer { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// Starts empty rather than null, so lines can be added at once. Both constructors keep
        /// this initializer.
        /// </summary>
        public List<DocumentLinesModel> DocLinesModel { get; set; } = new List<DocumentLinesModel>();

        public string DocumentCode { get; set; }

        public string DocumentNumber { get; set; }

        public DocumentType DocumentType { get; set; }

        public long ID { get; set; }

        public string Info { get; set; }

        public List<MeatControlModel> MeatControls { get; set; } = new List<MeatControlModel>();

        public bool normalSell { get; set; }

        public long? NumerationID { get; set; }

        public long OtherLocationID { get; set; }

        public bool Paid { get; set; }

        public bool PartialInventory { get; set; }

        public double? PaymentCash { get; set; }

        public double? PaymentCoupon { get; set; }

        public double? PaymentFidelity { get; set; }

        public double? PaymentPos { get; set; }

        public double? PaymentTicket { get; set; }

        public string PaymentType { get; set; }

        public long? PaymentTypeId { get; set; }

        public bool poolSell { get; set; }

        public bool quickCash { get; set; }

        public int Quotation { get; set; }

        public TimeSpan RegistrationTime { get; set; }

        public double Revenue { get; set; }

        public bool Reverted { get; set; }

        public bool Sended { get; set; }

        public string Source { get; set; }

        public long Subject { get; set; }

        public SupplierModel Supplier { get; set; }

        public string TableCode { get; set; }

        public long? TableId { get; set; }

        public bool TicketForInvoice { get; set; }

        public double Total { get; set; }

        public double TotalCost { get; set; }

        public double TotalDiscount { get; set; }

        public double TotalDiscountHeader { get; set; }

        public double TotalDiscountRow { get; set; }

        public double TotalItems { get; set; }

        public double TotalNoVat { get; set; }

        public double TotalPoint { get; set; }

        public int TotalRow { get; set; }

        public double? TotalTicketInvoice { get; set; }

        public double? TotalToPaid { get; set; }

        public string UpdateBy { get; set; }

        public DateTime UpdateDate { get; set; }

        public WarehouseModel Warehouse { get; set; }

        public WarehouseModel WarehouseDestination { get; set; }

        public DocumentsModel()
        {
        }

        /// <summary>
        /// Sets only the type; the list initializers still run.
        /// </summary>
        public DocumentsModel(DocumentType documentType)
        {
            DocumentType = documentType;
        }

        /// <summary>ID of the document's customer (0 without one).</summary>
        public long _custId
        {
            // A Customer whose ID is 0 reads the same as no customer.
            get { return Customer == null ? 0 : Customer.ID; }
        }

        /// <summary>
        /// ID of the document's supplier (0 without one). Setting it points Supplier at that supplier, so a
        /// document built from an ID alone is saved with it.
        /// </summary>
        public long _suppId
        {
            get { return Supplier == null ? 0 : Supplier.ID; }
            set
            {
                // Setting the current ID keeps the existing Supplier with all its loaded fields. A
                // different ID replaces it with a new model carrying only that ID, dropping names
                // and other data, and 0 clears it to null. Example: with Supplier 5 and its name
                // loaded, setting 5 keeps it, setting 7 gives a bare supplier 7, and setting 0
                // gives null. A Supplier whose ID is already 0 is left in place by setting 0.
                if (Supplier == null || Supplier.ID != value)
                    Supplier = value == 0 ? null : new SupplierModel { ID = value };
            }
        }

        /// <summary>
        /// ID of the document's warehouse (0 without one). Setting it points Warehouse at that warehouse, so a
        /// document built from an ID alone is saved with it.
        /// </summary>
        public long _warehouseId
        {
            get { return Warehouse == null ? 0 : Warehouse.ID; }
            set
            {
                // Same rule as _suppId. The same ID keeps the loaded warehouse, another ID swaps
                // in a new model with only that ID, and 0 clears it unless the current one already
                // has ID 0.
                if (Warehouse == null || Warehouse.ID != value)
                    Warehouse = value == 0 ? null : new WarehouseModel { ID = value };
            }
        }
    }
}
