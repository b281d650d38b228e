/*
 * Links one category, through the required ItemCategoryID, to a ServerSlaveID; the category
 * reaches these rows through its ItemsCategoriesServerMap collection, and ServerSlaveID has no
 * navigation.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("ItemsCategoriesServerMap")]
    public partial class ItemsCategoriesServerMap
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public long ItemCategoryID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("ItemCategoryID")]
        public virtual ItemsCategories ItemsCategories { get; set; }
    }
}
