/*
 * Maps average, last and list cost with a total quantity for an item in a warehouse, both of which
 * are required links.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("ItemsCost")]
    public partial class ItemsCost
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public double AvgCost { get; set; }
        public long ItemId { get; set; }
        public double LastCost { get; set; }
        /// <summary>
        /// ListCost is nullable here but a plain double in GetItems_Result, so a null must be
        /// resolved before it fills that field.
        /// </summary>
        public double? ListCost { get; set; }
        public double TotalQuantity { get; set; }
        public long UpdateDate { get; set; }
        public long WarehouseId { get; set; }

        [ForeignKey("ItemId")]
        public virtual Items Items { get; set; }
        [ForeignKey("WarehouseId")]
        public virtual Warehouses Warehouses { get; set; }
    }
}
