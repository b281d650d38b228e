/*
 * Builds sales statistics for the mobile app over a date range, either per sales document or per
 * department, and rolls them up by year, month or day for each warehouse. Rows are first read from
 * the database into arrays, then grouped in memory, so every grouping key comes from the model's
 * DateTime and warehouse, plus department in the department view. Each bucket's Tick is reset to
 * the start of its period, totals are summed, and the average ticket is the plain mean of the
 * grouped rows' averages. Any exception, including one from the mobile check that runs first,
 * comes back inside the response rather than being thrown.
 */
using Common;
using Common.Enum;
using Common.GlobalProperties;
using Common.Model;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using StandardHelper.Enum;
using StandardHelper.Helper;
using StandardHelper.Models.Services.Interfaces;
using StandardHelper.Models.Services.Response;
using System;
using System.Linq;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices,
        IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry,
        IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories,
        IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment,
        IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        /// <summary>
        /// Returns an empty response when the statistic type is neither Sell nor
        /// SellCashDepartment. It leaves MobileStatiticsModels unassigned when the aggregation type
        /// is not Year, Month or Day.
        /// </summary>
        private GetMobileStatiticsResponse getMobileStatitics(DatabaseEntities db, IGetMobileStatiticsRequest iRequest)
        {
            try
            {
                // Runs before any query, so a failure here stops the request and reaches the catch
                // below.
                GlobalServerProperty.Instance().CheckMobile();
                GetMobileStatiticsResponse toReturn = new GetMobileStatiticsResponse();
                // The range is inclusive on whole days. A FromDate at 14:00 starts at midnight of
                // that day, and a ToDate at 09:30 ends at 23:59:59 of its day; both are compared
                // as ticks against the stored document dates.
                var fromTick = iRequest.FromDate.Date.Ticks;
                var toTick = iRequest.ToDate.Date.Add(new TimeSpan(23, 59, 59)).Ticks;

                // Sell reads documents directly, while SellCashDepartment goes through a database
                // routine; both feed the same model type.
                if (iRequest.MobileStatisticType == MobileStatisticType.Sell)
                {
                    // Produces one row per Ingresso document in the range that has a warehouse.
                    // AverageTicket here is the document total divided by its TotalRow, rounded to
                    // two places, and TotalRow is also carried as TotalTicket.
                    var MobileStatistSellPromoItem = db.Documents
                        .AsNoTracking()
                        .Where(w => w.Type == ((long)DocumentTypes.Ingresso) && (w.Date >= fromTick && w.Date <= toTick && w.WarehouseId.HasValue))
                        .Select(s => new MobileStatiticsModels
                        {
                            AverageTicket = Math.Round(s.Total / s.TotalRow, 2),
                            Total = s.Total,
                            Tick = s.Date,
                            WarehouseID = s.WarehouseId.Value,
                            Warehouse = s.Warehouses.Warehouse,
                            TotalItems = s.TotalItems,
                            TotalTicket = s.TotalRow
                        })
                        .ToArray();

                    // Buckets keep warehouses apart, and the bucket average is the mean of
                    // per-document averages, not total over rows. Documents of 100 over 4 rows
                    // (25) and 30 over 1 row (30) give 27.5, while Total is 130 and TotalTicket 5.
                    // Warehouse takes the name from the first row of the bucket.
                    if (iRequest.AggregationType == AggregationType.Year)
                        toReturn.MobileStatiticsModels = MobileStatistSellPromoItem
                            .GroupBy(g => new { g.DateTime.Year, g.WarehouseID })
                            .Select(s => new MobileStatiticsModels
                            {
                                AverageTicket = Math.Round(s.Average(a => a.AverageTicket), 2),
                                WarehouseID = s.Key.WarehouseID,
                                Warehouse = s.FirstOrDefault().Warehouse,
                                Tick = new DateTime(s.Key.Year, 1, 1).Ticks,
                                Total = s.Sum(ss => ss.Total),
                                TotalItems = s.Sum(ss => ss.TotalItems),
                                TotalTicket = s.Sum(ss => ss.TotalTicket)
                            })
                            .ToArray();
                    else if (iRequest.AggregationType == AggregationType.Month)
                        toReturn.MobileStatiticsModels = MobileStatistSellPromoItem
                            .GroupBy(g => new { g.DateTime.Year, g.DateTime.Month, g.WarehouseID })
                            .Select(s => new MobileStatiticsModels
                            {
                                AverageTicket = Math.Round(s.Average(a => a.AverageTicket), 2),
                                WarehouseID = s.Key.WarehouseID,
                                Warehouse = s.FirstOrDefault().Warehouse,
                                Tick = new DateTime(s.Key.Year, s.Key.Month, 1).Ticks,
                                Total = s.Sum(ss => ss.Total),
                                TotalItems = s.Sum(ss => ss.TotalItems),
                                TotalTicket = s.Sum(ss => ss.TotalTicket)
                            })
                            .ToArray();
                    else if (iRequest.AggregationType == AggregationType.Day)
                        toReturn.MobileStatiticsModels = MobileStatistSellPromoItem
                            .GroupBy(g => new { g.DateTime.Year, g.DateTime.Month, g.DateTime.Day, g.WarehouseID })
                            .Select(s => new MobileStatiticsModels
                            {
                                AverageTicket = Math.Round(s.Average(a => a.AverageTicket), 2),
                                WarehouseID = s.Key.WarehouseID,
                                Warehouse = s.FirstOrDefault().Warehouse,
                                Tick = new DateTime(s.Key.Year, s.Key.Month, s.Key.Day).Ticks,
                                Total = s.Sum(ss => ss.Total),
                                TotalItems = s.Sum(ss => ss.TotalItems),
                                TotalTicket = s.Sum(ss => ss.TotalTicket)
                            })
                            .ToArray();
                }
                else if (iRequest.MobileStatisticType == MobileStatisticType.SellCashDepartment)
                {
                    // Reads rows from the database routine MobileStatisticSellCashDepartment with
                    // a null first argument and the same tick range, and a missing Total becomes
                    // 0. AverageTicket, TotalItems and TotalTicket are not set here, so the sums
                    // and averages below work on whatever values the model starts with.
                    var MobileStatisticSellCashDepartment = db
                        .MobileStatisticSellCashDepartment(null, fromTick, toTick)
                        .Select(s => new MobileStatiticsModels
                        {
                            Department = s.Department,
                            DepartmentID = s.ID,
                            Total = s.Total.GetValueOrDefault(),
                            Tick = s.Tick,
                            WarehouseID = s.WarehouseId.Value,
                            Warehouse = s.Warehouse
                        })
                        .ToArray();

                    // Department name and ID join the grouping key, so each period yields one row
                    // per warehouse and department, with both copied from the key into the result.
                    // As in the Sell branch, Tick becomes the first day of the year, the first of
                    // the month, or midnight of the day.
                    if (iRequest.AggregationType == AggregationType.Year)
                        toReturn.MobileStatiticsModels = MobileStatisticSellCashDepartment
                            .GroupBy(g => new { g.DateTime.Year, g.WarehouseID, g.Department, g.DepartmentID })
                            .Select(s => new MobileStatiticsModels
                            {
                                AverageTicket = Math.Round(s.Average(a => a.AverageTicket), 2),
                                WarehouseID = s.Key.WarehouseID,
                                Warehouse = s.FirstOrDefault().Warehouse,
                                Tick = new DateTime(s.Key.Year, 1, 1).Ticks,
                                Total = s.Sum(ss => ss.Total),
                                TotalItems = s.Sum(ss => ss.TotalItems),
                                TotalTicket = s.Sum(ss => ss.TotalTicket),
                                Department = s.Key.Department,
                                DepartmentID = s.Key.DepartmentID
                            })
                            .ToArray();
                    else if (iRequest.AggregationType == AggregationType.Month)
                        toReturn.MobileStatiticsModels = MobileStatisticSellCashDepartment
                            .GroupBy(g => new { g.DateTime.Year, g.DateTime.Month, g.WarehouseID, g.Department, g.DepartmentID })
                            .Select(s => new MobileStatiticsModels
                            {
                                AverageTicket = Math.Round(s.Average(a => a.AverageTicket), 2),
                                WarehouseID = s.Key.WarehouseID,
                                Warehouse = s.FirstOrDefault().Warehouse,
                                Tick = new DateTime(s.Key.Year, s.Key.Month, 1).Ticks,
                                Total = s.Sum(ss => ss.Total),
                                TotalItems = s.Sum(ss => ss.TotalItems),
                                TotalTicket = s.Sum(ss => ss.TotalTicket),
                                Department = s.Key.Department,
                                DepartmentID = s.Key.DepartmentID
                            })
                            .ToArray();
                    else if (iRequest.AggregationType == AggregationType.Day)
                        toReturn.MobileStatiticsModels = MobileStatisticSellCashDepartment
                            .GroupBy(g => new { g.DateTime.Year, g.DateTime.Month, g.DateTime.Day, g.WarehouseID, g.Department, g.DepartmentID })
                            .Select(s => new MobileStatiticsModels
                            {
                                AverageTicket = Math.Round(s.Average(a => a.AverageTicket), 2),
                                WarehouseID = s.Key.WarehouseID,
                                Warehouse = s.FirstOrDefault().Warehouse,
                                Tick = new DateTime(s.Key.Year, s.Key.Month, s.Key.Day).Ticks,
                                Total = s.Sum(ss => ss.Total),
                                TotalItems = s.Sum(ss => ss.TotalItems),
                                TotalTicket = s.Sum(ss => ss.TotalTicket),
                                Department = s.Key.Department,
                                DepartmentID = s.Key.DepartmentID
                            })
                            .ToArray();
                }

                // Holds whatever the chosen branch assigned; with no matching branch it is the
                // freshly constructed response.
                return toReturn;
            }
            catch (Exception e)
            {
                // The exception is wrapped in the response with 0 and is not logged here, unlike
                // in the dispatcher for sent data.
                return new GetMobileStatiticsResponse(e, 0);
            }
        }
    }
}
