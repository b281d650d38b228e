/*
 * Maps balance records, barcodes, bill-of-materials rows, item costs and cash-category filters
 * between database entities and the application's models, and writes model changes back. Readers
 * such as getBalance and getBarcodes build model objects from entity graphs reached through a
 * DatabaseEntities context. Writers such as addOrUpdateBalance save the parent row first, then
 * reconcile child tables keyed by the parent ID. Child collections are reconciled with bulk
 * synchronize calls scoped to the parent ID, falling back to a delete query when the incoming list
 * is empty. A saved balance is announced on the pipe after its child tables are written.
 */
using Common;
using Common.Enum;
using Common.FunctionsHelper;
using Common.GlobalProperties;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using Function = Common.FunctionsHelper.FunctionHelper;
using Common.Helper.Extention;
using Common.Helper;
using Filter = Common.Model.Filter;

namespace DbManager
{
    public partial class DbManager :
                                       IDbRestaurantDevices , IDbInterface,
                                       IDbAccountingAccounts, IDbAccountingLeadgerEntry,
                                       IDbCashCategories, IDbCap,
                                       IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant,
                                       IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry,
                                       IDbItemValueLeadgerEntry, IDbItemLeadgerEntry,
                                       IDbBalances, IDbCashBarrier, IDbCustomers,
                                       IDbDocuments, IDbItemList,
                                       IDbNumerations,
                                       IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant,
                                       IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes,
                                       IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers,
                                       IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer,
                                       IDbServerSlave, IDbGiftCards, IDbScheduledExecution,
                                       IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews,
                                       IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        /// <summary>
        /// Builds a BalanceModel from a Balances entity, returning null for null input. withPlus
        /// decides whether the PLU table is converted or an empty array is used, so callers that
        /// only need header data skip that conversion. Warehouse and text lists are always
        /// converted. State is parsed to an int and then to the State enum, and when that chain
        /// yields null, GetValueOrDefault gives the enum's default value.
        /// </summary>
        private BalanceModel getBalance(DatabaseEntities db,Balances curr, bool withPlus)
        {
            if (curr == null)
                return null;
            var ret = new BalanceModel
            {
                ID = curr.ID,
                ServerID = curr.ServerID,
                Balance = curr.Balance,
                IpBalance = curr.IpBalance,
                BalanceBrand = curr.BalanceBrand.ToEnum<BalanceBrand>(),
                BalanceGroup = curr.BalanceGroup,
                Active = curr.Active,
                EnabledAutoImport = curr.EnabledAutoImport.GetValueOrDefault(),
                PluMax = curr.PluMax,
                PluModels = withPlus ? gePlusModelFromPlu(db,curr.PLUTable.ToArray()) : new PluModel[0],
                TypeOperation = curr.TypeOperation.ToEnum<TypeOperation>(),
                PriceGroupId = curr.PriceGroupId,
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateDate = curr.UpdateDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
                Mask = curr.Mask,
                PathBag = curr.PathBag,
                SlaveBalance = curr.SlaveBalance.GetValueOrDefault(),
                MaskOnBag = curr.MaskOnBag,
                State = curr.State.ToIntOrNull().ToEnumOrNull<State>().GetValueOrDefault(),
                Warehouse = getWarehouse(db, curr.Warehouses, curr.Warehouses?.AccountingAccounts),
                BalanceTextListModels = getBalanceTextListModels(db,curr. BalancesTextList.ToArray()),
            };

            // Server-map rows are read only on a Master server; on other server types ServerMaps
            // is left as the model initializes it. Each row links this balance, as EntityID, to a
            // slave server ID.
            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
            {
                List<ServerMapModel> serverMapModel = new List<ServerMapModel>();
                foreach (var curreContD in curr.BalancesServerMap)
                {
                    serverMapModel.Add(new ServerMapModel
                    {
                        ID = curreContD.ID,
                        EntityID = curr.ID,
                        ServerID = curreContD.ServerSlaveID
                    });
                }
                ret.ServerMaps = serverMapModel.ToArray();
            }

            return ret;
        }

        /// <summary>
        /// Converts every text-list row one to one, so an empty collection gives an empty array.
        /// </summary>
        private BalanceTextListModel[] getBalanceTextListModels(DatabaseEntities db,ICollection<BalancesTextList> balanceTextListModels)
        {
            var ret = new List<BalanceTextListModel>();
            foreach (var currw in balanceTextListModels)
            {
                ret.Add(geBalanceTextListModel(db,currw));
            }
            return ret.ToArray();
        }

        private BalanceTextListModel geBalanceTextListModel(DatabaseEntities db,BalancesTextList balancesTextList)
        {
            var ret = new BalanceTextListModel
            {
                ID = balancesTextList.ID,
                BalanceID = balancesTextList.BalancesID,
                TextListDescription = balancesTextList.TextListDescription,
                TextListID = balancesTextList.TextListID,
                TextList = balancesTextList.TextList
            };

            return ret;
        }

        /// <summary>
        /// Inserts a balance when currModel.ID is 0, otherwise overwrites the stored row, then
        /// reconciles its text lists and server maps and broadcasts the change.
        /// currModel.Warehouse, ServerMaps and BalanceTextListModels must be non-null, since their
        /// members are read without checks. The model is returned with its ID filled in.
        /// </summary>
        private BalanceModel addOrUpdateBalance(DatabaseEntities db, BalanceModel currModel)
        {
            Balances lsCur;

            //Se l'ID è 0 inserisce un nuovo elemento nella tabella
            if (currModel.ID == 0)
            {
                // A new row takes its creation user and time from the update fields, so the
                // creation and update stamps start equal; dates are stored as DateTime ticks.
                lsCur = new Balances()
                {
                   CreationDate = currModel.UpdateDate.Ticks,
                   CreatedBy = currModel.UpdateBy,
                };
            }
            else
                lsCur = db.Balances.AsNoTracking().Where(u => u.ID == currModel.ID).FirstOrDefault();

            // Each column below is copied from the model, so the stored row ends up mirroring it.
            // Mask and MaskOnBag are trimmed, which keeps surrounding spaces out of the stored
            // masks.
            lsCur.Balance = currModel.Balance;
            lsCur.IpBalance = currModel.IpBalance;
            lsCur.BalanceBrand = currModel.BalanceBrand.ToInt();
            lsCur.BalanceGroup = currModel.BalanceGroup;
            lsCur.PluMax = currModel.PluMax;
            lsCur.Active = currModel.Active;
            lsCur.EnabledAutoImport = currModel.EnabledAutoImport;
            lsCur.TypeOperation = currModel.TypeOperation.ToInt();
            lsCur.PriceGroupId = currModel.PriceGroupId;
            lsCur.UpdateDate = currModel.UpdateDate.Ticks;
            lsCur.UpdateBy = currModel.UpdateBy;
            lsCur.Mask = currModel.Mask?.Trim();
            lsCur.SlaveBalance = currModel.SlaveBalance;
            lsCur.PathBag = currModel.PathBag;
            lsCur.MaskOnBag = currModel.MaskOnBag?.Trim();
            lsCur.WarehouseID = currModel.Warehouse.ID;
            
            // Deactivating forces State 2, but reactivating does not reset it here. An existing
            // row keeps its stored State until something else changes it, and a new active row
            // keeps its default State.
            if (!currModel.Active)
            {
                lsCur.State = 2; //Disabilitato, non permette nessun operazione
            }

            // SingleMerge inserts or updates by key and leaves the resulting ID on lsCur, which is
            // why the ID is read back right after. The child writes below need that ID to attach
            // their rows to this balance.
            db.Balances.SingleMerge(lsCur);

            currModel.ID = lsCur.ID;

            // Inserimento/Aggiornamento Testi Personalizzati
            AddOrUpdateBalanceTextLists(db, currModel, lsCur.ID);

            //Inserisco o aggiorna le tabelle di sincro
            AddOrUpdateServerMapBalances(db, currModel, lsCur.ID);

            // The message is sent after the row and both child tables are written, so it carries
            // the model with its final ID.
            Function.Pipe.Instance().Send(new MsgModels(null, MsgType.ObjectUpdated, MsgSubType.Balance, currModel));

            return currModel;
        }

        private void AddOrUpdateServerMapBalances(DatabaseEntities db, BalanceModel model, long entityID)
        {
            // Each server map becomes a row owned by entityID. A map with ID 0 matches no stored
            // key and is inserted.
            var tmp = model.ServerMaps.Select(s => new BalancesServerMap()
            {
                 ID = s.ID,
                 BalancesID = entityID,
                 ServerSlaveID = s.ServerID
            }).ToArray();

            // With rows present, synchronize inserts, updates and deletes so this balance's maps
            // match the array, with deletes limited to rows that have the same BalancesID. An
            // empty array gives no BalancesID to limit the deletes to, so the existing maps are
            // removed with a direct delete query instead.
            if (tmp.Length > 0)

                //Aggiorno le tabelle di sincronizzazione
                db.BalancesServerMap.BulkSynchronize(tmp, opt =>
                {
                    opt.ColumnPrimaryKeyExpression = (k => k.ID);
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = (s => s.BalancesID);
                });
            else
                db.BalancesServerMap.Where(w => w.BalancesID == entityID).DeleteFromQuery();

        }

        /// <summary>
        /// Applies the same reconciliation as the server maps to custom text lists. After the call,
        /// the balance's BalancesTextList rows equal model.BalanceTextListModels, and an empty
        /// array clears them all.
        /// </summary>
        private void AddOrUpdateBalanceTextLists(DatabaseEntities db, BalanceModel model, long balanceId)
        {
            var balanceListTextUpdatable = model.BalanceTextListModels.Select(s => new BalancesTextList()
            {
                ID = s.ID,
                BalancesID = balanceId,
                TextList = s.TextList,
                TextListDescription = s.TextListDescription,
                TextListID = s.TextListID
            }).ToArray();

            if (balanceListTextUpdatable.Length > 0)
                db.BalancesTextList.BulkSynchronize(balanceListTextUpdatable, opt =>
                {
                    opt.ColumnPrimaryKeyExpression = (k => k.ID);
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = (s => s.BalancesID);
                });
            else
                db.BalancesTextList.Where(w => w.BalancesID == balanceId).DeleteFromQuery();

        }


        /// <summary>
        /// Deletes by ID with a single query without loading the row. The result is true whatever
        /// number of rows was removed, including none.
        /// </summary>
        private bool deleteBalance(DatabaseEntities db, BalanceModel balanceModel)
        {
            db.Balances.Where(u => u.ID == balanceModel.ID).DeleteFromQuery();

            return true;
        }

        /// <summary>
        /// A null collection yields null rather than an empty array, unlike
        /// getBillOfMaterialsModels.
        /// </summary>
        private BarcodeModel[] getBarcodes(ICollection<Barcodes> currBarcodes)
        {
            if (currBarcodes == null)
                return null;

            List<BarcodeModel> ret = new List<BarcodeModel>();

            foreach (var curr in currBarcodes)
            {
                ret.Add(getBarcode(curr));
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Item ID and item code are read through the Items navigation, so each barcode must reach
        /// its item that way.
        /// </summary>
        private BarcodeModel getBarcode(Barcodes currBarcodes)
        {
            if (currBarcodes == null)
                return null;
            
            return new BarcodeModel
            {
                ID = currBarcodes.ID,
                ServerID = currBarcodes.ServerID,
                ItemID = currBarcodes.Items.ID,
                Barcode = currBarcodes.Barcode,
                ItemCode = currBarcodes.Items.ItemCode,
                Multiplier = currBarcodes.Multiplier,
                PrimaryBarcode = currBarcodes.PrimaryBarcode,
                Type = currBarcodes.Type.ToEnum<BarcodeType>(),
                UM = currBarcodes.UM.ToEnum<UMs>(),
                UpdateDate = currBarcodes.UpdateDate.ToDateTime(),
                UpdateBy = currBarcodes.UpdateBy,
                CreatedBy = currBarcodes.CreatedBy,
                CreationDate = currBarcodes.CreationDate.ToDateTime()
            };

        }

        /// <summary>
        /// Builds barcode entities for one item from the models, reusing an entity from
        /// items.Barcodes when IDs match and creating a new one otherwise. Audit fields come from
        /// the item's UpdateBy and UpdateDate, so a new barcode's creation stamp equals the item's
        /// last update. For example, a model with ID 0 matches no stored barcode and is added with
        /// ItemId = items.ID.
        /// </summary>
        private void addOrUpdateBarcodes(DatabaseEntities db ,Items items, BarcodeModel[] barcodeModels, bool onlyAddOrUpdate)
        {
            var localEBarcode = new List<Barcodes>();
            foreach (var curr in barcodeModels)
            {
                var currEBarcode = items.Barcodes.Where(w => w.ID == curr.ID).FirstOrDefault();

                if (currEBarcode == null)
                {
                    currEBarcode = new Barcodes
                    {
                        ItemId = items.ID,
                        CreatedBy = items.UpdateBy,
                        CreationDate = items.UpdateDate
                    };
                }

                currEBarcode.Multiplier = curr.Multiplier;
                currEBarcode.PrimaryBarcode = curr.PrimaryBarcode;
                currEBarcode.Type = curr.Type.ToInt();
                currEBarcode.UM = curr.UM.ToInt();
                currEBarcode.UpdateBy = items.UpdateBy;
                currEBarcode.UpdateDate = items.UpdateDate;
                currEBarcode.Barcode = curr.Barcode;

                localEBarcode.Add(currEBarcode);
            }

            // With onlyAddOrUpdate, a merge inserts or updates the listed barcodes and leaves the
            // item's other barcodes in place. Otherwise the synchronize deletes the item's
            // barcodes missing from the list, and an empty list deletes them all by query.
            if (onlyAddOrUpdate)
                db.Barcodes.BulkMerge(localEBarcode, a => a.ColumnSynchronizeDeleteKeySubsetExpression = c => c.ItemId);
            else
            {
                if (localEBarcode.Count > 0)
                    db.Barcodes.BulkSynchronize(localEBarcode, a => a.ColumnSynchronizeDeleteKeySubsetExpression = c =>c.ItemId);
                else
                db.Barcodes.Where(w => w.ItemId == items.ID).DeleteFromQuery();
            }

        }

        /// <summary>
        /// A null collection gives an empty array, so callers can iterate the result directly.
        /// </summary>
        private BillOfMaterialModel[] getBillOfMaterialsModels(DatabaseEntities db,ICollection<BillOfMaterials> billOfMaterials)
        {
            if (billOfMaterials == null)
                return Array.Empty<BillOfMaterialModel>();

            var ret = new List<BillOfMaterialModel>();
            foreach (var curr in billOfMaterials)
            {
                ret.Add(getBillOfMaterialsModel(db,curr));
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Each row's material is converted through getItem from the Items navigation, so the
        /// component item must be reachable from the BillOfMaterials entity.
        /// </summary>
        private BillOfMaterialModel getBillOfMaterialsModel(DatabaseEntities db,BillOfMaterials billOfMaterial)
        {
            if (billOfMaterial == null)
                return null;
            var ret = new BillOfMaterialModel
            {
                ID = billOfMaterial.ID,
                ItemId = billOfMaterial.ItemId,
                ItemMaterial = getItem(db, billOfMaterial.Items, new ItemsFilter(false,false, false)),
                MaterialType = billOfMaterial.MaterialType.ToEnum<MaterialType>(),
                Quantity = billOfMaterial.Quantity,
            };
            return ret;
        }

        /// <summary>
        /// A null array leaves the bill of materials untouched. Existing rows are matched by ID
        /// among items.BillOfMaterials, and unmatched models become new rows for this item.
        /// curr.ItemMaterial must be non-null, since its ID becomes ItemIdMaterials.
        /// </summary>
        private void addOrUpdateBillOfMaterials(DatabaseEntities db, Items items, BillOfMaterialModel[] billOfMaterialModels, bool onlyAddOrUpdate = false)
        {
            if (billOfMaterialModels == null)
                return;

            var localBo = new List<BillOfMaterials>();
            foreach (var curr in billOfMaterialModels)
            {
                var currBill = items.BillOfMaterials.Where(w => w.ID == curr.ID).FirstOrDefault();
                if (currBill == null)
                {
                    currBill = new BillOfMaterials
                    {
                        ItemId = items.ID,
                    };
                }

                currBill.ItemIdMaterials = curr.ItemMaterial.ID;
                currBill.MaterialType = curr.MaterialType.ToInt();
                currBill.Quantity = curr.Quantity;

                localBo.Add(currBill);
            }

            // A non-empty list is always synchronized, so rows of this item that are not in the
            // list are deleted even when onlyAddOrUpdate is true. The flag only decides whether an
            // empty list keeps or removes the item's existing rows.
            if (localBo.Count > 0)
                db.BillOfMaterials.BulkSynchronize(localBo, a => a.ColumnSynchronizeDeleteKeySubsetExpression = c => c.ItemId);
            else
            {
                if (onlyAddOrUpdate)
                    return;

                db.BillOfMaterials.Where(w => w.ItemId == items.ID).DeleteFromQuery();
            }

        }

        /// <summary>
        /// Null or empty input changes nothing, so existing costs are never deleted here. A model
        /// with ID 0 goes through the insert-or-update path by item and warehouse. Any other ID
        /// updates only that row's ListCost with one query, leaving AvgCost, LastCost and
        /// TotalQuantity as stored.
        /// </summary>
        private void addOrUpdateItemCosts(DatabaseEntities db, Items items, ItemCostModel[] itemCost)
        {

            if (itemCost == null || itemCost.Length == 0)
                return;

            foreach (var curr in itemCost)
            {
                if (curr.ID == 0)
                    addItemCostForNewItem(db, items, curr);
                else
                    db.ItemsCost.Where(w => w.ID == curr.ID)
                        .UpdateFromQuery(u => new ItemsCost
                        {
                            ListCost = curr.ListCost,
                        });
            }

        }

        /// <summary>
        /// Skips costs with ListCost 0 or without a warehouse ID. Otherwise it looks up a row for
        /// the same item and warehouse, and FirstOrDefault gives 0 when there is none. For example,
        /// with item 5, warehouse 2 and ListCost 3.5: an existing row with ID 12 gets ListCost 3.5,
        /// while no row yields a new one with ListCost 3.5 and zero AvgCost, LastCost and
        /// TotalQuantity.
        /// </summary>
        private void addItemCostForNewItem(DatabaseEntities db, Items items, ItemCostModel itemCost)
        {
            if (itemCost.ListCost == 0 || itemCost.Warehouse == null || itemCost.Warehouse.ID == 0)
                return;

            var warehouseId = itemCost.Warehouse.ID;
            var listCost = itemCost.ListCost;

            var existingId = db.ItemsCost.AsNoTracking()
                .Where(w => w.ItemId == items.ID && w.WarehouseId == warehouseId)
                .Select(s => s.ID)
                .FirstOrDefault();

            if (existingId > 0)
                db.ItemsCost.Where(w => w.ID == existingId)
                    .UpdateFromQuery(u => new ItemsCost { ListCost = listCost });
            else
                db.ItemsCost.SingleInsert(new ItemsCost
                {
                    ItemId = items.ID,
                    WarehouseId = warehouseId,
                    AvgCost = 0,
                    LastCost = 0,
                    TotalQuantity = 0,
                    ListCost = listCost,
                    UpdateDate = DateTime.Now.Ticks,
                });
        }

        /// <summary>
        /// Builds the cash-category predicate, starting from ID &gt; 0 so there is always a
        /// non-null expression to extend. The ID filter is added with AND. The name criterion is
        /// built separately using the filter's IsOrLogic flag and then ANDed onto the base. The
        /// name match lowers both sides, so it ignores case: "bar" matches "Snack BAR".
        /// </summary>
        private Expression<Func<CashCategories, bool>> getFilter(DatabaseEntities db, CashCategoryFilter filter)
        {
            Expression<Func<CashCategories, bool>> predicate = l => l.ID > 0;

            if (filter.ID != null)
            {
                predicate = predicate.AndAlso(l => l.ID == filter.ID.Value, false);
            }

            Expression<Func<CashCategories, bool>> crit = null;
            if (!filter.Name.IsNullOrEmpties())
            {
                crit = crit.AndAlso(l => l.Name.ToLower().Contains(filter.Name.ToLower()), filter.IsOrLogic);
            }

            return predicate.AndAlso(crit);
        }

        /// <summary>
        /// Counts matching categories using the same predicate as the filtered reads, with
        /// AsNoTracking since no entities are kept.
        /// </summary>
        private int getCashCategoriesCount(DatabaseEntities db, CashCategoryFilter filter)
        {
            Expression<Func<CashCategories, bool>> predicate = getFilter(db, filter);

            return db.CashCategories.AsNoTracking().Count(predicate);
        }
    }

}
