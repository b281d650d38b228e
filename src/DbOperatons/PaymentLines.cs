/*
 * Maps one payment amount within a document, required to point at both a Documents row and a
 * Payments row, with Closed and Confirmed flags.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("PaymentLines")]
    public partial class PaymentLines
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public bool Closed { get; set; }
        public bool Confirmed { get; set; }
        public long DocumentId { get; set; }
        public long PaymentID { get; set; }
        /// <summary>
        /// RateId is nullable and has no navigation, so it is not declared as a foreign key here.
        /// </summary>
        public long? RateId { get; set; }
        public double ValueLine { get; set; }

        [ForeignKey("DocumentId")]
        public virtual Documents Documents { get; set; }
        [ForeignKey("PaymentID")]
        public virtual Payments Payments { get; set; }
    }
}
