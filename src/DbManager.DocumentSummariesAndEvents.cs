/*
 * Provides the document-summary, document-lookup and event queries of the database manager, each
 * run against the DatabaseEntities context that the caller passes in. The three summary methods
 * share one pattern: confirmed documents are narrowed by getDocumentsFilter, then collapsed into a
 * single group so that count and totals come back from one query. Event reads build one composable
 * predicate in getEventsFilter, which paging, counting and lookups all reuse. getEvent turns
 * database rows into EventModel objects, and the conversion and delete methods change rows in
 * bulk.
 */
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using Common.Service.ServiceModel.Documents;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using StandardHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using Common.Enum;
using System.Linq.Expressions;
using System.Data.Entity.SqlServer;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse,IDbOnStartup,IDbPriceGroups
    {
        #region GetSummaryCustInvoiceResponse
        GetSummaryCustInvoiceResponse getSummaryCustInvoice(DatabaseEntities db, DocumentsFilter filter)
        {
            var documentFilter = getDocumentsFilter(db, filter);
            // Grouping on the constant 1 puts every matching row in one group, so Count and both
            // Sums are computed together. If no document matches, there is no group, the loop
            // below never runs, and every total stays zero.
            var groups = db.Documents.AsNoTracking().Where(w => w.Confirmed).Where(documentFilter).GroupBy(g => 1);
            var documentItemsGroups = groups.Select(s => new { TotalRow = s.Count(), Total = s.Sum(ss => ss.Total), TotalNoVat = s.Sum(ss => ss.TotalNoVat) }).ToArray();
            var ret_val = new GetSummaryCustInvoiceResponse();
            foreach (var documentItemsGroup in documentItemsGroups)
            {
                ret_val.TotalRow += documentItemsGroup.TotalRow;
                ret_val.Total += documentItemsGroup.Total;
                ret_val.TotalNoVat += documentItemsGroup.TotalNoVat;
            }
            return ret_val;
        }
        #endregion GetSummaryCustInvoiceResponse
        #region GetSummaryCustPackingSlipResponse
        GetSummaryCustPackingSlipResponse getSummaryCustPackingSlip(DatabaseEntities db, DocumentsFilter filter)
        {
            var documentFilter = getDocumentsFilter(db, filter);
            // Same single-group aggregation as the invoice summary; only the response type
            // differs, so a change to one summary usually belongs in all three.
            var groups = db.Documents.AsNoTracking().Where(w => w.Confirmed).Where(documentFilter).GroupBy(g => 1);
            var documentItemsGroups = groups.Select(s => new { TotalRow = s.Count(), Total = s.Sum(ss => ss.Total), TotalNoVat = s.Sum(ss => ss.TotalNoVat) }).ToArray();
            var ret_val = new GetSummaryCustPackingSlipResponse();
            foreach (var documentItemsGroup in documentItemsGroups)
            {
                ret_val.TotalRow += documentItemsGroup.TotalRow;
                ret_val.Total += documentItemsGroup.Total;
                ret_val.TotalNoVat += documentItemsGroup.TotalNoVat;
            }
            return ret_val;
        }
        #endregion GetSummaryCustPackingSlipResponse
        #region GetSummarySellCashBarrierResponse
        GetSummarySellCashBarrierResponse getSummarySellCashBarrier(DatabaseEntities db, DocumentsFilter filter)
        {
            var documentFilter = getDocumentsFilter(db, filter);
            // Same single-group aggregation; an empty result again yields zeros.
            var groups = db.Documents.AsNoTracking().Where(w => w.Confirmed).Where(documentFilter).GroupBy(g => 1);
            var documentItemsGroups = groups.Select(s => new { TotalRow = s.Count(), Total = s.Sum(ss => ss.Total), TotalNoVat = s.Sum(ss => ss.TotalNoVat) }).ToArray();
            var ret_val = new GetSummarySellCashBarrierResponse();
            foreach (var documentItemsGroup in documentItemsGroups)
            {
                ret_val.TotalRow += documentItemsGroup.TotalRow;
                ret_val.Total += documentItemsGroup.Total;
                ret_val.TotalNoVat += documentItemsGroup.TotalNoVat;
            }
            return ret_val;
        }
        #endregion GetSummarySellCashBarrierResponse
        #region getDocumentMainDocumentOf
        GetDocumentMainDocumentOfResponse getDocumentMainDocumentOf(DatabaseEntities db, long slaveDocId, bool withLine)
        {
            // Finds a line in another document whose RefDocId points at the slave document. There
            // is no ordering, so if several lines reference it the database picks one. If none
            // does, FirstOrDefault yields the default id and that is what getDocument receives.
            var docId = db.DocumentLines.AsNoTracking().Where(w => w.RefDocId == slaveDocId).Select(s => s.DocumentId).FirstOrDefault();
            return new GetDocumentMainDocumentOfResponse(getDocument(db, docId, withLine));
        }
        #endregion getDocumentMainDocumentOf
        #region GetSellCashTicketResponse
        GetSellCashTicketResponse getSellCashTicket(DatabaseEntities db, long ticketId)
        {
            // SingleOrDefault gives null when no line has this ID and throws if more than one
            // does.
            var docLineCash = db.DocumentLines.AsNoTracking().Where(w => w.ID == ticketId).SingleOrDefault();
            // Collects every line that is linked to the ticket line through DocLineTicketId.
            var docLinesMaster = db.DocumentLines.AsNoTracking().Where(w => w.DocLineTicketId == ticketId).ToArray();
            return new GetSellCashTicketResponse(getDocumentLines(db, docLineCash), getDocumentLines(db, docLinesMaster));
        }
        #endregion GetSellCashTicket
        #region convertIntoInvoiceResponse
        ConvertIntoInvoiceResponse convertIntoInvoice(DatabaseEntities db, long[] documentIDs, DocumentType documentTypeDestination)
        {
            // Sets the destination type and clears NumerationID on every listed document in one
            // bulk statement, with no SaveChanges here. IDs that match no row are ignored, and the
            // response carries no count.
            db.Documents.Where(w => documentIDs.Contains(w.ID)).UpdateFromQuery(u => new Documents() { Type = (int)documentTypeDestination, NumerationID = null });
            return new ConvertIntoInvoiceResponse();

        }

        #endregion convertIntoInvoiceResponse


        #region Event

        Expression<Func<DbOperatons.Events, bool>> getEventsFilter(DatabaseEntities db, EventsFilter filter)
        {
            // Starts from an always-true predicate, so an empty filter matches every event; each
            // set field adds an AND condition.
            Expression<Func<DbOperatons.Events, bool>> retVal = l => true;
            if (filter.ID != null)
            {
                retVal = retVal.AndAlso(w => w.ID == filter.ID);
            }
            if (filter.MinID != null)
            {
                // MinID is exclusive: MinID 10 returns events from ID 11 upward, and combined with
                // ID the two conditions must both hold.
                retVal = retVal.AndAlso(w => w.ID > filter.MinID);
            }
            return retVal;
        }

        Common.Model.EventModel[] getEvents(DatabaseEntities db, EventsFilter filter)
        {
            var expr = getEventsFilter(db, filter);
            // The count is passed as a lambda, so the virtualization helper decides whether to run
            // it. The second value it returns is used as an end index, not a length.
            var (start, take) = this.getStartAndStopVirtualization(() => db.Events.AsNoTracking().Count(expr), filter);
            var ret_val = new List<EventModel>();
            // For example, start 20 and an end of 50 give takeValue 30, which fetches rows 20
            // through 49.
            var takeValue = take - start;
            // Newest events come first; the ordering must precede Skip/Take so that pages stay
            // stable. The lambda overloads of Skip and Take let Entity Framework send the offsets
            // as parameters.
            foreach (var curr in db.Events.AsNoTracking().Where(expr).OrderByDescending(o => o.Timestamp)
                .Skip(() => start)
                .Take(() => takeValue)
                .ToArray()
                )
                ret_val.Add(getEvent(db, curr));
            return ret_val.ToArray();
        }
        int getEventsCount(DatabaseEntities db, EventsFilter filter)
        {
            var expr = getEventsFilter(db, filter);
            return db.Events.AsNoTracking().Count(expr);
        }
        EventModel getEvent(DatabaseEntities db, long id)
        {
            // A missing ID gives null, which the overload below passes straight back.
            var curr = db.Events.AsNoTracking().Where(w => w.ID == id).FirstOrDefault();
            return getEvent(db, curr);
        }
        EventModel getEvent(DatabaseEntities db, DbOperatons.Events curr)
        {
            if (curr == null)
            {
                return null;
            }
            return new EventModel()
            {
                ID = curr.ID,
                HeaderKey = curr.HeaderKey,
                HeaderParams = curr.HeaderParams.ToArrayable('|'),
                BodyKey = curr.BodyKey,
                BodyParams = curr.BodyParams.ToArrayable('|'),
                Checked = curr.Checked,
                Priority = curr.Priority.ToEnum<Priority>(),
                Timestamp = curr.Timestamp.ToDateTime()
            };
        }
        bool deleteEvent(DatabaseEntities db, long eventID)
        {
            // Deletes matching rows directly, and true is returned even when no event had this ID.
            db.Events.Where(u => u.ID == eventID).DeleteFromQuery();
            return true;
        }
        #endregion Event
    }
}
