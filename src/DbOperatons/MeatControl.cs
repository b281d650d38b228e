/*
 * Maps traceability details for meat on a document: breeding code, slaughter date, ear tag, lot,
 * slaughterhouse, meat type and a decimal quantity. DocumentId is required, so every row belongs
 * to a Documents row, and nothing links it to a particular item or document line.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("MeatControl")]
    public partial class MeatControl
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public string BreedingCode { get; set; }
        public long? DateOfSlaughter { get; set; }
        public long DocumentId { get; set; }
        public string EarTag { get; set; }
        public string Lot { get; set; }
        public int MeatType { get; set; }
        public string ProductDescription { get; set; }
        public decimal Quantity { get; set; }
        public string Slaughterhouse { get; set; }

        [ForeignKey("DocumentId")]
        public virtual Documents Documents { get; set; }
    }
}
