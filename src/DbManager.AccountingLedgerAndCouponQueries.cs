/*
 * Builds Entity Framework queries for accounting ledger entries and coupons inside the partial
 * DbManager. Each filter method starts from an always-true expression and ANDs on a condition for
 * every filter field that is set. The listing methods count the matches with the same filter, hand
 * that count as a lambda to getStartAndStopVirtualization for paging bounds, then load one page
 * and map it to models. Ledger rows are projected in SQL and converted in memory. Coupon entities
 * are converted one by one through getCoupon.
 */
using Common.Enum;
using Common.Helper;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using StandardHelper;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Common.Service.ServiceModel.AccountingLeadgerEntry;
using Common.Helper.Extention;
using MySqlConnector;
using System.Data.Common;


namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry
        , IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients
        , IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards
        , IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        private AccountingLeadgerEntryModel[] getAccountingLeadgerEntryModels(DatabaseEntities db, AccountingLeadgerEntryFilter filter)
        {
            var expr = getAccountingLeadgerEntryFilter(db, filter);
            // The count is passed as a lambda, so the helper decides whether the COUNT query runs.
            // The returned pair is a start and end index, not a size: start 20 and take 40 give
            // takeValue 20 rows.
            var (start, take) = getStartAndStopVirtualization(() => db.AccountingLeadgerEntry.Count(expr), filter);
            var takeValue = take - start;
            var defScon = db.AccountingLeadgerEntry
                .Include(i => i.Documents)
                .Include(i => i.Documents.Suppliers)
                .Include(i => i.Documents.Customers)
                .Include(i => i.AccountingAccounts)
                .Where(expr);

            // The anonymous projection keeps the SQL to the listed columns. The conversions
            // ToDateTime, ToEnum and the model construction are custom C# that EF cannot
            // translate, so they run only after AsEnumerable. OrderByDescending must come before
            // Skip because EF rejects Skip on an unordered query. The lambda forms of Skip and
            // Take send start and takeValue as SQL parameters.
            var query = defScon.Select(s => new
            {
                s.ID,
                s.DocumentId,
                s.EntryDate,
                s.AccountingId,
                s.Closed,
                s.ValueLine,
                s.Documents.Code,
                s.Documents.Date,
                s.Documents.Type,
                s.Documents.Suppliers.Society,
                s.Documents.SupplierId,
                s.AccountingAccounts.AccountingAccount,
                s.Documents.Customers.Customer,
                s.Documents.CustomerId
            }).OrderByDescending(o => o.EntryDate).Skip(() => start).Take(() => takeValue).AsEnumerable()
                .Select(s => new AccountingLeadgerEntryModel
                {
                    ID = s.ID,
                    DocumentId = s.DocumentId,
                    EntryDate = s.EntryDate.ToDateTime(),
                    AccountingId = s.AccountingId,
                    Closed = s.Closed,
                    ValueLine = s.ValueLine,
                    DocumentCode = s.Code,
                    DocumentDate = s.Date.ToDateTime(),
                    DocumentType = s.Type.ToEnum<DocumentType>(),
                    Supplier = s.Society,
                    SupplierId = s.SupplierId,
                    AccountingAccount = s.AccountingAccount,
                    Customer = s.Customer,
                    CustomerId = s.CustomerId
                });
            return query.ToArray();
        }

        /// <summary>
        /// Groups the matching entries by Closed in one query, then adds the groups back together.
        /// The result therefore covers open and closed entries alike. For example, groups (closed,
        /// 3, 100) and (open, 2, 50) give a count of 5 and a total of 150. With no matches the
        /// array is empty and the response keeps its default values.
        /// </summary>
        private GetSummaryAccountingLegerEntryResponse getSummaryAccountingLegerEntry(DatabaseEntities db, AccountingLeadgerEntryFilter filter)
        {
            var expr = getAccountingLeadgerEntryFilter(db, filter);
            var query = db.AccountingLeadgerEntry.AsNoTracking().Where(expr).GroupBy(g => g.Closed)
                .Select(s => new { s.Key, TotalAccountingLeadgerEntry = s.Count(), Total = s.Sum(ss => ss.ValueLine) }).ToArray();
            GetSummaryAccountingLegerEntryResponse result = new GetSummaryAccountingLegerEntryResponse();
            foreach (var item in query)
            {
                result.TotalAccountingLeadgerEntry += item.TotalAccountingLeadgerEntry;
                result.Total += item.Total;
            }
            return result;
        }

        /// <summary>
        /// Every optional field narrows the result, and an unset field adds nothing. Code is
        /// lower-cased on both sides, so the match ignores case. The validity checks keep coupons
        /// whose window encloses the requested range: the coupon's ValidFrom must be on or before
        /// the filter's ValidFrom, and its ValidTo on or after the filter's ValidTo. Creation and
        /// update dates are inclusive ranges.
        /// </summary>
        private Expression<Func<Coupons, bool>> getCouponsFilter(DatabaseEntities db, CouponsFilter filter)
        {
            Expression<Func<Coupons, bool>> query = (l) => true;
            if (filter.ID.HasValue)
            {
                query = query.AndAlso((l) => l.ID == filter.ID.Value);
            }
            if (!filter.Code.IsNullOrEmpties())
            {
                query = query.AndAlso((l) => l.Code.ToLower() == filter.Code.ToLower());
            }
            if (filter.ValidFrom.HasValue)
            {
                // The conversion to the stored long format happens outside the lambda. The
                // expression then captures a plain value that EF can parameterize, instead of a
                // method call it could not translate.
                var validityFrom = filter.ValidFrom.ToLongOrNull();
                query = query.AndAlso((l) => l.ValidFrom <= validityFrom);
            }
            if (filter.ValidTo.HasValue)
            {
                var validityTo = filter.ValidTo.ToLongOrNull();
                query = query.AndAlso((l) => l.ValidTo >= validityTo);
            }
            if (filter.CreationDateFrom.HasValue)
            {
                var creationDateFrom = filter.CreationDateFrom.ToLongOrNull();
                query = query.AndAlso((l) => l.CreationDate >= creationDateFrom);
            }
            if (filter.CreationDateTo.HasValue)
            {
                var creationDateTo = filter.CreationDateTo.ToLongOrNull();
                query = query.AndAlso((l) => l.CreationDate <= creationDateTo);
            }
            if (filter.UpdateDateFrom.HasValue)
            {
                var updateDateFrom = filter.UpdateDateFrom.ToLongOrNull();
                query = query.AndAlso((l) => l.UpdateDate >= updateDateFrom);
            }
            if (filter.UpdateDateTo.HasValue)
            {
                var updateDateTo = filter.UpdateDateTo.ToLongOrNull();
                query = query.AndAlso((l) => l.UpdateDate <= updateDateTo);
            }
            if (filter.Consumed.HasValue)
            {
                // The nullable filter value is compared directly; HasValue above ensures it is not
                // null here.
                query = query.AndAlso((l) => l.Consumed == filter.Consumed);
            }
            if (filter.Expired.HasValue)
            {
                query = query.AndAlso((l) => l.Expired == filter.Expired);
            }


            return query;
        }

        /// <summary>
        /// Uses the same filter as getCoupons, so this count matches the number of rows that method
        /// pages over.
        /// </summary>
        private int getCouponsCount(DatabaseEntities db, CouponsFilter filter)
        {
            var query = getCouponsFilter(db, filter);
            return db.Coupons.AsNoTracking().Count(query);
        }

        private CouponModel[] getCoupons(DatabaseEntities db, CouponsFilter filter)
        {
            var query = getCouponsFilter(db, filter);
            // As in the ledger query, start and take are bounds, so takeValue is their difference.
            var (start, take) = getStartAndStopVirtualization(() => db.Coupons.AsNoTracking().Count(query), filter);

            var result = new List<CouponModel>();
            var defScon = db.Coupons.Where(query);
            var takeValue = take - start;
            // Coupons are ordered by CreationDate, oldest first, so the pages stay stable. The
            // page is read with ToArray before mapping, and the entity overload of getCoupon needs
            // no further query per row.
            foreach (var curr in defScon.OrderBy(o => o.CreationDate).Skip(() => start).Take(() => takeValue).ToArray())
                result.Add(getCoupon(db, curr));

            return result.ToArray();
        }

        /// <summary>
        /// An id of 0 (the default) returns null without querying. An unknown id also yields null,
        /// because FirstOrDefault gives null and the entity overload passes it through.
        /// </summary>
        private CouponModel getCoupon(DatabaseEntities db, long id)
        {
            if (id == default)
                return null;
            var curr = db.Coupons.Where(u => u.ID == id).AsNoTracking().FirstOrDefault();
            return getCoupon(db, curr);
        }

        /// <summary>
        /// A null entity gives a null model. Nullable Expired, Consumed, MinTotal and ValueConsumed
        /// become false or 0 through GetValueOrDefault. ValidityFrom and ValidityTo stay nullable.
        /// </summary>
        private CouponModel getCoupon(DatabaseEntities db, Coupons curr)
        {
            if (curr == null)
                return null;


            return new CouponModel
            {
                ID = curr.ID,
                Expired = curr.Expired.GetValueOrDefault(),
                ServerID = curr.ServerID,
                ValidityFrom = curr.ValidFrom.ToDatetimeOrNull(),
                ValidityTo = curr.ValidTo.ToDatetimeOrNull(),
                Code = curr.Code,
                Consumed = curr.Consumed.GetValueOrDefault(),
                MinTotal = curr.MinTotal.GetValueOrDefault(),
                TicketConsumed = curr.TicketConsumer,
                TicketProducer = curr.TicketProducer,
                Value = curr.Value,
                ValueConsumed = curr.ValueConsumed.GetValueOrDefault(),
                UpdateDate = curr.UpdateDate.ToDateTime()
            };
        }


    }

}
