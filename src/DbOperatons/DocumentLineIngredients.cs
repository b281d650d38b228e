/*
 * Maps an ingredient entry on a document line. Each row points through DocumentLineId to its
 * DocumentLines row and through IngredientId to a RestaurantIngredients row, and carries an Action
 * code with a decimal Quantity and PriceDelta.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    [Table("DocumentLineIngredients")]
    public partial class DocumentLineIngredients
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        public int Action { get; set; }
        public long DocumentLineId { get; set; }
        public long IngredientId { get; set; }
        public decimal PriceDelta { get; set; }
        public decimal Quantity { get; set; }

        /// <summary>
        /// Pairs with the DocumentLineIngredients collection on DocumentLines.
        /// </summary>
        [ForeignKey("DocumentLineId")]
        public virtual DocumentLines DocumentLines { get; set; }
        [ForeignKey("IngredientId")]
        public virtual RestaurantIngredients RestaurantIngredients { get; set; }
    }
}
