/*
 * Gives an item an int PLU number on one balance, with a PLU type and a VariablePrice flag; ID
 * must be set before insert because the database generates none.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class PLUTable
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public long ItemID { get; set; }

        public long BalanceID { get; set; }

        public int PLU { get; set; }

        public int TypePLU { get; set; }

        public bool VariablePrice { get; set; }

        public long UpdateDate { get; set; }
    }
}
