/*
 * Maps a variant set with a code and description, owning its lines through ItemVariantLine, which
 * InverseProperty pairs with ItemVariantLine.ItemVariant.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("ItemVariant")]
    public partial class ItemVariant
    {
        /// <summary>
        /// The lines collection starts empty so lines can be added to a new variant before it is
        /// saved.
        /// </summary>
        public ItemVariant()
        {
            ItemVariantLine = new HashSet<ItemVariantLine>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string Description { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        [InverseProperty("ItemVariant")]
        public virtual ICollection<ItemVariantLine> ItemVariantLine { get; set; }
    }
}
