/*
 * Maps a quantity and a value for an item in a warehouse; unlike ItemStocks it has no variant
 * columns, so it cannot tell variants apart.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("ItemValueStocks")]
    public partial class ItemValueStocks
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long ItemId { get; set; }
        public double Quantity { get; set; }
        public double Value { get; set; }
        public long WarehouseId { get; set; }

        [ForeignKey("ItemId")]
        public virtual Items Items { get; set; }
        [ForeignKey("WarehouseId")]
        public virtual Warehouses Warehouses { get; set; }
    }
}
