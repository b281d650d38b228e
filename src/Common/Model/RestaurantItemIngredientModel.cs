/*
 * Links one item to one ingredient and repeats the ingredient's code and description. It adds an
 * optional quantity and material type, a removable flag and a sort position.
 */
using Common.Enum;

namespace Common.Model
{
    public class RestaurantItemIngredientModel
    {
        public long ID { get; set; }

        public long ItemId { get; set; }

        public long IngredientId { get; set; }

        public string IngredientCode { get; set; }

        public string IngredientDescription { get; set; }

        public double? Quantity { get; set; }

        public MaterialType? MaterialType { get; set; }

        public bool IsRemovable { get; set; }

        public int SortOrder { get; set; }
    }
}
