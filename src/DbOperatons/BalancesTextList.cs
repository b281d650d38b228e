/*
 * Holds one text list of a balance, with its int TextListID, text and description, owned through
 * the required BalancesID key and reached from the BalancesTextList collection of Balances.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class BalancesTextList
    {
        [Key]
        public long ID { get; set; }
        public long BalancesID { get; set; }
        public int TextListID { get; set; }
        public string TextList { get; set; }
        public string TextListDescription { get; set; }

        [ForeignKey("BalancesID")]
        [InverseProperty("BalancesTextList")]
        public virtual Balances Balances { get; set; }
    }
}
