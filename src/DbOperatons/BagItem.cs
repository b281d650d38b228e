/*
 * Maps one line of a bag, with item, quantity, sale price and UM, owned by a Bag row through
 * BagID.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("BagItem")]
    public partial class BagItem
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long BagID { get; set; }
        public string Descr { get; set; }
        public long ItemID { get; set; }
        public decimal Qty { get; set; }
        public decimal SalePrice { get; set; }
        public string UM { get; set; }

        /// <summary>
        /// BagID is not nullable, so each line needs a Bag whose ID the caller has set.
        /// </summary>
        [ForeignKey("BagID")]
        public virtual Bag Bag { get; set; }
    }
}
