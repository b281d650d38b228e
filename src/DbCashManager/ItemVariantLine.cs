/*
 * One line of an ItemVariant, linked by ItemVariantID, with its own VariantCode and description;
 * the application assigns the key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbCashManager
{
    public class ItemVariantLine
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }

        public long ItemVariantID { get; set; }

        public string VariantCode { get; set; }

        public string Description { get; set; }
    }
}
