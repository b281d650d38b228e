/*
 * Builds and runs Entity Framework queries that load items together with the related data an
 * ItemsFilter asks for. getQueryItem adds the eager loads chosen by the filter flags and
 * getItemsFilter supplies the where-predicate. getItems and both getItem lookups combine the two,
 * order by Description and pass each loaded entity to the getItem overload that takes an Items
 * row. getItems returns one window of the sorted result, sized by a count of matching rows, while
 * getItem(filter) picks a single best match. checkItem tests an ItemModel against existing rows
 * and returns a ServerMsgModel code, and getItemBase reads one bare, untracked row.
 */
using Common;
using Common.Enum;
using Common.Helper;
using Common.Model;
using Common.Model.Filter;
using Common.Model.Internal;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using StandardHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Z.EntityFramework.Plus;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant,
        IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations,
        IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers,
        IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation,
        IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        private Common.Model.ItemModel[] getItems(DatabaseEntities db, ItemsFilter filter)
        {
            Expression<Func<Items, bool>> itemsFilter = getItemsFilter(db, filter);
            List<ItemModel> response = new List<ItemModel>();
            IQueryable<Items> query = db.Items;
            query = getQueryItem(db, query, filter);
            (int start, int stop) = getStartAndStopVirtualization(() => db.Items.AsNoTracking().Count(itemsFilter), filter);
            // EF6 needs an OrderBy before Skip, and sorting by Description keeps windows
            // consistent; for example start 20 and stop 40 take the 21st to 40th matching items in
            // description order.
            foreach (var d in query.Where(itemsFilter).OrderBy(o => o.Description).Skip(start).Take(stop - start).ToArray())
            {
                response.Add(getItem(db, d, filter));
            }
            return response.ToArray();
        }

        private Common.Model.ItemModel getItem(DatabaseEntities db, ItemsFilter filter)
        {
            Expression<Func<Items, bool>> itemsFilter = getItemsFilter(db, filter);
            Items data = null;
            IQueryable<Items> query = db.Items;
            query = getQueryItem(db, query, filter);
            // Every match is loaded in memory, with all its includes, because the choice below is
            // made client-side.
            var matches = query.Where(itemsFilter).OrderBy(o => o.Description).ToArray();
            // With several matches the one whose ItemCode equals the filter code, ignoring case,
            // wins; for example filter code "A10" and matches "A100" then "a10" gives "a10". With
            // a single match this step is skipped.
            if (matches.Length > 1)
                data = matches.Where(w => string.Equals(w.ItemCode, filter.ItemCode, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            // If no code matched exactly, the first match by description is taken; when nothing
            // matched, data stays null and null is passed on.
            if (data is null)
                data = matches.FirstOrDefault();
            return getItem(db, data, filter);
        }

        private IQueryable<Items> getQueryItem(DatabaseEntities db, IQueryable<Items> query, ItemsFilter filter)
        {
            // Both default IDs stay 0 unless OnlyDefault is set, and they are read only in the
            // OnlyDefault branches below.
            long defWarehouse = 0;
            long defPriceGroup = 0;
            if (filter.OnlyDefault)
            {
                ServerConfig conf = null;
                conf = db.ServerConfig.AsNoTracking().FirstOrDefault();

                // Without a config row or a configured default, the first warehouse ID the query
                // returns is used, or 0 if there are no warehouses.
                if (conf is null || !conf.DefaultWarehouse.HasValue)
                    defWarehouse = db.Warehouses.AsNoTracking().Select(s => s.ID).FirstOrDefault();
                else
                    defWarehouse = (conf.DefaultWarehouse ?? 0);

                if (conf is null || !conf.DefaultPriceGroup.HasValue)
                    defPriceGroup = db.PriceGroups.AsNoTracking().Select(s => s.ID).FirstOrDefault();
                else
                    defPriceGroup = (conf.DefaultPriceGroup ?? 0);
            }

            query = query.Include(i => i.VAT1);
            query = query.Include(i => i.Departments);
            query = query.Include(i => i.MenuItemsCategories);
            if (filter.WithSuppRef)
            {
                query = query.Include(i => i.SuppliersReference);
                query = query.Include(i => i.SuppliersReference.Select(ii => ii.Suppliers));
            }
            if (filter.WithBarcode)
            {
                query = query.Include(i => i.Barcodes);
            }
            if (filter.WithSuppRefPromo)
            {
                query = query.Include(i => i.SellPromoDiscount).Include(i => i.SellPromoDiscount.Select(ii => ii.SellPromo)).Include(i => i.SellPromoDiscount.Select(ii => ii.SuppliersReference)).Include(i => i.SellPromoDiscount.Select(ii => ii.SuppliersReference.Suppliers));
            }
            if (filter.WithPricingInfo)
            {
                // IncludeOptimized from Z.EntityFramework.Plus loads only the price rows of the
                // default price group; otherwise every PriceTable row is loaded.
                if (filter.OnlyDefault)
                    query = query.IncludeOptimized(i => i.PriceTable.Where(w => w.PriceGroupID == defPriceGroup));
                else
                    query = query.Include(i => i.PriceTable);

            }
            if (filter.WithPlu)
            {
                query = query.Include(i => i.PLUTable);
                query = query.Include(i => i.PLUTable.Select(ii => ii.Balances));
            }
            if (filter.WithLotAndExp)
            {
                query = query.Include(i => i.ItemLotsAndExpirations);
            }
            if (filter.WithItemCost)
            {
                query = query.Include(i => i.ItemsCost);
            }
            if (filter.WithItemStock)
            {
                // As with prices, OnlyDefault restricts loaded stock rows to the default
                // warehouse.
                if (filter.OnlyDefault)
                    query = query.IncludeOptimized(i => i.ItemStocks.Where(w => w.WarehouseId == defWarehouse));
                else
                    query = query.Include(i => i.ItemStocks);
                // Both variant navigations of each stock row are loaded, whichever stock rows were
                // included above.
                query = query.IncludeOptimized(i => i.ItemStocks.Select(s => s.ItemVariant));
                query = query.IncludeOptimized(i => i.ItemStocks.Select(s => s.ItemVariant1));
            }
            if (filter.WithItemValueStock)
            {
                if (filter.OnlyDefault)
                    query = query.IncludeOptimized(i => i.ItemValueStocks.Where(w => w.WarehouseId == defWarehouse));
                else
                    query = query.Include(i => i.ItemValueStocks);
            }
            if (filter.WithSuppRef)
            {
                query = query.Include(i => i.SuppliersReference);
                query = query.Include(i => i.SuppliersReference.Select(ii => ii.Suppliers));
            }
            if (filter.WithSellPromo)
            {
                query = query.Include(i => i.SellPromoDiscount).Include(i => i.SellPromoExtraPoint).Include(i => i.SellPromoTakeBuy).Include(i => i.SellPromoTrigger).Include(i => i.SellPromoLastCall);
            }
            if (filter.WithBillOfMaterials)
            {
                query = query.Include(i => i.BillOfMaterials1);
                query = query.Include(i => i.BillOfMaterials1.Select(ii => ii.Items));
            }
            if (filter.WithRestaurantIngredients)
            {
                query = query.Include(i => i.RestaurantItemIngredients);
                query = query.Include(i => i.RestaurantItemIngredients.Select(ii => ii.RestaurantIngredients));
            }
            return query;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned, so an item with both a
        /// duplicate code and a duplicate barcode reports only code 1.
        /// </summary>
        private ServerMsgModel checkItem(DatabaseEntities db, ItemModel itemModel)
        {
            // Excluding the item's own ID lets an existing item keep its code while another item
            // with the same code gives code 1.
            if (db.Items.Any(a => a.ItemCode == itemModel.ItemCode && a.ID != itemModel.ID))
            {
                return new ServerMsgModel(1, itemModel.ItemCode);
            }
            // Only items that already have an ID are checked: switching to Service gives code 4 if
            // any stock row for the item has a non-zero quantity.
            if (itemModel.ItemsType == ItemsType.Service && itemModel.ID > 0)
            {
                if (db.ItemStocks.Where(w => w.Quantity != 0 && w.ItemId == itemModel.ID).Any())
                {
                    return new ServerMsgModel(4);
                }
            }
            foreach (var b in itemModel.Barcodes)
            {
                // A barcode clashes if any other barcode row, belonging to any item, has the same
                // value.
                if (db.Barcodes.Any(a => a.Barcode == b.Barcode && a.ID != b.ID))
                {
                    return new ServerMsgModel(2, b.Barcode);
                }
            }
            foreach (var sr in itemModel.SupplierReferences)
            {
                // A supplier reference must be unique only within its supplier; the same reference
                // under another supplier passes.
                if (db.SuppliersReference.Any(a => a.Reference == sr.Reference && a.Suppliers.ID == sr.SupplierId && a.ID != sr.ID))
                {
                    return new ServerMsgModel(3, sr.Reference);
                }
            }
            // Code 0 is returned only when every check above passes.
            return new ServerMsgModel(0);
        }

        private Items getItemBase(DatabaseEntities db, long id)
        {
            // An id of 0 returns null without a query; a missing id returns null from
            // FirstOrDefault.
            if (id == 0)
                return null;
            // AsNoTracking loads the row with no related data and without attaching it to the
            // context.
            return db.Items.AsNoTracking().Where(u => u.ID == id).FirstOrDefault();
        }

        private ItemModel getItem(DatabaseEntities db, long id, ItemsFilter filter)
        {
            // Unlike getItemBase, this loads the includes the filter selects before mapping; an
            // unknown id passes null to the mapping overload.
            if (id == 0)
                return null;
            var query = db.Items.Where(u => u.ID == id);
            query = getQueryItem(db, query, filter);
            var u = query.FirstOrDefault();
            return getItem(db, u, filter);
        }
    }
}
