/*
 * Saves item prices and loads sell promotions through a shared DatabaseEntities context.
 * addOrUpdatePriceTables syncs an item's price rows to an incoming list. It writes a history row
 * whenever a price changes and can delete rows missing from the list. addOrUpdatePriceTable sets
 * one price in the server's default price group. getSellPromoModel loads one promotion with its
 * related lines, picking supplier and warehouse filters by promo type, then hands the loaded
 * entity to an overload of the same name. UpdateFromQuery and DeleteFromQuery run as direct
 * database statements rather than through tracked entities.
 */
using Common.Enum;
using Common.GlobalProperties;
using Common.Model;
using DbManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common;
using DbManager.DbOperatons;
using Common.Helper.Extention;
using System.Data.Entity;
using Z.EntityFramework.Plus;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;
using MySqlConnector;
using Common.Helper;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Objects;
using System.Linq.Expressions;
using System.Data.Entity.SqlServer;
using System.Runtime.InteropServices.ComTypes;
using StandardHelper;
using SellPromoType = Common.Enum.SellPromoType;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories,
        IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry,
        IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList,
        IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin,
        IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics,
        IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards,
        IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse,
        IDbOnStartup, IDbPriceGroups
    {
        private void addOrUpdatePriceTables(DatabaseEntities db, Items items, PriceTableModel[] priceTableModels, bool onlyAddOrUpdate = false)
        {
            // One tick value is shared by every row and history record written in this call, so
            // they carry identical timestamps.
            var timestamps = DateTime.Now.Ticks;
            // Starts as every existing price row ID of the item. Each matched model removes its
            // ID, so what remains are rows absent from the input. Distinct matters because Remove
            // drops only one occurrence.
            var priceGroupIds = items.PriceTable.Select(s => s.ID).Distinct().ToList();
            foreach (var p in priceTableModels)
            {
                // Matching is by row ID, not price group. A model whose ID is not among the item's
                // rows, such as 0, creates a new row.
                var element = items.PriceTable.Where(t => t.ID == p.ID).FirstOrDefault();
                var isNew = false;
                if (element == null)
                {
                    isNew = true;
                    element = new PriceTable
                    {
                        ItemID = items.ID,
                        CreatedBy = items.UpdateBy,
                        CreationDate = timestamps
                    };
                }
                else
                {
                    priceGroupIds.Remove(element.ID);
                }
                // A new row still holds its default price here, so a history record is written
                // unless the incoming price equals that default.
                if(element.Price != p.Price)
                {
                    var itemPriceHistory = new ItemPriceHistory
                    {
                        ItemId = items.ID,
                        PriceGroupId = p.PriceGroupID,
                        Price = p.Price,
                        ChangedBy = items.UpdateBy,
                        DateChanged = timestamps,
                        UpdateDate = timestamps
                    };
                    db.ItemPriceHistory.SingleInsert(itemPriceHistory);
                    // PriceVariation is raised only when an existing row changes; a first price is
                    // not treated as a variation.
                    if(!isNew)
                        db.Items.Where(w => w.ID == items.ID).UpdateFromQuery(u => new Items { PriceVariation = true });
                }
                element.Currency = p.Currency.ToInt();
                element.Price = p.Price;
                element.RecommendedPrice = p.RecommendedPrice;
                element.Blocked = p.Blocked;
                element.PriceGroupID = p.PriceGroupID;
                element.UpdateBy = items.UpdateBy;
                element.UpdateDate = timestamps;
                // SingleMerge inserts or updates the row by key, so new and existing rows share
                // this path.
                db.PriceTable.SingleMerge(element);
            }
            // An empty input with deletion allowed clears every price row of the item.
            if (priceTableModels.Length == 0 && !onlyAddOrUpdate) { 
                db.PriceTable.Where(w => w.ItemID == items.ID).DeleteFromQuery();
            }
            else if(onlyAddOrUpdate == false && priceGroupIds.Count > 0)
            {
                // Deletes rows not matched by the input. For example, with rows 5, 7 and 9 and
                // models with IDs 5 and 0, rows 7 and 9 are deleted and a new row is added.
                db.PriceTable.Where(w => w.ItemID == items.ID && priceGroupIds.Contains(w.ID)).DeleteFromQuery();

            }
        }
        private bool addOrUpdatePriceTable(DatabaseEntities db, long itemId, double newPrice, string user)
        {
            bool isNew = false;
            var timestamps = DateTime.Now.Ticks;
            // The default price group comes from the first ServerConfig row. If it is null,
            // nothing is written and false is returned.
            var priceGroupId = db.ServerConfig.Select(s => s.DefaultPriceGroup).FirstOrDefault();
            if (priceGroupId == null)
                return false;
            // Currency is copied from the price group; a missing group yields 0 from
            // FirstOrDefault.
            int currency = db.PriceGroups.Where(w => w.ID == priceGroupId.Value).Select(s => s.Currency).FirstOrDefault();
            // The row is looked up by item and price group rather than row ID. It is untracked,
            // and SingleMerge writes it back.
            var element = db.PriceTable.AsNoTracking().Where(w => w.ItemID == itemId && w.PriceGroupID == priceGroupId).FirstOrDefault();
            if (element == null)
            {
                isNew = true; 
                element = new PriceTable
                {
                    ItemID = itemId,
                    CreatedBy = user,
                    CreationDate = timestamps
                };
            }
            if (element.Price != newPrice)
            {
                var itemPriceHistory = (new ItemPriceHistory
                {
                    ItemId = itemId,
                    PriceGroupId = priceGroupId.Value,
                    Price = newPrice,
                    ChangedBy = user,
                    DateChanged = timestamps,
                    UpdateDate = timestamps
                });
                db.ItemPriceHistory.SingleInsert(itemPriceHistory);
                // As in the list version, only a change to an existing row flags the item's
                // PriceVariation.
                if (!isNew)
                    db.Items.Where(w => w.ID == itemId).UpdateFromQuery(u => new Items { PriceVariation = true });
            }
            element.Currency = currency;
            element.Price = newPrice;
            element.PriceGroupID = priceGroupId.Value;
            element.UpdateBy = user;
            element.UpdateDate = timestamps;
            db.PriceTable.SingleMerge(element);
            // The item is marked as not transmitted on every successful call, even when the price
            // did not change.
            db.Items.Where(w => w.ID == itemId).UpdateFromQuery(u => new Items { Trasmitted = false });

            return true;
        }
        private SellPromoModel getSellPromoModel(DatabaseEntities db, long? sellPromoId, bool withLine)
        {

            // The default warehouse and supplier setting are read once and used in the include
            // filters below.
            var servConfig = db.ServerConfig.AsNoTracking().Select(s => new { s.DefaultWarehouse, s.CeDiSupplierId }).FirstOrDefault();
            var curr = db.SellPromo.Where(u => u.ID == sellPromoId);
            // The promo is fetched first so its type and supplier can steer the includes. The
            // query is then rebuilt and executed again at the end.
            var sellPromoRet = curr.FirstOrDefault();
            if (withLine)
            {
            // ScontiItem promos keep only supplier references of the promo's own supplier. Other
            // types use the configured supplier and also load costs and stocks of the default
            // warehouse, or of all warehouses when none is set.
            if (sellPromoRet.SellPromoType == (int)SellPromoType.ScontiItem)
                curr = curr.IncludeOptimized(i => i.SellPromoDiscount)
                    .IncludeOptimized(i => i.SellPromoDiscount.Select(ii => ii.Items))
                    .IncludeOptimized(i => i.SellPromoDiscount.Select(ii => ii.Items.VAT1))
                    .IncludeOptimized(i => i.SellPromoDiscount.Select(ii => ii.SuppliersReference).Where(w => w.Supplier == sellPromoRet.SupplierId));
            else
                curr = curr.IncludeOptimized(i => i.SellPromoDiscount)
                    .IncludeOptimized(i => i.SellPromoDiscount.Select(ii => ii.Items))
                    .IncludeOptimized(i => i.SellPromoDiscount.Select(ii => ii.Items.VAT1))
                    .IncludeOptimized(i => i.SellPromoDiscount.Select(ii => ii.SuppliersReference).Where(w => w.Supplier == servConfig.CeDiSupplierId))
                    .IncludeOptimized(i => i.SellPromoDiscount.Select(ii => ii.Items.ItemsCost.Where(w => !servConfig.DefaultWarehouse.HasValue || w.WarehouseId == servConfig.DefaultWarehouse)))
                    .IncludeOptimized(i => i.SellPromoDiscount.Select(ii => ii.Items.ItemStocks.Where(w => !servConfig.DefaultWarehouse.HasValue || w.WarehouseId == servConfig.DefaultWarehouse)));
            curr = curr.IncludeOptimized(i => i.SellPromoExtraPoint)
                .IncludeOptimized(i => i.SellPromoExtraPoint.Select(ii=> ii.Items))
                .IncludeOptimized(i => i.SellPromoTakeBuy)
                .IncludeOptimized(i => i.SellPromoTakeBuy.Select(ii=>ii.Items))
                .IncludeOptimized(i => i.SellPromoTrigger)
                .IncludeOptimized(i => i.SellPromoTrigger.Select(ii => ii.Items))
                .IncludeOptimized(i => i.SellPromoLastCall)
                .IncludeOptimized(i => i.SellPromoLastCall.Select(ii => ii.Items));
            // The server mapping is loaded only when this server runs as Main.
            if (GlobalServerProperty.Instance().ServerType == ServerType.Main)
            {
                curr = curr.IncludeOptimized(i => i.SellPromoServerMap);
            }
            }
            // Without withLine, the query carries no includes. Either way, the entity goes to the
            // overload that builds the model.
            return getSellPromoModel(db, curr.FirstOrDefault(), withLine);
        }
    }
}
