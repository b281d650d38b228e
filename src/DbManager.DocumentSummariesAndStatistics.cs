/*
 * Read-side and write-side entry points over documents, statistics and item lists, each opening
 * its own DatabaseEntities context with the same two constructor arguments and disposing it before
 * returning, so no context or tracked entity is shared between calls. The wrappers hand the
 * context to the lowercase helpers, which do the querying, and the writes route their helper call
 * through executeTransaction. CanDeleteDocument and GetTicketsFromCashDatetime query documents and
 * lines directly. GetStatistics picks one database procedure per statistic type, maps its rows to
 * a StatisticsModel subclass, fills average prices where there is a quantity, then computes each
 * row's share of the total and sorts by it.
 */
using Common;
using Common.Model;
using Common.Model.Internal;
using Common.Model.Filter;
using Common.Enum;
using Common.Helper.Extention;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using Common.Model.Statistics;
using Common.Service.ServiceModel.Documents;
using System.Data.SqlClient;
using MySqlConnector;
using System.Data.Entity.Core.Objects;
using Z.EntityFramework.Plus;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList,IDbNumerations,IDbItems,IDbItemsCategories,IDbRestaurantIngredients,IDbRestaurant, IDbLogin, IDbOrder, IDbPayment,IDbRates,IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat,IDbLettureIa, IDbAvvisi, IDbViews,IDbNation, IDbWarehouse, IDbOnStartup,IDbPriceGroups
    {
        /// <summary>
        /// Runs up to three separate queries with no transaction around them, so a document
        /// confirmed by another call between the checks is not seen by the earlier ones.
        /// </summary>
        public BooleanResponse CanDeleteDocument(long docId)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {

                // The type is read before the existence check. For a missing document it is null,
                // but the check below returns first, so the switch never sees it.
                var type = db.Documents.Where(w => w.ID == docId).Select(s => s.Type).FirstOrDefault();
                // A document can be deleted only if it exists and is not confirmed. A missing ID
                // and a confirmed document give the same GENERIC_DataInput answer.
                if (!db.Documents.Any(a => a.ID == docId && a.Confirmed == false))
                    return new BooleanResponse(false, Common.MessageDictionary._LR_Message.MessageCode.GENERIC_DataInput);

                // Only the cash ticket type has an extra condition; every other document type that
                // exists and is unconfirmed reaches the default branch and is reported deletable.
                switch (type.ToEnum<DocumentType>())
                {
                    case DocumentType.SellCashBarrier:
                        // A cash ticket whose document is still unconfirmed stays locked as soon
                        // as any one of its lines is confirmed.
                        if (db.DocumentLines.Where(w => w.DocumentId == docId).Any(a => a.Confirmed == true))
                            return new BooleanResponse(false, Common.MessageDictionary._LR_Message.MessageCode.GENERIC_DataInput);
                        else
                            goto default;
                    // The SellCashBarrier branch jumps here when none of its lines is confirmed,
                    // so both paths return the same positive answer.
                    default:
                        return new BooleanResponse(true, Common.MessageDictionary._LR_Message.MessageCode.NoError);
                }
            }
        }
        /// <summary>
        /// Returns the distinct TicketNo values of cash ticket lines for one cash register and one
        /// day; an empty array when nothing matches.
        /// </summary>
        public string[] GetTicketsFromCashDatetime(DateTime date, long cashId, long? customerID)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                // Only the day is kept, so 15:30 and 09:00 on the same day give the same key. The
                // equality below matches only documents whose Date is stored as the ticks of
                // midnight.
                var datetimeLong = date.Date.Ticks;
                // A null customerID means any customer. Tickets that span several lines are
                // returned once each because of Distinct.
                return db.DocumentLines.AsNoTracking().Where(w=> w.CashId == cashId && w.Documents.Date == datetimeLong && w.Documents.Type == (int)DocumentType.SellCashBarrier && (customerID == null || w.CustomerID == customerID)).Select(s=> s.TicketNo).Distinct().ToArray();
            }
        }
       
        public StatisticsModel[] GetStatistics(StatisticType statisticType, DateTime? fromDate, DateTime? toDate, StatisticsFilter statisticsFilter)
        {
            
            // The full ticks are kept, time of day included, so a fromDate at 10:00 excludes
            // earlier sales that day; null passes no lower bound on to the procedure.
            long? fromDateTick = fromDate?.Ticks;
            // Same rule for the upper bound: null means no upper bound, and a toDate at midnight
            // stops at the very start of that day.
            long? toDateTick = toDate?.Ticks;
            List<StatisticsModel> statisticsList = new List<StatisticsModel>();
            double grandTotalSell = 0;

            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                var query = db.DocumentLines
                    .AsNoTracking()
                    .Where(w => w.LineType == (int)DocumentLineType.Item && w.Documents.Type == (int)DocumentType.SellCashBarrier);
                if (fromDateTick.HasValue && toDateTick.HasValue)
                    query = query.Where(w => w.Documents.Date >= fromDateTick && w.Documents.Date <= toDateTick);
                else if (fromDateTick.HasValue)
                    query = query.Where(w => w.Documents.Date >= fromDateTick);
                else if (toDateTick.HasValue)
                    query = query.Where(w => w.Documents.Date <= toDateTick);

                switch (statisticType)
                {
                    // Every case reads statisticsFilter members, so a null statisticsFilter throws
                    // for each listed type. GetValueOrDefault turns a null column from the
                    // procedure into 0, so missing sales count as zero rather than failing.
                    case StatisticType.Items:
                        // Each filter list is joined into one comma-separated string before it is
                        // passed to the stored procedure.
                        statisticsList = db.StatisticItems(fromDateTick, toDateTick, statisticsFilter.Items.ToStringable(','), statisticsFilter.Warehouses.ToStringable(',')).Select(ss => new StatisticsItems()
                        {
                            ID = ss.ItemId.GetValueOrDefault(),
                            ItemCode = ss.ItemCode,
                            Description = ss.Description,
                            TotalSell = ss.TotalSell.GetValueOrDefault(),
                            TotalSellNoVat = ss.TotalSellNoVat.GetValueOrDefault(),
                            TotalCost = ss.TotalCost.GetValueOrDefault(),
                            TotalDiscount = ss.TotalDiscount.GetValueOrDefault(),
                            Quantity = ss.Quantity.GetValueOrDefault(),
                            UM = (UMs)ss.UM,
                        }).ToList<StatisticsModel>();
                        // Runs after ToList, in memory, because AvgPrice is derived from values
                        // the procedure already returned.
                        foreach (var item in statisticsList)
                        {
                            // The list is typed as the base StatisticsModel, so each row is cast
                            // back to reach AvgPrice; every row built by the Select above is a
                            // StatisticsItems.
                            StatisticsItems statisticsItems = item as StatisticsItems;
                            if(statisticsItems != null)
                            {
                                // Only the Items statistic rounds the average price, to 2
                                // decimals. For example, 10.00 over quantity 3 gives 3.33. A zero
                                // or negative quantity gives 0 instead of dividing.
                                statisticsItems.AvgPrice = statisticsItems.Quantity > 0 ? Math.Round((statisticsItems.TotalSellNoVat / statisticsItems.Quantity), 2) : 0;
                            }
                        }
                        // Summed after mapping, so null totals already count as 0; an empty result
                        // sums to 0 and every Incidence below becomes 0.
                        grandTotalSell = Math.Round(statisticsList.Sum(s => s.TotalSell), 2);
                        break;
                    // Unlike the other cases, the supplier filter is a single SupplierId passed as
                    // is, not a list joined with commas. Rows carry both a supplier ID and an item
                    // ID, so one supplier can appear once per item.
                    case StatisticType.Suppliers:
                        statisticsList = db.StatisticSuppliersExtended(fromDateTick, toDateTick, statisticsFilter.SupplierId, statisticsFilter.Warehouses.ToStringable(',')).Select(ss => new StatisticsSuppliersExtended()
                        {
                            ID = ss.SupplierID,
                            Supplier = ss.Society,
                            ItemID = ss.ItemID.GetValueOrDefault(),
                            ItemCode = ss.ItemCode,
                            Description = ss.Description,
                            TotalSell = ss.TotalSell.GetValueOrDefault(),
                            TotalSellNoVat = ss.TotalSellNoVat.GetValueOrDefault(),
                            TotalCost = ss.TotalCost.GetValueOrDefault(),
                            TotalDiscount = ss.TotalDiscount.GetValueOrDefault(),
                            Quantity = ss.Quantity.GetValueOrDefault(),
                            UM = (UMs)ss.UM,
                        }).ToList<StatisticsModel>();
                        // Same per-row average as the Items case, computed in memory over the
                        // already mapped rows.
                        foreach (var item in statisticsList)
                        {
                            StatisticsSuppliersExtended statisticsItems = item as StatisticsSuppliersExtended;
                            if (statisticsItems != null)
                            {
                                // The average price is not rounded here, unlike the Items case.
                                statisticsItems.AvgPrice = statisticsItems.Quantity > 0 ? (statisticsItems.TotalSellNoVat / statisticsItems.Quantity) : 0;
                            }
                        }

                        // The grand total is rounded to 2 decimals before it is used as the
                        // divisor for Incidence.
                        grandTotalSell = Math.Round(statisticsList.Sum(s => s.TotalSell), 2);
                        break;
                    // Rows pair a department with an item, like the supplier case, and also carry
                    // CounterQ, which is converted to long from whatever numeric type the
                    // procedure returns.
                    case StatisticType.DepartmentsExtended:
                        statisticsList = db.StatisticDepartmentsExtended(fromDateTick, toDateTick, statisticsFilter.Departments.ToStringable(','), statisticsFilter.Warehouses.ToStringable(',')).Select(ss => new StatisticsDepartmentsExtended()
                        {
                            ID = ss.DepartmentID,
                            Department = ss.Department,
                            ItemID = ss.ItemID.GetValueOrDefault(),
                            ItemCode = ss.ItemCode,
                            Description = ss.Description,
                            TotalSell = ss.TotalSell.GetValueOrDefault(),
                            TotalSellNoVat = ss.TotalSellNoVat.GetValueOrDefault(),
                            TotalCost = ss.TotalCost.GetValueOrDefault(),
                            TotalDiscount = ss.TotalDiscount.GetValueOrDefault(),
                            Quantity = ss.Quantity.GetValueOrDefault(),
                            CounterQ = (long)ss.CounterQ.GetValueOrDefault(),
                            UM = (UMs)ss.UM,
                        }).ToList<StatisticsModel>();
                        // Average price per row, with the same zero-quantity guard as the other
                        // item-level cases.
                        foreach (var item in statisticsList)
                        {
                            StatisticsDepartmentsExtended statisticsItems = item as StatisticsDepartmentsExtended;
                            if (statisticsItems != null)
                            {
                                statisticsItems.AvgPrice = statisticsItems.Quantity > 0 ? (statisticsItems.TotalSellNoVat / statisticsItems.Quantity) : 0;
                            }
                        }
                        grandTotalSell = Math.Round(statisticsList.Sum(s => s.TotalSell), 2);
                        break;
                    // Department totals only: the rows carry no item or quantity, so AvgPrice is
                    // not set here and keeps its default.
                    case StatisticType.DepartmentsCoDeca:
                        statisticsList =
                            db.StatisticDepartments(fromDateTick,
                                toDateTick,
                                statisticsFilter.Departments.ToStringable(','),statisticsFilter.Warehouses.ToStringable(','))
                                .Select(ss => new StatisticsDepartments()
                        {
                            ID = ss.DepartmentID,
                            Department = ss.Department,
                            TotalSell = ss.TotalSell.GetValueOrDefault(),
                            TotalSellNoVat = ss.TotalSellNoVat.GetValueOrDefault(),
                            TotalCost = ss.TotalCost.GetValueOrDefault(),
                            TotalDiscount = ss.TotalDiscount.GetValueOrDefault(),
                        }).ToList<StatisticsModel>();
                        grandTotalSell = Math.Round(statisticsList.Sum(s => s.TotalSell), 2);
                        break;

                    // One row per cash register with a split of takings by payment kind; Incidence
                    // is still based on TotalSell, not on the payment columns.
                    case StatisticType.Cash:
                        statisticsList =
                            db.StatisticCash(fromDateTick, toDateTick,statisticsFilter.Cashes.ToStringable(',') ,statisticsFilter.Warehouses.ToStringable(','))
                            .Select(ss => new StatisticsCash()
                            {
                                ID = ss.CashID,
                                Cash = ss.CashName,
                                Credits = ss.Credits.GetValueOrDefault(),
                                PaymentBankCheck = ss.PaymentBankCheck.GetValueOrDefault(),
                                PaymentCash = ss.PaymentCash.GetValueOrDefault(),
                                PaymentFidelity = ss.PaymentFidelity.GetValueOrDefault(),
                                PaymentPos = ss.PaymentPos.GetValueOrDefault(),
                                PaymentTicket = ss.PaymentTicket.GetValueOrDefault(),
                                TotalTicketInvoice = ss.TotalTicketInvoice.GetValueOrDefault(),
                                TotalSell = ss.TotalSell.GetValueOrDefault(),
                                TotalSellNoVat = ss.TotalSellNoVat.GetValueOrDefault(),
                                TotalCost = ss.TotalCost.GetValueOrDefault(),
                                TotalDiscount = ss.TotalDiscount.GetValueOrDefault(),
                            }).ToList<StatisticsModel>();
                        grandTotalSell = Math.Round(statisticsList.Sum(s => s.TotalSell), 2);
                        break;
                    // One row per VAT code; the code and its rate come straight from the
                    // procedure, and no average price is computed.
                    case StatisticType.Vat:
                        statisticsList = db.StatisticVat(fromDateTick, toDateTick, statisticsFilter.Vats.ToStringable(','), statisticsFilter.Warehouses.ToStringable(','))
                            .Select(ss => new StatisticsVat()
                        {
                                ID = ss.VatID,
                                VatCode = ss.VatCode,
                                VatValue = ss.VatValue,
                            TotalSell = ss.TotalSell.GetValueOrDefault(),
                            TotalSellNoVat = ss.TotalSellNoVat.GetValueOrDefault(),
                            TotalCost = ss.TotalCost.GetValueOrDefault(),
                            TotalDiscount = ss.TotalDiscount.GetValueOrDefault(),
                        }).ToList<StatisticsModel>();
                        grandTotalSell = Math.Round(statisticsList.Sum(s => s.TotalSell), 2);
                        break;
                    default:
                        statisticsList = null;
                        break;
                }
                // Incidence is each row's share of the grand total. For example, 25 out of 200
                // gives 0.125, rounded to 4 decimals. A zero grand total sets every share to 0
                // instead of dividing.
                foreach (var statElement in statisticsList)
                {
                    if (grandTotalSell != 0)
                    {
                        // Each row is divided by the rounded grand total, so the shares need not
                        // add up to exactly 1. For example, three rows of 33.333 give a grand
                        // total of 100.00 and a share of 0.3333 each, 0.9999 in all.
                        statElement.Incidence = Math.Round((statElement.TotalSell / grandTotalSell), 4);
                    }
                    else
                    {
                        statElement.Incidence = 0;
                    }
                }
                // OrderByDescending keeps equal keys in their original order. When every Incidence
                // is 0, the rows stay in the order the procedure returned them.
                statisticsList = statisticsList.OrderByDescending(o => o.Incidence).ToList();
                // The sorted list is returned as an array, highest share first.
                return statisticsList.ToArray();
            }
        }
        
        /// <summary>
        /// The context is disposed when this method returns. The helper must return fully loaded
        /// data, not a query that is still deferred.
        /// </summary>
        public GetSummarySuppInvoiceResponse GetSummarySuppInvoice(DocumentsFilter filter)
        {
            // The summary helpers only read, so this wrapper opens the context the same way as the
            // other read methods and runs no transaction.
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return getSummarySuppInvoice(db, filter);
            }
        }
        
        public GetSummarySuppPackingSlipResponse GetSummarySuppPackingSlip(DocumentsFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return getSummarySuppPackingSlip(db, filter);
            }
        }
        
        /// <summary>
        /// getSummaryCustInvoice, getSummaryCustPackingSlip and getSummarySellCashBarrier run the
        /// same query over confirmed documents, so these three results differ only by what each
        /// caller puts in the filter.
        /// </summary>
        public GetSummaryCustInvoiceResponse GetSummaryCustInvoice(DocumentsFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return getSummaryCustInvoice(db, filter);
            }
        }
        
        public GetSummaryCustPackingSlipResponse GetSummaryCustPackingSlip(DocumentsFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return getSummaryCustPackingSlip(db, filter);
            }
        }
        public GetSummarySellCashBarrierResponse GetSummarySellCashBarrier(DocumentsFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return getSummarySellCashBarrier(db, filter);
            }
        }

        /// <summary>
        /// withLine is passed through to getDocument unchanged; the main document is the one owning
        /// a line whose RefDocId equals slaveDocId.
        /// </summary>
        public GetDocumentMainDocumentOfResponse GetDocumentMainDocumentOf(long slaveDocId, bool withLine)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return getDocumentMainDocumentOf(db, slaveDocId, withLine);
            }
        }
        /// <summary>
        /// ticketId is the ID of a DocumentLines row, the ticket line, not of a Documents row; the
        /// response holds that line and the lines whose DocLineTicketId points to it.
        /// </summary>
        public GetSellCashTicketResponse GetSellCashTicket(long ticketId)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return getSellCashTicket(db, ticketId);
            }
        }

        /// <summary>
        /// The conversion of all the given documents runs in the single executeTransaction call, at
        /// ReadCommitted.
        /// </summary>
        public ConvertIntoInvoiceResponse ConvertIntoInvoice(long[] documentIDs, DocumentType documentTypeDestination)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                // The document IDs and the destination type go to convertIntoInvoice unchanged,
                // and its response is what this method returns.
                return executeTransaction(db, transaction => convertIntoInvoice(db, documentIDs, documentTypeDestination), IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Adding and updating share one entry point; addOrUpdateItemList runs inside
        /// executeTransaction, and its model is returned.
        /// </summary>
        public ItemListModel AddOrUpdateItemList(ItemListModel itemListModel)
        {
            // Write operations open the context with false as the first argument, while the read
            // methods above pass true.
            using (DatabaseEntities db = new DatabaseEntities(false,180))
            {
                return executeTransaction(db,transaction=> addOrUpdateItemList(db,itemListModel), IsolationLevel.ReadCommitted);
            }
        }
        /// <summary>
        /// Every list is deleted inside one executeTransaction call. An empty array deletes nothing
        /// and still returns true.
        /// </summary>
        public bool DeleteItemLists(ItemListModel[] itemListModels)
        {
            using (DatabaseEntities db = new DatabaseEntities(false, 180))
            {
                // A null array throws as soon as the loop starts.
                return executeTransaction(db, transaction =>
                {
                    // Lists are deleted in array order on the same context.
                    foreach (var itemlist in itemListModels)
                    {
                        // The value deleteItemList returns is not checked, so the loop goes on to
                        // the next list whatever each call returns.
                        deleteItemList(db, itemlist);
                    }
                    // True is returned once every call has run.
                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }
    }
}
