/*
 * Maps one ledger line of an accounting account: a ValueLine amount at EntryDate with a Closed
 * flag, optionally tied to a document.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("AccountingLeadgerEntry")]
    public partial class AccountingLeadgerEntry
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long AccountingId { get; set; }
        public bool Closed { get; set; }
        public long? DocumentId { get; set; }
        public long EntryDate { get; set; }
        public double ValueLine { get; set; }

        /// <summary>
        /// AccountingId is not nullable, so every entry must point to an existing account, while
        /// the nullable DocumentId lets Documents stay null.
        /// </summary>
        [ForeignKey("AccountingId")]
        public virtual AccountingAccounts AccountingAccounts { get; set; }
        [ForeignKey("DocumentId")]
        public virtual Documents Documents { get; set; }
    }
}
