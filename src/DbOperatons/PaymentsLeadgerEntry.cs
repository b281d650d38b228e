/*
 * Maps one PaymentsLeadgerEntry row: a ValueLine amount at EntryDate, with optional links to a
 * customer, supplier, document and payment. PaymentLineId, PaymentMethodsId and RateId are plain
 * columns with no navigation, so loading the related rows needs a separate query by those values.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("PaymentsLeadgerEntry")]
    public partial class PaymentsLeadgerEntry
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public bool Closed { get; set; }
        public long? CustomerId { get; set; }
        public int CycleType { get; set; }
        public long? DocumentId { get; set; }
        public long EntryDate { get; set; }
        public long? PaymentId { get; set; }
        public long PaymentLineId { get; set; }
        public long? PaymentMethodsId { get; set; }
        public long? RateId { get; set; }
        public long? SupplierId { get; set; }
        public double ValueLine { get; set; }

        [ForeignKey("CustomerId")]
        public virtual Customers Customers { get; set; }
        [ForeignKey("DocumentId")]
        public virtual Documents Documents { get; set; }
        /// <summary>
        /// Payments declares no collection of ledger entries, so this relationship can be navigated
        /// only from the entry side.
        /// </summary>
        [ForeignKey("PaymentId")]
        public virtual Payments Payments { get; set; }
        [ForeignKey("SupplierId")]
        public virtual Suppliers Suppliers { get; set; }
    }
}
