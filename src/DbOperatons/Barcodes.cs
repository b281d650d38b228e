/*
 * Maps one barcode of an item, with its type, UM, Multiplier and PrimaryBarcode flag, plus
 * creation and update stamps. ItemId is required, so every barcode belongs to one Items row; the
 * catalogue methods read barcodes by ItemId and emit one row per barcode.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("Barcodes")]
    public partial class Barcodes
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public string Barcode { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public long ItemId { get; set; }
        /// <summary>
        /// Stored as a double; the catalogue code casts it to decimal.
        /// </summary>
        public double Multiplier { get; set; }
        public bool PrimaryBarcode { get; set; }
        public long ServerID { get; set; }
        public int Type { get; set; }
        public int UM { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        [ForeignKey("ItemId")]
        public virtual Items Items { get; set; }
    }
}
