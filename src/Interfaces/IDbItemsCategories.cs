/*
 * Contract for item categories. AddOrUpdateItemsCategory's updateImg flag controls whether the
 * image is written. Batches are deleted, and categories are listed and counted by one filter.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbItemsCategories : IDbInterface
    {
        ItemsCategoryModel AddOrUpdateItemsCategory(ItemsCategoryModel itemsCategoryModel, bool updateImg);
        bool DeleteItemsCategories(ItemsCategoryModel[] itemsCategoryModels);
        ItemsCategoryModel[] GetItemsCategories(ItemsCategoriesFilter itemsCategoriesFilter);
        int GetCount(ItemsCategoriesFilter filter);
    }
}
