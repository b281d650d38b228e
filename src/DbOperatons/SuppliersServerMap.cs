/*
 * Maps the SuppliersServerMap table: each row pairs one supplier with one ServerSlaveID. Its
 * Suppliers navigation is the inverse of Suppliers.SuppliersServerMap.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("SuppliersServerMap")]
    public partial class SuppliersServerMap
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long SuppliersID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("SuppliersID")]
        public virtual Suppliers Suppliers { get; set; }
    }
}
