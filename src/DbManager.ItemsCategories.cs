/*
 * Reads item categories into ItemsCategoryModel objects and writes them back, including their
 * image files on disk and their links to slave servers. Read queries go through
 * getItemsCategoriesFilter, which builds one predicate from the filter. Results are paged by start
 * and end positions, then mapped row by row, and child categories are mapped recursively. Writes
 * insert or merge a single row and then re-read it. Server-map changes are pushed down to every
 * descendant sub-category. Deleting a category reparents its children and clears the category on
 * its items.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Common.GlobalProperties;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using Common.Enum;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using Z.BulkOperations;
using Z.EntityFramework.Plus;

namespace DbManager
{
    public partial class DbManager : IDbItemsCategories
    {
        /// <summary>
        /// Seeds the predicate with ID &gt; 0 so that each optional condition can be ANDed on. The
        /// category type always applies. Setting both OnlySubCategory and OnlyMainCategories asks
        /// for IsSubCategory to be true and false at once, so no row matches.
        /// </summary>
        private Expression<Func<ItemsCategories, bool>> getItemsCategoriesFilter(DatabaseEntities db, ItemsCategoriesFilter filter)
        {
            Expression<Func<ItemsCategories, bool>> expr = l => l.ID > 0;
            expr = expr.AndAlso(l => l.CategoryType == (int)filter.CategoryType);
            if (filter.ID != null)
                expr = expr.AndAlso(l => l.ID == filter.ID);
            if (!filter.Category.IsNullOrEmpties())
                expr = expr.AndAlso(l => l.Category.Contains(filter.Category));

            if (filter.OnlySubCategory)
                expr = expr.AndAlso(l => l.IsSubCategory == true);
            if (filter.OnlyMainCategories)
                expr = expr.AndAlso(l => l.IsSubCategory == false);
            if (filter.OnlyRootCategories)
                expr = expr.AndAlso(l => l.MainCategory == null || l.MainCategory == (long?)0);
            if (!filter.MainCategory.IsNullOrEmpties())
            {
                // Looks the parent up by exact name, without checking its category type. If no row
                // has that name, the condition is skipped and the result is not narrowed.
                long? mainCategoryID = db.ItemsCategories.AsNoTracking()
               .Where(f => f.Category == filter.MainCategory)
               .Select(s => (long?)s.ID).FirstOrDefault();
                if (mainCategoryID != null)
                    expr = expr.AndAlso(l => l.MainCategory == mainCategoryID);
            }
            if (filter.MainCategoryID != null)
            {
                // Uses the sub-category IDs found under the parent, not the parent's direct
                // children. See getSubCategory.
                long[] categoriesID = getSubCategory(db, filter.MainCategoryID.Value);
                expr = expr.AndAlso(l => categoriesID.Contains(l.ID));
            }

            return expr;
        }
        private ItemsCategoryModel[] getItemsCategories(DatabaseEntities db, ItemsCategoriesFilter filter)
        {
            // The All flag bypasses the filter and paging entirely.
            if (filter.All)
            {
                return getAllTreeCategory(db, filter.CategoryType, filter.WithImage);
            }
            else
            {
                Expression<Func<ItemsCategories, bool>> expr = getItemsCategoriesFilter(db, filter);
                (int start, int end) = getStartAndStopVirtualization(() => db.ItemsCategories.AsNoTracking().Count(expr), filter);

                List<ItemsCategoryModel> result = new();

                var itemsCat = db.ItemsCategories.AsNoTracking().Where(expr);

                // Children are loaded and mapped only when no "Only" restriction is set.
                // Restricted queries return models whose SubCategories is null.
                bool withSubCategory = (!filter.OnlyMainCategories && !filter.OnlySubCategory && !filter.OnlyRootCategories);
                if (withSubCategory)
                    itemsCat = itemsCat.Include(i => i.ItemsCategories1);

                // For example, start 20 and end 40 take 20 rows after skipping 20, ordered by name
                // so pages stay stable.
                int takeValue = end - start;
                foreach (var curr in itemsCat.OrderBy(o => o.Category).Skip(() => start).Take(() => takeValue).ToArray())
                {
                    result.Add(getItemsCategory(db, curr, withSubCategory, filter.WithImage));
                }
                return result.ToArray();
            }
        }
        /// <summary>
        /// Counts with the same predicate as the paged read. It ignores All and paging.
        /// </summary>
        private int getItemsCategoriesCount(DatabaseEntities db, ItemsCategoriesFilter filter)
        {
            Expression<Func<ItemsCategories, bool>> expr = getItemsCategoriesFilter(db, filter);
            return db.ItemsCategories.AsNoTracking().Count(expr);
        }
        /// <summary>
        /// Walks down from the given category. Sub-category children are collected, while
        /// non-sub-category children are recursed into, and the start category itself is never
        /// included. For example, A with children B (sub) and C (main), where C has child D (sub),
        /// gives [B, D].
        /// </summary>
        private long[] getSubCategory(DatabaseEntities db, long mainCategoryId)
        {
            ItemsCategories[] cats = db.ItemsCategories.AsNoTracking()
                .Where(t => t.MainCategory == mainCategoryId).OrderBy(c => c.Category).ToArray();
            List<long> mainCategoriesID = new();

            foreach (ItemsCategories item in cats)
            {
                if (item.IsSubCategory)
                    mainCategoriesID.Add(item.ID);
                else
                    mainCategoriesID.AddRange(getSubCategory(db, item.ID));
            }
            return mainCategoriesID.ToArray();
        }
        /// <summary>
        /// The ID is expected to match a row, because the overload below reads the row's fields
        /// directly. Leaf servers also load the server-map rows.
        /// </summary>
        private ItemsCategoryModel getItemsCategory(DatabaseEntities db, long id, bool withSubCategory, bool withImage = false)
        {
            var query = db.ItemsCategories.Where(u => u.ID == id);
            if (GlobalServerProperty.Instance().ServerType == ServerType.ServerLeaf)
                query = query.Include(i => i.ItemsCategoriesServerMap);
            
                var curr = query
                .AsNoTracking()
                .FirstOrDefault();
            
            return getItemsCategory(db, curr, withSubCategory, withImage);
        }
        /// <summary>
        /// A null MainCategory maps to 0, so callers treat 0 as "root". Dates are stored as ticks
        /// and converted back here.
        /// </summary>
        private ItemsCategoryModel getItemsCategory(DatabaseEntities db, ItemsCategories curr, bool withSubCategory, bool withImage = false)
        {
            ItemsCategoryModel result = new()
            {
                ID = curr.ID,
                ServerID = curr.ServerID,
                CategoryType = (CategoryType)curr.CategoryType,
                Category = curr.Category,
                Description = curr.Description,
                IsSubCategory = curr.IsSubCategory,
                MainCategory = curr.MainCategory ?? 0,
                Color = curr.Color,
                PrinterId = curr.PrinterId,
                SkipKitchenPrint = curr.SkipKitchenPrint,
                AllowHalf = curr.AllowHalf,
                FormatGroupId = curr.FormatGroupId,
                SubCategories = withSubCategory ? getSubItemsCategories(db, curr.ItemsCategories1) : null,
                ImportAlias = curr.ImportAlias,
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateDate = curr.UpdateDate.ToDateTime(),
                UpdateBy = curr.UpdateBy
            };

            // An image is attached only when requested and the stored path points to an existing
            // file. Otherwise Image stays unset.
            if (withImage && !curr.ImagePath.IsNullOrEmpties() && File.Exists(curr.ImagePath))
                result.Image = File.ReadAllBytes(curr.ImagePath);
            return result;
        }

        /// <summary>
        /// Children are always mapped with their own sub-categories, but never with images.
        /// </summary>
        private ItemsCategoryModel[] getSubItemsCategories(DatabaseEntities db, ICollection<ItemsCategories> childs)
        {
            List<ItemsCategoryModel> result = new();
            foreach (var curr in childs)
                result.Add(getItemsCategory(db, curr, true, false));
            return result.ToArray();
        }
        /// <summary>
        /// Import rows are matched by ImportAlias. If an alias already exists, the stored category
        /// is returned unchanged and nothing is written. The parent is resolved by its import alias
        /// and falls back to 0 (root) when not found.
        /// </summary>
        private ItemsCategoryModel addOrUpdateItemsCategory(DatabaseEntities db, ItemsCategoryModel itemsCategoryModel, bool updateImg)
        {
            ItemsCategories curr;
            if (itemsCategoryModel._IsImport)
            {
                var existed = db.ItemsCategories.AsNoTracking().Where(w => w.ImportAlias == itemsCategoryModel.ImportAlias).FirstOrDefault();
                if (existed != null)
                    return getItemsCategory(db, existed.ID, false, false);

                var mainCategory = db.ItemsCategories.AsNoTracking().Where(w => w.ImportAlias == itemsCategoryModel.ImportAliasMainCat).FirstOrDefault();
                itemsCategoryModel.MainCategory = mainCategory?.ID ?? 0;
            }
            // An ID of 0 means a new row. Its creation stamp is taken from the update date and
            // user.
            if (itemsCategoryModel.ID == 0)
            {
                curr = new()
                {
                    CreationDate = itemsCategoryModel.UpdateDate.Ticks,
                    CreatedBy = itemsCategoryModel.UpdateBy,
                };
            }
            else
            {
                // The row is loaded untracked and later written back with SingleMerge, not through
                // change tracking.
                curr = db.ItemsCategories.AsNoTracking().FirstOrDefault(u => u.ID == itemsCategoryModel.ID);
            }

            curr.Category = itemsCategoryModel.Category;
            curr.CategoryType = (int)itemsCategoryModel.CategoryType;
            curr.IsSubCategory = itemsCategoryModel.IsSubCategory;
            curr.MainCategory = itemsCategoryModel.MainCategory;
            curr.Description = itemsCategoryModel.Description ;
            curr.ImportAlias = itemsCategoryModel.ImportAlias ;
            curr.Color = itemsCategoryModel.Color;
            curr.PrinterId = itemsCategoryModel.PrinterId;
            curr.SkipKitchenPrint = itemsCategoryModel.SkipKitchenPrint;
            curr.AllowHalf = itemsCategoryModel.AllowHalf;
            curr.FormatGroupId = itemsCategoryModel.FormatGroupId;
            curr.UpdateDate = itemsCategoryModel.UpdateDate.Ticks;
            curr.UpdateBy = itemsCategoryModel.UpdateBy;

            // After the insert, the row's ID is used to name the image file and to re-read the
            // row.
            if (itemsCategoryModel.ID == 0)
                db.ItemsCategories.SingleInsert(curr);
            else
                db.ItemsCategories.SingleMerge(curr);

            if (updateImg)
            {
                // Builds a path such as <folder>\ItemsCategory_42.jpg for ID 42.
                string imgPath = GlobalServerProperty.Instance().ItemsCategoryImageFolder + string.Format(@"\ItemsCategory_{0}.jpg", curr.ID);
                // An empty image removes the file and clears the stored path.
                if (itemsCategoryModel.Image.IsNullOrEmpty())
                {
                    if (File.Exists(imgPath))
                        File.Delete(imgPath);
                    curr.ImagePath = null;
                }
                else
                {
                    File.WriteAllBytes(imgPath, itemsCategoryModel.Image);
                    curr.ImagePath = imgPath;
                }

                // ImagePath is written with a separate update query because the row was already
                // inserted or merged above.
                db.ItemsCategories.Where(w => w.ID == curr.ID).UpdateFromQuery(u => new ItemsCategories { ImagePath = curr.ImagePath });
            }

            // Re-reads the saved row with its sub-categories, so the caller gets the stored state.
            return getItemsCategory(db, curr.ID, true, false);
        }

        /// <summary>
        /// Synchronizes the category's own server maps. The delete subset on ItemCategoryID limits
        /// deletions to this category's rows that are missing from the list. An empty list deletes
        /// all of this category's maps directly.
        /// </summary>
        private void AddOrUpdateServerMapItemsCategories(DatabaseEntities db, ItemsCategoryModel itemsCategoryModel, long entityID)
        {
            var serverMaps = itemsCategoryModel.ServerMaps.Select(s => new ItemsCategoriesServerMap
            {
                ID = s.ID,
                ItemCategoryID = entityID,
                ServerSlaveID = s.ServerID
            }).ToArray();

            if (serverMaps.Length != 0)
                db.ItemsCategoriesServerMap.BulkSynchronize(serverMaps, opt => { opt.ColumnPrimaryKeyExpression = k => k.ID; opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.ItemCategoryID; });
            else
                db.ItemsCategoriesServerMap.Where(w => w.ItemCategoryID == entityID).DeleteFromQuery();

            long[] allSubCategory = getSubCategory(db, entityID);
            // Loads the whole server-map table keyed by (server, category). ToDictionary throws if
            // a pair appears twice.
            var serverMapsExisting = db.ItemsCategoriesServerMap.AsNoTracking().ToDictionary(k => (k.ServerSlaveID, k.ItemCategoryID), v => v.ID);
            List<ItemsCategoriesServerMap> maps = [];
            // Builds one row for each (server, descendant) pair. For example, 2 servers and 3
            // descendants give 6 rows. Existing pairs reuse their ID so BulkMerge updates them
            // instead of inserting duplicates. Descendant maps for servers no longer listed are
            // left in place.
            foreach (var curr in itemsCategoryModel.ServerMaps)
            {
                foreach (long itemsCatID in allSubCategory)
                {
                    ItemsCategoriesServerMap x = new ItemsCategoriesServerMap()
                    {
                        ItemCategoryID = itemsCatID,
                        ServerSlaveID = curr.ServerID
                    };
                    if (serverMapsExisting.TryGetValue((curr.ServerID, itemsCatID),out long id))
                        x.ID = id;

                    maps.Add(x);
                }
            }
            // Bumps the descendants' UpdateDate to the model's update date.
            db.ItemsCategories.Where(w => allSubCategory.Contains(w.ID)).UpdateFromQuery(u => new ItemsCategories { UpdateDate = itemsCategoryModel.UpdateDate.Ticks });
            db.ItemsCategoriesServerMap.BulkMerge(maps);
        }
        /// <summary>
        /// The row is loaded with tracking because Remove needs a tracked entity.
        /// </summary>
        private bool deleteItemsCategory(DatabaseEntities db, ItemsCategoryModel itemsCategoryModel)
        {
            var curr = db.ItemsCategories
                .FirstOrDefault(u => u.ID == itemsCategoryModel.ID);

            // Direct children move up to the deleted category's parent as given in the model, or
            // to 0 (root) when that is null.
            db.ItemsCategories
                .Where(w => w.MainCategory == itemsCategoryModel.ID)
                .UpdateFromQuery(u => new ItemsCategories { MainCategory = itemsCategoryModel.MainCategory ?? 0 });

            // Items in the category are left with no category. These update queries run before the
            // row itself is removed and saved.
            db.Items
                .Where(w => w.Category == itemsCategoryModel.ID)
                .UpdateFromQuery(u => new DbOperatons.Items { Category = null });

            db.ItemsCategories.Remove(curr);
            db.BatchSaveChanges();
            // Returns true whenever no exception is thrown.
            return true;
        }
    }
}
