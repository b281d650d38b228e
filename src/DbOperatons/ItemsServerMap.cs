/*
 * Links an item, through the required ItemsID, to a ServerSlaveID; only the item side has a
 * navigation, and no inverse collection is named here.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("ItemsServerMap")]
    public partial class ItemsServerMap
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long ItemsID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("ItemsID")]
        public virtual Items Items { get; set; }
    }
}
