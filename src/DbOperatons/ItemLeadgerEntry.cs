/*
 * Maps a quantity movement for an item in a warehouse, with optional links to the document,
 * document line and supplier it came from. The database generates the key on insert, so new
 * entries are added with ID left at 0.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("ItemLeadgerEntry")]
    public partial class ItemLeadgerEntry
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        /// <summary>
        /// BillOfMaterial and Expirations are plain nullable values with no navigation, unlike the
        /// other optional links in this class.
        /// </summary>
        public long? BillOfMaterial { get; set; }
        public long? DocumentId { get; set; }
        public long? DocumentLineId { get; set; }
        public long EntryDate { get; set; }
        public int EntryType { get; set; }
        public long? Expirations { get; set; }
        public long ItemId { get; set; }
        public string Lot { get; set; }
        public bool Processed { get; set; }
        public double Quantity { get; set; }
        public long? SupplierId { get; set; }
        public long WarehouseId { get; set; }

        [ForeignKey("DocumentId")]
        public virtual Documents Documents { get; set; }
        [ForeignKey("DocumentLineId")]
        public virtual DocumentLines DocumentLines { get; set; }
        [ForeignKey("ItemId")]
        public virtual Items Items { get; set; }
        [ForeignKey("SupplierId")]
        public virtual Suppliers Suppliers { get; set; }
        [ForeignKey("WarehouseId")]
        public virtual Warehouses Warehouses { get; set; }
    }
}
