/*
 * Implements the IDbItemsCategories operations on the partial DbManager. Writes run inside
 * executeTransaction on a default DatabaseEntities context and delegate to
 * addOrUpdateItemsCategory and deleteItemsCategory. Reads use a DatabaseEntities(true) context
 * through ReadWithNolock and delegate to getItemsCategories and getItemsCategoriesCount.
 */
using Common.Enum;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using System.Data.Entity;

namespace DbManager
{
    /******************* IDbItemsCategories ******************/
    /*********************************************************/
    partial class DbManager
    {
        ItemsCategoryModel Interfaces.IDbItemsCategories.AddOrUpdateItemsCategory(ItemsCategoryModel itemsCategoryModel, bool updateImg)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                // The add-or-update helper runs inside the transaction callback, and its return
                // value is what executeTransaction returns.
                return this.executeTransaction(db, (transaction) =>
                {
                    return addOrUpdateItemsCategory(db, itemsCategoryModel, updateImg);
                });
            }
        }

        bool Interfaces.IDbItemsCategories.DeleteItemsCategories(ItemsCategoryModel[] itemsCategoryModels)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                // All categories are deleted inside one executeTransaction callback. If
                // deleteItemsCategory throws, the loop stops before later categories are
                // processed.
                return this.executeTransaction(db, (transaction) =>
                {
                    foreach (ItemsCategoryModel m in itemsCategoryModels)
                    {
                        deleteItemsCategory(db, m);
                    }
                    return true;
                });
            }
        }

        ItemsCategoryModel[] Interfaces.IDbItemsCategories.GetItemsCategories(ItemsCategoriesFilter itemsCategoriesFilter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock<ItemsCategoryModel[]>((trans) =>
                {
                    return getItemsCategories(db, itemsCategoriesFilter);
                });
            }
        }
        
        int Interfaces.IDbItemsCategories.GetCount(ItemsCategoriesFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true))
            {
                // The count uses the same filter type as GetItemsCategories, so both calls can
                // page over one result set.
                return db.ReadWithNolock<int>((trans) =>
                {
                    return getItemsCategoriesCount(db, filter);
                });
            }
        }
    }
}
