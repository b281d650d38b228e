/*
 * Maps one PriceTable row: a Price and a RecommendedPrice for a single item within a single price
 * group. ItemID and PriceGroupID are non-nullable, so every row needs both related rows.
 * PriceGroups has no PriceTable collection, so this link can be navigated only from here.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("PriceTable")]
    public partial class PriceTable
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public bool? Blocked { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public int Currency { get; set; }
        public long ItemID { get; set; }
        public double Price { get; set; }
        public long PriceGroupID { get; set; }
        public double RecommendedPrice { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        [ForeignKey("ItemID")]
        public virtual Items Items { get; set; }
        [ForeignKey("PriceGroupID")]
        public virtual PriceGroups PriceGroups { get; set; }
    }
}
