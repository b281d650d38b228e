/*
 * Builds the per-warehouse item stock report and serves item, supplier-reference and import
 * lookups for the partial DbManager class. The stock report finds one warehouse and builds one row
 * per item, keyed by item ID. It can filter those rows, then overwrites quantity and value from
 * that warehouse's stock and value-stock tables and derives a unit cost. When the requested day is
 * not today, processed ledger entries from that day's midnight onward are rolled back to rebuild
 * the earlier quantity and value. Each other method opens its own DatabaseEntities context, hands
 * it to a helper and disposes it when the helper returns.
 */
using System;
using System.Linq;
using DbManager.DbOperatons;
using Common.Model.Report;
using System.Data.Entity;
using Common.Helper.Extention;
using Common.Enum;
using Common.Model.Internal;
using Common.Service.ServiceModel.Items;

namespace DbManager
{
    public partial class DbManager : 
        Interfaces.IDbRestaurantDevices,
        Interfaces.IDbInterface,
        Interfaces.IDbAccountingAccounts,
        Interfaces.IDbAccountingLeadgerEntry,
        Interfaces.IDbCashCategories,
        Interfaces.IDbCap,
        Interfaces.IDbEvents,
        Interfaces.IDbCoupons,
        Interfaces.IDbGroups,
        Interfaces.IDbItemVariant,
        Interfaces.IDbMobile,
        Interfaces.IDbPointFidelityLeadgerEntry,
        Interfaces.IDbPaymentLeadgerEntry,
        Interfaces.IDbItemValueLeadgerEntry,
        Interfaces.IDbItemLeadgerEntry,
        Interfaces.IDbBalances,
        Interfaces.IDbCashBarrier,
        Interfaces.IDbCustomers,
        Interfaces.IDbDocuments,
        Interfaces.IDbItemList,
        Interfaces.IDbNumerations,
        Interfaces.IDbItems,
        Interfaces.IDbItemsCategories,
        Interfaces.IDbRestaurantIngredients,
        Interfaces.IDbRestaurant,
        Interfaces.IDbLogin,
        Interfaces.IDbOrder,
        Interfaces.IDbPayment,
        Interfaces.IDbRates,
        Interfaces.IDbPaymentTypes,
        Interfaces.IDbSellPromo,
        Interfaces.IDbServerConfig,
        Interfaces.IDbAdvancedStatistics,
        Interfaces.IDbSuppliers,
        Interfaces.IDbUser,
        Interfaces.IDbDepartment,
        Interfaces.IDbPaymentMethods,
        Interfaces.IDbImportsBuffer,
        Interfaces.IDbServerSlave,
        Interfaces.IDbGiftCards,
        Interfaces.IDbScheduledExecution,
        Interfaces.IDbTicketsType,
        Interfaces.IDbVat,
        Interfaces.IDbLettureIa,
        Interfaces.IDbAvvisi,
        Interfaces.IDbViews,
        Interfaces.IDbNation,
        Interfaces.IDbWarehouse,
        Interfaces.IDbOnStartup,
        Interfaces.IDbPriceGroups
    {
        // Returns null when the warehouse ID matches no row or the matched row has ID 0. Otherwise
        // it returns one model for each row of the Items table, less any rows removed by the
        // OnlyPositive and NotZero filters.
        ItemsStockModel[] Interfaces.IDbItems.GetItemsStock(GetItemsStockRequest itemsStockRequest)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {

                var warehouse = db.Warehouses.Where(w => w.ID == itemsStockRequest.WarehouseID).FirstOrDefault();
                if (warehouse == null || warehouse.ID == 0) return null;
                // Stock set here comes from the item's stock row in this warehouse. Only the
                // OnlyPositive and NotZero filters below read it before the loop further down
                // sets it again from the same warehouse's rows.
                var listItem = db.Items.AsNoTracking().Include(i => i.VAT1).Select(s => new
                {
                    s.ID,
                    s.ItemCode,
                    s.Description,
                    Quantity = (double?)s.ItemStocks.Where(w => w.ItemId == s.ID && w.WarehouseId == warehouse.ID).FirstOrDefault().Quantity,
                    s.VAT1.VatValue
                })
                .ToDictionary(d=>d.ID, s => new ItemsStockModel
                {
                    ItemID = s.ID,
                    ItemCode = s.ItemCode,
                    Description = s.Description,
                    Stock = Math.Round(s.Quantity ?? 0d,2),
                    Warehouse = warehouse.Warehouse,
                    WarehouseID = warehouse.ID,
                    VatVal = Math.Round(s.VatValue, 2)
                });

                // OnlyPositive runs first, so when both flags are set the NotZero pass only sees
                // rows already above zero and removes nothing more.
                if (itemsStockRequest.OnlyPositive == true)
                    listItem = listItem.Values.Where(w => w.Stock > 0).ToDictionary(d => d.ItemID);

                if (itemsStockRequest.NotZero == true)
                    listItem = listItem.Values.Where(w => w.Stock != 0).ToDictionary(d => d.ItemID);

                // ToDictionary throws if this warehouse has two stock rows for the same item.
                // Items with no row here get a stock of 0 in the loop below.
                var stocks = db.ItemStocks.AsNoTracking().Where(w => w.WarehouseId == warehouse.ID).Select(s => new
                {
                    s.ItemId,
                    s.Quantity
                })
                .ToDictionary(d => d.ItemId);

                // The same one-row-per-item rule applies to value stocks. Items with no value row
                // get a value of 0 below.
                var valueStocks = db.ItemValueStocks.AsNoTracking().Where(w => w.WarehouseId == warehouse.ID).Select(s => new
                {
                    s.ItemId,
                    s.Value
                })
                .ToDictionary(d => d.ItemId);

                // Only properties of the existing models are changed, not the dictionary itself,
                // so enumerating it while assigning is allowed.
                foreach (var stock in listItem)
                {
                    stock.Value.Stock = Math.Round(stocks.TryGetValue(stock.Key, out var it) ? it.Quantity : 0,2);
                    stock.Value.Value = Math.Round(valueStocks.TryGetValue(stock.Key, out var it_value) ? it_value.Value : 0,2);
                    // Unit cost is value divided by quantity at three decimals, and 0 when stock
                    // is zero or negative. For example, a Value of 10 and a Stock of 4 give 2.5,
                    // and a Stock of -1 gives 0.
                    stock.Value.UnitCost = Math.Round(stock.Value.Stock > 0 ? stock.Value.Value / stock.Value.Stock : 0,3);

                }

                // The rollback runs only for a day other than today's local date. The time of day
                // in the request is dropped on both sides of the comparison.
                if (itemsStockRequest.Date.Date != DateTime.Now.Date)
                {

                    // Tick count of midnight at the start of the requested day, compared directly
                    // with EntryDate. Because the test is strictly greater-than, every later entry
                    // is undone, including those on the requested day itself. This leaves the
                    // figures as they stood at that midnight.
                    var byAccentTicks = itemsStockRequest.Date.Date.Ticks;
                    // Processed entries for this warehouse are loaded once, then filtered per item
                    // in memory inside the loop below.
                    var sales_from_date = db.ItemLeadgerEntry.Where(w => w.EntryDate > byAccentTicks && w.WarehouseId == warehouse.ID && w.Processed == true).Select(s=> new
                    {
                        s.ItemId,
                        s.Quantity,
                        s.BillOfMaterial,
                        s.EntryType
                    })
                    .ToList();


                    var values_from_date = db.ItemValueLeadgerEntry.Where(w => w.EntryDate > byAccentTicks && w.WarehouseId == warehouse.ID && w.Processed == true).Select(s => new
                    {
                        s.ItemId,
                        s.Quantity,
                        s.BillOfMaterial,
                        s.Value,
                        s.EntryValueType
                    })
                    .ToList();

                    foreach (var item in listItem)
                    {

                        foreach (var sale in sales_from_date.Where(w => w.ItemId == item.Key).ToArray())
                        {
                            // Rolling back, Sale, PurchaseReturn and Injury add the entry quantity
                            // back, and Purchase, Transfer and SaleReturn take it away. Any other
                            // entry type leaves stock unchanged. Each step rounds to two decimals.
                            switch (sale.EntryType.ToEnum<EntryType>())
                            {
                                case EntryType.Sale:
                                case EntryType.PurchaseReturn:
                                case EntryType.Injury:
                                    // For example, a current Stock of 5 with a later Sale of 2
                                    // rolls back to 7, while a later Purchase of 2 would roll it
                                    // back to 3.
                                    item.Value.Stock = Math.Round(item.Value.Stock + sale.Quantity,2);
                                    break;
                                case EntryType.Purchase:
                                case EntryType.Transfer:
                                case EntryType.SaleReturn:
                                    item.Value.Stock = Math.Round(item.Value.Stock - sale.Quantity, 2);
                                    break;
                            }
                        }

                        foreach (var val in values_from_date.Where(w => w.ItemId == item.Key).ToArray())
                        {

                            // Values roll back with the same entry-type mapping as quantities, but
                            // the type comes from EntryValueType and the amount from Value.
                            // UnitCost is not recomputed here, so it keeps the figure derived from
                            // current stock and value.
                            switch (val.EntryValueType.ToEnum<EntryType>())
                            {
                                case EntryType.Sale:
                                case EntryType.PurchaseReturn:
                                case EntryType.Injury:
                                    item.Value.Value = Math.Round(item.Value.Value + val.Value, 2);
                                    break;
                                case EntryType.Purchase:
                                case EntryType.Transfer:
                                case EntryType.SaleReturn:
                                    item.Value.Value = Math.Round(item.Value.Value - val.Value, 2);
                                    break;
                            }
                        }

                    }

                }

                // No sort is applied, so callers get the rows in dictionary enumeration order.
                return listItem.Values.ToArray();
            }

        }

        ServerMsgModel Interfaces.IDbItems.CheckItem(Common.Model.ItemModel itemModel)
        {
            // The context lives only for this call and is disposed as soon as checkItem returns
            // its ServerMsgModel.
            using (var tmpsete = new DatabaseEntities(true, 180))
                return checkItem(tmpsete, itemModel);
        }

        // Returns whatever getSuppRefBySuppId yields for the supplier ID, with no extra filtering
        // here.
        Common.Model.SupplierReferenceModel[] Interfaces.IDbItems.GetSupplierRefernceModels(long suppId)
        {
            using (var tmpsete = new DatabaseEntities(true, 180))
                return getSuppRefBySuppId(tmpsete, suppId);
        }

        // Looks a reference up by supplier ID together with the supplier's reference text.
        Common.Model.ItemReferenceModel Interfaces.IDbItems.GetItemReference(long suppId, string reference)
        {
            using (var tmpsete = new DatabaseEntities(true, 180))
                return getItemRef(tmpsete, suppId, reference);
        }

        // This overload looks a reference up by its own ID instead of by supplier and reference
        // text.
        Common.Model.ItemReferenceModel Interfaces.IDbItems.GetItemReference(long referenceId)
        {
            using (var tmpsete = new DatabaseEntities(true, 180))
                return getItemRef(tmpsete, referenceId);
        }

        Common.Model.ItemReferenceModel[] Interfaces.IDbItems.GetItemsReferences(Common.Model.Filter.ItemsReferenceFilter itemsReferenceFilter)
        {
            using (var tmpsete = new DatabaseEntities(true, 180))
                return getItemsReferences(tmpsete, itemsReferenceFilter);
        }

        // Takes the same filter type as GetItemsReferences but returns only the count computed by
        // getItemsReferencesCount.
        int Interfaces.IDbItems.GetItemRefCount(Common.Model.Filter.ItemsReferenceFilter itemsReferenceFilter)
        {
            using (var tmpsete = new DatabaseEntities(true, 180))
                return getItemsReferencesCount(tmpsete, itemsReferenceFilter);
        }

        bool Interfaces.IDbItems.AddOrUpdateImportModel(Common.Model.Imports.ImportModel[] importModels)
        {
            // Unlike the read methods, this opens the context with false as its first argument. It
            // runs addOrUpdateImports inside executeTransaction at ReadCommitted isolation, and
            // the bool returned is the one executeTransaction gives back.
            using (var db = new DatabaseEntities(false, 180))
                return executeTransaction(db, (trans) => addOrUpdateImports(db, importModels), System.Data.IsolationLevel.ReadCommitted);
        }

        Common.Model.Imports.ImportModel[] Interfaces.IDbItems.GetImportModel(Common.Model.Filter.ImportModelFilter importModelFilter)
        {
            // This is a read path like the reference lookups, so it opens the context with true
            // and no transaction.
            using (var db = new DatabaseEntities(true, 180))
                return getImportModels(db, importModelFilter);
        }
    }
}
