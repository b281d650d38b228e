/*
 * Maps a RestaurantIngredients row with its AddPrice and RemoveDiscount amounts, an optional link
 * to an Items row, and the RestaurantIngredientsServerMap rows that refer to it. The constructor
 * starts that collection empty, so map rows can be added before the ingredient is saved.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DbManager.DbOperatons
{
    public partial class RestaurantIngredients
    {
        public RestaurantIngredients()
        {
            this.RestaurantIngredientsServerMap = new HashSet<RestaurantIngredientsServerMap>();
        }

        [Key]
        public long ID { get; set; }
        public long? ServerID { get; set; }
        public string Code { get; set; }
        public long? NumerationID { get; set; }
        public string Ingredient { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public double AddPrice { get; set; }
        public double RemoveDiscount { get; set; }
        /// <summary>
        /// ItemId is nullable, so Items is null for any ingredient that is not tied to an item.
        /// Quantity and MaterialType are nullable as well.
        /// </summary>
        public long? ItemId { get; set; }
        public double? Quantity { get; set; }
        public int? MaterialType { get; set; }
        public string CreatedBy { get; set; }
        public long CreationDate { get; set; }
        public string UpdateBy { get; set; }
        public long UpdateDate { get; set; }

        [ForeignKey("ItemId")]
        public virtual Items Items { get; set; }

        [InverseProperty("RestaurantIngredients")]
        public virtual ICollection<RestaurantIngredientsServerMap> RestaurantIngredientsServerMap { get; set; }
    }
}
