/*
 * Builds a per-warehouse summary of today's documents of the accepted type, with counts of active
 * balances and enabled cashes split by state. Warehouses without a slave server are summed from
 * one batch of documents read from the main database. Warehouses linked to a slave server get
 * their amounts from a separate connection to that server's database. The response's cumulative
 * total counts only the main-database documents. A slave failure is logged and leaves that
 * warehouse's amounts at their defaults, while any other exception becomes an error response.
 */
using System;
using DbManager.Interfaces;
using System.Linq;
using StandardHelper.Models.Services.Response;
using StandardHelper.Models.Services.Interfaces;
using Common;
using Common.GlobalProperties;
using System.Data.Entity;
using System.Collections.Generic;
using DbManager.DbOperatons;
using StandardHelper.Models.Dto;
using Common.Model;
using Common.Helper;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry,
    IDbPaymentLeadgerEntry,IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories,
    IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser,
    IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation,
    IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        private GetBaseWarehousesResponse getBaseWarehouses(DatabaseEntities db, IGetBaseWarehousesRequest iRequest)
        {
            try
            {
                // Runs before any query, so whatever it checks applies before work starts; if it
                // throws, the outer catch turns that into an error response.
                GlobalServerProperty.Instance().CheckMobile();

                GetBaseWarehousesResponse returnable = new GetBaseWarehousesResponse();

                // Document dates are compared as ticks of local midnight, so only documents whose
                // Date equals today's 00:00 exactly match; a call at 15:40 still yields the ticks
                // of 00:00 that day.
                DateTime hours = DateTime.Now;
                hours = hours.Date;
                long dateToday = hours.Ticks;
                // Nullable because it is matched against the document Type column through
                // Contains.
                int?[] documentTypeAccepted = new int?[] { 7 };

                // ServerSlave is loaded with each warehouse so the loop can read its connection
                // settings without another query.
                Warehouses[] warehouses = db.Warehouses
                    .AsNoTracking()
                    .Include(i => i.ServerSlave)
                    .ToArray();

                long[] warehousesIds = warehouses.Select(s => s.ID).ToArray();

                // A single query for all warehouses; the loop then filters these rows in memory
                // instead of querying once per warehouse.
                Documents[] documents = db.Documents
                    .AsNoTracking()
                    .Where(w => w.WarehouseId.HasValue && warehousesIds.Contains(w.WarehouseId.Value)
                    && w.Date == dateToday && documentTypeAccepted.Contains(w.Type))
                    .ToArray();

                Balances[] balances = db.Balances
                    .AsNoTracking()
                    .Where(w => w.Active)
                    .ToArray();

                CashBarrier[] cashes = db.CashBarrier
                    .AsNoTracking()
                    .Where(w => w.Enabled)
                    .ToArray();

                // Only main-database documents count here, so amounts read from slave databases
                // are not part of this sum.
                returnable.CumulativeTotal = documents.Sum(s => s.Total);

                List<BaseWarehousesModels> models = new List<BaseWarehousesModels>();

                foreach (Warehouses warehouse in warehouses)
                {
                    BaseWarehousesModels model = new BaseWarehousesModels();

                    if (warehouse.ServerSlaveID.HasValue)
                    {
                        try
                        {
                            // One short-lived connection per slave-backed warehouse, disposed at
                            // the end of the using block; address and database name go through the
                            // OrDefault helpers before use.
                            using (DatabaseEntities dbSub = new DatabaseEntities(true, 1800, GlobalStaticMethods.DbAddressOrDefault(warehouse.ServerSlave.DbAddress, warehouse.ServerSlave.Ip),
                                GlobalStaticMethods.DbNameOrDefault(warehouse.ServerSlave.DbName), "sa", "<db-password>"))
                            {
                                // On the slave, a document belongs to this warehouse when its
                                // warehouse row's ServerID equals the main warehouse ID.
                                Documents[] documentsSlave = dbSub.Documents
                                .AsNoTracking()
                                .Where(w => w.Warehouses.ServerID == warehouse.ID
                                && w.Date == dateToday && documentTypeAccepted.Contains(w.Type))
                                .ToArray();

                                model.Total = documentsSlave.Sum(s => s.Total);
                                model.PaymentCoupon = documentsSlave.Sum(s => s.PaymentCoupon);
                                model.PaymentCash = documentsSlave.Sum(s => s.PaymentCash);
                                model.PaymentPos = documentsSlave.Sum(s => s.PaymentPos);
                                model.PaymentTicket = documentsSlave.Sum(s => s.PaymentTicket);
                                model.PaymentFidelity = documentsSlave.Sum(s => s.PaymentFidelity);
                                model.PaymentBankCheck = documentsSlave.Sum(s => s.PaymentBankCheck);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is swallowed: the model keeps its default amounts,
                            // still gets its name and counts, and the loop moves on to the next
                            // warehouse.
                            Logger.Error(ex);
                        }
                    }
                    else
                    {
                        // Documents with a null or different WarehouseId fail this comparison, so
                        // a warehouse with no documents today gets sums of zero.
                        model.Total = documents.Where(w => w.WarehouseId == warehouse.ID).Sum(s => s.Total);
                        model.PaymentCoupon = documents.Where(w => w.WarehouseId == warehouse.ID).Sum(s => s.PaymentCoupon);
                        model.PaymentCash = documents.Where(w => w.WarehouseId == warehouse.ID).Sum(s => s.PaymentCash);
                        model.PaymentPos = documents.Where(w => w.WarehouseId == warehouse.ID).Sum(s => s.PaymentPos);
                        model.PaymentTicket = documents.Where(w => w.WarehouseId == warehouse.ID).Sum(s => s.PaymentTicket);
                        model.PaymentFidelity = documents.Where(w => w.WarehouseId == warehouse.ID).Sum(s => s.PaymentFidelity);
                        model.PaymentBankCheck = documents.Where(w => w.WarehouseId == warehouse.ID).Sum(s => s.PaymentBankCheck);
                    }

                    model.WarehouseID = warehouse.ID;
                    model.Warehouse = warehouse.Warehouse;
                    // State 0 counts as active and every other value as on error, so each active
                    // balance of the warehouse lands in exactly one of the two counts.
                    model.BalancesActive = balances.Where(w => w.WarehouseID == warehouse.ID && w.State == 0).Count();
                    model.BalancesOnError = balances.Where(w => w.WarehouseID == warehouse.ID && w.State != 0).Count();
                    // Cashes link to their warehouse through the Warehouse field and are split by
                    // State the same way as balances.
                    model.CashesActive = cashes.Where(w => w.Warehouse == warehouse.ID && w.State == 0).Count();
                    model.CashesOnError = cashes.Where(w => w.Warehouse == warehouse.ID && w.State != 0).Count();

                    models.Add(model);
                }

                returnable.BaseWarehousesModels = models.ToArray();

                return returnable;
            }
            catch (Exception ex)
            {
                // The exception is returned inside the response rather than rethrown to the
                // caller.
                return new GetBaseWarehousesResponse(ex);
            }
        }

        /// <summary>
        /// Returns an expression tree rather than a delegate, treating the long as ticks; for
        /// example, the dateToday value above maps back to today's midnight.
        /// </summary>
        public System.Linq.Expressions.Expression<Func<long, DateTime>> ToDateTimeSQL()
        {
            return p => new DateTime(p);
        }
    }
}
