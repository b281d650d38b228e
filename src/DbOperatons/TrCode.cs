/*
 * Maps the TrCode table: a code tied to one item through the required ItemId key, with an optional
 * device number and registration time.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("TrCode")]
    public partial class TrCode
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public string Code { get; set; }
        public int? Device { get; set; }
        public long ItemId { get; set; }
        /// <summary>
        /// Registration is a nullable DateTime, unlike the long dates used by the other entities.
        /// </summary>
        public System.DateTime? Registration { get; set; }

        [ForeignKey("ItemId")]
        public virtual Items Items { get; set; }
    }
}
