/*
 * Maps the stocked quantity of an item in a warehouse, optionally split by up to two variant ids.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("ItemStocks")]
    public partial class ItemStocks
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long ItemId { get; set; }
        public double Quantity { get; set; }
        public long? Variant1 { get; set; }
        public long? Variant2 { get; set; }
        public long WarehouseId { get; set; }

        [ForeignKey("ItemId")]
        public virtual Items Items { get; set; }
        [ForeignKey("WarehouseId")]
        public virtual Warehouses Warehouses { get; set; }
        /// <summary>
        /// Two navigations target ItemVariant: ItemVariant follows Variant1 and ItemVariant1
        /// follows Variant2, and ItemVariant declares no inverse collection for either.
        /// </summary>
        [ForeignKey("Variant1")]
        public virtual ItemVariant ItemVariant { get; set; }
        [ForeignKey("Variant2")]
        public virtual ItemVariant ItemVariant1 { get; set; }
    }
}
