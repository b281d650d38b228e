/*
 * Reads the item value ledger, which holds per-item stock value entries linked to warehouses,
 * suppliers and documents, in three ways: as a count, as one page of view models, and as value
 * totals per entry type. Each method first builds the shared predicate with
 * getItemValueLeadgerEntryFilter and then queries with AsNoTracking. The page method asks
 * getStartAndStopVirtualization for its window, and the summary folds the grouped database rows
 * into one response object.
 */
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using Common.Model.View;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using StandardHelper;
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using Z.EntityFramework.Plus;

namespace DbManager {
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups {
        /// <summary>
        /// Counts every ledger row that matches the filter, with no paging, so it can report the
        /// full result size next to a page from getItemValueLeadgerEntryModels.
        /// </summary>
        private int getItemValueLeadgerEntryCount(DatabaseEntities db, ItemValueLeadgerEntryFilter filter) {
            var expr = getItemValueLeadgerEntryFilter(db, filter);
            return db.ItemValueLeadgerEntry.AsNoTracking().Count(expr);
        }

        /// <summary>
        /// Returns one page of matching entries, newest EntryDate first, with item code, warehouse
        /// name, supplier society and document code and type copied onto each model.
        /// </summary>
        private ItemValueLeadgerEntryModel[] getItemValueLeadgerEntryModels(DatabaseEntities db, ItemValueLeadgerEntryFilter filter) {
            var expr = getItemValueLeadgerEntryFilter(db, filter);

            // The count is passed as a delegate, so getStartAndStopVirtualization decides whether
            // to run it when it works out the row window from the filter.
            var (start, stop) = getStartAndStopVirtualization(
                () => db.ItemValueLeadgerEntry.Count(expr),
                filter
            );

            // The page size is the width of the window: for example, start 20 and stop 40 skip 20
            // rows and take 20.
            var takeValue = stop - start;

            // The anonymous projection selects only the needed columns and related names, so the
            // ordering and paging run in SQL. The lambda forms of Skip and Take make Entity
            // Framework send start and takeValue as query parameters rather than constants.
            var lst = db.ItemValueLeadgerEntry.
                AsNoTracking().
                Include(i => i.Documents).
                Include(i => i.Warehouses).
                Include(i => i.Suppliers).
                Where(expr).
                Select(s =>
                    new
                    {
                        s.ID,
                        s.ItemId,
                        s.WarehouseId,
                        s.DocumentLineId,
                        s.DocumentId,
                        s.SupplierId,
                        s.EntryDate,
                        s.EntryValueType,
                        s.Quantity,
                        s.Value,
                        s.Processed,
                        s.BillOfMaterial,
                        ItemCode = s.Items.ItemCode,
                        Warehouse = s.Warehouses.Warehouse,
                        Supplier = s.Suppliers.Society,
                        DocumentCode = s.Documents.Code,
                        DocumentType = s.Documents.Type
                    }
                ).
                OrderByDescending(o => o.EntryDate).
                Skip(() => start).
                Take(() => takeValue).
                AsEnumerable().
                Select((s) => {
                    // After AsEnumerable this projection runs in memory on the materialized rows,
                    // so ToDateTime and ToEnum are applied in .NET and are not translated to SQL.
                    return new ItemValueLeadgerEntryModel {
                        ID = s.ID,
                        ItemId = s.ItemId,
                        WarehouseId = s.WarehouseId,
                        DocumentLineId = s.DocumentLineId,
                        DocumentId = s.DocumentId,
                        SupplierId = s.SupplierId,
                        EntryDate = s.EntryDate.ToDateTime(),
                        EntryType = s.EntryValueType.ToEnum<Common.Enum.EntryType>(),
                        Quantity = s.Quantity,
                        Value = s.Value,
                        Processed = s.Processed,
                        BillOfMaterial = s.BillOfMaterial,
                        ItemCode = s.ItemCode,
                        Warehouse = s.Warehouse,
                        Supplier = s.Supplier,
                        DocumentCode = s.DocumentCode,
                        DocumentType = s.DocumentType.ToEnum<DocumentType>()
                    };
                }).
                ToArray();

            return lst;
        }

        /// <summary>
        /// Sums entry values per entry type into one response, with signed running totals. Entries
        /// with EntryValueType 6 are left out before grouping.
        /// </summary>
        private Common.Service.ServiceModel.ItemValueLeadgerEntry.GetSummaryItemValueLegerEntryResponse getSummaryItemValueLegerEntry(DatabaseEntities db, ItemValueLeadgerEntryFilter filter) {
            var filterExpression = getItemValueLeadgerEntryFilter(db, filter);

            // Grouping on EntryValueType makes the database return one row per entry type, each
            // with its row count and the sums of quantity and value.
            var query = db.ItemValueLeadgerEntry.
                AsNoTracking().
                Where(w => w.EntryValueType != 6).
                Where(filterExpression).
                GroupBy(g => g.EntryValueType).
                Select(s => new {
                    TotalItemLeadgerEntry = s.Count(),
                    EntryType = s.Key,
                    TotalQuantity = s.Sum(ss => ss.Quantity),
                    TotalValue = s.Sum(ss => ss.Value)
                });

            var ret = query.ToArray();
            var response = new Common.Service.ServiceModel.ItemValueLeadgerEntry.GetSummaryItemValueLegerEntryResponse();
            // Every grouped row adds its count to TotalItemLeadgerEntry, including types that add
            // nothing to the value totals.
            foreach (var item in ret) {
                response.TotalItemLeadgerEntry += item.TotalItemLeadgerEntry;

                // Types that raise stock value are added to Total and types that lower it are
                // subtracted. For example, AdjustPositive 100, SellDDT 30 and BuyReturnedDDT 10
                // give a Total of 60.
                switch (item.EntryType.ToEnum<EntryType>()) {
                    // Initial stock rows are counted, but their value goes into no total.
                    case EntryType.InitialStock:
                        break;
                    case EntryType.AdjustPositive:
                        response.TotalPositiveAdjust += item.TotalValue;
                        response.Total += item.TotalValue;
                        break;
                    case EntryType.AdjustNegative:
                        response.TotalNegativeAdjust += item.TotalValue;
                        response.Total -= item.TotalValue;
                        break;
                    case EntryType.BuyDDT:
                        response.TotalBuy += item.TotalValue;
                        response.Total += item.TotalValue;
                        break;
                    case EntryType.SellDDT:
                        response.TotalSell += item.TotalValue;
                        response.Total -= item.TotalValue;
                        break;
                    case EntryType.BuyReturnedDDT:
                        response.TotalBuyReturned += item.TotalValue;
                        response.Total -= item.TotalValue;
                        break;
                    case EntryType.SellReversalDDT:
                        response.TotalSellReversal += item.TotalValue;
                        response.Total += item.TotalValue;
                        break;
                    case EntryType.SellReturnedDDT:
                        response.TotalSellReturned += item.TotalValue;
                        response.Total += item.TotalValue;
                        break;
                }
            }

            // If no rows match, the response keeps the values it was constructed with.
            return response;
        }
    }
}
