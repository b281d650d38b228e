/*
 * Maps one item entry in an item list, with both ItemListID and ItemID required, plus a price and
 * audit fields; the database assigns ID on insert.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("ItemListLine")]
    public partial class ItemListLine
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        /// <summary>
        /// Barcode, Description and PriceDefaultGroup are held in this row, separate from the
        /// linked Items row, so they contain whatever was written here.
        /// </summary>
        public string Barcode { get; set; }
        public string CratedBy { get; set; }
        public long CreationDate { get; set; }
        public string Description { get; set; }
        public long ItemID { get; set; }
        public long ItemListID { get; set; }
        public double PriceDefaultGroup { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        [ForeignKey("ItemListID")]
        public virtual ItemList ItemList { get; set; }
        [ForeignKey("ItemID")]
        public virtual Items Items { get; set; }
    }
}
