/*
 * Maps rows of the ItemList table to an entity whose ID the database assigns, linked optionally to
 * one price group and to its ItemListLine rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("ItemList")]
    public partial class ItemList
    {
        public ItemList()
        {
            // Starting with an empty set keeps ItemListValue non-null on new objects, so lines can
            // be added before saving.
            ItemListValue = new HashSet<ItemListLine>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string Description { get; set; }
        public string DocumentNo { get; set; }
        public long? ExportedTime { get; set; }
        public int ItemCount { get; set; }
        public string ItemListCode { get; set; }
        public long OperatorID { get; set; }
        public long? PriceGroupID { get; set; }
        public long? SpecificPriceGroupID { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        /// <summary>
        /// Nullable PriceGroupID lets a list exist without a price group.
        /// </summary>
        [ForeignKey("PriceGroupID")]
        public virtual PriceGroups PriceGroups { get; set; }
        /// <summary>
        /// Pairs this collection with the ItemList navigation on ItemListLine.
        /// </summary>
        [InverseProperty("ItemList")]
        public virtual ICollection<ItemListLine> ItemListValue { get; set; }
    }
}
