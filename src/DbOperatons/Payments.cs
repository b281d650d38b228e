/*
 * Maps a Payments row to an entity with optional links to a customer and a supplier, a required
 * link to PaymentMethods and a collection of PaymentLines. The HashSet created in the constructor
 * keeps PaymentLines non-null on new instances, so lines can be added before the payment is saved.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("Payments")]
    public partial class Payments
    {
        public Payments()
        {
            PaymentLines = new HashSet<PaymentLines>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public bool Closed { get; set; }
        public bool Confirmed { get; set; }
        /// <summary>
        /// CustomerId and SupplierId are both nullable, so a payment may name either one, both or
        /// neither; nothing here enforces a choice between them.
        /// </summary>
        public long? CustomerId { get; set; }
        public int CycleType { get; set; }
        public string Info { get; set; }
        public string PaymentCode { get; set; }
        public long PaymentDate { get; set; }
        public long PaymentsMethodsId { get; set; }
        public long? SupplierId { get; set; }
        public double Total { get; set; }
        public long UpdateDate { get; set; }
        public string UpdatetBy { get; set; }

        [ForeignKey("CustomerId")]
        public virtual Customers Customers { get; set; }
        [ForeignKey("SupplierId")]
        public virtual Suppliers Suppliers { get; set; }
        [ForeignKey("PaymentsMethodsId")]
        public virtual PaymentMethods PaymentMethods { get; set; }
        /// <summary>
        /// This InverseProperty requires PaymentLines to expose a navigation named Payments, which
        /// pairs with this collection.
        /// </summary>
        [InverseProperty("Payments")]
        public virtual ICollection<PaymentLines> PaymentLines { get; set; }
    }
}
