/*
 * Stores the extra addresses of a customer or supplier, queries and sums payment ledger entries,
 * and inserts item lot and expiration rows. The count, paged list and summary readers all use one
 * filter expression builder on PaymentsLeadgerEntry, and the list turns each row into a model
 * through a shared mapper. Saving addresses loads or creates each row and copies its fields. It
 * then merges or synchronizes the set, scoped by the customer or supplier key, and a full
 * synchronize with an empty list deletes every address of that owner. Every method uses the
 * DatabaseEntities context passed in by the caller.
 */
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using StandardHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Z.BulkOperations;
using Z.EntityFramework.Plus;

namespace DbManager
{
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
        /// The owner is custID when it is set and suppID otherwise, so custID wins when both are
        /// given. When both are null, the rows are built but nothing is written. New rows get both
        /// ids, and existing rows keep their stored owner ids. When onlyAddOrUpdate is true, rows
        /// missing from the array stay in place. Otherwise the array becomes the owner's complete
        /// set.
        /// </summary>
        private void addOrUpdateOtherLocations(DatabaseEntities db, long? suppID, long? custID, OtherLocationModel[] otherLocationModel, bool onlyAddOrUpdate)
        {
            List<OtherLocations> souce = new List<OtherLocations>();

            foreach (var loc in otherLocationModel)
            {
                // This runs one query per location. A model whose ID matches no row, such as a new
                // address with ID 0, produces a new entity instead.
                var entry = db.OtherLocations.Where(w => w.ID == loc.ID).FirstOrDefault();

                if (entry == null)
                    entry = new OtherLocations() { CustID = custID, SuppID = suppID };

                entry.Location = loc.Location;
                entry.Address = loc.Address;
                entry.City = loc.City;
                entry.Country = loc.Country;
                entry.PostalCode = loc.PostalCode;
                entry.Province = loc.Province;

                souce.Add(entry);
            }
            // BulkMerge only inserts or updates. BulkSynchronize below also deletes rows that are
            // not in the list, and the subset expression limits those deletions to rows with the
            // same CustID or SuppID as the list.
            if (onlyAddOrUpdate)
            {
                if (custID != null)
                    db.OtherLocations.BulkMerge(souce, a => { a.ColumnSynchronizeDeleteKeySubsetExpression = c => c.CustID; });
                else if (suppID != null)
                    db.OtherLocations.BulkMerge(souce, a => { a.ColumnSynchronizeDeleteKeySubsetExpression = c => c.SuppID; });

            }
            else
            {
                // An empty list gives the synchronize call no owner key to limit its deletions, so
                // that case deletes by owner explicitly.
                if (souce.Count > 0)
                {//se ho lista da salvare la uso per fare questa sunccronizzazione
                    if (custID != null)
                        db.OtherLocations.BulkSynchronize(souce, a => { a.ColumnSynchronizeDeleteKeySubsetExpression = c => c.CustID; });
                    else if (suppID != null)
                        db.OtherLocations.BulkSynchronize(souce, a => { a.ColumnSynchronizeDeleteKeySubsetExpression = c => c.SuppID; });
                }
                else
                {//se non ho righe da inserire le rimuovo tutte
                    if (custID != null)
                        db.OtherLocations.Where(w => w.CustID == custID).DeleteFromQuery();
                    else if (suppID != null)
                        db.OtherLocations.Where(w => w.SuppID == suppID).DeleteFromQuery();
                }
            }
        }

        /// <summary>
        /// Deletes straight in the database by ID without loading the entity, and returns true even
        /// when no row matched.
        /// </summary>
        private bool deleteOtherLocation(DatabaseEntities db, OtherLocationModel otherLocationModel)
        {
            db.OtherLocations.Where(w => w.ID == otherLocationModel.ID).DeleteFromQuery();
            return true;
        }




        /// <summary>
        /// Builds one predicate for every ledger reader. CycleType is always required, and ID and
        /// the two codes are ANDed when present. Date bounds are compared as ticks because the
        /// entity stores EntryDate and Documents.Date as numbers.
        /// </summary>
        private Expression<Func<DbOperatons.PaymentsLeadgerEntry, bool>> getPaymentLeadgerEntryFilter(DatabaseEntities db, PaymentsLeadgerEntryFilter filter)
        {
            long? fromDatetimePayTick = filter.FromDatePayment?.Ticks;
            long? toDatetimePayTick = filter.ToDatePayment?.Ticks;
            long? fromDatetimeDocTick = filter.FromDateDocument?.Ticks;
            long? toDatetimeDocTick = filter.ToDateDocument?.Ticks;

            // For example, with FromDatePayment and SupplierId set and IsOrLogic true, the result
            // is CycleType == type AND (EntryDate >= from OR SupplierId == id).
            var type = filter.CycleType.ToInt();

            Expression<Func<DbOperatons.PaymentsLeadgerEntry, bool>> expr = l => l.CycleType == type;
            if (filter.ID != null)
                expr = expr.AndAlso<DbOperatons.PaymentsLeadgerEntry>(l => l.ID == filter.ID.Value);

            // Both sides are lowered, so the code match ignores case whatever the database
            // collation is.
            if (!filter.PaymentCode.IsNullOrEmpties())
                expr = expr.AndAlso<DbOperatons.PaymentsLeadgerEntry>(l => l.Payments.PaymentCode.ToLower() == filter.PaymentCode.ToLower());

            if (!filter.DocumentCode.IsNullOrEmpties())
                expr = expr.AndAlso<DbOperatons.PaymentsLeadgerEntry>(l => l.Documents.Code.ToLower() == filter.DocumentCode.ToLower());

            // The criteria from here on are joined by IsOrLogic among themselves, then ANDed as one group.
            Expression<Func<DbOperatons.PaymentsLeadgerEntry, bool>> crit = null;
            if (fromDatetimePayTick != null)
                crit = crit.AndAlso<DbOperatons.PaymentsLeadgerEntry>(l => l.EntryDate >= fromDatetimePayTick, filter.IsOrLogic);

            if (toDatetimePayTick != null)
                crit = crit.AndAlso<DbOperatons.PaymentsLeadgerEntry>(l => l.EntryDate <= toDatetimePayTick, filter.IsOrLogic);

            if (fromDatetimeDocTick != null)
                crit = crit.AndAlso<DbOperatons.PaymentsLeadgerEntry>(l => l.Documents.Date >= fromDatetimeDocTick, filter.IsOrLogic);

            if (toDatetimeDocTick != null)
                crit = crit.AndAlso<DbOperatons.PaymentsLeadgerEntry>(l => l.Documents.Date <= toDatetimeDocTick, filter.IsOrLogic);


            if (filter.SupplierId != null)
                crit = crit.AndAlso<DbOperatons.PaymentsLeadgerEntry>(l => l.SupplierId == filter.SupplierId.Value, filter.IsOrLogic);

            if (filter.CustomerId != null)
                crit = crit.AndAlso<DbOperatons.PaymentsLeadgerEntry>(l => l.CustomerId == filter.CustomerId.Value, filter.IsOrLogic);

            if (filter.Closed != null)
                crit = crit.AndAlso<DbOperatons.PaymentsLeadgerEntry>(l => l.Closed == filter.Closed.Value, filter.IsOrLogic);

            return expr.AndAlso(crit);
        }

        /// <summary>
        /// AsNoTracking keeps the count from attaching entities to the context.
        /// </summary>
        private int getPaymentLeadgerEntryCount(DatabaseEntities db, PaymentsLeadgerEntryFilter filter)
        {
            var expr = this.getPaymentLeadgerEntryFilter(db, filter);
            return db.PaymentsLeadgerEntry.AsNoTracking().Count(expr);
        }

        /// <summary>
        /// The paging helper gets a deferred count and the filter, and returns a start and stop
        /// index. For start 20 and stop 40, Take(20) returns the 21st to 40th newest matching
        /// entries.
        /// </summary>
        private Common.Model.PaymentsLeadgerEntryModel[] getPaymentLeadgerEntryModels(DatabaseEntities db, PaymentsLeadgerEntryFilter filter)
        {
            Expression<Func<DbOperatons.PaymentsLeadgerEntry, bool>> expr = getPaymentLeadgerEntryFilter(db, filter);

            (int start, int stop) = getStartAndStopVirtualization(() => db.PaymentsLeadgerEntry.Count(expr), filter);

            List<PaymentsLeadgerEntryModel> list = new List<Common.Model.PaymentsLeadgerEntryModel>();
            // The mapping below reads Documents and Payments without null checks, so both are
            // loaded here. Skip needs the ordering, which puts the newest entries first. The
            // lambda form of Skip sends the start as a parameter; Take gets the page size as a value.
            var items = db.PaymentsLeadgerEntry.IncludeOptimized(i => i.Documents).IncludeOptimized(i => i.Payments).IncludeOptimized(i => i.Customers).IncludeOptimized(i => i.Suppliers).Where(expr).OrderByDescending(o => o.EntryDate).Skip(() => start).Take(stop - start).ToArray();
            // Each row is mapped while the context is still open, so the included navigations are
            // read from memory.
            foreach (var item in items)
            {
                list.Add(getPaymentsLeadgerEntry(db, item));
            }


            return list.ToArray();

        }

        /// <summary>
        /// The query groups by Closed and the loop adds the groups together, so the totals cover
        /// open and closed entries alike. For example, 3 closed entries worth 100 and 2 open
        /// entries worth 50 give TotalPayments 5 and Total 150. When nothing matches, the response
        /// keeps its default values.
        /// </summary>
        private Common.Service.ServiceModel.AccountingLeadgerEntry.GetSummaryPaymentsLegerEntryResponse getSummaryPaymentsLegerEntry(DatabaseEntities db, PaymentsLeadgerEntryFilter filter)
        {
            Expression<Func<DbOperatons.PaymentsLeadgerEntry, bool>> expr = getPaymentLeadgerEntryFilter(db, filter);

            var items = db.PaymentsLeadgerEntry.AsNoTracking().Where(expr).GroupBy(g => g.Closed).Select(s => new { Closed = s.Key, TotalPayments = s.Count(), Total = s.Sum(ss => ss.ValueLine) }).ToArray();

            Common.Service.ServiceModel.AccountingLeadgerEntry.GetSummaryPaymentsLegerEntryResponse response = new Common.Service.ServiceModel.AccountingLeadgerEntry.GetSummaryPaymentsLegerEntryResponse();
            foreach (var item in items)
            {
                response.TotalPayments += item.TotalPayments;
                response.Total += item.Total;
            }
            return response;
        }

        /// <summary>
        /// Documents and Payments are dereferenced directly and must be loaded. Suppliers and
        /// Customers are read null-safely, so an entry without one of them maps to a null name.
        /// Stored ticks are converted back to DateTime.
        /// </summary>
        private PaymentsLeadgerEntryModel getPaymentsLeadgerEntry(DatabaseEntities db, DbOperatons.PaymentsLeadgerEntry ile)
        {
            return new Common.Model.PaymentsLeadgerEntryModel()
            {
                ID = ile.ID,
                SupplierId = ile.SupplierId,
                CustomerId = ile.CustomerId,
                EntryDate = ile.EntryDate.ToDateTime(),
                Closed = ile.Closed,
                CycleType = ile.CycleType.ToEnum<Common.Enum.CycleType>(),
                DocumentCode = ile.Documents.Code,
                DocumentDate = ile.Documents.Date.ToDateTime(),
                DocumentId = ile.DocumentId,
                PaymentId = ile.PaymentId,
                PaymentLineId = ile.PaymentLineId,
                PaymentsCode = ile.Payments.PaymentCode,
                PaymentsDate = ile.Payments.PaymentDate.ToDateTime(),
                RateId = ile.RateId,
                Supplier = ile?.Suppliers?.Society,
                Customer = ile?.Customers?.Customer,
                ValueLine = ile.ValueLine
            };
        }

        /// <summary>
        /// Supplier and Warehouse must be non-null because their ID is read directly. A null
        /// Expiration is stored as null, and UpdateDate is set to the local time in ticks.
        /// </summary>
        private void addItemExpiration(DatabaseEntities db, ItemLotsAndExpirationModel itemExpirationsModel)
        {
            var model = new DbOperatons.ItemLotsAndExpirations()
            {
                ItemId = itemExpirationsModel.ItemId,
                Quantity = itemExpirationsModel.Quantity,
                QuantityRemains = itemExpirationsModel.QuantityRemains,
                Closed = itemExpirationsModel.Closed,
                SupplierId = itemExpirationsModel.Supplier.ID,
                Expiration = itemExpirationsModel.Expiration?.Ticks,
                Lot = itemExpirationsModel.Lots,
                DateRecived = itemExpirationsModel.DataRecived.Ticks,
                DocumentLineId = itemExpirationsModel.DocumentLineId,
                WarehouseId = itemExpirationsModel.Warehouse.ID,
                UpdateDate = System.DateTime.Now.Ticks

            };

            // SingleInsert writes the row immediately through the bulk library rather than waiting
            // for SaveChanges.
            db.SingleInsert(model);
        }
    }
}
