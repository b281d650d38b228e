/*
 * Adds or updates a restaurant ingredient by running addOrUpdateRestaurantIngredient inside
 * executeTransaction on a new DatabaseEntities context, and returns the helper's resulting model.
 */
using Common.Helper.Extention;
using Common.Model;
using DbManager.DbOperatons;
using System.Data.Entity;

namespace DbManager
{
    /******************* IDbRestaurantIngredients ************/
    /*********************************************************/
    partial class DbManager
    {
        RestaurantIngredientModel Interfaces.IDbRestaurantIngredients.AddOrUpdateRestaurantIngredient(RestaurantIngredientModel restaurantIngredientModel)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                return this.executeTransaction(db, (transaction) =>
                {
                    return addOrUpdateRestaurantIngredient(db, restaurantIngredientModel);
                });
            }
        }
    }
}
