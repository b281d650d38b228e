/*
 * Reads and writes item categories and restaurant ingredients through the Entity Framework context
 * that each method is given. Category lookups by import name find or create a main category and a
 * subcategory. The tree builders load all categories of one type in a single query and nest them
 * in memory by parent id. Ingredient reads build one filter expression that the paged list and the
 * count share. Each ingredient entity is mapped to a model together with its linked item and, on a
 * master server, its slave-server maps. Writes insert or merge the ingredient, then synchronize
 * its server maps using the saved id, and finally re-read it.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Common.Enum;
using Common.GlobalProperties;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;

namespace DbManager;

public partial class DbManager : 
    IDbRestaurantDevices,
    IDbInterface,
    IDbAccountingAccounts,
    IDbAccountingLeadgerEntry,
    IDbCashCategories,
    IDbCap,
    IDbEvents,
    IDbCoupons,
    IDbGroups,
    IDbItemVariant,
    IDbMobile,
    IDbPointFidelityLeadgerEntry,
    IDbPaymentLeadgerEntry,
    IDbItemValueLeadgerEntry,
    IDbItemLeadgerEntry,
    IDbBalances,
    IDbCashBarrier,
    IDbCustomers,
    IDbDocuments,
    IDbItemList,
    IDbNumerations,
    IDbItems,
    IDbItemsCategories,
    IDbRestaurantIngredients,
    IDbRestaurant,
    IDbLogin,
    IDbOrder,
    IDbPayment,
    IDbRates,
    IDbPaymentTypes,
    IDbSellPromo,
    IDbServerConfig,
    IDbAdvancedStatistics,
    IDbSuppliers,
    IDbUser,
    IDbDepartment,
    IDbPaymentMethods,
    IDbImportsBuffer,
    IDbServerSlave,
    IDbGiftCards,
    IDbScheduledExecution,
    IDbTicketsType,
    IDbVat,
    IDbLettureIa,
    IDbAvvisi,
    IDbViews,
    IDbNation,
    IDbWarehouse,
    IDbOnStartup,
    IDbPriceGroups
{
    /// <summary>
    /// Resolves an import's main and sub category names to a category model, creating missing rows
    /// with "System" as author. Example: mainCat "Drinks" and cat "Beer", with neither present,
    /// inserts Drinks as a main category with MainCategory 0, then inserts Beer with Drinks' ID as
    /// its parent and maps Beer to every slave server.
    /// </summary>
    private ItemsCategoryModel getItemCategory(DatabaseEntities db, string mainCat, string cat)
    {
        ItemsCategories? main;
        if (mainCat.IsNullOrEmpties())
        {
            // An empty main name falls back to the category row whose ID is 0. If that row does
            // not exist, main stays null.
            main = db.ItemsCategories.Where(u => u.ID == 0).FirstOrDefault();
        }
        else
        {
            // A name matches when it equals either the import alias or the category name, ignoring
            // case, so a renamed category is still found through its alias.
            main = db.ItemsCategories.FirstOrDefault(u => u.ImportAlias.ToLower() == mainCat.ToLower() || u.Category.ToLower() == mainCat.ToLower());
            if (main == null)
            {
                main = new ItemsCategories()
                {
                    IsSubCategory = false,
                    MainCategory = 0,
                    Category = mainCat,
                    ImportAlias = mainCat,
                    CreatedBy = "System",
                    CreationDate = DateTime.Now.Ticks,
                    UpdateDate = DateTime.Now.Ticks,
                    UpdateBy = "System"
                };
                // The main category is inserted at once because the subcategory created below
                // reads main.ID as its parent.
                db.ItemsCategories.SingleInsert(main);
            }
            else
                main.ImportAlias = mainCat;
        }

        // With no subcategory name, the resolved main category itself is converted and returned.
        if (cat.IsNullOrEmpties())
            return getItemsCategory(db, main, false, false);

        // When main is null the parent test is dropped, so a matching subcategory under any parent
        // is accepted.
        long? mainId = main?.ID;
        var category = db.ItemsCategories.FirstOrDefault(u => (mainId == null || u.MainCategory == mainId) && (u.ImportAlias.ToLower() == cat.ToLower() || u.Category.ToLower() == cat.ToLower()));
        if (category == null)
        {
            category = new ItemsCategories()
            {
                IsSubCategory = true,
                MainCategory = main.ID,
                Category = cat,
                ImportAlias = cat,
                CreatedBy = "System",
                CreationDate = DateTime.Now.Ticks,
                UpdateDate = DateTime.Now.Ticks,
                UpdateBy = "System"
            };
            db.ItemsCategories.SingleInsert(category);
            // The new subcategory gets one map row per ID in ServerSlave.
            db.ItemsCategoriesServerMap.BulkInsert(
                db.ServerSlave.AsNoTracking().Select(s => s.ID).AsEnumerable().Select(id =>
                      new ItemsCategoriesServerMap()
                      {
                          ItemCategoryID = category.ID,
                          ServerSlaveID = id
                      }));
        }
        return getItemsCategory(db, category, false, false);
    }

    /// <summary>
    /// Builds the category forest for one CategoryType. Every category of that type is loaded once
    /// without tracking. Rows whose MainCategory is null or 0 become roots, and their descendants
    /// are resolved from the same in-memory list rather than by further queries.
    /// </summary>
    private ItemsCategoryModel[] getAllTreeCategory(DatabaseEntities db, CategoryType categoryType, bool withImage)
    {
        List<ItemsCategoryModel> Out = new();

        var catType = (int)categoryType;
        var cats = db.ItemsCategories.AsNoTracking().Where(w => w.CategoryType == catType).ToList();


        foreach (var item in cats.Where(t => t.MainCategory == null || t.MainCategory == 0).ToArray())
        {
            Out.Add(getItemCategory(item, cats, withImage));
        }

        return Out.ToArray();
    }

    /// <summary>
    /// Maps one category and, through getSubItemsCategories, all of its descendants found in the
    /// list. A null MainCategory becomes 0 in the model.
    /// </summary>
    private ItemsCategoryModel getItemCategory(ItemsCategories curr, List<ItemsCategories> itemsCategories, bool withImage)
    {
        var Out = new ItemsCategoryModel()
        {
            ID = curr.ID,
            ServerID = curr.ServerID,
            CategoryType = (CategoryType)curr.CategoryType,
            Category = curr.Category,
            Description = curr.Description,
            IsSubCategory = curr.IsSubCategory,
            MainCategory = curr.MainCategory.GetValueOrDefault(),
            Color = curr.Color,
            PrinterId = curr.PrinterId,
            SkipKitchenPrint = curr.SkipKitchenPrint,
            AllowHalf = curr.AllowHalf,
            FormatGroupId = curr.FormatGroupId,
            SubCategories = getSubItemsCategories(curr.ID, itemsCategories, withImage),
            ImportAlias = curr.ImportAlias,
            CreatedBy = curr.CreatedBy,
            CreationDate = curr.CreationDate.ToDateTime(),
            UpdateDate = curr.UpdateDate.ToDateTime(),
            UpdateBy = curr.UpdateBy,
        };
        // Image bytes are read only when requested and the stored path exists on disk. Otherwise
        // Image is left unset and no error is raised.
        if (withImage && !curr.ImagePath.IsNullOrEmpties() && File.Exists(curr.ImagePath))
        {
            Out.Image = File.ReadAllBytes(curr.ImagePath);
        }

        return Out;
    }

    /// <summary>
    /// Returns the children whose MainCategory equals mainId, each expanded recursively through
    /// getItemCategory, so nesting depth follows the data.
    /// </summary>
    private ItemsCategoryModel[] getSubItemsCategories(long? mainId, List<ItemsCategories> childs, bool withImage)
    {
        if (!mainId.HasValue)
            return Array.Empty<ItemsCategoryModel>();

        List<ItemsCategoryModel> Out = new();

        foreach (var item in childs.Where(t => t.MainCategory == mainId).ToArray())
        {
            Out.Add(getItemCategory(item, childs, withImage));
        }

        return Out.ToArray();
    }

    /// <summary>
    /// Builds the ingredient predicate. It starts from a base ID &gt; 0 test, and the exact ID test
    /// is joined to it with false passed to AndAlso. The Code, Ingredient, Enabled and ItemId tests
    /// are chained into a separate group with filter.IsOrLogic passed instead, and that group is
    /// joined onto the base at the end.
    /// </summary>
    private Expression<Func<RestaurantIngredients, bool>> getRestaurantIngredientsFilter(DatabaseEntities db, RestaurantIngredientsFilter filter)
    {
        Expression<Func<RestaurantIngredients, bool>> expr = (t => t.ID > 0);
        if (filter.ID.HasValue)
        {
            expr = expr.AndAlso(l => l.ID == filter.ID.Value, false);
        }
        // crit starts null and gains a term only for each criterion the filter sets. An empty
        // filter passes it to the final AndAlso still null.
        Expression<Func<RestaurantIngredients, bool>> crit = null;
        if (!filter.Code.IsNullOrEmpties())
        {
            crit = crit.AndAlso(l => l.Code == filter.Code, filter.IsOrLogic);
        }
        if (!filter.Ingredient.IsNullOrEmpties())
        {
            // Ingredient is a substring match through Contains, while Code must be equal.
            crit = crit.AndAlso(l => l.Ingredient.Contains(filter.Ingredient), filter.IsOrLogic);
        }
        if (filter.Enabled.HasValue)
        {
            crit = crit.AndAlso(l => l.Enabled == filter.Enabled.Value, filter.IsOrLogic);
        }
        if (filter.ItemId.HasValue)
        {
            crit = crit.AndAlso(l => l.ItemId == filter.ItemId.Value, filter.IsOrLogic);
        }

        return expr.AndAlso(crit);
    }

    /// <summary>
    /// Applies the shared filter, orders by ingredient name, and pages unless filter.All is set.
    /// The linked item is always included. Server maps are included only on a master server,
    /// matching the only case in which the mapper reads them.
    /// </summary>
    private RestaurantIngredientModel[] getRestaurantIngredients(DatabaseEntities db, RestaurantIngredientsFilter filter)
    {
        var expr = getRestaurantIngredientsFilter(db, filter);

        var query = db.RestaurantIngredients.AsNoTracking().Include(i => i.Items);

        if (GlobalServerProperty.Instance().ServerType == ServerType.MASTER)
            query = query.Include(i => i.RestaurantIngredientsServerMap);

        IQueryable<RestaurantIngredients> tmpQuery = query.Where(expr).OrderBy(o => o.Ingredient);

        if (!filter.All)
        {
            // Page bounds come from getStartAndStopVirtualization, given a delegate that counts
            // matching rows with the same expression. The row count is stop minus start; for
            // example, start 40 and stop 60 skips 40 rows and takes 20.
            var (start, stop) = getStartAndStopVirtualization(() => db.RestaurantIngredients.AsNoTracking().Count(expr), filter);
            int takeValue = stop - start;
            // The lambda forms of Skip and Take send start and the row count as query parameters
            // rather than as constants in the SQL.
            tmpQuery = tmpQuery.Skip(() => start).Take(() => takeValue);
        }
        var entitys = tmpQuery.ToArray();
        List<RestaurantIngredientModel> Out = new();
        foreach (var curr in entitys)
        {
            Out.Add(getRestaurantIngredient(curr));
        }

        return Out.ToArray();
    }

    /// <summary>
    /// Uses the same predicate as the list, so the total agrees with the rows paged through.
    /// </summary>
    private int getRestaurantIngredientsCount(DatabaseEntities db, RestaurantIngredientsFilter filter)
    {
        var expr = getRestaurantIngredientsFilter(db, filter);
        return db.RestaurantIngredients.AsNoTracking().Count(expr);
    }

    /// <summary>
    /// Loads one ingredient by id with the same includes as the list, and returns null when no row
    /// has that id.
    /// </summary>
    private RestaurantIngredientModel? getRestaurantIngredient(DatabaseEntities db, long id)
    {
        var query = db.RestaurantIngredients.AsNoTracking().Include(i => i.Items);

        if (GlobalServerProperty.Instance().ServerType == ServerType.MASTER)
            query = query.Include(i => i.RestaurantIngredientsServerMap);

        var _out = query.FirstOrDefault(w => w.ID == id);
        if (_out != null)
            return getRestaurantIngredient(_out);
        return null;
    }

    /// <summary>
    /// Copies entity fields into the model. The stored integer MaterialType becomes the enum or
    /// null. ItemCode and ItemDescription are filled only when the linked item was loaded.
    /// ServerMaps is filled only on a master, with each map's EntityID set to this ingredient's ID.
    /// </summary>
    private RestaurantIngredientModel getRestaurantIngredient(RestaurantIngredients curr)
    {
        var Out = new RestaurantIngredientModel()
        {
            ID = curr.ID,
            ServerID = curr.ServerID,
            Code = curr.Code,
            NumerationID = curr.NumerationID,
            Ingredient = curr.Ingredient,
            Description = curr.Description,
            Enabled = curr.Enabled,
            AddPrice = curr.AddPrice,
            RemoveDiscount = curr.RemoveDiscount,
            ItemId = curr.ItemId,
            Quantity = curr.Quantity,
            MaterialType = curr.MaterialType.ToEnumOrNull<MaterialType>(),
            CreatedBy = curr.CreatedBy,
            CreationDate = curr.CreationDate.ToDateTime(),
            UpdateBy = curr.UpdateBy,
            UpdateDate = curr.UpdateDate.ToDateTime(),
        };
        if (curr.Items != null)
        {
            Out.ItemCode = curr.Items.ItemCode;
            Out.ItemDescription = curr.Items.Description;
        }
        if (GlobalServerProperty.Instance().ServerType == ServerType.MASTER && curr.RestaurantIngredientsServerMap != null)
        {
            Out.ServerMaps = curr.RestaurantIngredientsServerMap.Select(
                                            s => new ServerMapModel()
                                            {
                                                ID = s.ID,
                                                EntityID = curr.ID,
                                                ServerID = s.ServerSlaveID,
                                            }
                                    ).ToArray();
        }
        return Out;
    }

    /// <summary>
    /// Inserts when model.ID is 0. Otherwise it loads the tracked row and returns null if that row
    /// no longer exists. A new row takes CreatedBy and CreationDate from the model's UpdateBy and
    /// UpdateDate, and dates are stored as ticks.
    /// </summary>
    private RestaurantIngredientModel? addOrUpdateRestaurantIngredient(DatabaseEntities db, RestaurantIngredientModel model)
    {
        RestaurantIngredients? restaurantIngredients;
        if (model.ID == 0)
        {
            restaurantIngredients = new()
            {
                CreatedBy = model.UpdateBy,
                CreationDate = model.UpdateDate.Ticks,
            };
        }
        else
        {
            restaurantIngredients = db.RestaurantIngredients.FirstOrDefault(t => t.ID == model.ID);
            if (restaurantIngredients == null)
                return null;
        }
        restaurantIngredients.Code = model.Code;
        restaurantIngredients.NumerationID = model.NumerationID;
        restaurantIngredients.Ingredient = model.Ingredient;
        restaurantIngredients.Description = model.Description;
        restaurantIngredients.Enabled = model.Enabled;
        restaurantIngredients.AddPrice = model.AddPrice;
        restaurantIngredients.RemoveDiscount = model.RemoveDiscount;
        restaurantIngredients.ItemId = model.ItemId;
        restaurantIngredients.Quantity = model.Quantity;
        restaurantIngredients.MaterialType = model.MaterialType?.ToInt();
        restaurantIngredients.UpdateBy = model.UpdateBy;
        restaurantIngredients.UpdateDate = model.UpdateDate.Ticks;

        if (model.ID == 0)
            db.RestaurantIngredients.SingleInsert(restaurantIngredients);
        else
            db.RestaurantIngredients.SingleMerge(restaurantIngredients);
        // Maps are written after the ingredient because they need restaurantIngredients.ID, which
        // a new row has only after its insert.
        AddOrUpdateServerMapRestaurantIngredients(db, model, restaurantIngredients.ID);

        // The ingredient is re-read so the caller gets the stored values and the freshly written
        // maps.
        return getRestaurantIngredient(db,restaurantIngredients.ID);
    }

    /// <summary>
    /// Makes the stored map rows for entityID match model.ServerMaps. BulkSynchronize is keyed on
    /// ID and limited to this ingredient's rows. Rows for this ingredient that are missing from the
    /// list are deleted, listed rows are inserted or updated, and other ingredients' maps are left
    /// alone.
    /// </summary>
    private void AddOrUpdateServerMapRestaurantIngredients(DatabaseEntities db, RestaurantIngredientModel model, long entityID)
    {
        var onlines = model.ServerMaps.Select(s => new RestaurantIngredientsServerMap()
        {
            ID = s.ID,
            RestaurantIngredientID = entityID,
            ServerSlaveID = s.ServerID,
        }).ToArray();
        // An empty list deletes all of this ingredient's maps directly in the database.
        if (onlines.Length > 0)
            db.RestaurantIngredientsServerMap.BulkSynchronize(onlines, opt =>
            {
                opt.ColumnPrimaryKeyExpression = k => k.ID;
                opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.RestaurantIngredientID;
            });
        else
            db.RestaurantIngredientsServerMap.Where(w => w.RestaurantIngredientID == entityID).DeleteFromQuery();
    }

    /// <summary>
    /// Deletes by ID in the database without loading the row. It returns true even when no row
    /// matched.
    /// </summary>
    private bool deleteRestaurantIngredient(DatabaseEntities db, RestaurantIngredientModel model)
    {
        db.RestaurantIngredients
            .Where(w => w.ID == model.ID)
            .DeleteFromQuery();
        return true;
    }


    /// <summary>
    /// A null collection yields an empty array. Otherwise the entries are returned in ascending
    /// SortOrder.
    /// </summary>
    private RestaurantItemIngredientModel[] getRestaurantItemIngredientModels(ICollection<RestaurantItemIngredients>? itemIngredients)
    {
        if (itemIngredients == null)
            return Array.Empty<RestaurantItemIngredientModel>();
        List<RestaurantItemIngredientModel> Out = new();
        foreach (var curr in itemIngredients.OrderBy(o => o.SortOrder))
        {
            Out.Add(getRestaurantItemIngredientModel(curr));
        }
        return Out.ToArray();
    }

    /// <summary>
    /// Returns null for a null entry. The ingredient code and name are copied only when the linked
    /// ingredient was loaded.
    /// </summary>
    private RestaurantItemIngredientModel? getRestaurantItemIngredientModel(RestaurantItemIngredients curr)
    {
        if (curr == null)
            return null;
        var Out = new RestaurantItemIngredientModel()
        {
            ID = curr.ID,
            ItemId = curr.ItemId,
            IngredientId = curr.IngredientId,
            Quantity = curr.Quantity,
            MaterialType = curr.MaterialType.ToEnumOrNull<MaterialType>(),
            IsRemovable = curr.IsRemovable,
            SortOrder = curr.SortOrder
        };
        if (curr.RestaurantIngredients != null)
        {
            Out.IngredientCode = curr.RestaurantIngredients.Code;
            Out.IngredientDescription = curr.RestaurantIngredients.Ingredient;
        }
        return Out;
    }

}
