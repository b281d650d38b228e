/*
 * Reads, counts, saves and deletes warehouses through an Entity Framework context. Each warehouse
 * is paired with an accounting sub-account that is created or renamed along with it, and on a
 * master server its server-map rows are loaded and synchronized too. The file also holds the
 * shared helpers the rest of the partial class uses: expression combining, the Instance factories
 * that hand back one new DbManager cast to each requested interface, transaction wrappers that log
 * failures instead of throwing, and page-range calculators.
 */
using Common;
using Common.Enum;
using Common.GlobalProperties;
using Common.Helper;
using Common.Helper.Extention;
using DbManager.Interfaces;
using DbManager.DbOperatons;
using System;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Linq.Expressions;

// ReSharper disable once CheckNamespace

namespace DbManager
{
  public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry,
    IDbCashCategories, IDbCap, IDbEvents, IDbCoupons,
    IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry,
    IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList,
    IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant,
    IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics,
    IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution,
    IDbTicketsType, IDbVat, IDbLettureIa,
    IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup,
    IDbPriceGroups
  {
    const int ArticoliCivettaIa = 10;
    const int MaxArticoliCivettaIa = 30;

    #region Warehouse

    /// <summary>
    /// Returns one page of warehouses sorted by name, each with its linked account's balance. The
    /// row count is only queried when the filter asks for all rows. Skip and Take get lambdas so
    /// the bounds go into the SQL as parameters. The OrderBy is required before Skip.
    /// </summary>
    private Common.Model.WarehouseModel[] getWarehouses(DatabaseEntities db, Common.Model.Filter.WarehouseFilter filter)
    {
      var whereFilter = getWarehousesFilter(db, filter);

      var (start, count) = getStartAndStopVirtualization(() => db.Warehouses.AsNoTracking().Count(whereFilter), filter);
      // getStartAndStopVirtualization returns an end index, not a size, so the page size is end
      // minus start; for example (50, 75) takes 25 rows.
      var takeValue = count - start;

      var warehouses = db.Warehouses.AsNoTracking().Where(whereFilter).Include(i => i.AccountingAccounts)
        .OrderBy(o => o.Warehouse).Skip(() => start).Take(() => takeValue).ToArray();

      var ret = new System.Collections.Generic.List<Common.Model.WarehouseModel>();
      foreach (var w in warehouses)
        ret.Add(getWarehouse(db, w, w.AccountingAccounts));
      return ret.ToArray();
    }

    /// <summary>
    /// Uses the same filter as getWarehouses, so the total matches the rows that paging walks
    /// through.
    /// </summary>
    private int getWarehousesCount(DatabaseEntities db, Common.Model.Filter.WarehouseFilter filter)
    {
      var whereFilter = getWarehousesFilter(db, filter);
      return db.Warehouses.AsNoTracking().Count(whereFilter);
    }

    /// <summary>
    /// An ID of 0 returns null without querying. The server-map rows are included only on a master
    /// server, because only then does the model builder read them.
    /// </summary>
    private Common.Model.WarehouseModel getWarehouse(DatabaseEntities db, long id)
    {
      if (id == 0) return null;
      var query = db.Warehouses.Where(u => u.ID == id);
      if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
        query = query.Include(i => i.WarehousesServerMap);
      var curr = query.AsNoTracking().Include(i => i.AccountingAccounts).FirstOrDefault();
      return getWarehouse(db, curr, curr?.AccountingAccounts);
    }

    /// <summary>
    /// Builds the API model from an entity row, with a balance of 0 when no account is loaded.
    /// Dates are stored as ticks and converted back. On a master server, ServerMaps is rebuilt from
    /// the included map rows; otherwise it keeps the model's default.
    /// </summary>
    private Common.Model.WarehouseModel getWarehouse(DatabaseEntities db, Warehouses curr,
      AccountingAccounts accountingAccounts)
    {
      if (curr == null) return null;
      Common.Model.WarehouseModel model = new Common.Model.WarehouseModel()
      {
        ID = curr.ID,
        ServerID = curr.ServerID,
        Warehouse = curr.Warehouse,
        AccountingAccountId = curr.SubAccountingAccount,
        Value = accountingAccounts?.Value ?? 0,
        CreatedBy = curr.CreatedBy,
        CreationDate = curr.CreationDate.ToDateTime(),
        UpdateDate = curr.UpdateDate.ToDateTime(),
        UpdateBy = curr.UpdateBy,
        ServerSlaveId = curr.ServerSlaveID,
        CediCode = curr.CediCode
      };
      if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
      {
        var mapServer = new System.Collections.Generic.List<Common.Model.ServerMapModel>();
        foreach (var m in curr.WarehousesServerMap)
        {
          mapServer.Add(new Common.Model.ServerMapModel() { ID = m.ID, EntityID = curr.ID, ServerID = m.ServerSlaveID });
        }

        model.ServerMaps = mapServer.ToArray();
      }
      return model;
    }

    /// <summary>
    /// Creates or updates a warehouse and its accounting sub-account, then reloads it by ID so the
    /// caller gets the stored state, including server maps on a master.
    /// </summary>
    private Common.Model.WarehouseModel addOrUpdateWarehouse(DatabaseEntities db, Common.Model.WarehouseModel currModel)
    {
      Warehouses curr;
      AccountingAccounts accAcc;
      if (currModel.ID == 0)
      {
        //Register warehouse empty
        //Register accounting accounts
        var mainId = db.ServerConfig.AsNoTracking()
          .Select(s => s.WarehousesAccount).FirstOrDefault();
        if (!db.AccountingAccounts.Any(t => t.ID == mainId)) mainId = 0;
        accAcc = new AccountingAccounts
        {
          AccountingAccount = currModel.Warehouse,
          IsSubAccount = true,
          Value = 0,
          AccountingAccountShort = StringExtender.Left(currModel.Warehouse, 10),
          MainAccountID = mainId,
          BySystem = true,
          UpdateDate = currModel.UpdateDate.Ticks,
          UpdateBy = currModel.UpdateBy,
          CreationDate = currModel.UpdateDate.Ticks,
          CreatedBy = currModel.UpdateBy,
        };
        // The account is inserted immediately because the new warehouse row needs its ID in
        // SubAccountingAccount.
        db.AccountingAccounts.SingleInsert(accAcc);
        curr = new Warehouses()
        {
          CreationDate = currModel.UpdateDate.Ticks,
          CreatedBy = currModel.UpdateBy,
          SubAccountingAccount = accAcc.ID,
          ServerSlaveID = currModel.ServerSlaveId
        };
      }
      else
      {
        // The existing account is loaded untracked and merged with the new name, so the account
        // label follows the warehouse name.
        curr = db.Warehouses.FirstOrDefault(u => u.ID == currModel.ID);
        accAcc = db.AccountingAccounts.AsNoTracking().Where(w => w.ID == curr.SubAccountingAccount).FirstOrDefault();
        accAcc.AccountingAccount = currModel.Warehouse;
        db.AccountingAccounts.SingleMerge(accAcc);
      }

      curr.Warehouse = currModel.Warehouse;
      curr.UpdateDate = currModel.UpdateDate.Ticks;
      curr.UpdateBy = currModel.UpdateBy;
      curr.CediCode = currModel.CediCode;
      // The server slave can change only on an existing warehouse, and only while no document or
      // item ledger entry references it. Otherwise an exception stops the save, after the account
      // rename has already been merged.
      if (curr.ServerSlaveID != currModel.ServerSlaveId && currModel.ID > 0)
      {
        if (db.Documents.Where(w => w.WarehouseId.HasValue && w.WarehouseId.Value == currModel.ID).Any())
          throw new Exception("Impossible change server slave associated to warehouses because yet used on documents.");
        if (db.ItemLeadgerEntry.Where(w => w.WarehouseId == currModel.ID).Any())
          throw new Exception("Impossible change server slave associated to warehouses because yet used on Item Leadger Entry.");
        curr.ServerSlaveID = currModel.ServerSlaveId;
      }
      db.Warehouses.SingleMerge(curr);
      AddOrUpdateServerMapWarehouses(db, currModel, curr.ID);
      return getWarehouse(db, curr.ID);
    }

    /// <summary>
    /// ServerMaps must not be null. Existing rows are matched by ID, and the delete step covers
    /// only rows of this warehouse, so its maps missing from the list are removed without touching
    /// other warehouses.
    /// </summary>
    private void AddOrUpdateServerMapWarehouses(DatabaseEntities db, Common.Model.WarehouseModel model, long entityID)
    {
      var mapServer = model.ServerMaps.Select(s => new WarehousesServerMap()
      {
        ID = s.ID,
        WarehousesID = entityID,
        ServerSlaveID = s.ServerID,
      }).ToArray();
      if (mapServer.Length > 0)
        db.WarehousesServerMap.BulkSynchronize(mapServer, (opt) =>
        {
          opt.ColumnPrimaryKeyExpression = (k) => k.ID;
          opt.ColumnSynchronizeDeleteKeySubsetExpression = (s) => s.WarehousesID;
        });
      else
        db.WarehousesServerMap.Where(w => w.WarehousesID == entityID).DeleteFromQuery();
    }

    /// <summary>
    /// Deletes by query, the sub-account first and then the warehouse, using the IDs carried by the
    /// model. It returns true whenever no exception is thrown.
    /// </summary>
    private bool deleteWarehouse(DatabaseEntities db, Common.Model.WarehouseModel warehouseModel)
    {
      db.AccountingAccounts.Where(w => w.ID == warehouseModel.AccountingAccountId).DeleteFromQuery();
      db.Warehouses.Where(w => w.ID == warehouseModel.ID).DeleteFromQuery();
      return true;
    }
    #endregion

    /// <summary>
    /// Lets callers build filters step by step from optional parts. Two nulls give null, one null
    /// gives the other expression unchanged, and two expressions are joined by DBUtility.AndAlso
    /// with isOrElse passed through.
    /// </summary>
    private Expression<Func<T, bool>> AndAlso<T>(Expression<Func<T, bool>> baseExpr, Expression<Func<T, bool>> secondExpr, bool isOrElse = false)
    {
      if (baseExpr == null && secondExpr == null) return null;
      if (baseExpr == null) baseExpr = secondExpr;
      else if (secondExpr != null)
        baseExpr = DBUtility.AndAlso(baseExpr, secondExpr, isOrElse);
      return baseExpr;
    }

    /// <summary>
    /// Only this single-type overload catches failures: it logs them and returns default(T) instead
    /// of throwing.
    /// </summary>
    public static void Instance<T>(out T i0) where T : IDbInterface
    {
      try
      {
        i0 = (T)instance(new[] { typeof(T) });
      }
      catch (Exception ex)
      {
        Logger.Error(ex, Logger.UnhandledException);
        i0 = default(T);
      }
    }

    public static void Instance<T0, T1>(out T0 i0, out T1 i1) where T0 : IDbInterface where T1 : IDbInterface
    {
      // Every out parameter receives the same DbManager instance, cast to each requested
      // interface.
      var res = instance(new[] { typeof(T0), typeof(T1) });
      i0 = (T0)res;
      i1 = (T1)res;
    }

    public static void Instance<T0, T1, T2>(out T0 i0, out T1 i1, out T2 i2)
      where T0 : IDbInterface
      where T1 : IDbInterface
      where T2 : IDbInterface
    {
      var res = instance(new[] { typeof(T0), typeof(T1), typeof(T2) });
      i0 = (T0)res;
      i1 = (T1)res;
      i2 = (T2)res;
    }

    public static void Instance<T0, T1, T2, T3>(out T0 i0, out T1 i1, out T2 i2, out T3 i3)
      where T0 : IDbInterface
      where T1 : IDbInterface
      where T2 : IDbInterface
      where T3 : IDbInterface
    {
      var res = instance(new[] { typeof(T0), typeof(T1), typeof(T2), typeof(T3) });
      i0 = (T0)res;
      i1 = (T1)res;
      i2 = (T2)res;
      i3 = (T3)res;
    }

    public static void Instance<T0, T1, T2, T3, T4>(out T0 i0, out T1 i1, out T2 i2, out T3 i3, out T4 i4)
      where T0 : IDbInterface
      where T1 : IDbInterface
      where T2 : IDbInterface
      where T3 : IDbInterface
      where T4 : IDbInterface
    {
      var res = instance(new[] { typeof(T0), typeof(T1), typeof(T2), typeof(T3), typeof(T4) });
      i0 = (T0)res;
      i1 = (T1)res;
      i2 = (T2)res;
      i3 = (T3)res;
      i4 = (T4)res;
    }

    public static void Instance<T0, T1, T2, T3, T4, T5>(out T0 i0, out T1 i1, out T2 i2, out T3 i3, out T4 i4, out T5 i5)
      where T0 : IDbInterface
      where T1 : IDbInterface
      where T2 : IDbInterface
      where T3 : IDbInterface
      where T4 : IDbInterface
      where T5 : IDbInterface
    {
      var res = instance(new[] { typeof(T0), typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5) });
      i0 = (T0)res;
      i1 = (T1)res;
      i2 = (T2)res;
      i3 = (T3)res;
      i4 = (T4)res;
      i5 = (T5)res;
    }

    public static void Instance<T0, T1, T2, T3, T4, T5, T6>(out T0 i0, out T1 i1, out T2 i2, out T3 i3, out T4 i4, out T5 i5, out T6 i6)
      where T0 : IDbInterface
      where T1 : IDbInterface
      where T2 : IDbInterface
      where T3 : IDbInterface
      where T4 : IDbInterface
      where T5 : IDbInterface
      where T6 : IDbInterface
    {
      var res = instance(new[] { typeof(T0), typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6) });
      i0 = (T0)res;
      i1 = (T1)res;
      i2 = (T2)res;
      i3 = (T3)res;
      i4 = (T4)res;
      i5 = (T5)res;
      i6 = (T6)res;
    }

    public static void Instance<T0, T1, T2, T3, T4, T5, T6, T7>(out T0 i0, out T1 i1, out T2 i2, out T3 i3, out T4 i4,
      out T5 i5, out T6 i6, out T7 i7)
      where T0 : IDbInterface
      where T1 : IDbInterface
      where T2 : IDbInterface
      where T3 : IDbInterface
      where T4 : IDbInterface
      where T5 : IDbInterface
      where T6 : IDbInterface
      where T7 : IDbInterface
    {
      var res = instance(new[] { typeof(T0), typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6), typeof(T7) });
      i0 = (T0)res;
      i1 = (T1)res;
      i2 = (T2)res;
      i3 = (T3)res;
      i4 = (T4)res;
      i5 = (T5)res;
      i6 = (T6)res;
      i7 = (T7)res;
    }

    /// <summary>
    /// Commits when the handler returns normally. On any exception it logs and returns without
    /// rethrowing, and disposing the uncommitted transaction rolls it back.
    /// </summary>
    public static void ExecuteTransaction(DatabaseEntities db, ExecuteTransactionHandler executeTransaction)
    {
      using (var transaction = db.Database.BeginTransaction())
      {
        try
        {
          executeTransaction(transaction);
          transaction.Commit();
        }
        catch (Exception ex)
        {
          Logger.Error(ex, Logger.UnhandledException);
          db = new DatabaseEntities();
        }
      }
    }

    /// <summary>
    /// Returns the handler's result, or default(T) when it fails. Validation errors are logged one
    /// property at a time before the exception. Reset then clears pending changes so the same
    /// context can be used again.
    /// </summary>
    public static T ExecuteTransaction<T>(DatabaseEntities db, ExecuteTransactionHandler<T> executeTransaction)
    {
      T result = default(T);
      using (var transaction = db.Database.BeginTransaction())
      {
        try
        {
          result = executeTransaction(transaction);
          transaction.Commit();
        }
        catch (Exception e)
        {
          if (e is DbEntityValidationException validationException)
            foreach (var itemValidation in validationException.EntityValidationErrors)
              foreach (var itemError in itemValidation.ValidationErrors)
                Logger.Error($"{itemError.PropertyName} - {itemError.ErrorMessage}", Logger.UnhandledException);
          Logger.Error(e, Logger.UnhandledException);
          Reset(db);
        }
      }
      return result;
    }

    /// <summary>
    /// Undoes pending changes in the change tracker: modified entries go back to Unchanged, deleted
    /// ones are reloaded from the database, and added ones are detached. The entries are copied to
    /// an array first, because changing their state while enumerating the tracker would alter the
    /// sequence.
    /// </summary>
    public static void Reset(System.Data.Entity.DbContext context)
    {
      foreach (var entry in context.ChangeTracker.Entries()
                                   .Where(e => !(e.State == System.Data.Entity.EntityState.Unchanged)).ToArray())
      {
        switch (entry.State)
        {
        case System.Data.Entity.EntityState.Modified:
          entry.State = System.Data.Entity.EntityState.Unchanged;
          break;
        case System.Data.Entity.EntityState.Deleted:
          // Deleted entries are reloaded from the database.
          entry.Reload();
          break;
        case System.Data.Entity.EntityState.Added:
          // Added entries are not in the database yet, so they are detached.
          entry.State = System.Data.Entity.EntityState.Detached;
          break;
        }
      }
    }

    public static bool IsSet => DatabaseEntities.IsSet;

    /// <summary>
    /// The requested types are only checked for emptiness. A new DbManager implements every IDb
    /// interface, so the casts in the Instance overloads succeed for any of them.
    /// </summary>
    static IDbInterface instance(Type[] dbFunctions)
    {
      if (dbFunctions.Length == 0) return null;
      return new DbManager();
    }

    (int start, int stop) getStartAndStop(int count, Common.Model.Filter.GenericFilter filter)
    {
      var start = (filter.CurrentPage - 1) * filter.ItemsPerPage;
      var stop = start + filter.ItemsPerPage;
      if (stop > count) stop = count;
      // A page size of 0 on page 1 gives stop 0, which is widened to the whole count.
      if (stop == 0) stop = count;
      if (filter.CurrentPage == 0 && filter.ItemsPerPage == 0) stop = count;
      return (start, stop);
    }

    (int start, int stop) getStartAndStopVirtualization(Func<int> countRows, Common.Model.Filter.GenericFilter filter)
    {
      // Uses zero-based pages. With All or a page size of 0 it counts the rows and returns (0,
      // count), using 1 instead of 0 so the page size is never zero.
      if (filter.All || filter.ItemsPerPage == 0)
      {
        var count = countRows();
        return (0, count > 0 ? count : 1);
      }
      else
      {
        // This range is not clamped to the row count. For example, page 2 with 25 per page gives
        // (50, 75).
        var start = filter.CurrentPage * filter.ItemsPerPage;
        var stop = start + filter.ItemsPerPage;
        return (start, stop);
      }
    }

    (int start, int stop) getStartAndStopVirtualization(int count, Common.Model.Filter.GenericFilter filter)
    {
      var start = filter.CurrentPage * filter.ItemsPerPage;
      var stop = start + filter.ItemsPerPage;
      if (stop > count) stop = count;
      if (stop == 0) stop = count;
      if (filter.CurrentPage == 0 && filter.ItemsPerPage == 0) stop = count;
      if (filter.All)
      {
        start = 0;
        stop = count;
      }
      return (start, stop);
    }

    /// <summary>
    /// Instance version of ExecuteTransaction: it commits on success, and on failure it logs and
    /// returns without rethrowing, leaving the uncommitted transaction to roll back on dispose.
    /// </summary>
    void executeTransaction(DatabaseEntities db, ExecuteTransactionHandler executeTransaction)
    {
      using (var transaction = db.Database.BeginTransaction())
      {
        try
        {
          executeTransaction(transaction);
          transaction.Commit();
        }
        catch (Exception e)
        {
          Logger.Error(e, Logger.UnhandledException);
          db = new DatabaseEntities();
        }
      }
    }
  }
}
