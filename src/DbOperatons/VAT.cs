/*
 * Maps the VAT table: a VAT code and rate linked to a required accounting sub-account, with audit
 * fields. It also holds the VatServerMap rows that point back to it. The constructor starts that
 * set empty, so mappings can be added at once.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("VAT")]
    public partial class VAT
    {
        public VAT()
        {
            VatServerMap = new HashSet<VatServerMap>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public long ServerID { get; set; }
        public long SubAccountingAccount { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
        public string VatCode { get; set; }
        public double VatValue { get; set; }

        [ForeignKey("SubAccountingAccount")]
        public virtual AccountingAccounts AccountingAccounts { get; set; }
        [InverseProperty("VAT")]
        public virtual ICollection<VatServerMap> VatServerMap { get; set; }
    }
}
