/*
 * Maps one PriceGroupServerMap row, which links a PriceGroups row to a ServerSlaveID.
 * PriceGroups.PriceGroupServerMap names this navigation as its inverse, so the two ends form a
 * single relationship.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("PriceGroupServerMap")]
    public partial class PriceGroupServerMap
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long PriceGroupID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("PriceGroupID")]
        public virtual PriceGroups PriceGroups { get; set; }
    }
}
