/*
 * Maps ViewMeatControl rows: a meat line tied to a document, a supplier and a warehouse. It
 * carries breeding code, ear tag, lot, slaughterhouse and slaughter date. The class has no
 * navigation properties, so DocumentId, SupplierId and WarehouseId are plain numbers here. Society
 * and Warehouse are held as text next to them.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("ViewMeatControl")]
    public partial class ViewMeatControl
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public string BreedingCode { get; set; }
        public string Code { get; set; }
        public long Date { get; set; }
        public long? DateOfSlaughter { get; set; }
        public long DocumentId { get; set; }
        public string EarTag { get; set; }
        public string Lot { get; set; }
        public int MeatType { get; set; }
        public string ProductDescription { get; set; }
        /// <summary>
        /// Quantity is a decimal, so combining it with double amounts needs an explicit cast.
        /// </summary>
        public decimal Quantity { get; set; }
        public string Slaughterhouse { get; set; }
        public string Society { get; set; }
        public long SupplierId { get; set; }
        public int Type { get; set; }
        public string Warehouse { get; set; }
        public long WarehouseId { get; set; }
    }
}
