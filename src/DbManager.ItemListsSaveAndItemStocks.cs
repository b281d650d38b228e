/*
 * Saves item lists with their lines, builds new item lists from price changes or from a view
 * filter, and maps per-warehouse stock and stock-value rows into view models, all working on a
 * DatabaseEntities context passed in by the caller. Saving or generating a list writes the header
 * row first so its ID exists, and only then writes the lines that point to it. addOrUpdateItemList
 * ends by reading the list back through getItemList, while generateListFromFilter writes the line
 * count back into the header. The stock helpers map each row through a single-row mapper, skip
 * null results and return arrays.
 */
using Common.Model;
using Common.Model.Filter;
using Common.Model.Statistics;
using Common.Model.View;
using DbManager.DbOperatons;
using Common;
using Common.Helper;
using Common.Helper.Extention;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Z.EntityFramework;
using Common.Enum;

namespace DbManager {

    public partial class DbManager : global::DbManager.Interfaces.IDbInterface {

        private ItemListModel addOrUpdateItemList(DatabaseEntities db, ItemListModel itemListModel) {
            ItemList itemList;
            // An ID of zero means a new list, which takes its creation date and user from the
            // model's update fields; any other ID loads the existing row.
            if (itemListModel.ID == 0)
                itemList = new ItemList() {
                    CreationDate = itemListModel.UpdateDate.Ticks,
                    CreatedBy = itemListModel.UpdateBy
                };
            else
                itemList = db.ItemList.FirstOrDefault(u => u.ID == itemListModel.ID);
            itemList.ItemListCode = itemListModel.ItemListCode;
            itemList.Description = itemListModel.Description;
            itemList.ItemCount = itemListModel.ItemCount;
            // Uses the model's price group when it is present and nonzero; if PriceGroups is null
            // or its ID is 0, it falls back to DefaultPriceGroup from the first ServerConfig row.
            itemList.PriceGroupID = (itemListModel?.PriceGroups?.ID != null && itemListModel?.PriceGroups?.ID != 0) ? itemListModel.PriceGroups.ID : db.ServerConfig.AsNoTracking().Select(s => s.DefaultPriceGroup).FirstOrDefault();

            itemList.UpdateDate = itemListModel.UpdateDate.Ticks;
            itemList.UpdateBy = itemListModel.UpdateBy;
            // The merge inserts or updates the header, and it must run before the lines are built
            // so that a new list already has its generated ID.
            db.ItemList.SingleMerge(itemList);

            List<ItemListLine> itemListLines = new List<ItemListLine>();
            foreach (var item in itemListModel.ItemListLine) {
                // Each line copies the header's update date and user as both its creation and its
                // update stamp.
                var itemListLine = populateItemListLine(itemList, item.Item.ID, item.Barcode, item.Description);
                itemListLine.ItemListID = itemList.ID;
                itemListLines.Add(itemListLine);
            }
            if (itemListLines.Any()) {
                // Inserts or updates the given lines and deletes only rows with this ItemListID
                // that are missing from the set, so lines of other lists stay untouched.
                db.ItemListLine.BulkSynchronize(itemListLines, x => x.ColumnSynchronizeDeleteKeySubsetExpression = c => c.ItemListID);
            } else {
                // When the model has no lines, every stored line of this list is removed with a
                // direct set-based delete.
                db.ItemListLine.Where(w => w.ItemListID == itemList.ID).DeleteFromQuery();
            }

            // Returns the list as read back from the database, not the model passed in.
            return getItemList(db, itemList.ID, true);
        }

        private ItemListLine populateItemListLine(ItemList itemList, long itemID, string barcode, string description) {
            return new ItemListLine() {
                ItemListID = itemList.ID,
                CratedBy = itemList.UpdateBy,
                CreationDate = itemList.UpdateDate,
                Barcode = barcode,
                Description = description,
                ItemID = itemID,
                UpdateBy = itemList.UpdateBy,
                UpdateDate = itemList.UpdateDate
            };
        }

        private bool deleteItemList(DatabaseEntities db, ItemListModel itemListModel) {
            // A set-based delete by ID; the method returns true whether or not a row matched.
            db.ItemList.Where(u => u.ID == itemListModel.ID).DeleteFromQuery();
            return true;
        }

        private ItemListLineModel[] getChangedPrice(DatabaseEntities db, System.DateTime fromDate, System.DateTime toDate, bool onlyStocked, long priceGroupId, bool? weighted, long[] excludedDep) {
            // This PriceGroupBO value, not the priceGroupId parameter, is what getItemListLines
            // receives at the end.
            var priceGroupID = db.ServerConfig.Select(s => s.PriceGroupBO).FirstOrDefault();
            // Keeps price rows of the requested group that were updated inside the inclusive tick
            // range, or whose item has a confirmed sell promo updated inside that range.
            var query = db.PriceTable
                .AsNoTracking()
                .Include(i => i.Items)
                .Include(i => i.Items.VAT1)
                .Include(i => i.Items.Departments)
                .Include(i => i.Items.PLUTable)
                .Include(i => i.Items.PLUTable.Select(s => s.Balances))
                .Include(i => i.Items.ItemsCost)
                .Include(i => i.Items.SellPromoDiscount)
                .Include(i => i.Items.PriceTable)
                .Where(t => (t.UpdateDate >= fromDate.Ticks && t.UpdateDate <= toDate.Ticks
                    || t.Items.SellPromoDiscount.Select(s => s.SellPromo).Where(w => w.Confirmed && w.UpdateDate >= fromDate.Ticks && w.UpdateDate <= toDate.Ticks).Any())
                 && t.PriceGroupID == priceGroupId);
            // Keeps only items that have at least one stock row with a positive quantity.
            if (onlyStocked == true)
                query = query.Where(t => t.Items.ItemStocks.Any(a => a.Quantity > 0));
            // A null value applies no filter; true keeps items that have PLU rows, and false keeps
            // items with none.
            if (weighted.HasValue) {
                if (weighted.Value) {
                    query = query.Where(t => t.Items.PLUTable.Any() == true);
                } else {
                    query = query.Where(t => t.Items.PLUTable.Any() == false);
                }
            }
            if (excludedDep != null && excludedDep.Length > 0)
                query = query.Where(t => t.Items.Department != null && !excludedDep.Contains((long)t.Items.Department));
            var itemListLines = query
                .GroupBy(c => c.Items)
                .ToArray()
                .Select(s => new ItemListLine {
                    Barcode = s.Key.State != (short)ItemState.Active ? "" : s.Key.Barcodes.OrderByDescending(o => o.PrimaryBarcode).FirstOrDefault()?.Barcode ?? "",
                    Description = s.Key.Description,
                    Items = s.Key,
                    ItemID = s.Key.ID
                }).ToArray();
            return getItemListLines(db, itemListLines, priceGroupID);
        }

        private long? generateListFromFilter(DatabaseEntities db, ViewItemFilter filter, string name, long? priceGroupID, string user) {
            var config = db.ServerConfig.Select(s => new { s.DefaultPriceGroup, s.DefaultWarehouse }).FirstOrDefault();
            // Draws the next item-list number so each generated list gets its own code.
            string code = takeValue(db, Common.Enum.NumerationType.ItemList, true).GetNumerationCode();
            long creationDate = System.DateTime.Now.Ticks;
            if (name.IsNullOrEmpties())
                name = "Gen. " + System.DateTime.Now.ToString("g");
            if (priceGroupID == null)
                priceGroupID = config.DefaultPriceGroup;
            ItemList itemList = new ItemList() {
                CreatedBy = user,
                CreationDate = creationDate,
                Description = name,
                ItemListCode = code,
                PriceGroupID = priceGroupID,
                UpdateBy = user,
                UpdateDate = creationDate
            };
            // The header is inserted first so that itemList.ID can be set on each line.
            db.ItemList.SingleInsert(itemList);
            List<ItemListLine> itemListLine = new List<ItemListLine>();
            var items = getViewItems(db, filter);
            foreach (var item in items) {
                // Runs one query per item and takes the first barcode row with no ordering. The
                // result is empty for an item that is not Active, and null for an item with no
                // barcodes, which becomes "" below.
                string barcode = db.Barcodes.AsNoTracking().Where(w => w.ItemId == item.ID)
                   .Select(s => s.Items.State == (short)ItemState.Active ? s.Barcode : "")
                   .FirstOrDefault();

                var list = new ItemListLine() {
                    ItemListID = itemList.ID,
                    Barcode = barcode ?? "",
                    CratedBy = user,
                    CreationDate = creationDate,
                    UpdateDate = creationDate,
                    UpdateBy = user,
                    Description = item.Description,
                    ItemID = item.ID
                };
                itemListLine.Add(list);
            }
            db.ItemListLine.BulkInsert(itemListLine);
            // The header is created with no count, so the count is set only after the lines are
            // inserted and is then saved with a second update.
            itemList.ItemCount = itemListLine.Count;
            db.ItemList.SingleUpdate(itemList);
            return itemList.ID;
        }

        private ItemsValueStockModel[] getItemValueStocks(DatabaseEntities db, Items item, ICollection<ItemValueStocks> itemValueStocks) {
            var result = new List<ItemsValueStockModel>();
            ItemsValueStockModel itemsValueStockModel;
            // Keeps the input order and drops any mapping that returns null.
            foreach (var itemValueStock in itemValueStocks) {
                itemsValueStockModel = getItemValueStock(db, item, itemValueStock);
                if (itemsValueStockModel != null)
                    result.Add(itemsValueStockModel);
            }
            return result.ToArray();
        }

        private ItemsValueStockModel getItemValueStock(DatabaseEntities db, Items item, ItemValueStocks itemValueStocks) {
            // A null stock row produces a zero quantity and value placeholder with no ID and no
            // warehouse.
            if (itemValueStocks == null) {
                return new ItemsValueStockModel() {
                    ItemId = item.ID,
                    ItemCode = item.ItemCode,
                    ItemDescription = item.Description,
                    Quantity = 0,
                    Value = 0,
                };
            }
            // Reads the Warehouses navigation, so that relation must already be loaded or
            // loadable.
            return new ItemsValueStockModel() {
                ID = itemValueStocks.ID,
                ItemId = item.ID,
                ItemCode = item.ItemCode,
                ItemDescription = item.Description,
                WarehouseId = itemValueStocks.Warehouses.ID,
                WarehouseName = itemValueStocks.Warehouses.Warehouse,
                Quantity = itemValueStocks.Quantity,
                Value = itemValueStocks.Value,
            };
        }

        private System.Linq.Expressions.Expression<System.Func<ItemValueStocks, bool>> getItemValueStocksFilter(ItemsValueStockFilter filter) {
            // The base condition ID > 0 matches every stored row, which gives the optional
            // conditions something to be joined onto.
            System.Linq.Expressions.Expression<System.Func<ItemValueStocks, bool>> query = l => l.ID > 0;
            if (filter.ID.HasValue)
                query = query.AndAlso(l => l.ID == filter.ID.Value, false);
            System.Linq.Expressions.Expression<System.Func<ItemValueStocks, bool>> crit = null;
            // Item and warehouse conditions are joined with OR when IsOrLogic is set and with AND
            // otherwise. Example: ItemId 5, WarehouseId 2, IsOrLogic true gives ID > 0 AND (ItemId
            // == 5 OR WarehouseId == 2).
            if (filter.ItemId.HasValue)
                crit = crit.AndAlso(l => l.ItemId == filter.ItemId, filter.IsOrLogic);
            if (filter.WarehouseId.HasValue)
                crit = crit.AndAlso(l => l.WarehouseId == filter.WarehouseId, filter.IsOrLogic);
            return query.AndAlso(crit);
        }

        private ItemStockModel[] getItemStocks(DatabaseEntities db, Items item, ICollection<ItemStocks> itemStocks) {
            var result = new List<ItemStockModel>();
            ItemStockModel itemsStockModel;
            // Results are ordered by warehouse, then by the first variant, then by the second.
            foreach (var itemStock in itemStocks.OrderBy(o => o.WarehouseId).ThenBy(o => o.Variant1).ThenBy(o => o.Variant2)) {
                itemsStockModel = getItemStock(db, item, itemStock);
                if (itemsStockModel != null)
                    result.Add(itemsStockModel);
            }
            return result.ToArray();
        }

        private ItemStockModel getItemStock(DatabaseEntities db, Items item, ItemStocks itemStock) {
            // A null stock row yields a zero-quantity entry with the item's variants and no
            // warehouse.
            if (itemStock == null) {
                return new ItemStockModel() {
                    ItemId = item.ID,
                    ItemCode = item.ItemCode,
                    ItemDescription = item.Description,
                    Quantity = 0,
                    Variant1 = item.Variant1,
                    Variant2 = item.Variant2,
                };
            }
            // Variant values come from the item, not from the stock row; each variant code is null
            // when its variant navigation is missing.
            return new ItemStockModel() {
                ID = itemStock.ID,
                ItemId = item.ID,
                ItemCode = item.ItemCode,
                ItemDescription = item.Description,
                WarehouseId = itemStock.WarehouseId,
                WarehouseName = itemStock.Warehouses.Warehouse,
                Quantity = itemStock.Quantity,
                Variant1 = item.Variant1,
                Variant1Code = item.ItemVariant?.Code,
                Variant2 = item.Variant2,
                Variant2Code = item.ItemVariant1?.Code,
            };
        }
    }
}
