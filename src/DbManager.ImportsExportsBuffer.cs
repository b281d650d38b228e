/*
 * Imports a single supplier reference, price or PLU entry into an existing item, with the item
 * looked up by its code. After each import the item's UpdateDate is set to the current tick count
 * through a set-based update. The same class builds read models: an item's price history, merged
 * with its current prices and unit acquisition costs, and an item's pricing, found by code,
 * barcode or ID and cut down to one price group. The import methods catch and log any exception
 * and return false instead of throwing.
 */
using Common.Helper.Extention;
using DbManager.DbOperatons;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Linq;
using Z.EntityFramework.Plus;
using Common.Enum;

namespace DbManager
{

    public partial class DbManager
    {
        /// <summary>
        /// Finds the supplier by its Society value and the item by ItemCode, and returns false
        /// before writing anything if either one is missing.
        /// </summary>
        private bool importSuppRef(DatabaseEntities db, Common.Model.SupplierReferenceModel suppRefModel)
        {
            try
            {
                var supp = db.Suppliers.FirstOrDefault(t => t.Society == suppRefModel.Supplier);
                if (supp == null)
                    return false;
                // The resolved ID is written into the caller's model before it is handed on, so
                // addOrUpdateSupplierReferences receives the supplier key, and the caller sees the
                // model changed.
                suppRefModel.SupplierId = supp.ID;

                var item = db.Items.FirstOrDefault(t => t.ItemCode == suppRefModel.ItemCode);
                if (item == null)
                    return false;

                addOrUpdateSupplierReferences(db, item, new Common.Model.SupplierReferenceModel[] { suppRefModel }, true);
                // UpdateFromQuery runs its UPDATE straight against the database, apart from
                // SaveChanges and the change tracker; the stamp is local-time ticks from
                // DateTime.Now.
                db.Items.Where(w => w.ID == item.ID).UpdateFromQuery(u => new Items
                {
                    UpdateDate = DateTime.Now.Ticks
                });
                return true;
            }
            catch (Exception ex) { Common.Helper.Logger.Error(ex); return false; }
        }

        /// <summary>
        /// The price group is read without tracking because only its ID is used. Both IDs are
        /// written into priceImport, which is then passed on as a PriceTableModel. A missing group
        /// or item returns false.
        /// </summary>
        private bool importItemPrice(DatabaseEntities db, Common.Model.PriceImportModel priceImport)
        {
            try
            {
                var priceGroup = db.PriceGroups.AsNoTracking().FirstOrDefault(t => t.PriceGroup == priceImport.PriceGroup);
                if (priceGroup == null)
                    return false;
                var item = db.Items.FirstOrDefault(t => t.ItemCode == priceImport.ItemCode);
                if (item == null)
                    return false;

                priceImport.PriceGroupID = priceGroup.ID;
                priceImport.ItemID = item.ID;

                addOrUpdatePriceTables(db, item, new Common.Model.PriceTableModel[] { priceImport }, true);
                db.Items.Where(w => w.ID == item.ID).UpdateFromQuery(u => new Items
                {
                    UpdateDate = DateTime.Now.Ticks
                });
                return true;
            }
            catch (Exception ex) { Common.Helper.Logger.Error(ex); return false; }
        }

        private bool importItemPlu(DatabaseEntities db, Common.Model.PluImportModel pluImport)
        {
            try
            {
                // Deletes rows that use the same PLU number in the same balance group but belong
                // to a different item, so the PLU is left pointing only at this item.
                // DeleteFromQuery runs at once, so the deletion has already happened even if the
                // balance or item lookup below then fails.
                if (db.PLUTable.Any(t => t.PLU == pluImport.PLU && t.Balances.BalanceGroup == pluImport.BalanceGroup && t.Items.ItemCode != pluImport.ItemCode))
                    db.PLUTable.Where(t => t.PLU == pluImport.PLU && t.Balances.BalanceGroup == pluImport.BalanceGroup && t.Items.ItemCode != pluImport.ItemCode).DeleteFromQuery();

                // Here a missing balance or item throws instead of returning false. The catch
                // below logs the message and then returns false, so these misses are recorded in
                // the log.
                var balance = db.Balances.FirstOrDefault(t => t.BalanceGroup == pluImport.BalanceGroup);
                if (balance == null)
                    throw new Exception(string.Format("Balance with balanceGroup {0} not exists.", pluImport.BalanceGroup));

                var item = db.Items.FirstOrDefault(f => f.ItemCode == pluImport.ItemCode);
                if (item == null)
                    throw new Exception("Item with Code " + pluImport.ItemCode + " not exists.");


                addOrUpdatePlu(db, balance, pluImport, item);
                // SellType is set to 1 together with the UpdateDate stamp, in the same single
                // update.
                db.Items.Where(w => w.ID == item.ID).UpdateFromQuery(u => new Items
                {
                    SellType = 1,
                    UpdateDate =  DateTime.Now.Ticks
                });
                return true;

            }
            catch (Exception ex)
            { Common.Helper.Logger.Error(ex); return false; }
        }
        /// <summary>
        /// Loads the item without tracking and eagerly includes prices, history and their price
        /// groups, because getPricesTable and getPriceItemHistory read those navigation properties.
        /// Returns null for an unknown ID.
        /// </summary>
        private Common.Model.ItemInfoModel getItemInfo(DatabaseEntities db, long itemId)
        {
            Common.Model.ItemInfoModel returnItem = new Common.Model.ItemInfoModel();


            var item = db.Items
                .AsNoTracking()
                .Include(i => i.PriceTable)
                .Include(i => i.PriceTable.Select(ii => ii.PriceGroups))
                .Include(i => i.ItemPriceHistory)
                .Include(i => i.ItemPriceHistory.Select(ii => ii.PriceGroups))
                .FirstOrDefault(t => t.ID == itemId);
            if (item == null)
                return null;
            returnItem.ID = item.ID;
            returnItem.ItemCode = item.ItemCode;
            returnItem.Description = item.Description;


            returnItem.Prices = getPricesTable(db, item.PriceTable);
            returnItem.PriceItemHistoryModels = getPriceItemHistory(db, item);
            return returnItem;
        }


        private Common.Model.PriceItemHistoryModel[] getPriceItemHistory(DatabaseEntities db, Items item)
        {
            List<Common.Model.PriceItemHistoryModel> liPh = new List<Common.Model.PriceItemHistoryModel>();
            // The recorded changes come first, sorted oldest to newest. Each current price is then
            // added dated now, so it acts as the latest point of its group's series.
            foreach (var price in item.ItemPriceHistory.OrderBy(o => o.DateChanged))
            {
                liPh.Add(new Common.Model.PriceItemHistoryModel()
                {
                    ID = price.ID,
                    Price = price.Price,
                    ChangedBy = price.ChangedBy,
                    DateChanged = price.DateChanged.ToDateTime(),
                    Description = item.Description,
                    ItemCode = item.ItemCode,
                    ItemId = item.ID,
                    PriceGroup = price.PriceGroups.PriceGroup,
                    PriceGroupId = price.PriceGroupId,
                });
            }
            if (item.PriceTable.Any())
            {
                foreach (var p in item.PriceTable)
                {
                    liPh.Add(new Common.Model.PriceItemHistoryModel()
                    {
                        Price = p.Price,
                        ChangedBy = p.CreatedBy,
                        DateChanged = DateTime.Now,
                        Description = item.Description,
                        ItemCode = item.ItemCode,
                        ItemId = item.ID,
                        PriceGroup = p.PriceGroups.PriceGroup,
                        PriceGroupId = p.PriceGroupID
                    });
                }
            }

            // Adds the unit cost of each DirectCost ledger entry as Value / Quantity; for example,
            // Value 50 and Quantity 4 give 12.5. AsEnumerable moves the projection into memory so
            // the ToDateTime extension can run. Group ID 0 and the label "Acq." mark these rows as
            // costs rather than sale prices.
            var costs = db.ItemValueLeadgerEntry
                .AsNoTracking()
                .Where(w => w.EntryValueType == (int)ValueEntryType.DirectCost && w.ItemId == item.ID)
                .AsEnumerable()
                .Select(s => new Common.Model.PriceItemHistoryModel()
                {
                    ItemId = item.ID,
                    ItemCode = item.ItemCode,
                    DateChanged = s.EntryDate.ToDateTime(),
                    Price = s.Value / s.Quantity,
                    PriceGroupId = 0,
                    PriceGroup = "Acq.",
                }).OrderBy(o => o.DateChanged).ToArray();
            if (costs.Any())
            {
                liPh.AddRange(costs);
                // Because costs is sorted ascending, LastOrDefault is the newest cost. Repeating
                // it dated now carries the cost series up to the present, just as the price rows
                // do.
                liPh.Add(new Common.Model.PriceItemHistoryModel()
                {
                    Price = costs.LastOrDefault().Price,
                    DateChanged = DateTime.Now,
                    Description = item.Description,
                    ItemCode = item.ItemCode,
                    ItemId = item.ID,
                    PriceGroup = "Acq.",
                    PriceGroupId = 0,
                });
            }
            return liPh.ToArray();
        }


        /// <summary>
        /// Matches on ItemCode or on any barcode. When several items match, an exact code match
        /// wins; otherwise the first result is used. For example, if "100" is item A's code and
        /// item B's barcode, A is returned. Returns null when nothing matches.
        /// </summary>
        private Common.Model.ItemModel getItemPrice(DatabaseEntities db, string searchCodeAndBarcode, long priceGroupId)
        {
            var items = db.Items
                .IncludeOptimized(i => i.Barcodes)
                .IncludeOptimized(i => i.ItemsCost)
                .IncludeOptimized(i => i.VAT1)
                .IncludeOptimized(i => i.Departments)
                .IncludeOptimized(i => i.PriceTable)
                .IncludeOptimized(i => i.SellPromoDiscount.Select(ii => ii.SellPromo))
                .IncludeOptimized(i => i.SellPromoDiscount
                                        .Where(w => w.ID_Item == i.ID && i.SellPromoDiscount.Any(a => a.SellPromo.Active == true))
                                        .OrderBy(o => o.PriceDiscount).FirstOrDefault())
                .Where(w => w.ItemCode == searchCodeAndBarcode || w.Barcodes.Any(a => a.Barcode == searchCodeAndBarcode))
                .ToArray();
            Items item = null;
            if (items.Length > 1)
            {
                item = items.Where(w => w.ItemCode == searchCodeAndBarcode).FirstOrDefault();
            }
            if (item == null)
            {
                item = items.FirstOrDefault();
            }
            if (item == null)
                return null;

            // Asks getItem to fill barcodes, pricing, promotions and cost into the model, so that
            // keepPriceOfGroup has a PriceTable to trim.
            Common.Model.Filter.ItemsFilter filter = new Common.Model.Filter.ItemsFilter(false, false, false)
            {
                WithBarcode = true,
                WithPricingInfo = true,
                WithSellPromo = true,
                WithItemCost = true,
            };
            return keepPriceOfGroup(db, getItem(db, item, filter), priceGroupId);

        }

        /// <summary>
        /// Does the same as the overload above but matches one item by primary key, so no tie-break
        /// is needed.
        /// </summary>
        private Common.Model.ItemModel getItemPrice(DatabaseEntities db, long id, long priceGroupId)
        {
            var item = db.Items
                .IncludeOptimized(i => i.Barcodes)
                .IncludeOptimized(i => i.ItemsCost)
                .IncludeOptimized(i => i.VAT1)
                .IncludeOptimized(i => i.Departments)
                .IncludeOptimized(i => i.PriceTable)
                .IncludeOptimized(i => i.SellPromoDiscount.Select(ii => ii.SellPromo))
                .IncludeOptimized(i => i.SellPromoDiscount
                                        .Where(w => w.ID_Item == i.ID && i.SellPromoDiscount.Any(a => a.SellPromo.Active == true))
                                        .OrderBy(o => o.PriceDiscount).FirstOrDefault())
                .Where(w => w.ID == id)
                .FirstOrDefault();
            if (item == null)
                return null;

            Common.Model.Filter.ItemsFilter filter = new Common.Model.Filter.ItemsFilter(false, false, false)
            {
                WithBarcode = true,
                WithPricingInfo = true,
                WithSellPromo = true,
                WithItemCost = true,
            };
            return keepPriceOfGroup(db, getItem(db, item, filter), priceGroupId);
        }

        /// <summary>
        /// Trims PriceTable to at most one entry: the requested group if present, else the default
        /// group from the first ServerConfig row, else an empty array. For example, with groups 1
        /// and 2, a request for group 3 and a default of 2, only the group 2 entry is kept. A null
        /// item or empty table is returned unchanged.
        /// </summary>
        private Common.Model.ItemModel keepPriceOfGroup(DatabaseEntities db, Common.Model.ItemModel item, long priceGroupId)
        {
            if (item?.PriceTable == null || item.PriceTable.Length == 0)
                return item;
            var priceT = item.PriceTable.FirstOrDefault(w => w.PriceGroupID == priceGroupId);
            if (priceT == null)
            {
                var defaultPriceGroup = db.ServerConfig.Select(s => s.DefaultPriceGroup).FirstOrDefault();
                if (defaultPriceGroup != null)
                    priceT = item.PriceTable.FirstOrDefault(w => w.PriceGroupID == defaultPriceGroup.Value);
            }
            item.PriceTable = priceT != null ? new[] { priceT } : Array.Empty<Common.Model.PriceTableModel>();
            return item;
        }
    }
}
