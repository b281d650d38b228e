/*
 * Maps one line of a variant set, with a VariantCode and description, belonging to exactly one
 * ItemVariant through the required ItemVariantID; the database assigns ID on insert.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("ItemVariantLine")]
    public partial class ItemVariantLine
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// ItemStocks.Variant1 and Variant2 point at ItemVariant rows, not at these lines.
        /// </summary>
        public long ItemVariantID { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }
        public string VariantCode { get; set; }

        [ForeignKey("ItemVariantID")]
        public virtual ItemVariant ItemVariant { get; set; }
    }
}
