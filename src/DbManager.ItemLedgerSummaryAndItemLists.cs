/*
 * Totals item ledger entries by entry type and reads item lists, optionally with their lines and
 * full item data. The ledger summary takes a filter expression from getItemLeadgerEntryFilter,
 * groups the matching rows by entry type in the database, and folds the grouped counts and
 * quantities into one response with a net total. For item lists, getItemListsFilter builds one
 * predicate that both getItemLists and getItemListsCount use, so a page and its reported count
 * come from the same rows. getItemList by id maps the list header and, when asked, loads its lines
 * with related item data, which getItemListLines converts through getItem one line at a time.
 */
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model.Filter;
using Common.Service.ServiceModel.ItemLeadgerEntry;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Z.EntityFramework.Plus;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry,
    IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList,
    IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates,
    IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods,
    IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        #region ItemLegerEntry

        private GetSummaryItemLegerEntryResponse getSummaryItemLegerEntry(DbOperatons.DatabaseEntities db, ItemLeadgerEntryFilter filter)
        {
            var filt = getItemLeadgerEntryFilter(db, filter);
            // Rows with EntryType 6 are dropped before grouping, so they count nowhere in the
            // result; the query yields one row per remaining entry type with its row count and
            // summed Quantity.
            var arr = db.ItemLeadgerEntry.AsNoTracking().Where(w => w.EntryType != 6).Where(filt).GroupBy(g => g.EntryType).Select(s => new { EntryType = s.Key, TotalItemLeadgerEntry = s.Count(), TotalQuantity = s.Sum(ss => ss.Quantity) });
            var entryResponse = new GetSummaryItemLegerEntryResponse();
            foreach (var el in arr)
            {
                // The count is added before the switch, so Open rows and types matched by no case
                // still raise TotalItemLeadgerEntry while adding no quantity.
                entryResponse.TotalItemLeadgerEntry += el.TotalItemLeadgerEntry;

                switch (IntExtender.ToEnum<EntryType>(el.EntryType))
                {
                    // Open rows add nothing to Total or to any per-type bucket.
                    case EntryType.Open: continue;
                    // Total is a net quantity. PositiveAdjust, Purcharse, SaleReturned and
                    // SalesReversal add to it, while NegativeAdjust, Sales and PurchaseReturned
                    // subtract. For example, purchases summing 10, sales 4 and sale returns 1 give
                    // Total 10 - 4 + 1 = 7.
                    case EntryType.PositiveAdjust:
                        {
                            entryResponse.TotalPositiveAdjust += el.TotalQuantity;
                            entryResponse.Total += el.TotalQuantity;
                            continue;
                        }
                    case EntryType.NegativeAdjust:
                        {
                            entryResponse.TotalNegativeAdjust += el.TotalQuantity;
                            entryResponse.Total -= el.TotalQuantity;
                            continue;
                        }
                    case EntryType.Purcharse:
                        {
                            entryResponse.TotalBuy += el.TotalQuantity;
                            entryResponse.Total += el.TotalQuantity;
                            continue;
                        }
                    case EntryType.Sales:
                        {
                            entryResponse.TotalSell += el.TotalQuantity;
                            entryResponse.Total -= el.TotalQuantity;
                            continue;
                        }
                    case EntryType.PurchaseReturned:
                        {
                            entryResponse.TotalBuyReturned += el.TotalQuantity;
                            entryResponse.Total -= el.TotalQuantity;
                            continue;
                        }
                    case EntryType.SaleReturned:
                        {
                            entryResponse.TotalSellReturned += el.TotalQuantity;
                            entryResponse.Total += el.TotalQuantity;
                            continue;
                        }
                    case EntryType.SalesReversal:
                        {
                            entryResponse.TotalSellReversal += el.TotalQuantity;
                            entryResponse.Total += el.TotalQuantity;
                            continue;
                        }
                    default: continue;
                }
            }
            return entryResponse;
        }

        #endregion

        #region ItemLists

        private System.Linq.Expressions.Expression<Func<DbOperatons.ItemList, bool>> getItemListsFilter(DbOperatons.DatabaseEntities db, ItemListFilter filter)
        {
            // The ID > 0 seed gives every optional condition a left side to combine with, and it
            // means rows with ID 0 or below never match.
            System.Linq.Expressions.Expression<Func<DbOperatons.ItemList, bool>> filt = g => g.ID > 0;
            if (filter.ID != null)
                filt = filt.AndAlso(l => l.ID == filter.ID.Value);
            if (!filter.ItemListCode.IsNullOrEmpties())
                filt = filt.AndAlso(l => l.ItemListCode.ToLower().Contains(filter.ItemListCode.ToLower()));
            if (!filter.Description.IsNullOrEmpties())
                filt = filt.AndAlso(l => l.Description.ToLower().Contains(filter.Description.ToLower()));

            return filt;
        }

        private Common.Model.ItemListModel[] getItemLists(DbOperatons.DatabaseEntities db, ItemListFilter filter)
        {
            var filt = getItemListsFilter(db, filter);
            // The count delegate lets getStartAndStopVirtualization size the window from the
            // filtered total; the page length is then stop minus start, so start 20 and stop 40
            // take 20 rows.
            var (start, stop) = getStartAndStopVirtualization(() => { return db.ItemList.AsNoTracking().Count(filt); }, filter);

            var list = new List<Common.Model.ItemListModel>();
            var takeValue = stop - start;
            // Ordering by descending ID puts the highest IDs first and gives Skip a stable order.
            // The lambda forms of Skip and Take let Entity Framework send start and takeValue as
            // query parameters. PriceGroups is included so the header mapping below can read it
            // from the loaded entity.
            foreach (var el in db.ItemList.AsNoTracking().Where(filt).Include(i => i.PriceGroups).OrderByDescending(o => o.ID).Skip(() => start).Take(() => takeValue).ToArray())
            {
                list.Add(getItemList(db, el));
            }

            return list.ToArray();
        }

        /// <summary>
        /// It uses the same predicate as getItemLists, so the count matches the rows that list
        /// pages through.
        /// </summary>
        private int getItemListsCount(DbOperatons.DatabaseEntities db, ItemListFilter filter)
        {
            var filt = getItemListsFilter(db, filter);

            return db.ItemList.AsNoTracking().Count(filt);
        }

        /// <summary>
        /// Builds one list by id and returns null when no row has that id.
        /// </summary>
        private Common.Model.ItemListModel getItemList(DbOperatons.DatabaseEntities db, long id, bool withLine)
        {
            // The price group id comes from the first ServerConfig row, and is null when that
            // table is empty. It is passed on to every line model.
            var priceGroupBO = db.ServerConfig.Select(s => s.PriceGroupBO).FirstOrDefault();

            var curr = db.ItemList.AsNoTracking().Where(w => w.ID == id).FirstOrDefault();
            if (curr == null)
                return null;
            // A missing price group, or one with ID 0, becomes an empty PriceGroupsModel rather
            // than null.
            var item = new Common.Model.ItemListModel
            {
                ID = curr.ID,
                ItemListCode = curr.ItemListCode,
                Description = curr.Description,
                ItemCount = curr.ItemCount,
                PriceGroups = curr.PriceGroups != null && curr.PriceGroups.ID != 0 ? getPriceGroupById(db, curr.PriceGroups) : new Common.Model.PriceGroupsModel(),
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateDate = curr.UpdateDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
            };
            if (withLine)
            {
                // IncludeOptimized loads each line's item with its VAT, department, PLU entries
                // with balances, costs and price table. The five promo collections are narrowed to
                // promos that are confirmed and not expired.
                DbOperatons.ItemListLine[] itemListLines = db.ItemListLine
                .IncludeOptimized(x => x.Items)
                .IncludeOptimized(x => x.Items.VAT1)
                .IncludeOptimized(x => x.Items.Departments)
                .IncludeOptimized(x => x.Items.PLUTable)
                .IncludeOptimized(y => y.Items.PLUTable.Select(s => s.Balances))
                .IncludeOptimized(x => x.Items.ItemsCost)
                .IncludeOptimized(x => x.Items.SellPromoDiscount.Where(w => w.SellPromo.Confirmed
            && w.SellPromo.Expired == false))
                .IncludeOptimized(x => x.Items.SellPromoExtraPoint.Where(w => w.SellPromo.Confirmed
            && w.SellPromo.Expired == false))
                .IncludeOptimized(x => x.Items.SellPromoTakeBuy.Where(w => w.SellPromo.Confirmed
            && w.SellPromo.Expired == false))
                .IncludeOptimized(x => x.Items.SellPromoTrigger.Where(w => w.SellPromo.Confirmed
            && w.SellPromo.Expired == false))
                .IncludeOptimized(x => x.Items.SellPromoLastCall.Where(w => w.SellPromo.Confirmed
            && w.SellPromo.Expired == false))
                .IncludeOptimized(x => x.Items.PriceTable)
                .Where(w => w.ItemListID == curr.ID).ToArray();

                item.ItemListLine = getItemListLines(db, itemListLines, priceGroupBO);
            }

            return item;
        }

        /// <summary>
        /// Maps an already loaded ItemList without lines; getItemLists uses it for each row of a
        /// page. A null entity gives null.
        /// </summary>
        private Common.Model.ItemListModel getItemList(DbOperatons.DatabaseEntities db, DbOperatons.ItemList curr)
        {
            if (curr == null)
                return null;
            return new Common.Model.ItemListModel
            {
                ID = curr.ID,
                ItemListCode = curr.ItemListCode,
                Description = curr.Description,
                ItemCount = curr.ItemCount,
                PriceGroups = curr.PriceGroups != null && curr.PriceGroups.ID != 0 ? getPriceGroupById(db, curr.PriceGroups) : new Common.Model.PriceGroupsModel(),
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateDate = curr.UpdateDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
            };
        }

        private Common.Model.ItemListLineModel[] getItemListLines(DatabaseEntities db, DbOperatons.ItemListLine[] itemListLines, long? specificPriceGroupID)
        {
            var list = new List<Common.Model.ItemListLineModel>();
            foreach (var el in itemListLines)
            {
                // Each line calls getItem once with pricing, barcode, PLU, cost and promo data
                // switched on. PromoTypes holds one element with the enum's default value.
                Common.Model.ItemModel item = getItem(db, el.Items, new Common.Model.Filter.ItemsFilter(false, false, false)
                {
                    WithPricingInfo = true,
                    WithBarcode = true,
                    WithPlu = true,
                    WithItemCost = true,
                    WithSellPromo = true,
                    OnlyActivePromo = false,
                    WithSellPromoSpecial = true,
                    PromoTypes = new PromoType[1]
                });
                // specificPriceGroupID goes into the line model's constructor.
                list.Add(new Common.Model.ItemListLineModel(specificPriceGroupID)
                {
                    ID = el.ID,
                    Item = item,
                    Barcode = el.Barcode,
                    Description = el.Description,
                    UpdateBy = el.UpdateBy,
                    UpdateDate = new DateTime(el.UpdateDate),
                    CreatedBy = el.CratedBy,
                    CreationDate = new DateTime(el.CreationDate),
                    ListItemID = el.ItemList?.ID ?? 0
                });
            }
            // Lines keep the order of the input array.
            return list.ToArray();
        }

        #endregion
    }
}
