/*
 * Links one balance to a ServerSlaveID; BalancesID is required, and a balance can hold several
 * such rows in its BalancesServerMap collection.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class BalancesServerMap
    {
        [Key]
        public long ID { get; set; }
        public long BalancesID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("BalancesID")]
        [InverseProperty("BalancesServerMap")]
        public virtual Balances Balances { get; set; }
    }
}
