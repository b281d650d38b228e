/*
 * Turns item lot and expiration rows and per-warehouse item cost rows from the Entity Framework
 * context into model objects, and builds LINQ predicates for lots and for item value ledger
 * entries. Each filter builder starts from an `ID > 0` predicate. It gathers the set filter fields
 * into one group, joined by AND or OR according to IsOrLogic, and ANDs that group onto the base.
 * The paged lot reader counts matches with that predicate before loading a page. The id lookup,
 * the paged reader and the collection mapper all share one single-row mapper. Reading item costs
 * also writes to the database, inserting zero-cost rows for warehouses that lack one.
 */
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace DbManager
{
    public partial class DbManager
    {

        #region ITEM LOTSANDEXP

        /// <summary>
        /// Counts the matching rows first and lets getStartAndStopVirtualization turn that count
        /// into a start and stop index, then loads only that slice ordered by Expiration. For
        /// example, start 20 and stop 50 skip 20 rows and take 30. Items, Warehouses and their
        /// AccountingAccounts are included because the mapper reads all three.
        /// </summary>
        private ItemLotsAndExpirationModel[] getItemLotsAndExp(DatabaseEntities db, ItemLotsAndExpirationsFilter filter)
        {
            var expssion = getItemLotsAndExpFilter(filter);
            var limits = getStartAndStopVirtualization(() =>
            {
                return db.ItemLotsAndExpirations.Count(expssion);
            }, filter);
            var startIndex = limits.Item1;
            var stopIndex = limits.Item2;

            List<ItemLotsAndExpirationModel> results = new List<ItemLotsAndExpirationModel>();
            foreach (var item in db.ItemLotsAndExpirations.AsNoTracking().Where(expssion).Include(i => i.Items).Include(i => i.Warehouses).Include(i => i.Warehouses.AccountingAccounts).OrderBy(o => o.Expiration).Skip(startIndex).Take(stopIndex - startIndex).ToArray())
            {
                results.Add(getItemLotsAndExp(db, item.Items, item));
            }
            return results.ToArray();
        }

        /// <summary>
        /// Uses the same predicate as the paged reader, so this total matches the set that paging
        /// slices.
        /// </summary>
        private int getItemLotsAndExpCount(DatabaseEntities db, ItemLotsAndExpirationsFilter filter)
        {
            var expssion = getItemLotsAndExpFilter(filter);
            return db.ItemLotsAndExpirations.AsNoTracking().Count(expssion);
        }

        /// <summary>
        /// Ids with no matching row are skipped silently. Remove only marks rows as deleted on the
        /// context; nothing here calls SaveChanges, so the caller has to save.
        /// </summary>
        private void deleteItemLotsAndExpirations(DatabaseEntities db, long[] ids)
        {
            foreach (var id in ids)
            {
                var item = db.ItemLotsAndExpirations.FirstOrDefault(t => t.ID == id);
                if (item != null)
                    db.ItemLotsAndExpirations.Remove(item);
            }
        }

        private ItemLotsAndExpirationModel getItemLotsAndExp(DatabaseEntities db, long id)
        {
            // If no row has this id, the null entity passes through the ?. and the mapper returns
            // null for it.
            var itemsLotsAndExp = db.ItemLotsAndExpirations.AsNoTracking().Include(i => i.Items).FirstOrDefault(t => t.ID == id);
            return getItemLotsAndExp(db, itemsLotsAndExp?.Items, itemsLotsAndExp);
        }

        /// <summary>
        /// Every entry in the collection is mapped against the same Items parent, and entries that
        /// map to null are left out of the array.
        /// </summary>
        private ItemLotsAndExpirationModel[] getItemLotsAndExp(DatabaseEntities db, Items items, ICollection<ItemLotsAndExpirations> itemsLotsEAndExp)
        {
            List<ItemLotsAndExpirationModel> itemsToRet = new List<ItemLotsAndExpirationModel>();
            foreach (var ile in itemsLotsEAndExp)
            {
                var itemLotsAndExpirationModel = getItemLotsAndExp(db, items, ile);
                if (itemLotsAndExpirationModel != null)
                    itemsToRet.Add(itemLotsAndExpirationModel);
            }
            return itemsToRet.ToArray();
        }

        /// <summary>
        /// A null lot gives null. When the lot is not null, items and the lot's Warehouses must be
        /// loaded, because their fields are read directly. A missing DocumentLineId becomes 0, and
        /// a missing Expiration stays null.
        /// </summary>
        private ItemLotsAndExpirationModel getItemLotsAndExp(DatabaseEntities db, Items items, ItemLotsAndExpirations itemsLotsAndExp)
        {
            if (itemsLotsAndExp == null) return null;

            return new ItemLotsAndExpirationModel()
            {
                ID = itemsLotsAndExp.ID,
                ItemId = items.ID,
                ItemCode = items.ItemCode,
                ItemDescription = items.Description,
                Warehouse = getWarehouse(db, itemsLotsAndExp.Warehouses, itemsLotsAndExp.Warehouses.AccountingAccounts),

                DataRecived = itemsLotsAndExp.DateRecived.ToDateTime(),
                DocumentLineId = itemsLotsAndExp.DocumentLineId.GetValueOrDefault(),
                Expiration = itemsLotsAndExp.Expiration.ToDatetimeOrNull(),
                Lots = itemsLotsAndExp.Lot,
                Supplier = getSupplier(db, itemsLotsAndExp.Suppliers),
                Quantity = itemsLotsAndExp.Quantity,
                QuantityRemains = itemsLotsAndExp.QuantityRemains,

                Closed = itemsLotsAndExp.Closed,


            };
        }

        /// <summary>
        /// The criterion starts as null and stays null when no filter field is set. ItemCode and
        /// Barcode must match exactly. Lots and ItemDescr match as case-insensitive substrings
        /// because both sides are lowercased.
        /// </summary>
        private Expression<Func<ItemLotsAndExpirations, bool>> getItemLotsAndExpFilter(ItemLotsAndExpirationsFilter filter)
        {
            Expression<Func<ItemLotsAndExpirations, bool>> expssion
                  = (l) => l.ID > 0;

            Expression<Func<ItemLotsAndExpirations, bool>> crit = null;
            if (filter.ItemId.HasValue)
                crit = crit.AndAlso((l) => l.ItemId == filter.ItemId, filter.IsOrLogic);

            if (!filter.ItemCode.IsNullOrEmpties())
                crit = crit.AndAlso((l) => l.Items.ItemCode == filter.ItemCode, filter.IsOrLogic);

            if (!filter.Lots.IsNullOrEmpties())
                crit = crit.AndAlso((l) => l.Lot.ToLower().Contains(filter.Lots.ToLower()), filter.IsOrLogic);

            if (!filter.ItemDescr.IsNullOrEmpties())
                crit = crit.AndAlso((l) => l.Items.Description.ToLower().Contains(filter.ItemDescr.ToLower()), filter.IsOrLogic);

            if (!filter.Barcode.IsNullOrEmpties())
                crit = crit.AndAlso(l => l.Items.Barcodes.Any(a => a.Barcode == filter.Barcode), filter.IsOrLogic);

            if (filter.Closed.HasValue)
                crit = crit.AndAlso((l) => l.Closed == filter.Closed, filter.IsOrLogic);

            if (filter.Expired.HasValue)
            {
                // Expiration is stored as ticks. The current time is captured once as a local, so
                // the query compares against a constant. Expired=true keeps lots that expired
                // before now, and false keeps those expiring now or later.
                var now = DateTime.Now.Ticks;
                if (filter.Expired.Value)
                {
                    crit = crit.AndAlso(l => l.Expiration < now, filter.IsOrLogic);
                }
                else
                {
                    crit = crit.AndAlso(l => l.Expiration >= now, filter.IsOrLogic);
                }
            }

            if (filter.ExpNext.HasValue)
            {
                // The Ticks of ExpNext are added to the current ticks as an offset. There is no
                // lower bound, so already expired lots also pass; a seven-day value keeps
                // everything expiring before now plus seven days.
                var next = DateTime.Now.Ticks + filter.ExpNext.Value.Ticks;
                crit = crit.AndAlso(l => l.Expiration < next, filter.IsOrLogic);
            }

            if (filter.FromExp.HasValue)
            {
                // This lower bound is strict, so a lot expiring exactly at FromExp is excluded.
                var from = filter.FromExp.Value.Ticks;
                crit = crit.AndAlso(l => l.Expiration > from, filter.IsOrLogic);
            }

            if (filter.WarehouseId.HasValue)
                crit = crit.AndAlso((l) => l.WarehouseId == filter.WarehouseId, filter.IsOrLogic);

            if (filter.SupplierId.HasValue)
                crit = crit.AndAlso((l) => l.SupplierId == filter.SupplierId, filter.IsOrLogic);
            return expssion.AndAlso(crit);
        }

        /// <summary>
        /// Each row is read untracked and only Expiration, Lot and UpdateDate are overwritten. All
        /// changed rows then go to one BulkUpdate. Models whose ID has no row are skipped, and the
        /// method returns true once BulkUpdate returns.
        /// </summary>
        private bool updateLotAndExp(DatabaseEntities db, ItemLotsAndExpirationModel[] listToUpd)
        {
            List<ItemLotsAndExpirations> list = new List<ItemLotsAndExpirations>();
            foreach (var item in listToUpd)
            {
                var itemLE = db.ItemLotsAndExpirations.AsNoTracking().FirstOrDefault(f => f.ID == item.ID);
                if (itemLE != null)
                {
                    // A null Expiration clears the stored value. Otherwise the DateTime is stored
                    // as its ticks.
                    itemLE.Expiration = (item.Expiration == null) ? null : item.Expiration?.Ticks;
                    itemLE.Lot = item.Lots;
                    itemLE.UpdateDate = DateTime.Now.Ticks;
                    list.Add(itemLE);
                }
            }
            db.ItemLotsAndExpirations.BulkUpdate(list);
            return true;
        }

        #endregion ITEM LOTSANDEXP

        #region ITEM COST

        /// <summary>
        /// Produces one cost entry per warehouse. It lists every warehouse id, crosses off those
        /// that already have a cost row, and inserts a zero-cost row for each one left. For
        /// example, three warehouses with one existing cost give one mapped row plus two inserted
        /// rows.
        /// </summary>
        private ItemCostModel[] getItemsCost(DatabaseEntities db, Items item, ICollection<ItemsCost> itemsCosts)
        {
            List<ItemCostModel> itemsToRet = new List<ItemCostModel>();

            var warehouseList = db.Warehouses.AsNoTracking().Select(s => s.ID).ToList();

            foreach (var iK in itemsCosts)
            {
                // This removal is what keeps a warehouse that already has a cost from getting a
                // second, inserted row.
                warehouseList.Remove(iK.WarehouseId);
                var ile = getItemCost(db, item, iK);
                if (ile != null)
                    itemsToRet.Add(ile);
            }

            foreach (var item1 in warehouseList)
            {
                // The Warehouses navigation is set by hand so getItemCost can read the warehouse
                // and its AccountingAccounts. ListCost is left unset and maps to 0.
                var key = new ItemsCost()
                {
                    ItemId = item.ID,
                    AvgCost = 0,
                    LastCost = 0,
                    TotalQuantity = 0,
                    WarehouseId = item1,
                    Warehouses = db.Warehouses.AsNoTracking().Where(w => w.ID == item1).FirstOrDefault(),
                    UpdateDate = DateTime.Now.Ticks

                };
                // Each missing warehouse is written to the database immediately, one insert per
                // warehouse, while the costs are being read.
                db.ItemsCost.SingleInsert(key);
                var ile = getItemCost(db, item, key);
                if (ile != null)
                    itemsToRet.Add(ile);
            }

            return itemsToRet.ToArray();
        }

        /// <summary>
        /// Warehouses must be loaded on itemsCost, because its AccountingAccounts are read
        /// directly. A null ListCost becomes 0.
        /// </summary>
        private ItemCostModel getItemCost(DatabaseEntities db, Items item, ItemsCost itemsCost)
        {
            return new ItemCostModel()
            {
                ID = itemsCost.ID,
                ItemId = item.ID,
                ItemCode = item.ItemCode,
                ItemDescription = item.Description,
                Warehouse = getWarehouse(db, itemsCost.Warehouses, itemsCost.Warehouses.AccountingAccounts),
                AvgCost = itemsCost.AvgCost,
                LastCost = itemsCost.LastCost,
                ListCost = itemsCost.ListCost.GetValueOrDefault()
            };
        }

        #endregion ITEM COST

        #region ITEM VALUE LEADGERENTRY

        private Expression<Func<ItemValueLeadgerEntry, bool>> getItemValueLeadgerEntryFilter(DatabaseEntities db, ItemValueLeadgerEntryFilter filter)
        {
            // Both bounds are turned into ticks up front because EntryDate is stored as ticks, and
            // these locals become constants in the query.
            var fromDatetimeTick = filter.FromDatetime?.Ticks;
            var toDatetimeTick = filter.ToDatetime?.Ticks;
            // The enum is turned into an int because EntryValueType is stored as a number.
            var entryType = filter.EntryType?.ToInt();

            Expression<Func<ItemValueLeadgerEntry, bool>> expssion
             = (l) => l.ID > 0;

            // ID, document, barcode and item-code conditions are always ANDed. Only the conditions
            // from the date range onward follow IsOrLogic, as one group ANDed to the rest.
            if (filter.ID != null) expssion = expssion.AndAlso((l) => l.ID == filter.ID.Value, false);
            if (filter.DocumentId != null) expssion = expssion.AndAlso((l) => l.DocumentId == filter.DocumentId.Value, false);
            if (!filter.DocumentCode.IsNullOrEmpties()) expssion = expssion.AndAlso((l) => l.DocumentLines.Documents.Code == filter.DocumentCode, false);
            if (filter.ItemId != null) expssion = expssion.AndAlso((l) => (l.ItemId == filter.ItemId.Value), false);
            if (!string.IsNullOrEmpty(filter.Barcode)) expssion = expssion.AndAlso(l => l.Items.Barcodes.Any(a => a.Barcode == filter.Barcode), false);

            if (!filter.ItemCode.IsNullOrEmpties()) expssion = expssion.AndAlso((l) => (l.Items.ItemCode == filter.ItemCode), false);
            Expression<Func<ItemValueLeadgerEntry, bool>> crit = null;
            // Both date bounds are inclusive. An entry exactly at FromDatetime or at ToDatetime
            // passes when the conditions are ANDed.
            if (fromDatetimeTick.HasValue) crit = crit.AndAlso((l) => l.EntryDate >= fromDatetimeTick, filter.IsOrLogic);
            if (toDatetimeTick.HasValue) crit = crit.AndAlso((l) => l.EntryDate <= toDatetimeTick, filter.IsOrLogic);
            if (filter.WarehouseId.HasValue) crit = crit.AndAlso((l) => l.WarehouseId == filter.WarehouseId.Value, filter.IsOrLogic);
            if (filter.SupplierId.HasValue) crit = crit.AndAlso((l) => l.SupplierId == filter.SupplierId.Value, filter.IsOrLogic);
            if (filter.Processed.HasValue) crit = crit.AndAlso((l) => l.Processed == filter.Processed.Value, filter.IsOrLogic);
            if (entryType.HasValue) crit = crit.AndAlso((l) => l.EntryValueType == entryType, filter.IsOrLogic);
            return expssion.AndAlso(crit);
        }

        #endregion ITEM VALUE LEADGERENTRY
    }
}
