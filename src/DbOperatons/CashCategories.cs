/*
 * Maps one cash category with its name, CashOrder, color, image path and VAT, plus its server
 * mappings.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class CashCategories
    {
        /// <summary>
        /// An empty HashSet keeps CashCategoriesServerMap non-null on a new category, so mappings
        /// can be added before saving.
        /// </summary>
        public CashCategories()
        {
            this.CashCategoriesServerMap = new HashSet<CashCategoriesServerMap>();
        }

        [Key]
        public long ID { get; set; }
        public long? ServerID { get; set; }
        public string Name { get; set; }
        public int CashOrder { get; set; }
        public string Color { get; set; }
        public string ImagePath { get; set; }
        public long VatID { get; set; }
        public long UpdateDate { get; set; }

        /// <summary>
        /// VatID is not nullable, so every category must reference an existing VAT row.
        /// </summary>
        [ForeignKey("VatID")]
        public virtual VAT VAT { get; set; }

        [InverseProperty("CashCategories")]
        public virtual ICollection<CashCategoriesServerMap> CashCategoriesServerMap { get; set; }
    }
}
