/*
 * Maps a PointFidelityLeadgerEntry row that records a Quantity and a Value of a given
 * PointEntryType at EntryDate. It may be tied to a customer, a document, a document line and a
 * warehouse. All four foreign keys are nullable, so any of the four navigations may be null after
 * loading.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("PointFidelityLeadgerEntry")]
    public partial class PointFidelityLeadgerEntry
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long? CustomerId { get; set; }
        public long? DocumentId { get; set; }
        public long? DocumentLineId { get; set; }
        public long EntryDate { get; set; }
        public int PointEntryType { get; set; }
        /// <summary>
        /// Processed is only stored; this class neither sets nor checks it.
        /// </summary>
        public bool Processed { get; set; }
        public double Quantity { get; set; }
        public double Value { get; set; }
        public long? WarehouseId { get; set; }

        [ForeignKey("CustomerId")]
        public virtual Customers Customers { get; set; }
        [ForeignKey("DocumentId")]
        public virtual Documents Documents { get; set; }
        [ForeignKey("DocumentLineId")]
        public virtual DocumentLines DocumentLines { get; set; }
        [ForeignKey("WarehouseId")]
        public virtual Warehouses Warehouses { get; set; }
    }
}
