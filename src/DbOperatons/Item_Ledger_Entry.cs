/*
 * Maps a minimal row with a decimal Balance per ItemID, kept in its own table apart from
 * ItemLeadgerEntry and with no navigation to Items.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("Item_Ledger_Entry")]
    public partial class Item_Ledger_Entry
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public decimal Balance { get; set; }
        public long ItemID { get; set; }
    }
}
