/*
 * Contract for restaurant ingredients. One model is added or updated and returned, a batch is
 * deleted, and ingredients are read by id or by filter, with a count from the same filter.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbRestaurantIngredients : IDbInterface
    {
        RestaurantIngredientModel AddOrUpdateRestaurantIngredient(RestaurantIngredientModel restaurantIngredientModel);
        bool DeleteRestaurantIngredients(RestaurantIngredientModel[] restaurantIngredientModels);
        RestaurantIngredientModel[] GetRestaurantIngredients(RestaurantIngredientsFilter filter);
        RestaurantIngredientModel GetRestaurantIngredient(long id);
        int GetCount(RestaurantIngredientsFilter filter);
    }
}
