/*
 * Maps one row of the AccountingAccounts table: an account with its code, short code, description
 * and a double Value, plus creation and update stamps kept as long values. MainAccountID is a
 * plain nullable column with no navigation, so nothing here enforces the link to a main account.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("AccountingAccounts")]
    public partial class AccountingAccounts
    {
        /// <summary>
        /// The Identity option means the database assigns ID on insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public string AccountingAccount { get; set; }
        public string AccountingAccountShort { get; set; }
        public bool BySystem { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string Description { get; set; }
        public bool IsSubAccount { get; set; }
        public long? MainAccountID { get; set; }
        public long ServerID { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
        public double Value { get; set; }
    }
}
