/*
 * Restaurant formats are counted, read in pages, created or updated, and deleted here, with each
 * format tied to a named format group. The public interface methods open their own
 * DatabaseEntities context and call the private helpers inside executeTransaction at
 * ReadCommitted. The count and the paged read share one predicate built by
 * getRestaurantFormatsFilter. Writes resolve or create the group first, then keep one default per
 * group. Deletes, and updates that move a format to another group, end by removing groups that no
 * longer have any format.
 */
#nullable disable
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using MySqlConnector;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.SqlTypes;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
namespace DbManager
{
  /// <summary>
  /// Class with all database functions
  /// </summary>
  public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
  {
    int IDbRestaurant.GetRestaurantFormatsCount(RestaurantFormatsFilter filter)
    {
      // A null filter is replaced by a newly constructed RestaurantFormatsFilter, so the predicate
      // builder never dereferences null.
      using (DatabaseEntities databaseEntities = new DatabaseEntities(true, 180))
        return databaseEntities.ReadWithNolock(trans => databaseEntities.RestaurantFormats.AsNoTracking().Count(getRestaurantFormatsFilter(filter ?? new RestaurantFormatsFilter(null, false, true))));
    }

    RestaurantFormatModel IDbRestaurant.AddOrUpdateRestaurantFormat(RestaurantFormatModel model)
    {
      using (DatabaseEntities dbContext = new DatabaseEntities(false, 180))
      {
        RestaurantFormatModel res = null;
        // The lambda reports success only when the helper produced a model, so a rejected model
        // gives false to executeTransaction and null to the caller.
        executeTransaction(dbContext, transaction =>
        {
          res = addOrUpdateRestaurantFormat(dbContext, model);
          return res != null;
        }, IsolationLevel.ReadCommitted);
        return res;
      }
    }

    bool IDbRestaurant.DeleteRestaurantFormats(RestaurantFormatModel[] models)
    {
      using (DatabaseEntities dbContext = new DatabaseEntities(false, 180))
        return executeTransaction(dbContext, transaction =>
        {
          // A null array becomes empty, so nothing is deleted, but empty groups are still cleaned
          // up afterwards.
          long[] ids = (models ?? new RestaurantFormatModel[0]).Select(m => m.ID).ToArray();
          // Prices referring to the formats are deleted before the formats, so no price row is
          // left pointing at a removed format.
          dbContext.RestaurantItemFormatPrices.Where(w => ids.Contains(w.FormatId)).DeleteFromQuery();
          dbContext.RestaurantFormats.Where(w => ids.Contains(w.ID)).DeleteFromQuery();
          removeEmptyFormatGroups(dbContext);
          return true;
        }, IsolationLevel.ReadCommitted);
    }

    private Expression<Func<RestaurantFormats, bool>> getRestaurantFormatsFilter(RestaurantFormatsFilter filter)
    {
      // ID > 0 and the optional ID match are always joined with AND, whatever IsOrLogic says.
      Expression<Func<RestaurantFormats, bool>> restaurantFormatsFilter = l => l.ID > 0L;
      if (filter.ID.HasValue)
        restaurantFormatsFilter = restaurantFormatsFilter.AndAlso(l => l.ID == filter.ID.Value, false);
      // The optional criteria are collected separately so that IsOrLogic joins them only to each
      // other.
      Expression<Func<RestaurantFormats, bool>> crit = null;
      if (!filter.Format.IsNullOrEmpties())
        crit = crit.AndAlso(l => l.Format.Contains(filter.Format), filter.IsOrLogic);
      if (filter.GroupId.HasValue)
        crit = crit.AndAlso(l => l.GroupId == filter.GroupId.Value, filter.IsOrLogic);
      if (filter.Enabled.HasValue)
        crit = crit.AndAlso(l => l.Enabled == filter.Enabled.Value, filter.IsOrLogic);
      // Example: Format "Large", Enabled true and IsOrLogic set give ID > 0 AND (Format contains
      // "Large" OR Enabled).
      return restaurantFormatsFilter.AndAlso(crit);
    }

    private RestaurantFormatModel[] getRestaurantFormats(
      DatabaseEntities db,
      RestaurantFormatsFilter filter)
    {
      Expression<Func<RestaurantFormats, bool>> restaurantFormatsFilter = getRestaurantFormatsFilter(filter);
      // Group names are loaded once into a dictionary so each row can get its GroupName without a
      // join.
      Dictionary<long, string> dictionary = db.RestaurantFormatGroups.AsNoTracking().ToDictionary(g => g.ID, g => g.FormatGroup);
      // Ordering by group, sort order, then name keeps page boundaries stable between requests.
      IQueryable<RestaurantFormats> source = db.RestaurantFormats.AsNoTracking().Where(restaurantFormatsFilter).OrderBy(o => o.GroupId).ThenBy(o => o.SortOrder).ThenBy(o => o.Format);
      if (!filter.All)
      {
        (int start, int num) = getStartAndStopVirtualization(() => db.RestaurantFormats.AsNoTracking().Count(restaurantFormatsFilter), filter);
        // The helper returns a start index and an end index, so the page size is their difference.
        // For example, start 20 and end 40 skip 20 rows and take 20.
        int takeValue = num - start;
        source = source.Skip(() => start).Take(() => takeValue);
      }
      // Rows are materialized first so the mapping, which uses the dictionary and ToDateTime, runs
      // in memory.
      return source.ToArray().Select(f => toRestaurantFormatModel(f, dictionary)).ToArray();
    }

    private static RestaurantFormatModel toRestaurantFormatModel(RestaurantFormats curr, Dictionary<long, string> groups)
    {
      return new RestaurantFormatModel()
      {
        ID = curr.ID,
        GroupId = curr.GroupId,
        GroupName = !curr.GroupId.HasValue || !groups.TryGetValue(curr.GroupId.Value, out string str) ? null : str,
        Format = curr.Format,
        SortOrder = curr.SortOrder,
        Enabled = curr.Enabled,
        IsDefault = curr.IsDefault,
        PriceMultiplier = curr.PriceMultiplier,
        PriceAdd = curr.PriceAdd,
        ExtrasMultiplier = curr.ExtrasMultiplier,
        RoundingStep = curr.RoundingStep,
        StockMultiplier = curr.StockMultiplier,
        CreatedBy = curr.CreatedBy,
        CreationDate = curr.CreationDate.ToDateTime(),
        UpdateBy = curr.UpdateBy,
        UpdateDate = curr.UpdateDate.ToDateTime()
      };
    }

    private RestaurantFormatModel addOrUpdateRestaurantFormat(
      DatabaseEntities db,
      RestaurantFormatModel model)
    {
      // A null model or a blank format name is rejected with null, which makes the caller's
      // transaction report failure.
      if (model == null || string.IsNullOrWhiteSpace(model.Format))
        return null;
      // The author falls back to "System" and is cut to 20 characters. One tick value stamps every
      // write in this call.
      string author = string.IsNullOrWhiteSpace(model.UpdateBy) ? "System" : model.UpdateBy;
      if (author.Length > 20)
        author = author.Substring(0, 20);
      long ticks = DateTime.Now.Ticks;
      // A format must end up in an existing or newly created group. Otherwise nothing is written.
      long? groupId = resolveFormatGroup(db, model, author, ticks);
      if (!groupId.HasValue)
        return null;
      RestaurantFormats row;
      long? previousGroupId;
      // ID 0 means a new row. A non-zero ID that matches no row is rejected.
      if (model.ID == 0L)
      {
        row = new RestaurantFormats()
        {
          CreatedBy = author,
          CreationDate = ticks
        };
        previousGroupId = null;
      }
      else
      {
        row = db.RestaurantFormats.FirstOrDefault(t => t.ID == model.ID);
        if (row == null)
          return null;
        previousGroupId = row.GroupId;
      }
      row.GroupId = groupId;
      string format = model.Format.Trim();
      row.Format = format.Length > 30 ? format.Substring(0, 30) : format;
      row.SortOrder = model.SortOrder;
      // A default format is always stored as enabled.
      row.Enabled = model.Enabled || model.IsDefault;
      row.IsDefault = model.IsDefault;
      // Non-positive multipliers fall back to 1.0. A rounding step below 0.1, such as 0.05, is
      // raised to 0.1.
      row.PriceMultiplier = model.PriceMultiplier > 0.0 ? model.PriceMultiplier : 1.0;
      row.PriceAdd = model.PriceAdd;
      row.ExtrasMultiplier = model.ExtrasMultiplier > 0.0 ? model.ExtrasMultiplier : 1.0;
      row.RoundingStep = model.RoundingStep >= 0.1 ? model.RoundingStep : 0.1;
      row.StockMultiplier = model.StockMultiplier > 0.0 ? model.StockMultiplier : 1.0;
      row.UpdateBy = author;
      row.UpdateDate = ticks;
      if (model.ID == 0L)
      {
        db.RestaurantFormats.SingleInsert(row);
      }
      else
      {
        db.RestaurantFormats.SingleMerge(row);
      }
      // Setting this format as default clears the flag on every other format in the same group,
      // leaving at most one default per group.
      if (model.IsDefault)
        db.RestaurantFormats.Where(w => w.ID != row.ID && w.IsDefault && w.GroupId == groupId).UpdateFromQuery(u => new RestaurantFormats()
        {
          IsDefault = false
        });
      // Only an update that moves a format to a different group can leave its old group empty. New
      // rows skip this check.
      if (previousGroupId.HasValue)
      {
        if (previousGroupId != groupId)
          removeEmptyFormatGroups(db);
      }
      // The groups are reloaded because a new group may have been inserted, and the row is re-read
      // so the result shows the stored values.
      Dictionary<long, string> dictionary = db.RestaurantFormatGroups.AsNoTracking().ToDictionary(g => g.ID, g => g.FormatGroup);
      return toRestaurantFormatModel(db.RestaurantFormats.AsNoTracking().First(w => w.ID == row.ID), dictionary);
    }

    private long? resolveFormatGroup(
      DatabaseEntities db,
      RestaurantFormatModel model,
      string by,
      long now)
    {
      // A non-blank name takes precedence over GroupId. It is trimmed, cut to 30 characters and
      // matched exactly, and a new group is created when no match exists.
      string groupName = (model.GroupName ?? string.Empty).Trim();
      if (groupName.Length > 30)
        groupName = groupName.Substring(0, 30);
      if (groupName.Length > 0)
      {
        RestaurantFormatGroups existing = db.RestaurantFormatGroups.AsNoTracking().FirstOrDefault(g => g.FormatGroup == groupName);
        if (existing != null)
          return existing.ID;
        RestaurantFormatGroups created = new RestaurantFormatGroups()
        {
          FormatGroup = groupName,
          CreatedBy = by,
          CreationDate = now,
          UpdateBy = by,
          UpdateDate = now
        };
        db.RestaurantFormatGroups.SingleInsert(created);
        return created.ID;
      }
      // Without a name, GroupId is accepted only if that group exists. Otherwise null is returned
      // and the caller rejects the model.
      if (model.GroupId.HasValue && db.RestaurantFormatGroups.AsNoTracking().Any(g => g.ID == model.GroupId.Value))
      {
        return model.GroupId.Value;
      }
      return null;
    }

    private void removeEmptyFormatGroups(DatabaseEntities db)
    {
      // A group counts as empty when no format row references its ID.
      long[] empty = db.RestaurantFormatGroups.AsNoTracking().Where(g => !db.RestaurantFormats.Any(f => f.GroupId == g.ID)).Select(g => g.ID).ToArray();
      if (empty.Length == 0)
        return;
      // References from categories and items are cleared before the groups are deleted, so neither
      // keeps an id of a removed group.
      db.ItemsCategories.Where(w => w.FormatGroupId.HasValue && empty.Contains(w.FormatGroupId.Value)).UpdateFromQuery(u => new ItemsCategories()
      {
        FormatGroupId = null
      });
      db.Items.Where(w => w.FormatGroupId.HasValue && empty.Contains(w.FormatGroupId.Value)).UpdateFromQuery(u => new Items()
      {
        FormatGroupId = null
      });
      db.RestaurantFormatGroups.Where(g => empty.Contains(g.ID)).DeleteFromQuery();
    }

    private RestaurantItemFormatPriceModel[] getItemFormatPrices(
      DatabaseEntities db,
      long itemId)
    {
      // The per-item price lookup is cached for each context, built by buildFormatPricesByItem
      // when first needed. An item with no prices gets an empty array.
      return !_formatPricesByItem.GetValue(db, buildFormatPricesByItem).TryGetValue(itemId, out RestaurantItemFormatPriceModel[] restaurantItemFormatPriceModelArray) ? new RestaurantItemFormatPriceModel[0] : restaurantItemFormatPriceModelArray;
    }
  }
}
