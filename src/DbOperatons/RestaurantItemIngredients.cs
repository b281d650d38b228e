/*
 * Maps one ingredient line of an item, with an optional Quantity and MaterialType, an IsRemovable
 * flag and a SortOrder. Items must expose a RestaurantItemIngredients collection to serve as the
 * inverse. RestaurantIngredients has no such collection, so the ingredient link runs one way.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class RestaurantItemIngredients
    {
        [Key]
        public long ID { get; set; }
        public long ItemId { get; set; }
        public long IngredientId { get; set; }
        public double? Quantity { get; set; }
        public int? MaterialType { get; set; }
        public bool IsRemovable { get; set; }
        public int SortOrder { get; set; }

        [ForeignKey("ItemId")]
        [InverseProperty("RestaurantItemIngredients")]
        public virtual Items Items { get; set; }

        [ForeignKey("IngredientId")]
        public virtual RestaurantIngredients RestaurantIngredients { get; set; }
    }
}
