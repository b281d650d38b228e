/*
 * Links one cash category to a ServerSlaveID; CashCategoryID is the required foreign key and
 * InverseProperty matches this navigation to the CashCategoriesServerMap collection.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class CashCategoriesServerMap
    {
        [Key]
        public long ID { get; set; }
        public long CashCategoryID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("CashCategoryID")]
        [InverseProperty("CashCategoriesServerMap")]
        public virtual CashCategories CashCategories { get; set; }
    }
}
