/*
 * Reads and writes PLU rows, price groups with their server mappings, and item price rows, always
 * through a caller-supplied DatabaseEntities context. Reads build a predicate with
 * getPriceGroupsFilter, page it through getStartAndStopVirtualization, and map each entity to a
 * model through the entity overloads of getPriceGroupById and getPriceTable. Price group writes
 * save the row with SingleMerge, then synchronise its server maps, then read it back. Server maps
 * are loaded and copied only when the global server type is MASTER. Bulk and single merge calls
 * write to the database directly, without SaveChanges.
 */
using System.Collections.Generic;
using System.Linq;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System;
using System.Data.Entity;
using System.Linq.Expressions;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model.Filter;
using Common.Model;
using Z.EntityFramework.Plus;
using Z.BulkOperations;

namespace DbManager
{
    public partial class DbManager : IDbPriceGroups
    {
        /// <summary>
        /// Updates the PLU rows of one balance from pluModels, along with their prices in group
        /// prceGroupId, and logs price changes. A model whose ID matches no PLU row of balanceId is
        /// skipped, and no PLU row is inserted. Returns true.
        /// </summary>
        private bool addOrUpdatePluList(DatabaseEntities db, long balanceId, long prceGroupId, PluModel[] pluModels)
        {
            var config = db.ServerConfig.FirstOrDefault();
            var priceHistory = new List<ItemPriceHistory>();
            var priceTable = new List<PriceTable>();
            // Loads the balance's PLU rows, their items and only the prceGroupId price rows in one
            // query, so the loop works in memory. Because of the filtered include, FirstOrDefault
            // on PriceTable below yields that group's row or null.
            var pluTables = db.PLUTable.IncludeOptimized(i => i.Items).IncludeOptimized(i => i.Items.PriceTable.Where(w => w.PriceGroupID == prceGroupId)).Where(w => w.BalanceID == balanceId).ToArray();
            foreach (var line in pluModels)
            {
                // Linear search over the loaded rows, so n models against m rows cost n*m
                // comparisons.
                var pluTable = pluTables.FirstOrDefault(f => f.ID == line.ID);
                if (pluTable != null)
                {
                    pluTable.VariablePrice = line.VariablePrice;
                    pluTable.TypePLU = line.PluType.ToInt();
                    var currPriceTable = pluTable.Items.PriceTable.FirstOrDefault();
                    // No price row exists for the group yet, so a new EUR row is built holding the
                    // model's price, or 0 when that price is null; the merge below inserts it.
                    if (currPriceTable == null)
                    {
                        currPriceTable = new PriceTable()
                        {
                            CreatedBy = line.UpdateBy,
                            CreationDate = line.UpdateDate.Ticks,
                            Currency = Common.Enum.Currencies.EUR.ToInt(),
                            ItemID = pluTable.Items.ID,
                            Price = line.Price ?? 0,
                            PriceGroupID = line.Balance.PriceGroupId,
                            UpdateBy = line.UpdateBy,
                            UpdateDate = line.UpdateDate.Ticks
                        };
                    }
                    // A stored 2.50 against a model price of 3.00 logs history, while equal prices
                    // log nothing. A freshly built row already holds the model price, so it logs
                    // only when line.Price is null, since 0 differs from null.
                    if (currPriceTable.Price != line.Price)
                    {
                        var ip = new ItemPriceHistory()
                        {
                            ItemId = line.ItemID,
                            PriceGroupId = line.PriceModel.PriceGroupID,
                            Price = line.PriceModel.Price,
                            ChangedBy = line.UpdateBy,
                            DateChanged = line.UpdateDate.Ticks,
                            UpdateDate = DateTime.Now.Ticks
                        };
                        priceHistory.Add(ip);
                    }
                    // A null model price is stored as 0.
                    currPriceTable.Price = line.Price ?? 0;
                    currPriceTable.UpdateBy = line.UpdateBy;
                    currPriceTable.UpdateDate = line.UpdateDate.Ticks;
                    // New and existing rows are both collected here; the merge below updates rows
                    // it finds by key and inserts the rest.
                    priceTable.Add(currPriceTable);
                }
            }
            // Writes go out in this order: history, then PLU flags, then prices. BulkUpdate sends
            // every loaded PLU row of the balance, including rows that no model matched.
            db.ItemPriceHistory.BulkMerge(priceHistory);
            db.PLUTable.BulkUpdate(pluTables);
            db.PriceTable.BulkMerge(priceTable);

            return true;
        }

        /// <summary>
        /// Inserts or updates one PLU row keyed by pluModel.ID, links it to balance and item, and
        /// returns true.
        /// </summary>
        private bool addOrUpdatePlu(DatabaseEntities db, Balances balance, PluModel pluModel, Items item)
        {
            // The row is read without tracking, because SingleMerge below decides between insert
            // and update by key rather than by change tracking.
            var pluTable = db.PLUTable.AsNoTracking().FirstOrDefault(f => f.ID == pluModel.ID);
            if (pluTable == null)
            {
                // Only a new row gets a creator and a creation time of now; an existing row keeps
                // its own.
                pluTable = new PLUTable
                {
                    CreatedBy = pluModel.CreatedBy,
                    CreationDate = DateTime.Now.Ticks
                };
                db.PLUTable.Add(pluTable);
            }
            pluTable.PLU = pluModel.PLU;
            pluTable.BalanceID = balance.ID;
            pluTable.ItemID = item.ID;
            pluTable.VariablePrice = pluModel.VariablePrice;
            pluTable.TypePLU = pluModel.PluType.ToInt();
            pluTable.UpdateBy = pluModel.UpdateBy;
            pluTable.UpdateDate = pluModel.UpdateDate.Ticks;
            db.PLUTable.SingleMerge(pluTable);
            return true;
        }

        /// <summary>
        /// Chains AndAlso onto an always-true start, so a filter with nothing set matches every
        /// price group.
        /// </summary>
        private Expression<Func<PriceGroups, bool>> getPriceGroupsFilter(DatabaseEntities db, PriceGroupsFilter filter)
        {
            Expression<Func<PriceGroups, bool>> query = l => true;

            if (filter.ID != null)
            {
                query = query.AndAlso(l => l.ID == filter.ID.Value);
            }

            if (!filter.PriceGroup.IsNullOrEmpties())
            {
                // Substring match on the group name.
                query = query.AndAlso(l => l.PriceGroup.Contains(filter.PriceGroup));
            }

            // A null or empty list adds no condition; otherwise a group matches when any of its
            // server maps points at one of the listed slave servers.
            if (filter.ServerSlaveIDs?.Any() ?? false)
            {
                query = query.AndAlso(l => l.PriceGroupServerMap.Any(a => filter.ServerSlaveIDs.Contains(a.ServerSlaveID)));
            }
            return query;
        }


        /// <summary>
        /// Returns one page of the filtered price groups, ordered by ID.
        /// </summary>
        private PriceGroupsModel[] getPriceGroups(DatabaseEntities db, PriceGroupsFilter filter)
        {
            Expression<Func<PriceGroups, bool>> query = getPriceGroupsFilter(db, filter);

            // The count is passed as a lambda for the helper to run. The page length is stop minus
            // start: start 20 and stop 30 skip twenty rows and take ten.
            var (start, stop) = getStartAndStopVirtualization(() => db.PriceGroups.AsNoTracking().Count(query), filter);

            var takeValue = stop - start;
            List<PriceGroupsModel> priceGroupsModels = new List<PriceGroupsModel>();
            // Ordering by ID keeps pages stable between calls and gives Skip the ordered query it
            // needs.
            foreach (var item in db.PriceGroups.AsNoTracking().Where(query).OrderBy(o => o.ID).Skip(() => start).Take(() => takeValue).ToArray())
            {
                priceGroupsModels.Add(getPriceGroupById(db, item));
            }
            return priceGroupsModels.ToArray();
        }
        /// <summary>
        /// Uses the same predicate as getPriceGroups, so the count matches the rows that paging
        /// walks through.
        /// </summary>
        private int getPriceGroupsCount(DatabaseEntities db, PriceGroupsFilter filter)
        {
            Expression<Func<PriceGroups, bool>> query = getPriceGroupsFilter(db, filter);

            return db.PriceGroups.AsNoTracking().Count(query);
        }
        private PriceGroupsModel getPriceGroupById(DatabaseEntities db, long id)
        {
            // ID 0 means an unsaved group, so the method returns null without querying.
            if (id == 0)
                return null;
            IQueryable<PriceGroups> query = db.PriceGroups.Where(u => u.ID == id);
            // Server maps are included only on MASTER, matching the mapping overload, which reads
            // them only there.
            if (Common.GlobalProperties.GlobalServerProperty.Instance().ServerType == Common.Enum.ServerType.MASTER)
            {
                query = query.Include(i => i.PriceGroupServerMap);
            }
            var curr = query.AsNoTracking().FirstOrDefault();
            return getPriceGroupById(db, curr);
        }

        /// <summary>
        /// Maps the entity to a model, converting tick values to DateTime and the integer currency
        /// to its enum; returns null for a null entity.
        /// </summary>
        private PriceGroupsModel getPriceGroupById(DatabaseEntities db, PriceGroups curr)
        {
            if (curr == null)
                return null;
            var rtn = new PriceGroupsModel()
            {
                ID = curr.ID,
                ServerID = curr.ServerID,
                PriceGroup = curr.PriceGroup,
                Blocked = curr.Blocked,
                CanDiscount = curr.CanDiscount,
                CanPromo = curr.CanPromo,
                Currency = curr.Currency.ToEnum<Common.Enum.Currencies>(),
                MaxDiscountPercent = curr.MaxDiscountPercent,
                CardDiscountPercent = curr.CardDiscountPercent,
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateDate = curr.UpdateDate.ToDateTime(),
                UpdateBy = curr.UpdateBy
            };
            // On other server types ServerMaps is left unset.
            if (Common.GlobalProperties.GlobalServerProperty.Instance().ServerType == Common.Enum.ServerType.MASTER)
            {
                List<ServerMapModel> sms = new List<ServerMapModel>();
                foreach (var sm in curr.PriceGroupServerMap)
                {
                    sms.Add(new ServerMapModel()
                    {
                        ID = sm.ID,
                        EntityID = curr.ID,
                        ServerID = sm.ServerSlaveID
                    });
                }
                rtn.ServerMaps = sms.ToArray();
            }

            return rtn;
        }

        /// <summary>
        /// ID 0 inserts a new row; any other ID loads the tracked row and overwrites its fields.
        /// The result is re-read from the database, so it carries the stored key and maps.
        /// </summary>
        private PriceGroupsModel addOrUpdatePriceGroups(DatabaseEntities db, PriceGroupsModel currModel)
        {
            PriceGroups curr;
            if (currModel.ID == 0)
            {
                curr = new PriceGroups()
                {
                    CreationDate = currModel.UpdateDate.Ticks,
                    CreatedBy = currModel.UpdateBy,
                };
                db.PriceGroups.Add(curr);
            }
            else
                curr = db.PriceGroups.FirstOrDefault(u => u.ID == currModel.ID);

            curr.ID = currModel.ID;
            curr.PriceGroup = currModel.PriceGroup;
            curr.Blocked = currModel.Blocked;

            curr.CanDiscount = currModel.CanDiscount;
            curr.MaxDiscountPercent = currModel.MaxDiscountPercent;
            curr.Currency = currModel.Currency.ToInt();
            curr.CanPromo = currModel.CanPromo;
            // A card discount of zero or less is stored as null; for example, 0 becomes null and 5
            // stays 5.
            curr.CardDiscountPercent = currModel.CardDiscountPercent > 0 ? currModel.CardDiscountPercent : (double?)null;

            curr.UpdateDate = currModel.UpdateDate.Ticks;
            curr.UpdateBy = currModel.UpdateBy;
            // SingleMerge writes at once and fills curr.ID, which the map sync and the re-read
            // below depend on.
            db.PriceGroups.SingleMerge(curr);
            addOrUpdateServerMapPriceGroup(db, currModel, curr.ID);
            return getPriceGroupById(db, curr.ID);
        }
        /// <summary>
        /// Makes the stored server maps of group entityID match model.ServerMaps exactly.
        /// </summary>
        private void addOrUpdateServerMapPriceGroup(DatabaseEntities db, PriceGroupsModel model, long entityID)
        {
            var tempServerMaps = model.ServerMaps.Select(s => new PriceGroupServerMap()
            {
                ID = s.ID,
                PriceGroupID = entityID,
                ServerSlaveID = s.ServerID
            }).ToArray();
            if (tempServerMaps.Length > 0)
            {
                // The delete key subset restricts deletes to rows with this PriceGroupID. Listed
                // rows found by ID are updated, unknown ones are inserted, and this group's
                // unlisted rows are deleted, while other groups' maps are left alone.
                db.PriceGroupServerMap.BulkSynchronize(tempServerMaps, opt =>
                {
                    opt.ColumnPrimaryKeyExpression = k => k.ID;
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.PriceGroupID;
                });
            }
            else
            {
                // An empty list means the group keeps no maps, so all of its rows are deleted in
                // one query.
                db.PriceGroupServerMap.Where(w => w.PriceGroupID == entityID).DeleteFromQuery();
            }
        }
        /// <summary>
        /// Removes the group found by ID, saves in a batch, and returns true.
        /// </summary>
        private bool deletePriceGroup(DatabaseEntities db, PriceGroupsModel priceGroupsModel)
        {
            var curr = db.PriceGroups.FirstOrDefault(u => u.ID == priceGroupsModel.ID);
            db.PriceGroups.Remove(curr);
            db.BatchSaveChanges();
            return true;
        }



        #region PriceTable

        /// <summary>
        /// Returns every price row of the item. PriceGroups is included so that each model can
        /// carry its group name.
        /// </summary>
        private PriceTableModel[] getPricesTable(DatabaseEntities db, long itemId)
        {
            Expression<Func<PriceTable, bool>> query = l => l.ID > 0;

            query = query.AndAlso(l => l.Items.ID == itemId);
            List<PriceTableModel> rtnPrices = new List<PriceTableModel>();
            foreach (var price in db.PriceTable.AsNoTracking().Include(i => i.PriceGroups).Where(query).ToArray())
            {
                rtnPrices.Add(getPriceTable(db, price));
            }
            return rtnPrices.ToArray();
        }
        /// <summary>
        /// Maps rows that are already loaded, without querying; the group name is filled only if
        /// the navigation was loaded.
        /// </summary>
        private PriceTableModel[] getPricesTable(DatabaseEntities db, ICollection<PriceTable> priceTable)
        {
            List<PriceTableModel> rtnPrices = new List<PriceTableModel>();
            foreach (var price in priceTable)
            {
                rtnPrices.Add(getPriceTable(db, price));
            }
            return rtnPrices.ToArray();
        }

        /// <summary>
        /// Returns the item's first price row in the given group, or null if there is none.
        /// </summary>
        private PriceTableModel getPriceTable(DatabaseEntities db, long itemId, long? priceGroupId)
        {
            var curr = db.PriceTable.AsNoTracking().Include(i => i.PriceGroups).Where(u => u.Items.ID == itemId && u.PriceGroupID == priceGroupId).FirstOrDefault();
            if (curr == null)
                return null;
            else
                return getPriceTable(db, curr);
        }

        /// <summary>
        /// Looks up a single price row by its own ID, or returns null.
        /// </summary>
        private PriceTableModel getPriceTable(DatabaseEntities db, long id)
        {
            var curr = db.PriceTable.AsNoTracking().Include(i => i.PriceGroups).Where(u => u.ID == id).FirstOrDefault();
            if (curr == null)
                return null;
            else
                return getPriceTable(db, curr);
        }

        /// <summary>
        /// Maps an entity to a model. A null Blocked becomes false, and PriceGroup is null when the
        /// group navigation is not loaded.
        /// </summary>
        private PriceTableModel getPriceTable(DatabaseEntities db, PriceTable curr)
        {
            if (curr == null)
                return null;
            return new PriceTableModel()
            {
                ID = curr.ID,
                ItemID = curr.ItemID,
                Price = curr.Price,
                PriceGroupID = curr.PriceGroupID,
                PriceGroup = curr.PriceGroups?.PriceGroup,
                Currency = curr.Currency.ToEnum<Common.Enum.Currencies>(),
                Blocked = curr.Blocked ?? false,
                RecommendedPrice = curr.RecommendedPrice,
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateDate = curr.UpdateDate.ToDateTime(),
                UpdateBy = curr.UpdateBy
            };
        }
        #endregion
    }
}
