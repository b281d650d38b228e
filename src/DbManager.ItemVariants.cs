/*
 * Reads, filters, pages, saves and deletes item variants and their variant lines, mapping between
 * entity rows and models. One predicate built by getItemVariantFilter drives both the paged list
 * and the count, so both see the same rows. Reads use no-tracking queries, and dates are stored as
 * tick counts and converted in both directions. Saving writes the variant row first, then syncs
 * its lines under the new or existing ID, then reloads the variant with its lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using Common.Helper.Extention;
using Common.Helper;
using System.Web;
using StandardHelper.Helper;
using System.Data.Entity.Core.Objects;
using Z.EntityFramework.Plus;
using System.Runtime.Serialization.Json;

namespace DbManager
{
  public partial class DbManager
  {
        private Expression<Func<DbOperatons.ItemVariant, bool>> getItemVariantFilter(DatabaseEntities db, ItemVariantFilter filter)
        {
            // Starts from a predicate matching every positive ID, so each optional condition can
            // be chained with AndAlso and an empty filter still yields a usable expression.
            Expression<Func<DbOperatons.ItemVariant, bool>> expr = l => l.ID > 0;

            if (filter.ID.HasValue)
                expr = expr.AndAlso(l => l.ID == filter.ID.Value);

            // Matching is a case-insensitive substring test: a filter Code of "ab" lower-cases on
            // both sides and matches a stored code "XABY".
            if (filter.Code.IsNullOrEmpties() == false)
                expr = expr.AndAlso(l => l.Code.ToLower().Contains(filter.Code.ToLower()));

            if (filter.Description.IsNullOrEmpties() == false)
                expr = expr.AndAlso(l => l.Description.ToLower().Contains(filter.Description.ToLower()));

            return expr;
        }

        private ItemVariantModel[] getItemVariants(DatabaseEntities db, ItemVariantFilter filter)
        {
            Expression<Func<DbOperatons.ItemVariant, bool>> expr = getItemVariantFilter(db, filter);

            (int start, int stop) = getStartAndStopVirtualization(() => db.ItemVariant.AsNoTracking().Count(expr), filter);
            // Example: start 20 and stop 40 skip 20 rows and take 20; the Skip and Take lambda
            // forms let Entity Framework pass these values as query parameters.
            int takeValue = stop - start;

            List<ItemVariantModel> list = new List<ItemVariantModel>();
            // Sorting by Code before paging keeps page boundaries stable between calls; lines are
            // not loaded for list rows.
            foreach (var curr in db.ItemVariant.AsNoTracking().Where(expr).OrderBy(o => o.Code).Skip(() => start).Take(() => takeValue).ToArray())
                list.Add(this.getItemVariant(db, curr, false));

            return list.ToArray();
        }

        private int getItemVariantCount(DatabaseEntities db, ItemVariantFilter filter)
        {
            Expression<Func<DbOperatons.ItemVariant, bool>> expr = getItemVariantFilter(db, filter);
            return db.ItemVariant.AsNoTracking().Count(expr);
        }

        private ItemVariantModel getItemVariant(DatabaseEntities db, DbOperatons.ItemVariant curr, bool withLine)
        {
            // A null row yields a null model, so the ID lookup below returns null when nothing
            // matches.
            if (curr == null)
                return null;
            var model = new ItemVariantModel()
            {
                ID = curr.ID,
                Code = curr.Code,
                Description = curr.Description,
                UpdateDate = curr.UpdateDate.ToDateTime(),
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
            };


            // Lines are mapped only on request, because list pages skip them and only the
            // single-item lookup includes them.
            if (withLine)
                model.ItemVariantLines = this.getItemVariantLines(db, curr);

            return model;
        }

        private ItemVariantLineModel[] getItemVariantLines(DatabaseEntities db, DbOperatons.ItemVariant itemVariant)
        {
            List<ItemVariantLineModel> lines = new List<ItemVariantLineModel>();
            foreach (var curr in itemVariant.ItemVariantLine)
            {
                ItemVariantLineModel item = new ItemVariantLineModel()
                {
                    ID = curr.ID,
                    ItemVariantID = curr.ItemVariantID,
                    VariantCode = curr.VariantCode,
                    Description = curr.Description,
                    UpdateBy = curr.UpdateBy,
                    UpdateDate = new DateTime(curr.UpdateDate),
                    CreatedBy = curr.CreatedBy,
                    CreationDate = new DateTime(curr.CreationDate),
                };
                lines.Add(item);
            }
            return lines.ToArray();
        }

        private ItemVariantModel getItemVariant(DatabaseEntities db, long id, bool withLine)
        {
            // An ID of 0 is treated as "no variant" and returns null without querying.
            if (id == 0)
                return null;

            // The lines are included in the query so getItemVariantLines can read them from the
            // detached row.
            var currData = db.ItemVariant
                .AsNoTracking()
                .Include(i => i.ItemVariantLine)
                .Where(u => u.ID == id)
                .FirstOrDefault();

            return getItemVariant(db, currData, withLine);
        }

        private ItemListModel[] getItemVariantLine(DatabaseEntities db, ItemListFilter filter)
        {
            Expression<Func<DbOperatons.ItemList, bool>> expr = getItemListsFilter(db, filter);

            var currConfig = db.ServerConfig.Select(s => s.DefaultWarehouse).FirstOrDefault();
            var pos = db.Warehouses.Select(s => s.ID).FirstOrDefault();

            (int start, int stop) = getStartAndStopVirtualization(() => db.ItemList.AsNoTracking().Count(expr), filter);

            List<ItemListModel> dataList = new List<ItemListModel>();
            int takeValue = stop - start;
            // Items are ordered newest ID first, with their price groups loaded for getItemList.
            foreach (var curr in db.ItemList.AsNoTracking().Where(expr).Include(i => i.PriceGroups).OrderByDescending(o => o.ID).Skip(() => start).Take(() => takeValue).ToArray())
                dataList.Add(getItemList(db, curr));

            return dataList.ToArray();
        }
        #region AddOrUpdate/Delete
        private ItemVariantModel addOrUpdateItemVariant(DatabaseEntities db, ItemVariantModel currModel)
        {
            // An ID of 0 creates a new row whose creation date falls back to the update date and
            // then to the current time, and whose creator falls back to the updater; any other ID
            // loads the existing row as a tracked entity.
            DbOperatons.ItemVariant curr = currModel.ID == 0 ? new DbOperatons.ItemVariant()
            {
                CreationDate = currModel.CreationDate.ToLongOrNull() ?? currModel.UpdateDate.ToLongOrNull() ?? DateTime.Now.Ticks,
                CreatedBy = currModel.CreatedBy ?? currModel.UpdateBy,
            } : db.ItemVariant
                .FirstOrDefault(u => u.ID == currModel.ID);
            curr.Code = currModel.Code;
            curr.Description = currModel.Description;
            curr.UpdateDate = currModel.UpdateDate.ToLongOrNull() ?? DateTime.Now.Ticks;
            curr.UpdateBy = currModel.UpdateBy;

            // The variant row is merged before the lines are built, because each line takes
            // curr.ID as its parent key.
            db.ItemVariant.SingleMerge(curr);

            List<ItemVariantLine> currLines = new List<ItemVariantLine>();

            foreach (var line in currModel.ItemVariantLines)
            {
                ItemVariantLine currLine = populateItemListLine(line, curr.ID);
                currLines.Add(currLine);
            }
            // BulkSynchronize inserts, updates and deletes so the table matches currLines, and the
            // delete subset on ItemVariantID limits removals to lines of this variant; with no
            // lines, this variant's lines are deleted directly.
            if (currLines.Any())
                db.ItemVariantLine.BulkSynchronize(currLines, (a) =>
                {
                    a.ColumnSynchronizeDeleteKeySubsetExpression = c => c.ItemVariantID;
                });
            else
                db.ItemVariantLine
                .Where(w => w.ItemVariantID == curr.ID)
                    .DeleteFromQuery();

            // Reloads from the database, with lines, so the caller gets the stored state.
            return getItemVariant(db, curr.ID, true);
        }

        private ItemVariantLine populateItemListLine(ItemVariantLineModel model, long itemVariantID)
        {
            // The line is built without an ID and takes its dates as tick counts; a missing
            // creator falls back to the updater.
            return new DbOperatons.ItemVariantLine()
            {
                ItemVariantID = itemVariantID,
                VariantCode = model.VariantCode,
                Description = model.Description,
                CreatedBy = model.CreatedBy ?? model.UpdateBy,
                CreationDate = model.CreationDate.Ticks,
                UpdateBy = model.UpdateBy,
                UpdateDate = model.UpdateDate.Ticks,
            };
        }

        private bool deleteItemVariants(DatabaseEntities db, ItemVariantModel currModel)
        {
            // Lines are removed before their parent variant, so no line is left pointing at a
            // deleted variant.
            db.ItemVariantLine
                .Where(u => u.ItemVariantID == currModel.ID)
                .DeleteFromQuery();
            db.ItemVariant
                .Where(u => u.ID == currModel.ID)
                .DeleteFromQuery();

            return true;
        }
        #endregion

    }
}
