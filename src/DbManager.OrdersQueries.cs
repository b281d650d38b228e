/*
 * Provides the order and payment read queries for the DbManager partial class. The two filter
 * builders start from an ID > 0 predicate and add one condition per filled filter field through
 * DBUtility.AndAlso. getOrders and getPayments use those predicates to count matches and compute a
 * page window. They then eager-load related rows, sort, skip and take, and turn each entity into a
 * model through getOrder or getPayment. getOrderLinesItem maps order lines, adding stock, default
 * price and promo data. margeOrders loads orders with their lines and combines them into one new,
 * unsaved order model with recomputed totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbManager.DbOperatons;
using System.Data.Entity;
using Common.Helper;
using Common.Enum;
using Common.Model.Filter;
using Common.Model;
using Common.Helper.Extention;
using System.Linq.Expressions;
using DbManager.Interfaces;
using static Common.Helper.Extention.LongExtend;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents,
        IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations,
        IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo,
        IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa,
        IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        #region GetOrder
        /// <summary>
        /// Maps each line of the order to a model, adding item data: the stock held in the order's
        /// warehouse, the price for the default price group, and the lowest sell promo discount.
        /// </summary>
        private OrderLineItemModel[] getOrderLinesItem(DatabaseEntities db, Orders orders)
        {
            // Expects ServerConfig to hold at least one row; its DefaultPriceGroup chooses which
            // PriceTable row becomes DefaultPrice.
            long? defaultPriceGroup = db.ServerConfig.FirstOrDefault().DefaultPriceGroup;
            if (defaultPriceGroup == null)
            {
                // With no configured default, the first price group ID is used; with no price
                // groups this is 0, so DefaultPrice only finds a PriceTable row whose PriceGroupID
                // is 0.
                defaultPriceGroup = db.PriceGroups.Select(s => s.ID).FirstOrDefault();
            }



            List<OrderLineItemModel> res = new List<OrderLineItemModel>();
            foreach (var ol in orders.OrderLinesItem)
            {
                // A missing UnitCostPromo becomes 0, a missing Promo flag becomes false, and
                // DefaultStock, DefaultPrice and SellPromoPrice stay null when no matching stock,
                // price or discount row exists.
                res.Add(new OrderLineItemModel
                {
                    ID = ol.ID,
                    Department = ol.Items?.Departments?.Department,
                    Description = ol.Description,
                    InPromo = ol.InPromo,
                    ItemID = ol.ItemID,
                    SuppRefID = ol.SuppRefId,
                    Packages = ol.Packages,
                    Quantity = ol.Quantity,
                    SuppRef = ol.SuppRef,
                    TotalCostNoVat = ol.TotalCostNoVat,
                    TotalCostVat = ol.TotalCostVat,
                    UnitCost = ol.UnitCost,
                    Vat = ol.Vat,
                    UnitCostPromo = ol.UnitCostPromo ?? 0,
                    UM = ol.UMs.ToEnum<UMs>(),

                    UpdateBy = ol.UpdateBy,
                    UpdateDate = ol.UpdateDate.ToDateTime(),
                    CreatedBy = ol.CratedBy,
                    CreationDate = ol.CreationDate.ToDateTime(),
                    OrderID = ol.Orders.ID,

                    PxC = ol.Items.PxC,
                    DefaultStock = ol?.Items?.ItemStocks?.Where(w => w.WarehouseId == orders.Warehouse)?.FirstOrDefault()?.Quantity,
                    DefaultPrice = ol?.Items?.PriceTable?.Where(w => w.PriceGroupID == defaultPriceGroup)?.FirstOrDefault()?.Price,

                    SellPromo = ol?.Items?.Promo ?? false,
                    SellPromoPrice = ol?.Items?.SellPromoDiscount?.OrderBy(o => o.PriceDiscount)?.FirstOrDefault()?.PriceDiscount,

                });


            }

            return res.ToArray();
        }
        #endregion

        /// <summary>
        /// Builds a predicate on Orders from the filter; each field is applied only when set, and
        /// all set fields must hold together.
        /// </summary>
        private Expression<Func<Orders, bool>> getOrdersFilter(DatabaseEntities db, OrdersFilter filter)
        {
            // Seed predicate so every optional condition has something to be AND-ed onto; it also
            // leaves out rows with ID 0 or below.
            Expression<Func<Orders, bool>> query = l => l.ID > 0;

            if (filter.ID.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.ID == filter.ID.Value, false);
            }


            // Dates are stored as tick counts, so each bound is compared as Ticks and is
            // inclusive; a To bound set to midnight therefore excludes orders later that same day.
            if (filter.DateOrderFrom.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.DateOrder >= filter.DateOrderFrom.Value.Ticks, false);
            }

            if (filter.DateOrderTo.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.DateOrder <= filter.DateOrderTo.Value.Ticks, false);
            }

            if (filter.DateRecivedFrom.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.DateRecived >= filter.DateRecivedFrom.Value.Ticks, false);
            }

            if (filter.DateRecivedTo.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.DateRecived <= filter.DateRecivedTo.Value.Ticks, false);
            }

            if (filter.DateRecivedExpFrom.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.DateRecivedExp >= filter.DateRecivedExpFrom.Value.Ticks, false);
            }

            if (filter.DateRecivedExpTo.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.DateRecivedExp <= filter.DateRecivedExpTo.Value.Ticks, false);
            }

            if (filter.DateSentFrom.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.DateSent >= filter.DateSentFrom.Value.Ticks, false);
            }

            if (filter.DateSentTo.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.DateSent <= filter.DateSentTo.Value.Ticks, false);
            }

            // Partial match: an order code filter matches every order whose CodeOrder contains it
            // anywhere.
            if (filter.OrderCode.IsNullOrEmpties() == false)
            {
                query = DBUtility.AndAlso(query, l => l.CodeOrder.Contains(filter.OrderCode), false);
            }

            if (filter.Sent.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.Sent == filter.Sent, false);
            }

            if (filter.ToSend.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.ToSend == filter.ToSend, false);
            }

            if (filter.InError.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.InError == filter.InError, false);
            }

            if (filter.Supplier.HasValue)
            {
                // Matches through the Suppliers navigation, so orders with no supplier never pass
                // this condition.
                query = DBUtility.AndAlso(query, l => l.Suppliers.ID == filter.Supplier.Value, false);
            }

            return query;
        }

        #region Orders
        /// <summary>
        /// Returns one page of orders that match the filter, sorted newest first; lines are loaded
        /// only when WithLine is set.
        /// </summary>
        private OrderModel[] getOrders(DatabaseEntities db, OrdersFilter filter)
        {
            var query = getOrdersFilter(db, filter);

            // The helper runs the count lambda and returns a start index and an end index, so the
            // page size is their difference; for example, start 20 and count 40 take the 20 rows
            // at positions 20 to 39.
            var (start, count) = getStartAndStopVirtualization(() => db.Orders.AsNoTracking().Count(query), filter);
            var takeValue = count - start;

            List<OrderModel> order = new List<OrderModel>();

            // Warehouse and supplier are always eager-loaded; order lines and their items are
            // added only on request, to keep list queries light.
            var q = db.Orders.AsNoTracking().Where(query).Include(i => i.Warehouses).Include(i => i.Suppliers);
            if (filter.WithLine)
            {
                q = q.Include(i => i.OrderLinesItem).Include(i => i.OrderLinesItem.Select(ii => ii.Items));
            }

            // Sorting by CodeOrder inside the same DateOrder keeps rows that share a date in a
            // fixed order across pages; lambda Skip/Take lets EF send start and takeValue as
            // parameters instead of constants.
            var orderQuery = q.OrderByDescending(o => o.DateOrder).ThenBy(t =>  t.CodeOrder ).Skip(() => start).Take(() => takeValue);

            // The page is read into an array first, so the getOrder calls below can use db without
            // a query still being read.
            var list = orderQuery.ToArray();


            foreach (var item in list)
            {
                order.Add(getOrder(db, item, filter.WithLine));
            }

            return order.ToArray();
        }

        /// <summary>
        /// Counts every match for the same filter, ignoring the page window, so the total agrees
        /// with getOrders.
        /// </summary>
        private int getOrdersCount(DatabaseEntities db, OrdersFilter filter)
        {
            var query = getOrdersFilter(db, filter);
            return db.Orders.AsNoTracking().Count(query);
        }

        /// <summary>
        /// Combines the given orders into one new order model that is not saved: the date is today
        /// at midnight, the author is "System", and the lines are copies with their IDs cleared.
        /// </summary>
        private OrderModel margeOrders(DatabaseEntities db, long[] orderIDs)
        {
            OrderModel newOrder = new OrderModel();
            newOrder.DateOrder = DateTime.Now.Date;
            newOrder.CreatedBy = "System";
            newOrder.CreationDate = DateTime.Now;
            newOrder.UpdateBy = "System";
            newOrder.UpdateDate = DateTime.Now;

            List<OrderLineItemModel> olis = new List<OrderLineItemModel>();

            foreach (var orderID in orderIDs)
            {
                // Loads each order with its lines; the orders are processed in the order of
                // orderIDs.
                var currOrder = getOrder(db, orderID, true);

                // Supplier and warehouse are copied from the current order only while _suppId is
                // at or below zero; the supplier and warehouse of the other orders are not
                // compared.
                if (newOrder._suppId <= 0)
                {
                    newOrder.Supplier = currOrder.Supplier;
                    newOrder.Warehouse = currOrder.Warehouse;
                }

                olis.AddRange(currOrder.OrderLinesItem.ToArray());
            }

            // Zeroing ID and OrderID separates each copied line from its source row and order, so
            // it can be stored as a new line of the merged order.
            foreach (var oli in olis)
            {
                oli.ID = 0;
                oli.OrderID = 0;

                newOrder.TotalVat += oli.TotalCostVat;
                newOrder.TotalNoVat += oli.TotalCostNoVat;
                // Quantities in Kg add to the weight and all other units add to the item count;
                // for example, lines of 2.5 Kg, 1.25 Kg and 3 pieces give a weight of 3.75 and 3
                // items.
                if (oli.UM == UMs.Kg)
                {
                    newOrder.TotalItemsWeight += oli.Quantity;
                }
                else
                {
                    newOrder.TotalItems += oli.Quantity.ToInt();
                }
            }

            // The weight is rounded to two decimals only after summing, so rounding errors from
            // the individual lines do not add up.
            newOrder.TotalItemsWeight = Math.Round(newOrder.TotalItemsWeight, 2);
            newOrder.OrderLinesItem = olis.ToArray();

            return newOrder;
        }
        #endregion

        #region Payments
        /// <summary>
        /// Builds the payment predicate in the same way as the orders filter, except that CycleType
        /// is always applied, even when no other field is set.
        /// </summary>
        private Expression<Func<Payments, bool>> getPaymentsFilter(DatabaseEntities db, PaymentsFilter filter)
        {
            // Ticks are computed once, outside the lambdas; each stays null when its date is not
            // given, and that bound is then skipped.
            long? from = filter.FromDate?.Ticks;
            long? to = filter.ToDate?.Ticks;

            Expression<Func<Payments, bool>> query = l => l.ID > 0;
            query = DBUtility.AndAlso(query, l => l.CycleType == (int)filter.CycleType, false);

            if (filter.ID.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.ID == filter.ID.Value, false);
            }

            if (filter.PaymentCode.IsNullOrEmpties() == false)
            {
                // Unlike the order code, the payment code must match exactly.
                query = DBUtility.AndAlso(query, l => l.PaymentCode == filter.PaymentCode, false);
            }

            if (from.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.PaymentDate >= from, false);
            }

            if (to.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.PaymentDate <= to, false);
            }

            if (filter.SupplierId.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.SupplierId == filter.SupplierId, false);
            }

            if (filter.CustomerId.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.CustomerId == filter.CustomerId, false);
            }

            if (filter.PaymentMethodId.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.PaymentsMethodsId == filter.PaymentMethodId, false);
            }

            if (filter.Confirmed.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.Confirmed == filter.Confirmed.Value, false);
            }

            if (filter.Closed.HasValue)
            {
                query = DBUtility.AndAlso(query, l => l.Closed == filter.Closed.Value, false);
            }

            return query;
        }

        /// <summary>
        /// Returns one page of payments, sorted newest first by PaymentDate, using the same start
        /// and end window as getOrders.
        /// </summary>
        private PaymentsModel[] getPayments(DatabaseEntities db, PaymentsFilter filter)
        {
            var query = getPaymentsFilter(db, filter);

            var (start, count) = getStartAndStopVirtualization(() => db.Payments.AsNoTracking().Count(query), filter);
            var takeValue = count - start;

            List<PaymentsModel> payments = new List<PaymentsModel>();

            // Customer and supplier are always loaded; payment lines and their documents are added
            // only when WithLines is set.
            var q = db.Payments.AsNoTracking().Where(query).Include(i => i.Customers).Include(i => i.Suppliers);
            if (filter.WithLines)
            {
                q = q.Include(i => i.PaymentLines).Include(i => i.PaymentLines.Select(ii => ii.Documents));
            }

            var docsQuery = q.OrderByDescending(o => o.PaymentDate).Skip(() => start).Take(() => takeValue);

            var list = docsQuery.ToArray();


            foreach (var item in list)
            {
                payments.Add(getPayment(db, item, filter.WithLines));
            }

            return payments.ToArray();
        }
        #endregion
    }
}
