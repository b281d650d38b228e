/*
 * Maps coupons, gift cards and balances between their database entities and the models callers
 * use, and builds the queries that list, count, find and write them. Each filter builder turns a
 * filter object into one predicate expression, which the count method and the paged list method
 * both reuse, so a total and its page apply the same conditions. Paged lists pass a count callback
 * to getStartAndStopVirtualization to get a start and stop index, then order, skip and take that
 * window and map each row. Writes either load an existing row untracked or build a new one, copy
 * model fields onto it, merge it and write the resulting ID back into the model. Every method
 * works on the DatabaseEntities context the caller passes in and never creates its own.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Collections.Generic;
using Common.Model.Filter;
using Common.Model;
using Common.Helper;
using Common.Helper.Extention;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using Common.GlobalProperties;
using Common.Enum;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile,
        IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers,
        IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment,
        IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer,
        IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi,IDbViews, IDbNation, IDbWarehouse, IDbOnStartup,IDbPriceGroups
    {
        /// <summary>
        /// Inserts a coupon when the model's ID is 0 and otherwise overwrites the stored one;
        /// updateAll decides whether the consumption and expiry state is copied from the model too.
        /// </summary>
        private CouponModel addOrUpdateCoupon(
           DatabaseEntities db,
           CouponModel currModel, bool updateAll)
        {
            Coupons coupon;

            if (currModel.ID == 0)
            {
                // A new row takes its creation time from the model's UpdateDate ticks, so creation
                // and update dates start out equal.
                coupon = new Coupons()
                {
                    CreationDate = currModel.UpdateDate.Ticks,
                };
            }
            else
            {
                // The row is loaded untracked and written back through SingleMerge rather than
                // change tracking; a nonzero ID is expected to match an existing row, as the
                // result is used without a null check.
                coupon = db.Coupons.AsNoTracking().Where(u => u.ID == currModel.ID).FirstOrDefault();                
            }
            coupon.Code = currModel.Code;
            coupon.Value = currModel.Value;
            coupon.MinTotal = currModel.MinTotal;
            coupon.ValidFrom = currModel.ValidityFrom.ToLongOrNull();
            coupon.ValidTo = currModel.ValidityTo.ToLongOrNull();
            coupon.UpdateDate = currModel.UpdateDate.Ticks;

            // When updateAll is false, these fields keep the values just loaded from the row on an
            // update, or the entity defaults on an insert.
            if (updateAll)
            {
                coupon.TicketProducer = currModel.TicketProducer;
                coupon.TicketConsumer = currModel.TicketConsumed;
                coupon.ValueConsumed = currModel.ValueConsumed;
                coupon.Consumed = currModel.Consumed;
                coupon.Expired = currModel.Expired;
            }

            db.Coupons.SingleMerge(coupon);

            // The key is read from the entity after the merge, so for an insert the caller's model
            // gets the ID assigned by the database.
            currModel.ID = coupon.ID;

            return currModel;
        }

        private bool deleteCoupon(DatabaseEntities db, CouponModel deleteModels)
        {
            // Deletes by query without loading the entity first; true is returned whether or not a
            // row matched the ID.
            db.Coupons.Where(u => u.ID == deleteModels.ID).DeleteFromQuery();

            return true;
        }

        private CouponModel getCouponForCash(DatabaseEntities db, string code)
        {
            // The code is matched case-insensitively by lowering both sides; if several coupons
            // share a code, the first returned is used, as no order is applied, and a miss passes
            // null on to getCoupon.
            var curr = db.Coupons.Where(w =>
                       w.Code.ToLower() == code.ToLower()).FirstOrDefault();
            return getCoupon(db, curr);
        }

        private Expression<Func<GiftCards, bool>> getGiftCardsFilter(DatabaseEntities db, GiftCardsFilter filter)
        {
            // Starts from an always-true predicate so each filter field that is set can be ANDed
            // on; an empty filter matches every gift card.
            Expression<Func<GiftCards, bool>> expr = l => true;

            if (filter.ID.HasValue)
            {
                expr = expr.AndAlso(l => l.ID == filter.ID.Value, false);
            }
            if (!filter.CardCode.IsNullOrEmpties())
            {
                expr = expr.AndAlso(l => l.CardCode.ToLower() == filter.CardCode.ToLower(), false);
            }

            if (!filter.Info.IsNullOrEmpties())
            {
                expr = expr.AndAlso(l => l.Info.ToLower().Contains(filter.Info.ToLower()), false);
            }

            if (filter.ValidityFrom.HasValue)
            {
                var currStart = filter.ValidityFrom.ToLongOrNull();
                // The card's validity window must cover the requested one: a filter from 1 March
                // to 31 March matches a card valid 1 January to 31 December, but not a card
                // starting 15 March.
                expr = expr.AndAlso(l => l.ValidityFrom <= currStart, false);
            }

            if (filter.ValidityTo.HasValue)
            {
                var currEnd = filter.ValidityTo.ToLongOrNull();
                expr = expr.AndAlso(l => l.ValidityTo >= currEnd, false);
            }


            if (filter.CreationDateFrom.HasValue)
            {
                // Creation and update date ranges are inclusive at both ends, compared in the same
                // long form the columns store.
                var currStart = filter.CreationDateFrom.ToLongOrNull();
                expr = expr.AndAlso(l => l.CreationDate >= currStart, false);
            }

            if (filter.CreationDateTo.HasValue)
            {
                var currEnd = filter.CreationDateTo.ToLongOrNull();
                expr = expr.AndAlso(l => l.CreationDate <= currEnd, false);
            }

            if (filter.UpdateDateFrom.HasValue)
            {
                var currStart = filter.UpdateDateFrom.ToLongOrNull();
                expr = expr.AndAlso(l => l.UpdateDate >= currStart, false);
            }

            if (filter.UpdateDateTo.HasValue)
            {
                var currEnd = filter.UpdateDateTo.ToLongOrNull();
                expr = expr.AndAlso(l => l.UpdateDate <= currEnd, false);
            }

            if (filter.Closed.HasValue)
            {
                expr = expr.AndAlso(l => l.Closed == filter.Closed, false);
            }
            if (filter.Expired.HasValue)
            {
                expr = expr.AndAlso(l => l.Expired == filter.Expired, false);
            }

            return expr;
        }

        private int getGiftCardsCount(DatabaseEntities db, GiftCardsFilter filter)
        {

            Expression<Func<GiftCards, bool>> expr = getGiftCardsFilter( db, filter);

            return db.GiftCards
                           .AsNoTracking()
                           .Count(expr);
        }

        private GiftCardsModel[] getGiftCards(DatabaseEntities db, GiftCardsFilter filter)
        {
            Expression<Func<GiftCards, bool>> expr = getGiftCardsFilter(db, filter);

            // The count callback runs the same filter as the page query, so the window computed
            // from the total lines up with the rows taken below.
            var (start, stop) = getStartAndStopVirtualization(() =>
            {
                return db.GiftCards
                           .AsNoTracking()
                           .Count(expr);
            }

            , filter);


            var res = new List<GiftCardsModel>();

            // Customers is included so the mapper can fill the customer without one query per
            // card.
            var curr = db.GiftCards.Where(expr).Include(i => i.Customers);

            // Worked example: start 20 and stop 40 give takeValue 20, so rows 21 to 40 of the
            // CreationDate order are returned.
            var takeValue = stop - start;
            // Ordering by CreationDate keeps pages stable between calls; the lambda forms of Skip
            // and Take let Entity Framework send start and takeValue as query parameters.
            // Transactions are not loaded here, as null lines are passed.
            foreach (var currControl in curr.OrderBy(o => o.CreationDate).Skip(() => start).Take(() => takeValue).ToArray())
            {
                res.Add(getGiftCard(db, currControl, null));
            }

            return res.ToArray();
        }


        private GiftCardsModel getGiftCardForCash(DatabaseEntities db, string cardCode)
        {
            // Only cards that are neither expired nor closed can be found for the till, matched by
            // code without regard to case.
            var curr = db.GiftCards.Where(w =>
                       w.CardCode.ToLower() == cardCode.ToLower() && !w.Expired && !w.Closed)
                       .Include(i => i.Customers).FirstOrDefault();

            return getGiftCard(db, curr, null);
        }

        /// <summary>
        /// Full detail load for one card: an ID of 0 or an unknown ID yields null; otherwise the
        /// card comes with its customer and its transactions.
        /// </summary>
        private GiftCardsModel getGiftCard(DatabaseEntities db, long id)
        {
            if (id == 0)
            {
                return null;
            }


            var item = db.GiftCards.Include(i => i.Customers).Where(u => u.ID == id);

            var curr = item.AsNoTracking().FirstOrDefault();

            if (curr == null)
            {
                return null;
            }

            // Transactions are the card-type document lines whose FidelityCard text equals this
            // card's code ignoring case, so they follow the code rather than a foreign key.
            var documentLines = db.DocumentLines.Where(u => u.LineType == (int)DocumentLineType.CardDocumentLine && u.FidelityCard.ToLower() == curr.CardCode.ToLower()).ToArray();

            return getGiftCard(db, curr, documentLines);
        }

        /// <summary>
        /// Shared mapper for every gift-card read; a null entity gives null, and stored tick values
        /// become DateTime values.
        /// </summary>
        private GiftCardsModel getGiftCard(DatabaseEntities db, GiftCards curr, DocumentLines[] documentLines)
        {
            if (curr == null)
            {
                return null;
            }

            var currRes = new GiftCardsModel()
            {
                ID = curr.ID,
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateDate = curr.UpdateDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
                Amount = curr.Amount,
                CardCode = curr.CardCode,
                Expired = curr.Expired,
                Closed = curr.Closed,
                CustomerID = curr.CustomerID,
                Info = curr.Info,
                ServerID = curr.ServerID,
                ValidityFrom = curr.ValidityFrom.ToDatetimeOrNull(),
                ValidityTo = curr.ValidityTo.ToDatetimeOrNull(),
                Spent = curr.Spent,
                _customer = curr.Customers?.Customer
            };

            // Transactions is only set when lines exist; with null or no lines it keeps the
            // model's default value.
            if (documentLines != null && documentLines.Any())
            {
                currRes.Transactions = getDocumentLines(db, documentLines);  
            }

            return currRes;

        }

        /// <summary>
        /// Same insert-or-update pattern as coupons: CreatedBy is set only when the card is
        /// created, while UpdateBy and UpdateDate are rewritten on each save.
        /// </summary>
        private GiftCardsModel addOrUpdateGiftCard(
           DatabaseEntities db,
           GiftCardsModel currModel, bool updateAll)
        {
            GiftCards curr;

            if (currModel.ID == 0)
            {
                curr = new GiftCards()
                {
                    CreationDate = currModel.UpdateDate.Ticks,
                    CreatedBy = currModel.UpdateBy
                };
            }
            else
            {
                curr = db.GiftCards.AsNoTracking().Where(u => u.ID == currModel.ID).FirstOrDefault();
            }
            curr.Amount = currModel.Amount;
            curr.CardCode = currModel.CardCode;
            curr.CustomerID = currModel.CustomerID;
            curr.Info = currModel.Info;
            curr.ValidityFrom = currModel.ValidityFrom.ToLongOrNull();
            curr.ValidityTo = currModel.ValidityTo.ToLongOrNull();
            curr.UpdateDate = currModel.UpdateDate.Ticks;
            curr.UpdateBy = currModel.UpdateBy;

            // Spent, Closed and Expired change only with updateAll; without it, the stored balance
            // and state survive an edit of the card's details.
            if(updateAll)
            {
                curr.Spent = currModel.Spent;
                curr.Closed = currModel.Closed;
                curr.Expired = currModel.Expired;
            }

            db.GiftCards.SingleMerge(curr);

            currModel.ID = curr.ID;

            return currModel;
        }

        private bool deleteGiftCard(DatabaseEntities db, GiftCardsModel deleteModels)
        {
            // Deletes by query; true is returned whether or not a row was removed.
            db.GiftCards.Where(u => u.ID == deleteModels.ID).DeleteFromQuery();
            return true;
        }

        private Expression<Func<Balances, bool>> getBalanceFilter(DatabaseEntities db, BalancesFilter filter)
        {
            // The base predicate keeps only rows with a positive ID, so a row with ID 0 or below
            // is never listed or counted.
            Expression<Func<Balances, bool>> expr = l => l.ID > 0;

            if (filter.ID.HasValue)
            {
                expr = expr.AndAlso(l => l.ID == filter.ID.Value, false);
            }

            if (!filter.Balance.IsNullOrEmpties())
            {
                // The balance name is matched as a case-insensitive substring.
                expr = expr.AndAlso(l => l.Balance.ToLower().Contains(filter.Balance.ToLower()), false);
            }

           
            return expr;
        }

        private int getBalancesCount(DatabaseEntities db, BalancesFilter filter)
        {
            Expression<Func<Balances, bool>> expr = getBalanceFilter(db, filter);

            return db.Balances
                           .AsNoTracking()
                           .Count(expr);
        }

        private BalanceModel[] getBalances(DatabaseEntities db, BalancesFilter filter)
        {
            Expression<Func<Balances, bool>> expr = getBalanceFilter(db, filter);
            var (start, stop) = getStartAndStopVirtualization(() =>
                {
                    return db.Balances
                               .AsNoTracking()
                               .Count(expr);
                }

                , filter);


            var res = new List<BalanceModel>();

            var curr = db.Balances.Where(expr);
            // The text list is always loaded, while the PLU table is loaded only when WithPlu asks
            // for it, which keeps plain lists lighter; the same flag is passed on to the mapper.
            curr = curr.IncludeOptimized(i => i.BalancesTextList);
            if(filter.WithPlu)
            {
                curr = curr.IncludeOptimized(i => i.PLUTable);
            }


            var takeValue = stop - start;
            // Pages are ordered by the balance name, with the same start and stop window
            // arithmetic as the gift-card list.
            foreach (var currControl in curr.OrderBy(o => o.Balance).Skip(() => start).Take(() => takeValue).ToArray())
            {
                res.Add(getBalance(db, currControl, filter.WithPlu));
            }

            return res.ToArray();
        }

        /// <summary>
        /// An ID of 0 returns null without querying. The PLU table, texts, warehouses and their
        /// accounting accounts are always included here; withPlus is only passed on to the mapper.
        /// </summary>
        private BalanceModel getBalance(DatabaseEntities db, long id, bool withPlus)
        {
            if (id == 0)
            {
                return null;
            }

            var queryInclude = db.Balances.Include(i => i.PLUTable)
                .Include(i => i.BalancesTextList)
                .Include(i => i.Warehouses)
                .Include(i => i.Warehouses.AccountingAccounts);

            // The server map is included only when this process runs as the master server.
            if (GlobalServerProperty.Instance().ServerType == ServerType.MasterServer)
            {
                queryInclude = queryInclude.Include(i => i.BalancesServerMap);
            }



            var item = queryInclude.Where(u => u.ID == id);

            var curr = item.AsNoTracking().FirstOrDefault();


            return getBalance(db, curr, withPlus);
        }

    }

}
