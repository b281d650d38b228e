/*
 * Maps one recorded price of an item in a price group, with who changed it and when; both ItemId
 * and PriceGroupId are required links.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("ItemPriceHistory")]
    public partial class ItemPriceHistory
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public string ChangedBy { get; set; }
        public long DateChanged { get; set; }
        public long ItemId { get; set; }
        /// <summary>
        /// Price is a double here but a nullable decimal in GetItems_Result, so comparing the two
        /// needs an explicit cast.
        /// </summary>
        public double Price { get; set; }
        public long PriceGroupId { get; set; }
        public long UpdateDate { get; set; }

        [ForeignKey("ItemId")]
        public virtual Items Items { get; set; }
        [ForeignKey("PriceGroupId")]
        public virtual PriceGroups PriceGroups { get; set; }
    }
}
