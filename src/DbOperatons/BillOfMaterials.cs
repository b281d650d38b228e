/*
 * Maps one component line of a bill of materials: Quantity of item ItemIdMaterials used by item
 * ItemId, with a MaterialType.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("BillOfMaterials")]
    public partial class BillOfMaterials
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long ItemId { get; set; }
        public long ItemIdMaterials { get; set; }
        public int MaterialType { get; set; }
        public decimal Quantity { get; set; }

        /// <summary>
        /// Mind the pairing: Items follows ItemIdMaterials, the component, and Items1 follows
        /// ItemId, the item it belongs to.
        /// </summary>
        [ForeignKey("ItemIdMaterials")]
        public virtual Items Items { get; set; }
        [ForeignKey("ItemId")]
        public virtual Items Items1 { get; set; }
    }
}
