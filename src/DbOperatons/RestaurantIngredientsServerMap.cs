/*
 * Maps one RestaurantIngredientsServerMap row, which links a RestaurantIngredients row to a
 * ServerSlaveID. This navigation and the ingredient's collection each name the other as their
 * inverse.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class RestaurantIngredientsServerMap
    {
        [Key]
        public long ID { get; set; }
        public long RestaurantIngredientID { get; set; }
        public long ServerSlaveID { get; set; }

        [ForeignKey("RestaurantIngredientID")]
        [InverseProperty("RestaurantIngredientsServerMap")]
        public virtual RestaurantIngredients RestaurantIngredients { get; set; }
    }
}
