/*
 * Exposes the accounting account, ledger entry, cash category, cap, event, coupon, group, item
 * variant and mobile data operations by opening a fresh DatabaseEntities context per call and
 * passing it to same-named lower-case helpers that do the real work. Writes go through
 * executeTransaction, which wraps the helper in one database transaction, commits on success, and
 * on failure logs, reverts tracked changes and rethrows. Reads skip the transaction; some run the
 * helper through db.ReadWithNolock and others call it directly. The mobile operations also use
 * executeTransaction. Every call disposes its own context, except AddOrUpdateCouponDb, which works
 * on a context the caller supplies.
 */
#region Imports.

using DbManager.DbOperatons;
using DbManager.Interfaces;
using Common;
using Common.Helper;
using Common.Model;
using Common.Model.Filter;
using Common.Service.ServiceModel.AccountingLeadgerEntry;
using Common.Service.ServiceModel.Items;
using StandardHelper.Models.Services;
using StandardHelper.Models.Services.Interfaces;
using StandardHelper.Models.Services.Response;
using System;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Linq;
using Z.EntityFramework.Plus;
using Common.Service.ServiceModel.Events;
using StandardHelper.Helper;




#endregion

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbCoupons, IDbEvents, IDbGroups,IDbItemVariant, IDbMobile
    {
       
        #region Extension methods

        /// <summary>
        /// Runs the delegate inside a transaction begun on db at the given isolation level
        /// (ReadCommitted by default) and returns its value. The delegate receives the transaction
        /// but the helpers here ignore it and work through db, which joins the open transaction.
        /// Any exception is logged, the context's tracked changes are reverted, and the same
        /// exception object is thrown again to the caller.
        /// </summary>
        private T executeTransaction<T>(DatabaseEntities db, ExecuteTransactionHandler<T> executeTransaction, System.Data.IsolationLevel isolationLevel = System.Data.IsolationLevel.ReadCommitted)
        {
            T returnValue = default(T);
            // Holds a caught exception so it can be thrown only after the using block has disposed
            // the transaction.
            Exception exception = null;


            // Disposing a DbContextTransaction that was never committed rolls it back, so any
            // failure leaves the database as it was before the call.
            using (DbContextTransaction transaction = db.Database.BeginTransaction(isolationLevel))
            {
                try
                {
                    // Any SaveChanges the delegate performs happens inside this transaction;
                    // nothing becomes permanent until the Commit below.
                    returnValue = executeTransaction(transaction);
                    // If Commit itself throws, the catch below handles it the same way as a
                    // failure in the delegate.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Entity validation failures carry per-property messages that the plain
                    // exception log would not show, so each one is written as "PropertyName -
                    // ErrorMessage" before the exception itself.
                    if (ex is DbEntityValidationException entityException)
                    {
                        foreach (var entityValidationErrors in entityException.EntityValidationErrors)
                        {
                            foreach (var validationError in entityValidationErrors.ValidationErrors)
                            {
                                Logger.Error(validationError.PropertyName + " - " + validationError.ErrorMessage);
                            }
                        }
                    }
                    // Every failure is logged, including the validation case, which then appears
                    // once per property error and once as the whole exception.
                    Logger.Error(ex);
                    //reset DbContext
                    reset(db);
                    // The exception is stored rather than thrown here so that control leaves the
                    // using block first and the transaction is rolled back before the caller sees
                    // the error.
                    exception = ex;
                }
            }
            // On success exception stays null and the delegate's value is returned; default(T) is
            // returned only if the delegate itself returned it.
            if (exception != null)
                throw exception;
            return returnValue;
        }

        /// <summary>
        /// Puts the change tracker back into a consistent state after a failed save so the context
        /// does not try to replay the same changes. Added entries are dropped from tracking, while
        /// Modified and Deleted entries get their values reloaded from the database. Unchanged
        /// entries are left alone.
        /// </summary>
        private void reset(System.Data.Entity.DbContext context)
        {
            // ToArray copies the entries first because changing an entry's state alters the
            // tracker's collection and would break a live enumeration.
            foreach (var entry in context.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToArray())
            {
                switch (entry.State)
                {
                    // A newly added entity has no database row to reload from, so detaching it is
                    // the only way to discard it.
                    case EntityState.Added:
                        entry.State = EntityState.Detached;

                        break;
                    // Reload overwrites the entity's current values with the stored row and marks
                    // it Unchanged, which also cancels a pending delete.
                    case EntityState.Modified:
                    case EntityState.Deleted:
                        entry.Reload();
                        break;
                }
            }
        }
        #endregion
        #region AccountingAccount
        /// <summary>
        /// The write methods below all follow this shape: a context built with false as its first
        /// argument, and the helper run through executeTransaction so a failure rolls back.
        /// </summary>
        AccountingAccountsModel IDbAccountingAccounts.AddOrUpdateAccountingAccount(AccountingAccountsModel accountingAccountsModel)
        {
            using (DatabaseEntities db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction => addOrUpdateAccountingAccount(db, accountingAccountsModel));
            }
        }

        bool IDbAccountingAccounts.DeleteAccountingAccount(AccountingAccountsModel accountingAccountsModel)
        {
            using (DatabaseEntities db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction => deleteAccountingAccount(db, accountingAccountsModel));
            }
        }

        /// <summary>
        /// The plain read methods use a context built with true as its first argument and call the
        /// helper directly with no transaction.
        /// </summary>
        AccountingAccountsModel[] IDbAccountingAccounts.GetAccountingAccounts(AccountingAccountFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return getAccountingAccounts(db, filter);
            }
        }

        int IDbAccountingAccounts.GetCount(AccountingAccountFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return getAccountingAccountsCount(db, filter);
            }
        }
        #endregion
        #region AccountingLeadgerEntry

        int IDbAccountingLeadgerEntry.GetCount(AccountingLeadgerEntryFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return getAccountingLeadgerEntryCount(db, filter);
            }
        }


        AccountingLeadgerEntryModel[] IDbAccountingLeadgerEntry.GetAccountingLeadgerEntryModels(AccountingLeadgerEntryFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return getAccountingLeadgerEntryModels(db, filter);
            }
        }

        /// <summary>
        /// The summary response is built by getSummaryAccountingLegerEntry; this method only
        /// supplies the context and returns the result.
        /// </summary>
        GetSummaryAccountingLegerEntryResponse IDbAccountingLeadgerEntry.GetSummaryAccountingLegerEntry(AccountingLeadgerEntryFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return getSummaryAccountingLegerEntry(db, filter);
            }
        }
        #endregion
        #region CashCategory
        CashCategoryModel IDbCashCategories.AddOrUpdateCashCategory(CashCategoryModel model)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction => addOrUpdateCashCategory(db, model));
            }
        }

        bool IDbCashCategories.DeleteCashCategory(CashCategoryModel model)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction => deleteCashCategory(db, model));
            }
        }

        /// <summary>
        /// All deletions share one transaction: if any deleteCashCategory call throws, the
        /// categories already deleted in this call are restored by the rollback. An empty array
        /// deletes nothing and returns true.
        /// </summary>
        bool IDbCashCategories.DeleteCashCategories(
          CashCategoryModel[] models)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, (transaction) =>
                {
                    foreach (var model in models)
                        deleteCashCategory(db, model);
                    return true;
                });
            }
        }

        /// <summary>
        /// Unlike GetCashCategory, the list and count reads run their helper through
        /// db.ReadWithNolock instead of calling it directly.
        /// </summary>
        CashCategoryModel[] IDbCashCategories.GetCashCategories(CashCategoryFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getCashCategories(db, filter));
            }
        }

        CashCategoryModel IDbCashCategories.GetCashCategory(long id)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return getCashCategory(db, id);
            }
        }

        int IDbCashCategories.GetCount(CashCategoryFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getCashCategoriesCount(db, filter));
            }
        }
        #endregion
        #region Cap
        CapTableModel IDbCap.AddOrUpdateCap(CapTableModel nationModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction => addOrUpdateCap(db, nationModel));
            }
        }

        bool IDbCap.DeleteCap(CapTableModel nationModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction => deleteCap(db, nationModel));
            }
        }

        /// <summary>
        /// Deletes every CapTable row whose ID appears among the given models in a single batch
        /// statement. Other fields of the models are not used.
        /// </summary>
        bool IDbCap.DeleteCaps(
          CapTableModel[] nationModels)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                {
                    var ids = nationModels.Select(s => s.ID).ToArray();
                    // DeleteFromQuery from Z.EntityFramework.Plus sends the delete straight to the
                    // database without loading the rows into the context. Tracked entities are
                    // therefore not updated, and an empty ID list deletes nothing.
                    db.CapTable.Where(t => ids.Contains(t.ID)).DeleteFromQuery();
                    return true;
                });
            }
        }

        CapTableModel IDbCap.GetCap(long id)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return getCap(db, id);
            }
        }

        CapTableModel[] IDbCap.GetCaps(CapTableFilter nationFilter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return getCaps(db, nationFilter);
            }
        }

        int IDbCap.GetCount(CapTableFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return getCapsCount(db, filter);
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// Takes bare IDs rather than models. Each deleteEvent call runs in the same transaction,
        /// so a failure on one ID undoes the deletions of the earlier IDs.
        /// </summary>
        bool IDbEvents.DeleteEvents(
          long[] eventIDs)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, (transaction) =>
                {
                    foreach (long eventId in eventIDs)
                        deleteEvent(db, eventId);
                    return true;
                });
            }
        }

        EventModel[] IDbEvents.GetEvents(EventsFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getEvents(db, filter));
            }
        }

        EventModel IDbEvents.GetEvent(long id)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return getEvent(db, id);
            }
        }

        int IDbEvents.GetCount(EventsFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getEventsCount(db, filter));
            }
        }
        /// <summary>
        /// Unlike the other members this is a public method rather than an explicit interface
        /// implementation, so it can be called directly on DbManager.
        /// </summary>
        public EventModel AddOrUpdateEvent(EventModel eventModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction => addOrUpdateEvent(db, eventModel));
            }
        }
        #endregion
        #region Coupons
        CouponModel IDbCoupons.AddOrUpdateCoupon(
          CouponModel CouponModel, bool updateAll)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction => addOrUpdateCoupon(db, CouponModel, updateAll));
            }
        }


        /// <summary>
        /// Uses the caller's context and does not dispose it, so the caller owns its lifetime.
        /// executeTransaction still begins and commits or rolls back its own transaction on that
        /// context, and on failure reset reverts every pending change tracked by it, not only the
        /// coupon's.
        /// </summary>
        CouponModel IDbCoupons.AddOrUpdateCouponDb(DatabaseEntities db, CouponModel CouponModel, bool updateAll)
        {
            return executeTransaction(db, transaction => addOrUpdateCoupon(db, CouponModel, updateAll));
        }

        bool IDbCoupons.DeleteCoupon(CouponModel CouponModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction => deleteCoupon(db, CouponModel));
            }
        }

        /// <summary>
        /// Deletes each coupon in turn inside one transaction; an exception from any deleteCoupon
        /// rolls back the whole batch.
        /// </summary>
        bool IDbCoupons.DeleteCoupons(
          CouponModel[] CouponModels)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                {
                    foreach (var CouponModel in CouponModels)
                        deleteCoupon(db, CouponModel);
                    return true;
                });
            }
        }

        CouponModel IDbCoupons.GetCoupon(long id)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return getCoupon(db, id);
            }
        }

        CouponModel[] IDbCoupons.GetCoupons(CouponsFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getCoupons(db, filter));
            }
        }

        int IDbCoupons.GetCount(CouponsFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getCouponsCount(db, filter));
            }
        }

        CouponModel IDbCoupons.GetCouponForCash(string code)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getCouponForCash(db, code));
            }
        }
        #endregion
       
        #region Groups
        GroupsModel IDbGroups.AddOrUpdateGroups(
          GroupsModel groupsModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction => addOrUpdateGroups(db, groupsModel));
            }
        }

        /// <summary>
        /// Returns false and deletes nothing when any of the groups is used as a sell promo trigger
        /// group. Otherwise all groups are deleted in one transaction and true is returned.
        /// </summary>
        bool IDbGroups.DeleteGroups(
          long[] groupsIDs)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                // This check runs before the transaction starts. Because a null TriggerGroupID is
                // compared as 0, an ID of 0 in groupsIDs matches every trigger that has no group,
                // and the whole call then returns false.
                if (db.SellPromoTrigger.Any(w => groupsIDs.Contains(w.TriggerGroupID ?? 0)))
                    return false;

                // Example: IDs {5, 7} with no trigger referencing either leads to deleteGroups(5)
                // and then deleteGroups(7). If the second call throws, the deletion of group 5 is
                // rolled back as well.
                return executeTransaction(db, (transaction) =>
                {
                    foreach (long groupsID in groupsIDs)
                        deleteGroups(db, groupsID);

                    return true;
                });
            }
        }

        GroupsModel[] IDbGroups.GetGroups(
          GroupsFilter groupsFilter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getGroups(db, groupsFilter));
            }
        }

        /// <summary>
        /// GetGroup and GetItemVariant pass true as the third argument to their helpers; the list
        /// methods go through ReadWithNolock instead.
        /// </summary>
        GroupsModel IDbGroups.GetGroup(long id)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return getGroup(db, id, true);
            }
        }

        int IDbGroups.GetCount(GroupsFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getGroupsCount(db, filter));
            }
        }
        #endregion
       
        #region ItemVariant
        ItemVariantModel IDbItemVariant.AddOrUpdateItemVariant(ItemVariantModel model)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                {
                    return addOrUpdateItemVariant(db, model);
                });
            }
        }

        bool IDbItemVariant.DeleteItemVariants(ItemVariantModel[] models)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, (transaction) =>
                 {
                     foreach (var model in models)
                         deleteItemVariants(db, model);
                     return true;
                 });
            }
        }

        ItemVariantModel[] IDbItemVariant.GetItemVariants(ItemVariantFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getItemVariants(db, filter));
            }
        }
        ItemVariantModel IDbItemVariant.GetItemVariant(long id)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return getItemVariant(db, id, true);
            }

        }

        int IDbItemVariant.GetCount(ItemVariantFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getItemVariantCount(db, filter));
            }
        }
       
        #endregion
       
        #region Mobile

        /// <summary>
        /// The mobile operations use the same write-style context and executeTransaction wrapper as
        /// the writes, so whatever their helpers change is committed together or rolled back on any
        /// exception.
        /// </summary>
        GetBaseWarehousesResponse IDbMobile.GetBaseWarehouses(IGetBaseWarehousesRequest iRequest)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                        {
                            return getBaseWarehouses(db, iRequest);
                        });
            }
        }

        GetMobileStatiticsResponse IDbMobile.GetMobileStatitics(IGetMobileStatiticsRequest iRequest)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                {
                    return getMobileStatitics(db, iRequest);
                });
            }
        }
        #region Event
        /// <summary>
        /// Passes the request to sendDataToBo inside one transaction, so a failure part way through
        /// leaves none of its database changes in place.
        /// </summary>
        SendDataToBoResponse IDbMobile.SendDataToBo(ISendDataToBoRequest iRequest)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                {
                    return sendDataToBo(db, iRequest);
                });
            }
        }

        #endregion

        #endregion
    }
}
