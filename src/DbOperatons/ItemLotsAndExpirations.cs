/*
 * Maps a received lot of an item in a warehouse with its expiration, received quantity and
 * remaining quantity, optionally tied to a supplier.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("ItemLotsAndExpirations")]
    public partial class ItemLotsAndExpirations
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public bool Closed { get; set; }
        public long DateRecived { get; set; }
        /// <summary>
        /// DocumentLineId has no navigation property, so unlike in ItemLeadgerEntry it is not
        /// declared as a foreign key here.
        /// </summary>
        public long? DocumentLineId { get; set; }
        public long? Expiration { get; set; }
        public long ItemId { get; set; }
        public string Lot { get; set; }
        /// <summary>
        /// Quantity and QuantityRemains are decimal while the ledger and stock tables use double,
        /// so moving amounts between them needs casts.
        /// </summary>
        public decimal Quantity { get; set; }
        public decimal QuantityRemains { get; set; }
        public long? SupplierId { get; set; }
        public long UpdateDate { get; set; }
        public long WarehouseId { get; set; }

        [ForeignKey("ItemId")]
        public virtual Items Items { get; set; }
        [ForeignKey("SupplierId")]
        public virtual Suppliers Suppliers { get; set; }
        [ForeignKey("WarehouseId")]
        public virtual Warehouses Warehouses { get; set; }
    }
}
