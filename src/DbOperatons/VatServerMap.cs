/*
 * Maps the VatServerMap table: each row pairs one VAT entry, through VatID, with one
 * ServerSlaveID. The VAT navigation is the inverse of VAT.VatServerMap.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("VatServerMap")]
    public partial class VatServerMap
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long VatID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("VatID")]
        public virtual VAT VAT { get; set; }
    }
}
