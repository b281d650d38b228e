/*
 * Maps one Documents row for Entity Framework: header values and totals, optional links to
 * customer, supplier, payment type and two warehouses, and the line, meat-control and
 * cash-operation rows hanging off it. The nullable foreign-key columns make those links optional,
 * while the three collections are filled by EF from rows whose key points at this document.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("Documents")]
    public partial class Documents
    {
        /// <summary>
        /// The three collections start empty, so a new document can receive lines and related rows
        /// before it is saved, without null checks.
        /// </summary>
        public Documents()
        {
            DocumentLines = new HashSet<DocumentLines>();
            MeatControl = new HashSet<MeatControl>();
            CashOperations = new HashSet<CashOperations>();
        }

        /// <summary>
        /// The database assigns ID on insert; EF reads it back after SaveChanges, so a new
        /// document's ID is only usable afterwards.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public bool? Associated { get; set; }
        public double CashIn { get; set; }
        public double CashOut { get; set; }
        public string ClientGuid { get; set; }
        public bool Closed { get; set; }
        public string Code { get; set; }
        public bool Confirmed { get; set; }
        public int? Covers { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public double? Credits { get; set; }
        public long? CustomerId { get; set; }
        public long Date { get; set; }
        public string Info { get; set; }
        public long? NumerationID { get; set; }
        public long OtherLocationID { get; set; }
        public bool Paid { get; set; }
        public bool PartialInventory { get; set; }
        public double? PaymentBankCheck { get; set; }
        public double? PaymentCash { get; set; }
        public double? PaymentCoupon { get; set; }
        public double? PaymentFidelity { get; set; }
        public double? PaymentPos { get; set; }
        public double? PaymentTicket { get; set; }
        public long? PaymentType { get; set; }
        public int Quotations { get; set; }
        public double Revenue { get; set; }
        public bool? Reverted { get; set; }
        public bool? Sended { get; set; }
        public long ServerID { get; set; }
        public long? SupplierId { get; set; }
        public string TableCode { get; set; }
        public long? TableId { get; set; }
        public bool? TicketForInvoice { get; set; }
        public double Total { get; set; }
        public double TotalCost { get; set; }
        public double TotalDiscount { get; set; }
        public double? TotalDiscountHeader { get; set; }
        public double? TotalDiscountRow { get; set; }
        public double TotalItems { get; set; }
        public double TotalNoVat { get; set; }
        public double? TotalPoint { get; set; }
        public int TotalRow { get; set; }
        public double? TotalTicketInvoice { get; set; }
        public double? TotalToPaid { get; set; }
        public int? Type { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
        public long? WarehouseDestinationID { get; set; }
        public long? WarehouseId { get; set; }

        /// <summary>
        /// CustomerId is nullable, so a document may have no customer; the same holds for the
        /// supplier, payment type and both warehouse links below.
        /// </summary>
        [ForeignKey("CustomerId")]
        public virtual Customers Customers { get; set; }
        [ForeignKey("SupplierId")]
        public virtual Suppliers Suppliers { get; set; }
        [ForeignKey("PaymentType")]
        public virtual PaymentTypes PaymentTypes { get; set; }
        /// <summary>
        /// Two navigations reach Warehouses; the ForeignKey attributes tie Warehouses to
        /// WarehouseId and Warehouses1 to WarehouseDestinationID, so EF keeps them as separate
        /// links on the existing columns.
        /// </summary>
        [ForeignKey("WarehouseId")]
        public virtual Warehouses Warehouses { get; set; }
        [ForeignKey("WarehouseDestinationID")]
        public virtual Warehouses Warehouses1 { get; set; }
        /// <summary>
        /// Pairs with the Documents navigation on DocumentLines, so EF builds one relationship
        /// rather than two.
        /// </summary>
        [InverseProperty("Documents")]
        public virtual ICollection<DocumentLines> DocumentLines { get; set; }
        [InverseProperty("Documents")]
        public virtual ICollection<MeatControl> MeatControl { get; set; }
        /// <summary>
        /// With no InverseProperty, EF pairs this collection with a navigation on CashOperations by
        /// its own conventions.
        /// </summary>
        public virtual ICollection<CashOperations> CashOperations { get; set; }
    }
}
