/*
 * Ingredient search by code, name text, enabled state and an optional item ID.
 */
namespace Common.Model.Filter
{
    public class RestaurantIngredientsFilter : GenericFilter
    {
        public string Code { get; set; }

        public string Ingredient { get; set; }

        public bool? Enabled { get; set; }

        public long? ItemId { get; set; }
    }
}
