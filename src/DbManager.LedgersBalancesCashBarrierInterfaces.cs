/*
 * This code is a slice of the DbManager partial class: explicit interface members for
 * point-fidelity, payment, item-value and item ledger entries, scale balances, bags and cash
 * barriers. Reads open a DatabaseEntities with true as first argument and hand a private helper to
 * ReadWithNolock. Writes open one with false and run the helper inside executeTransaction at
 * ReadCommitted. InsertBag upserts bags with their item rows, recomputes bag balances from the
 * latest item ledger entries, and records one change event. BuildVariations chooses the export
 * routines to run from the enabled cash barriers and balances on the configured default warehouse
 * and from the start, step and sendRemote arguments. ClearVariationsArchive then resets the
 * pending-change flags.
 */
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using MySqlConnector;
using StandardHelper.Models.Internal;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Common.Model.Filter;
using Common.Model;

namespace DbManager
{
    public partial class DbManager :
        IDbInterface,
        IDbAccountingAccounts,
        IDbAccountingLeadgerEntry,
        IDbCashCategories,
        IDbCap,
        IDbEvents,
        IDbCoupons,
        IDbGroups,
        IDbItemVariant,
        IDbMobile,
        IDbPointFidelityLeadgerEntry,
        IDbPaymentLeadgerEntry,
        IDbItemValueLeadgerEntry,
        IDbItemLeadgerEntry,
        IDbBalances,
        IDbCashBarrier,
        IDbCustomers,
        IDbDocuments,
        IDbItemList,
        IDbNumerations,
        IDbItems,
        IDbItemsCategories,
        IDbRestaurantIngredients,
        IDbRestaurant,
        IDbRestaurantDevices,
        IDbLogin,
        IDbOrder,
        IDbPayment,
        IDbRates,
        IDbPaymentTypes,
        IDbSellPromo,
        IDbServerConfig,
        IDbAdvancedStatistics,
        IDbSuppliers,
        IDbUser,
        IDbDepartment,
        IDbPaymentMethods,
        IDbImportsBuffer,
        IDbServerSlave,
        IDbGiftCards, IDbScheduledExecution, IDbTicketsType,
        IDbVat,
        IDbLettureIa,
        IDbAvvisi,
        IDbViews,
        IDbNation,
        IDbWarehouse,
        IDbOnStartup,
        IDbPriceGroups
    {
        /// <summary>
        /// Several interfaces here declare GetCount with different filter types, so each is
        /// implemented explicitly and can only be reached through a reference typed as that
        /// interface.
        /// </summary>
        int IDbPointFidelityLeadgerEntry.GetCount(PointFidelityLeadgerEntryFilter filter)
        {
            // Each call builds its own context and disposes it when the using block ends, so
            // nothing tracked survives between calls; reads pass true as first argument, writes
            // pass false.
            using (var db = new DatabaseEntities(true, 180))
            {
                // The lambda ignores the transaction it receives and hands the helper the outer
                // context, which ReadWithNolock is running the read on.
                return db.ReadWithNolock(trans => getPointFidelityLeadgerEntryCount(db, filter));
            }
        }

        PointFidelityLeadgerEntryModel[] IDbPointFidelityLeadgerEntry.GetPointFidelityLeadgerEntryModels(PointFidelityLeadgerEntryFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getPointFidelityLeadgerEntryModels(db, filter));
            }
        }

        /// <summary>
        /// Same pattern as the count and list reads above, but the helper returns a summary
        /// response object instead of rows.
        /// </summary>
        Common.Service.ServiceModel.PointFidelityLeadgerEntry.GetSummaryPointFidelityLegerEntryResponse IDbPointFidelityLeadgerEntry.GetSummaryPointFidelityLeadgerEntryEntry(PointFidelityLeadgerEntryFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getSummaryPointFidelityLegerEntry(db, filter));
            }
        }

        int IDbPaymentLeadgerEntry.GetCount(PaymentsLeadgerEntryFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getPaymentLeadgerEntryCount(db, filter));
            }
        }

        PaymentsLeadgerEntryModel[] IDbPaymentLeadgerEntry.GetPaymentLeadgerEntryModels(PaymentsLeadgerEntryFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getPaymentLeadgerEntryModels(db, filter));
            }
        }

        Common.Service.ServiceModel.AccountingLeadgerEntry.GetSummaryPaymentsLegerEntryResponse IDbPaymentLeadgerEntry.GetSummaryPaymentsLegerEntry(PaymentsLeadgerEntryFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getSummaryPaymentsLegerEntry(db, filter));
            }
        }

        int IDbItemValueLeadgerEntry.GetCount(ItemValueLeadgerEntryFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getItemValueLeadgerEntryCount(db, filter));
            }
        }

        ItemValueLeadgerEntryModel[] IDbItemValueLeadgerEntry.GetItemValueLeadgerEntryModels(ItemValueLeadgerEntryFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getItemValueLeadgerEntryModels(db, filter));
            }
        }

        Common.Service.ServiceModel.ItemValueLeadgerEntry.GetSummaryItemValueLegerEntryResponse IDbItemValueLeadgerEntry.GetSummaryItemValueLegerEntry(ItemValueLeadgerEntryFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getSummaryItemValueLegerEntry(db, filter));
            }
        }

        int IDbItemLeadgerEntry.GetCount(ItemLeadgerEntryFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getItemLeadgerEntryCount(db, filter));
            }
        }

        ItemLeadgerEntryModel[] IDbItemLeadgerEntry.GetItemLeadgerEntryModels(ItemLeadgerEntryFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getItemLeadgerEntryModels(db, filter));
            }
        }

        Common.Service.ServiceModel.ItemLeadgerEntry.GetSummaryItemLegerEntryResponse IDbItemLeadgerEntry.GetSummaryItemLegerEntry(ItemLeadgerEntryFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans => getSummaryItemLegerEntry(db, filter));
            }
        }

        /// <summary>
        /// executeTransaction runs the helper at ReadCommitted and returns whatever the helper
        /// returns, here the balance model it produced.
        /// </summary>
        Common.Model.BalanceModel IDbBalances.AddOrUpdateBalance(Common.Model.BalanceModel balanceModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction => addOrUpdateBalance(db, balanceModel), System.Data.IsolationLevel.ReadCommitted);
            }
        }

        bool IDbBalances.DeleteBalance(BalanceModel balanceModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction => deleteBalance(db, balanceModel), System.Data.IsolationLevel.ReadCommitted);
            }
        }

        bool IDbBalances.DeleteBalances(BalanceModel[] balanceModels)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                {
                    // A null array would throw here inside the transaction; an empty array yields
                    // no ids, so the delete matches nothing and true is still returned.
                    var ids = balanceModels.Select(s => s.ID).ToArray();
                    // BulkDelete receives the filtered query rather than loaded entities, so the
                    // rows are removed by ID without being tracked first.
                    db.Balances.BulkDelete(db.Balances.Where(t => ids.Contains(t.ID)));
                    return true;
                }, System.Data.IsolationLevel.ReadCommitted);
            }
        }

        Common.Model.BalanceModel[] IDbBalances.GetBalanceModels(BalancesFilter balancesFilter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(tran => getBalances(db, balancesFilter));
            }
        }

        int IDbBalances.GetCount(BalancesFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(tran => getBalancesCount(db, filter));
            }
        }

        Common.Model.PluModel[] IDbBalances.GetPluList(long balanceId, long priceGroupId)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                // Unlike the other reads here, getPluList is called directly on the context, not
                // through ReadWithNolock.
                return getPluList(db, balanceId, priceGroupId);
            }
        }

        bool IDbBalances.AddOrUpdatePluList(long balanceId, long priceGroupId, PluModel[] pluModels)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                // The whole PLU list for the balance and price group is written in one
                // transaction, so the helper's changes take effect together or not at all.
                return executeTransaction(db, transaction => addOrUpdatePluList(db, balanceId, priceGroupId, pluModels), System.Data.IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Upserts every bag and its item rows, then refreshes stored balances, all inside one
        /// ReadCommitted transaction; true means the lambda finished without throwing.
        /// </summary>
        bool IDbBalances.InsertBag(Common.Model.BagModel[] bagModels)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                {
                    // Taken once before the loops so the single event recorded at the end carries
                    // one timestamp for the whole batch.
                    var dateTimeUTC = DateTime.UtcNow;
                    foreach (var bag in bagModels)
                    {
                        // One lookup per incoming bag by ID; a missing bag is inserted with the
                        // caller's ID, an existing one has every field except ID overwritten.
                        var b = db.Bag.FirstOrDefault(w => w.ID == bag.ID);
                        if (null == b)
                        {
                            b = new Bag()
                            {
                                ID = bag.ID,
                                Code = bag.Code,
                                Descr = bag.Descr,
                                Enabled = bag.Enabled,
                                SellPrice = bag.SellPrice,
                                CloseDate = bag.CloseDate,
                                CloseTime = bag.CloseTime,
                                ProductionDate = bag.ProductionDate,
                                ProductionHour = bag.ProductionHour,
                                Warehouse = bag.Warehouse
                            };
                            db.Bag.Add(b);
                        }
                        else
                        {
                            b.Code = bag.Code;
                            b.Descr = bag.Descr;
                            b.Enabled = bag.Enabled;
                            b.SellPrice = bag.SellPrice;
                            b.CloseDate = bag.CloseDate;
                            b.CloseTime = bag.CloseTime;
                            b.ProductionDate = bag.ProductionDate;
                            b.ProductionHour = bag.ProductionHour;
                            b.Warehouse = bag.Warehouse;
                        }

                        // Item rows are matched on the pair bag ID and item ID, so a bag cannot
                        // hold two rows for the same item; incoming rows with no match are added
                        // and no existing row is removed.
                        foreach (var bagItem in bag.BagItem)
                        {
                            var bi = db.BagItem.FirstOrDefault(w => w.BagID == bag.ID && w.ItemID == bagItem.ItemID);
                            if (null == bi)
                            {
                                // The new row is linked through the Bag navigation and also
                                // receives the row's own BagID, while the lookup above keys on the
                                // parent bag's ID.
                                bi = new BagItem()
                                {
                                    Bag = b,
                                    BagID = bagItem.BagID,
                                    ItemID = bagItem.ItemID,
                                    Qty = bagItem.Qty,
                                    SalePrice = bagItem.SalePrice,
                                    UM = bagItem.UM,
                                    Descr = bagItem.Descr
                                };
                                db.BagItem.Add(bi);
                            }
                            else
                            {
                                // Only quantity, price, unit and description change on an existing
                                // row; its bag and item keys stay as they are.
                                bi.Qty = bagItem.Qty;
                                bi.SalePrice = bagItem.SalePrice;
                                bi.UM = bagItem.UM;
                                bi.Descr = bagItem.Descr;
                            }
                        }
                    }
                    // Second pass, after all upserts, so the balances below are computed from the
                    // bag rows the first pass just wrote.
                    foreach (var bagModel in bagModels)
                    {
                        // Finds item rows whose ItemID equals this bag's ID, and for each
                        // refreshes the totals of the bag that holds that row.
                        var innerBags = db.BagItem.Where(c => c.ItemID == bagModel.ID);
                        foreach (var innerBag in innerBags)
                        {
                            var itemBalance = 0m;
                            // Sums, over every item in the containing bag, the Balance of that
                            // item's ledger entry with the highest ID; an item with no ledger
                            // entries adds 0.
                            var baggedItems = db.BagItem.Where(c => c.BagID == innerBag.BagID);
                            foreach (var bag in baggedItems)
                            {
                                var qty = db.Item_Ledger_Entry.Where(a => a.ItemID == bag.ItemID).OrderByDescending(a => a.ID).FirstOrDefault();
                                // Example: items with latest balances 3 and 2 give 5; with a
                                // SellPrice of 4 the next lines store Balance 5 and BalanceValue
                                // 20.
                                itemBalance = itemBalance + (qty != null ? qty.Balance : 0);
                            }
                            innerBag.Bag.Balance = itemBalance;
                            innerBag.Bag.BalanceValue = itemBalance * innerBag.Bag.SellPrice;
                        }
                    }
                    // The second key packs the first eight ASCII bytes of the method name into a
                    // long, so any two names that share their first eight characters produce the
                    // same key. The entity name is padded with zero bytes to the eight a long needs.
                    db.AddEvent(BitConverter.ToInt64(Encoding.ASCII.GetBytes(nameof(Bag).PadRight(8, '\0')), 0), BitConverter.ToInt64(Encoding.ASCII.GetBytes("AddOrUpdateBag"), 0), dateTimeUTC.Ticks);
                    return true;
                }, System.Data.IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Orchestrates one round of change generation; callers drive it with start and step, and
        /// the out flags tell them whether balances were touched and whether to keep going.
        /// </summary>
        bool IDbCashBarrier.BuildVariations(bool sendRemote, int start, int step, bool sync, DateTime datetime, long? listID, out bool updateBalances, out bool continueProcess)
        {
            // Set before anything runs and never cleared by this code, so every path returns
            // continueProcess as true.
            continueProcess = true;
            using (var db = new DatabaseEntities(false, 1000))
            {
                updateBalances = false;
                var ret = true;
                // Read without tracking because it only supplies configuration values to the
                // queries and builders below.
                var serverConfig = db.ServerConfig.AsNoTracking().FirstOrDefault();

                // Each flag requires an enabled cash barrier of that type on the default
                // warehouse; when the config has no default warehouse every flag is false and the
                // Nerp array is empty.
                var HAS_WAREHOUSES_TO_POSWARE = db.CashBarrier.Any(a => (a.CashType == 2 && a.Enabled == true) && (serverConfig.DefaultWarehouse.HasValue && serverConfig.DefaultWarehouse.Value == a.Warehouse));
                var HAS_WAREHOUSES_TO_POSREVOLUTION = db.CashBarrier.Any(a => (a.CashType == 1 && a.Enabled == true) && (serverConfig.DefaultWarehouse.HasValue && serverConfig.DefaultWarehouse.Value == a.Warehouse));
                var HAS_WAREHOUSES_TO_DITRONCASH = db.CashBarrier.Any(a => (a.CashType == 3 && a.Enabled == true) && (serverConfig.DefaultWarehouse.HasValue && serverConfig.DefaultWarehouse.Value == a.Warehouse));
                var HAS_WAREHOUSES_TO_DITRONCASHSQLSERVER = db.CashBarrier.Any(a => (a.CashType == 3 && a.Enabled == true) && (serverConfig.DefaultWarehouse.HasValue && serverConfig.DefaultWarehouse.Value == a.Warehouse));
                // Materialised as an array rather than a bool because the matching barriers are
                // passed on to buildVariationsToNerp.
                var HAS_WAREHOUSES_TO_NERP = db.CashBarrier.Where(a => a.CashType == (int)Common.Enum.CashType.Nerp_Omega && a.Enabled == true
                                        && (serverConfig.DefaultWarehouse.HasValue && serverConfig.DefaultWarehouse.Value == a.Warehouse)).ToArray();
                // Scale balances are matched on brand, Active and WarehouseID rather than on cash
                // type.
                var HAS_BILANCES_TO_OMEGA = db.Balances.Any(a => (a.BalanceBrand == (int)BalanceBrandsEnum.OMEGA) && a.Active == true
                            && (serverConfig.DefaultWarehouse.HasValue && serverConfig.DefaultWarehouse.Value == a.WarehouseID));
                var HAS_BILANCES_TO_BIZERBA = db.Balances.Any(a => (a.BalanceBrand == (int)BalanceBrandsEnum.BIZERBA) && a.Active == true
                            && (serverConfig.DefaultWarehouse.HasValue && serverConfig.DefaultWarehouse.Value == a.WarehouseID));
                // Replaces the shared field with a new empty list only on the first call of a
                // local run, when start and step are both zero; every other call leaves the
                // existing list in place.
                if (start == 0 && step == 0 && !sendRemote)
                {
                    _itemToSendToElectonicPrice = new List<ItemForElectronicPriceModel>();
                }

                if (sendRemote == true)
                {
                    // Back-office generation happens once per remote run, on the call where start
                    // and step are both zero, and only when the configured server type parses to
                    // BoBackOffice.
                    if (step == 0 && start == 0)
                    {
                        var serverType = serverConfig.ServerType.ToEnumOrNull<ServerType>();
                        if (serverType == ServerType.BoBackOffice)
                        {
                            ret = ret && buildVariationsToBo(db, start, step, serverConfig, sync, datetime);
                            continueProcess = true;
                        }
                    }
                    //N.B. Il cash PosRevlution importa tabelle differenti rispetto a quanto inviato con il metodo buildVariationsToPosware
                    //  Per cui dobbiamo la parte di generazione tabelle per posrevolution deve avere un metodo separato.
                    //  - La parte di generazione nella tabella delle variazioni è stata comunque mantenuta, in quanto verra utilizzata 
                    //    da richiedere la conferma dei prezzi. Questo chiaramente se l'utente ha attivato la request confirm nel cash.
                    if (ret)
                    {
                        if (HAS_WAREHOUSES_TO_POSREVOLUTION)
                        {
                            // PosRevolution takes priority over Nerp: when both kinds of barrier
                            // exist, only this branch runs; the timestamp is passed as text with
                            // two-digit day, month and year.
                            ret = ret && buildVariationsToPosRevolution(db, start, step, serverConfig, sync, datetime.ToString("dd/MM/yy HH:mm:ss"));
                        }
                        else if (HAS_WAREHOUSES_TO_NERP.Any())
                        {
                            // The Nerp builder also receives listID and the barriers found above,
                            // so it can target those specific barriers.
                            ret = ret && buildVariationsToNerp(HAS_WAREHOUSES_TO_NERP, db, start, step, serverConfig, sync, datetime, listID);
                        }
                        else
                        {
                            //Non più obbligatorio avere il magazzino POSWARE Per semplice invio del file per erp
                            continueProcess = continueProcess;
                        }
                    }
                    // Remote Posware generation runs only on calls with a positive step, so the
                    // first call of a remote run never reaches it.
                    if (HAS_WAREHOUSES_TO_POSWARE && step > 0)
                    {
                        ret = ret && buildVariationsToPoswareCash(db, serverConfig, sync, start, step);
                    }
                }
                else
                {
                    // Local runs always start Posware generation from zero, ignoring the caller's
                    // start and step.
                    if (HAS_WAREHOUSES_TO_POSWARE)
                    {
                        ret = ret && buildVariationsToPoswareCash(db, serverConfig, sync, 0, 0);
                    }
                    // Because both Ditron flags use the same test, the SQL Server argument passed
                    // below is true whenever this block runs.
                    if (HAS_WAREHOUSES_TO_DITRONCASH || HAS_WAREHOUSES_TO_DITRONCASHSQLSERVER)
                    {
                        ret = ret && buildVariationsToDitronCash(db, serverConfig, sync, HAS_WAREHOUSES_TO_DITRONCASHSQLSERVER);
                    }
                    if (HAS_BILANCES_TO_OMEGA)
                    {
                        // Each builder is skipped once ret turns false, because the && stops
                        // before the call.
                        ret = ret && buildVariationsToOmegaBalance(db, out updateBalances, serverConfig, sync);
                    }
                    if (HAS_BILANCES_TO_BIZERBA)
                    {
                        // When both Omega and Bizerba run, Bizerba's out value overwrites the one
                        // Omega wrote, so updateBalances reflects Bizerba alone; if Omega failed,
                        // Bizerba is skipped and Omega's value stays.
                        ret = ret && buildVariationsToBizerbaBalance(db, out updateBalances, serverConfig, sync);
                    }
                    
                }
                return ret;
            }
        }
        /// <summary>
        /// Clears the pending-change markers once generation has been sent; returns false after
        /// logging any exception instead of throwing.
        /// </summary>
        bool IDbCashBarrier.ClearVariationsArchive(DateTime datetime)
        {
            try {
                using (var db = new DatabaseEntities(false, 3 * 60)){
                    // Captured before the updates so every ServerSlave row below gets the same
                    // tick value.
                    var tick = datetime.Ticks;
                    // Each UpdateFromQuery is issued on its own, with no surrounding transaction,
                    // so the updates made before an exception stay applied.
                    db.Items.Where(w=>w.Trasmitted == false).UpdateFromQuery(u => new Items { Trasmitted = true});
                    var serverType = db.ServerConfig.AsNoTracking().FirstOrDefault().ServerType.ToEnumOrNull<ServerType>();
                    // On a back-office server the price and promo variation flags are left set,
                    // and only the transmitted and group flags are reset.
                    if (serverType != ServerType.BoBackOffice) {
                        db.Items.Where(w=>w.PriceVariation==true).UpdateFromQuery(u => new Items { PriceVariation = false });
                        // An item still flagged Promo keeps its PromoVariation flag, so promo
                        // changes stay pending while the promotion is active.
                        db.Items.Where(w=>w.PromoVariation ==true && w.Promo == false).UpdateFromQuery(u => new Items { PromoVariation = false });
                    }
                    db.Groups.Where(w=>w.ToSend==true).UpdateFromQuery(u => new Groups { ToSend = false });
                    if (serverType == ServerType.BoBackOffice)
                    {
                        // Every ServerSlave row receives the same LastUpdate, taken from the
                        // datetime argument.
                        db.ServerSlave.UpdateFromQuery(u => new ServerSlave { LastUpdate = tick});
                    }
                }
                return true;
            }
            catch (Exception e) {
                // This catch covers everything from opening the context to the last update, so a
                // failure at any step turns into a false result.
                Logger.Error(e);
                return false;
            }
        }

        CashBarrierModel IDbCashBarrier.AddOrUpdateCashBarrier(CashBarrierModel cashBarrierModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                // The helper's returned model is passed straight back to the caller as the
                // method's result.
                return executeTransaction(db, transaction => addOrUpdateCashBarrier(db, cashBarrierModel), System.Data.IsolationLevel.ReadCommitted);
            }
        }

        bool IDbCashBarrier.DeleteCashBarrier(CashBarrierModel cashBarrierModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction => deleteCashBarrier(db, cashBarrierModel), System.Data.IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// All deletions share one transaction, so a throw from any of them rolls back the whole
        /// batch.
        /// </summary>
        bool IDbCashBarrier.DeleteCashBarriers(CashBarrierModel[] cashBarrierModel)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                {
                    foreach (var cbm in cashBarrierModel)
                    {
                        // The bool each call returns is discarded; the method returns true
                        // whenever the loop finishes without throwing.
                        deleteCashBarrier(db, cbm);
                    }
                    return true;
                }, System.Data.IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Filtering and paging are left to getCashBarriers; this method only supplies the read
        /// context and the ReadWithNolock wrapper.
        /// </summary>
        Common.Model.CashBarrierModel[] IDbCashBarrier.GetCashBarrierModels(CashBarrierFilter cashBarrierFilter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(tran => getCashBarriers(db, cashBarrierFilter));
            }
        }

        /// <summary>
        /// Takes the same filter type as the list read above, and getCashBarriersCount is handed
        /// that filter unchanged.
        /// </summary>
        int IDbCashBarrier.GetCount(CashBarrierFilter filter)
        {
            using (var db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(tran => getCashBarriersCount(db, filter));
            }
        }
    }
}
