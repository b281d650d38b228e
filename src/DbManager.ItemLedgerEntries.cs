/*
 * Reads item ledger entries for the DbManager partial class. One private method turns an
 * ItemLeadgerEntryFilter into a LINQ predicate, and two others reuse that predicate: one counts
 * the matching rows and one fetches a page of them as ItemLeadgerEntryModel objects. The predicate
 * has a fixed part whose clauses are always ANDed, plus an optional group whose clauses are joined
 * according to filter.IsOrLogic before the two parts are combined. The page query projects columns
 * and related names in SQL, orders newest first and applies a skip and take range derived from the
 * filter. Only after that does it convert ticks and stored integers to dates and enums in memory.
 */
using Common.Enum;
using Common.Model;
using DbManager.Interfaces;
using StandardHelper;
using System;
using System.Linq;
using System.Linq.Expressions;
using DbManager.DbOperatons;
using Common.Model.Filter;
using Common.Helper.Extention;
using System.Data.Entity;
using Common.Helper;

namespace DbManager
    {
        public partial class DbManager : IDbRestaurantDevices,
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
                                            IDbOnStartup, IDbPriceGroups
        {

        // Builds the predicate without running any query. Each caller hands the returned
        // expression to Entity Framework, so the clauses inside these lambdas are evaluated by the
        // database rather than in memory.
        private Expression<Func<ItemLeadgerEntry, bool>> getItemLeadgerEntryFilter(DatabaseEntities db, ItemLeadgerEntryFilter filter)
        {
            // Dates become ticks because EntryDate is compared with a long value. For example, a
            // FromDatetime at midnight of some day becomes that instant's Ticks count, and entries
            // at or after it pass.
            long? fromDatetimeTick = (filter?.FromDatetime == null) ? (long?)null : filter.FromDatetime.Value.Ticks;
            long? toDatetimeTick = (filter?.ToDatetime == null) ? (long?)null : filter.ToDatetime.Value.Ticks;
            // The entry type enum is reduced to its integer so it can be compared with the stored
            // EntryType value; a null filter value means no entry type clause is added.
            int? entryType = (filter?.EntryType == null) ? (int?)null : filter.EntryType.ToInt();

            // The seed clause matches every row with a positive ID, so each later clause always
            // has an expression to AND onto.
            Expression<Func<ItemLeadgerEntry, bool>> filter_linq = l => l.ID > 0;
            // The fixed clauses from here on are ANDed whatever IsOrLogic says, and each one is
            // added only when its filter property is set.
            if (filter.ID != null)
                filter_linq = filter_linq.AndAlso(l => l.ID == filter.ID.Value);

            if (filter.DocumentId != null)
                filter_linq = filter_linq.AndAlso(l => l.DocumentId == filter.DocumentId.Value);

            // A document code is matched through the entry's document line and that line's
            // document, not through the entry's own DocumentId.
            if (filter.DocumentCode.IsNullOrEmpties() == false)
                filter_linq = filter_linq.AndAlso(l => l.DocumentLines.Documents.Code == filter.DocumentCode);

            if (filter.ItemId != null)
                filter_linq = filter_linq.AndAlso(l => l.ItemId == filter.ItemId.Value);

            // An item with several barcodes matches when any one of them equals the given barcode
            // exactly.
            if (!string.IsNullOrEmpty(filter.Barcode))
                filter_linq = filter_linq.AndAlso(l => l.Items.Barcodes.Any(a => a.Barcode == filter.Barcode));

            if (filter.ItemCode.IsNullOrEmpties() == false)
                filter_linq = filter_linq.AndAlso(l => l.Items.ItemCode == filter.ItemCode);

            // From here on each clause passes filter.IsOrLogic to AndAlso in one group ANDed at the
            // end, while the ID, document, item, barcode, code and lot clauses above and below do not.
            Expression<Func<ItemLeadgerEntry, bool>> crit = null;
            // Both date bounds are inclusive: an entry whose EntryDate equals fromDatetimeTick or
            // toDatetimeTick satisfies the clause.
            if (fromDatetimeTick.HasValue)
                crit = crit.AndAlso(l => l.EntryDate >= fromDatetimeTick, filter.IsOrLogic);

            if (toDatetimeTick.HasValue)
                crit = crit.AndAlso(l => l.EntryDate <= toDatetimeTick, filter.IsOrLogic);

            if (filter.WarehouseId != null)
                crit = crit.AndAlso(l => l.WarehouseId == filter.WarehouseId.Value, filter.IsOrLogic);

            if (filter.SupplierId != null)
                crit = crit.AndAlso(l => l.SupplierId == filter.SupplierId.Value, filter.IsOrLogic);

            if (filter.Processed != null)
                crit = crit.AndAlso(l => l.Processed == filter.Processed.Value, filter.IsOrLogic);

            // entryType was computed above, so only a nullable int comparison reaches the SQL and
            // the enum conversion stays out of it.
            if (entryType != null)
                crit = crit.AndAlso(l => l.EntryType == entryType, filter.IsOrLogic);

            // Lot matching is a case-insensitive substring test that lowers both sides, so a
            // filter of "ab" matches a lot "XAB12". This clause joins the fixed part, not the
            // IsOrLogic group.
            if (filter.Lot.IsNullOrEmpties() == false)
                filter_linq = filter_linq.AndAlso(l => l.Lot.ToLower().Contains(filter.Lot.ToLower()));

            // The fixed clauses and the optional group are joined with AND. IsOrLogic therefore
            // only changes how the date, warehouse, supplier, processed and entry type clauses
            // relate to each other.
            return filter_linq.AndAlso(crit);

        }

        // Counts rows with the same predicate that getItemLeadgerEntryModels pages over, so the
        // total agrees with the rows that paging can reach. The Count call runs as a single
        // database query.
        private int getItemLeadgerEntryCount(DatabaseEntities db, ItemLeadgerEntryFilter filter)
        {
            Expression<Func<ItemLeadgerEntry, bool>> filter_linq = getItemLeadgerEntryFilter(db, filter);
            var leadgers = db.ItemLeadgerEntry.AsNoTracking()
                                              .Count(filter_linq);


            return leadgers;
        }

        // Returns one page of matching entries, newest first, mapped to ItemLeadgerEntryModel and
        // carrying names from the related item, warehouse, supplier and document.
        private Common.Model.ItemLeadgerEntryModel[] getItemLeadgerEntryModels(DatabaseEntities db, ItemLeadgerEntryFilter filter)
        {
            Expression<Func<global::DbManager.DbOperatons.ItemLeadgerEntry, bool>> filter_linq = getItemLeadgerEntryFilter(db, filter);

            // The count is passed as a lambda, so the database is counted only if
            // getStartAndStopVirtualization invokes it. The helper returns the first row index of
            // the page and the index just past its end.
            int start, stop;
            (start, stop) = getStartAndStopVirtualization(
                () => db.ItemLeadgerEntry.Count(filter_linq),
                filter);

            // With start 40 and stop 60, takeValue is 20, and the query skips 40 rows and returns
            // positions 40 through 59 in newest-first order.
            int takeValue = stop - start;

            // The anonymous projection runs in SQL and pulls the item description and code,
            // warehouse name, supplier society, and document code and type in one query. Ordering
            // by EntryDate comes before Skip and Take so the page boundaries follow that order.
            // The lambda overloads of Skip and Take from System.Data.Entity send start and
            // takeValue as query parameters.
            var models_linq = db.ItemLeadgerEntry.AsNoTracking()
                                                 .Include(i => i.Documents)
                                                 .Include(i => i.Items)
                                                 .Include(i => i.Warehouses)
                                                 .Include(i => i.Suppliers)
                                                 .Where(filter_linq)
                                                 .Select(s => new
                                                 {
                                                     s.ID,
                                                     s.ItemId,
                                                     s.Items.Description,
                                                     s.WarehouseId,
                                                     s.DocumentLineId,
                                                     s.DocumentId,
                                                     s.SupplierId,
                                                     s.EntryDate,
                                                     s.EntryType,
                                                     s.Quantity,
                                                     s.Lot,
                                                     s.Expirations,
                                                     s.Processed,
                                                     s.BillOfMaterial,
                                                     s.Items.ItemCode,
                                                     s.Warehouses.Warehouse,
                                                     s.Suppliers.Society,
                                                     s.Documents.Code,
                                                     s.Documents.Type
                                                 })
                                                 .OrderByDescending(o => o.EntryDate)
                                                 .Skip(() => start)
                                                 .Take(() => takeValue)
                                                 .AsEnumerable()
                                                 .Select(s =>
                                                       new Common.Model.ItemLeadgerEntryModel
                                                       {
                                                           ID = s.ID,
                                                           ItemId = s.ItemId,
                                                           ItemDescription = s.Description,
                                                           WarehouseId = s.WarehouseId,
                                                           DocumentLineId = s.DocumentLineId,
                                                           DocumentId = s.DocumentId,
                                                           SupplierId = s.SupplierId,
                                                           EntryDate = s.EntryDate.ToDateTime(),
                                                           EntryType = s.EntryType.ToEnum<EntryType>(),
                                                           Quantity = s.Quantity,
                                                           Lot = s.Lot,
                                                           Expiration = s.Expirations.ToDatetimeOrNull(),
                                                           Processed = s.Processed,
                                                           BillOfMaterial = s.BillOfMaterial,
                                                           ItemCode = s.ItemCode,
                                                           Warehouse = s.Warehouse,
                                                           Supplier = s.Society,
                                                           DocumentCode = s.Code,
                                                           DocumentType = s.Type.ToEnum<DocumentType>()
                                                       });

            // ToArray executes the query. The Select after AsEnumerable then builds each model in
            // memory, where ToDateTime, ToEnum and ToDatetimeOrNull convert the stored ticks and
            // integers, keeping these calls out of the SQL.
            return models_linq.ToArray();
        }

        }
    }
