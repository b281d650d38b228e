/*
 * Maps a category with display, printing and import settings, arranged as a tree: MainCategory
 * points at the parent row, and the parent lists its children. It also owns per-server mapping
 * rows through ItemsCategoriesServerMap.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("ItemsCategories")]
    public partial class ItemsCategories
    {
        /// <summary>
        /// Both collections start empty so children and server maps can be added to a new category
        /// without null checks.
        /// </summary>
        public ItemsCategories()
        {
            ItemsCategories1 = new HashSet<ItemsCategories>();
            ItemsCategoriesServerMap = new HashSet<ItemsCategoriesServerMap>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public bool? AllowHalf { get; set; }
        public string Category { get; set; }
        public int CategoryType { get; set; }
        public string Color { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string Description { get; set; }
        public long? FormatGroupId { get; set; }
        public string ImagePath { get; set; }
        public string ImportAlias { get; set; }
        /// <summary>
        /// IsSubCategory is stored separately from MainCategory, and this class does not keep the
        /// two in step.
        /// </summary>
        public bool IsSubCategory { get; set; }
        public long? MainCategory { get; set; }
        public long PrinterId { get; set; }
        public long ServerID { get; set; }
        public bool SkipKitchenPrint { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        /// <summary>
        /// ItemsCategories2 is the parent reached through MainCategory, and ItemsCategories1 is its
        /// inverse, the list of children.
        /// </summary>
        [ForeignKey("MainCategory")]
        public virtual ItemsCategories ItemsCategories2 { get; set; }
        [InverseProperty("ItemsCategories2")]
        public virtual ICollection<ItemsCategories> ItemsCategories1 { get; set; }
        [InverseProperty("ItemsCategories")]
        public virtual ICollection<ItemsCategoriesServerMap> ItemsCategoriesServerMap { get; set; }
    }
}
