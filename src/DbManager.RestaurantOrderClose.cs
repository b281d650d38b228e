/*
 * Records restaurant order payments, moves order lines through kitchen states, and closes an order
 * by copying it into a shared daily sell document. Closing works in this order: load the order,
 * resolve the cash barrier and its warehouse, then find or create that day's RestaurantSell
 * document. Next it inserts a ticket header line holding the summed payments, adds one sell line
 * per live order line plus an optional discount line, and then rolls the header totals into the
 * daily document. Every method works through the DatabaseEntities context passed in by the caller,
 * and all timestamps are stored as DateTime ticks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Common.Enum;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using Common.Model.Statistics;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using Documents = DbManager.DbOperatons.Documents;
using ItemsCategories = DbManager.DbOperatons.ItemsCategories;
using RestaurantFormats = DbManager.DbOperatons.RestaurantFormats;
using CashCategories = DbManager.DbOperatons.CashCategories;
using DocumentLines = DbManager.DbOperatons.DocumentLines;
using EventModel = Common.Model.EventModel;
using ItemList = DbManager.DbOperatons.ItemList;
using ItemsCost = DbManager.DbOperatons.ItemsCost;
using RestaurantOrderPayments = DbManager.DbOperatons.RestaurantOrderPayments;
using ServerConfig = DbManager.DbOperatons.ServerConfig;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts,
        IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant,
        IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry,
        IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations,
        IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder,
        IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser,
        IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution,
        IDbTicketsType,
        IDbVat, IDbLettureIa, IDbAvvisi,
        IDbViews, IDbNation, IDbWarehouse,
        IDbOnStartup, IDbPriceGroups
    {
        /// <summary>
        /// Returns the order's payments sorted by CreationDate. The first ToArray runs the query,
        /// so the entity-to-model mapping in getRestaurantOrderPayment runs in memory and is never
        /// translated into SQL.
        /// </summary>
        private Common.Model.RestaurantOrderPaymentModel[] getRestaurantOrderPayments(DatabaseEntities db,
            RestaurantOrderPaymentsFilter filter)
        {
            Expression<Func<RestaurantOrderPayments, bool>> expFilter = getRestaurantOrderPaymentsFilter(db, filter);

            return db.RestaurantOrderPayments.AsNoTracking()
                    .Where(expFilter)
                    .OrderBy(o => o.CreationDate)
                    .ToArray()
                    .Select(getRestaurantOrderPayment)
                    .ToArray()
                ;
        }

        /// <summary>
        /// Maps a stored payment row to its model: the integer SplitType becomes the SplitType
        /// enum, and the tick-based CreationDate and UpdateDate become DateTime values through
        /// ToDateTime.
        /// </summary>
        private Common.Model.RestaurantOrderPaymentModel getRestaurantOrderPayment(RestaurantOrderPayments curr)
        {
            return new Common.Model.RestaurantOrderPaymentModel
            {
                ID = curr.ID,
                ServerID = curr.ServerID,
                OrderId = curr.OrderId,
                Amount = curr.Amount,
                SplitType = curr.SplitType.ToEnum<SplitType>(),
                PaymentCash = curr.PaymentCash,
                PaymentPos = curr.PaymentPos,
                PaymentTicket = curr.PaymentTicket,
                PaymentCoupon = curr.PaymentCoupon,
                PaymentFidelity = curr.PaymentFidelity,
                PaymentBankCheck = curr.PaymentBankCheck,
                Credits = curr.Credits,
                CashChange = curr.CashChange,
                TicketNo = curr.TicketNo,
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
                UpdateDate = curr.UpdateDate.ToDateTime()
            };
        }

        /// <summary>
        /// Inserts a payment built from the model but ignores the model's ID, ServerID, CreatedBy
        /// and CreationDate. The creation fields are filled from UpdateBy and UpdateDate, so a new
        /// row has equal creation and update stamps.
        /// </summary>
        private Common.Model.RestaurantOrderPaymentModel addRestaurantOrderPayment(DatabaseEntities db,
            Common.Model.RestaurantOrderPaymentModel model)
        {
            var curr = new RestaurantOrderPayments
            {
                OrderId = model.OrderId,
                Amount = model.Amount,
                SplitType = model.SplitType.ToInt(),
                PaymentCash = model.PaymentCash,
                PaymentPos = model.PaymentPos,
                PaymentTicket = model.PaymentTicket,
                PaymentCoupon = model.PaymentCoupon,
                PaymentFidelity = model.PaymentFidelity,
                PaymentBankCheck = model.PaymentBankCheck,
                Credits = model.Credits,
                CashChange = model.CashChange,
                TicketNo = model.TicketNo,
                CreatedBy = model.UpdateBy,
                CreationDate = model.UpdateDate.Ticks,
                UpdateBy = model.UpdateBy,
                UpdateDate = model.UpdateDate.Ticks
            };

            // The returned model is mapped from the entity after this insert call, so it shows
            // whatever the insert writes back onto the entity.
            db.RestaurantOrderPayments.SingleInsert(curr);
            return getRestaurantOrderPayment(curr);
        }

        /// <summary>
        /// Marks the given lines as sent to the kitchen: KitchenStatus becomes Ordered and SentAt
        /// becomes the passed time in ticks.
        /// </summary>
        private void markDocumentLinesSent(DatabaseEntities db, long[] documentLineIds, DateTime sentAt)
        {
            // A null or empty ID list returns at once, so no update statement is issued.
            if (documentLineIds == null || documentLineIds.Length == 0)
                return;

            // The enum and the ticks are copied into plain locals first, so the update expression
            // captures simple values rather than an enum cast and a property access.
            var ordered = (int)RestaurantOrderRowStatus.Ordered;
            var ticks = sentAt.Ticks;
            db.DocumentLines
                .Where(w => documentLineIds.Contains(w.ID))
                .UpdateFromQuery(u => new DocumentLines
                {
                    KitchenStatus = ordered,
                    SentAt = ticks
                });
        }

        /// <summary>
        /// Sets a kitchen status on the given lines and keeps their ReadyAt and ServedAt timestamps
        /// consistent with it. All lines in one call get the same "now", which is taken once,
        /// before the switch.
        /// </summary>
        private void markDocumentLinesKitchenStatus(DatabaseEntities db, long[] documentLineIds, RestaurantOrderRowStatus status)
        {
            if (documentLineIds == null || documentLineIds.Length == 0)
                return;

            var value = (int)status;
            var now = DateTime.Now.Ticks;

            switch (status)
            {
                // Moving a line back to Ordered or InPreparation clears both ReadyAt and ServedAt,
                // so a line sent back to the kitchen loses its earlier ready and served times.
                case RestaurantOrderRowStatus.Ordered:
                case RestaurantOrderRowStatus.InPreparation:
                    db.DocumentLines
                        .Where(w => documentLineIds.Contains(w.ID))
                        .UpdateFromQuery(u => new DocumentLines
                        {
                            KitchenStatus = value,
                            ReadyAt = null,
                            ServedAt = null
                        });
                    break;

                // Ready stamps ReadyAt with now and clears ServedAt, so a line that was already
                // served and is marked Ready again no longer counts as served.
                case RestaurantOrderRowStatus.Ready:
                    db.DocumentLines
                        .Where(w => documentLineIds.Contains(w.ID))
                        .UpdateFromQuery(u => new DocumentLines
                        {
                            KitchenStatus = value,
                            ReadyAt = now,
                            ServedAt = null
                        });
                    break;

                // Delivered sets only ServedAt and keeps any ReadyAt already recorded; a line
                // delivered without passing through Ready keeps a null ReadyAt.
                case RestaurantOrderRowStatus.Delivered:
                    db.DocumentLines
                        .Where(w => documentLineIds.Contains(w.ID))
                        .UpdateFromQuery(u => new DocumentLines
                        {
                            KitchenStatus = value,
                            ServedAt = now
                        });
                    break;

                // Any other status, Cancelled included, changes only KitchenStatus and leaves both
                // timestamps as they were.
                default:
                    db.DocumentLines
                        .Where(w => documentLineIds.Contains(w.ID))
                        .UpdateFromQuery(u => new DocumentLines
                        {
                            KitchenStatus = value
                        });
                    break;
            }
        }

        /// <summary>
        /// Closes an order into the day's restaurant sell document and returns the order reloaded
        /// after the update. It returns null when the order is missing, when the cash barrier is
        /// missing, or when the cash barrier has a warehouse of zero or less.
        /// </summary>
        private DocumentsModel closeRestaurantOrder(DatabaseEntities db,
            long orderId,
            long cashBarrierId,
            double additionalDiscount,
            string user)
        {
            var order = getDocument(db, orderId, true);
            if (order == null)
                return null;
            // An order that is already closed comes back unchanged, so calling close twice does
            // not add a second ticket to the daily document.
            if (order.Closed)
                return order;

            var cash = db.CashBarrier.AsNoTracking().FirstOrDefault(w => w.ID == cashBarrierId);
            if (cash == null || cash.Warehouse <= 0)
                return null;

            var nowTick = DateTime.Now.Ticks;
            // Only the day part of the order date is kept, so every order from the same day goes
            // into one daily document. That document is looked up by this date, not by the date of
            // closing.
            var dateMainDoc = order.Date.Date.Ticks;
            var mainDoc = getOrAddRestaurantSellDoc(db, dateMainDoc, cash.Warehouse, user, nowTick);
            // Cancelled lines and zero-quantity lines are dropped. A null line list counts as
            // empty, which gives a header with zero totals and no sell lines.
            var lines = (order.DocLinesModel ?? new List<DocumentLinesModel>())
                .Where(l => l.KitchenStatus != RestaurantOrderRowStatus.Cancelled && l.Quantity != 0)
                .ToArray();

            // All = true is set on the filter so that every payment of the order is summed; a null
            // result counts as no payments.
            var orderPayments = getRestaurantOrderPayments(db, new RestaurantOrderPaymentsFilter(orderId)
            {
                All = true
            }) ?? Array.Empty<RestaurantOrderPaymentModel>();

            // Both totals are rounded once, after summing. Each sell line below still keeps its
            // own unrounded line values.
            var totalLineVat = Math.Round(lines.Sum(l => l.TotalLineVat), 2);
            var totalLineNoVat = Math.Round(lines.Sum(l => l.TotalLineNoVat), 2);

            // Header di chiusura (LineType 23): ticket di chiusura tavolo
            var headerLine = new DocumentLines
            {
                CashId = cash.ID,
                Closed = false,
                Confirmed = false,
                CreatedBy = user,
                CreationDate = nowTick,
                UpdateBy = user,
                UpdateDate = nowTick,
                DateTimeTicket = nowTick,
                DocumentId = mainDoc.ID,
                Description = "Ticket Header",
                LineType = (int)DocumentRowType.TicketHeader,
                TicketNo = order.DocumentCode,
                TotalDiscount = 0,
                PaymentCash = Math.Round(orderPayments.Sum(p => p.PaymentCash ?? 0)-orderPayments.Sum(p => p.CashChange ?? 0), 2),
                PaymentPos = Math.Round(orderPayments.Sum(p => p.PaymentPos ?? 0), 2),
                PaymentBankCheck = Math.Round(orderPayments.Sum(p => p.PaymentBankCheck ?? 0), 2),
                PaymentFidelity = Math.Round(orderPayments.Sum(p => p.PaymentFidelity ?? 0), 2),
                PaymentTicket = Math.Round(orderPayments.Sum(p => p.PaymentTicket ?? 0), 2),
                Credits = Math.Round(orderPayments.Sum(p => p.Credits ?? 0), 2),
                TotalLineNoVat = totalLineNoVat,
                TotalLine = totalLineVat,
                TotalItemTicket = (int)Math.Round(lines.Sum(l => l.Quantity), 0),
                TotalRowTicket = lines.Length
            };
            // The header has to be inserted first, because every sell line and the discount line
            // point back to it through headerLine.ID. Its cash figure is net of change: paid 50 in
            // cash with 7.50 change gives PaymentCash 42.50.
            db.DocumentLines.SingleInsert(headerLine);

            // Per le righe con FormatId serve il moltiplicatore del formato per la giacenza
            var formatIds = lines.Where(l => l.FormatId.HasValue).Select(l => l.FormatId.Value).Distinct().ToArray();
            // Builds one lookup of stock multipliers for all formats the lines use. A multiplier
            // of zero or less is stored as 1, and a format that is not found also falls back to 1
            // at the lookup below.
            var formatMultipliers = formatIds.Length == 0
                ? new Dictionary<long, double>()
                : db.RestaurantFormats.AsNoTracking()
                    .Where(w => formatIds.Contains(w.ID))
                    .ToDictionary(k => k.ID, v => v.StockMultiplier > 0 ? v.StockMultiplier : 1);

            var orderLines = new List<DocumentLines>();
            foreach (var line in lines)
            {
                var multiplier = line.FormatId.HasValue && formatMultipliers.TryGetValue(line.FormatId.Value, out var mVal)
                    ? mVal : 1;

                var totalCost = 0d;
                if (line.ItemId.HasValue)
                {
                    // Cost comes from this item's cost row in the cash barrier's warehouse, with
                    // one query per line. The unit cost is LastCost if it is positive, otherwise
                    // AvgCost if positive, otherwise ListCost or 0. For example, unit cost 1.20 ×
                    // quantity 2 × multiplier 6 gives 14.40, and an item with no cost row gets 0.
                    var stock = db.ItemsCost.AsNoTracking()
                        .FirstOrDefault(w => w.ItemId == line.ItemId.Value && w.WarehouseId == cash.Warehouse);
                    if (stock != null)
                    {
                        var unitCost = stock.LastCost > 0 ? stock.LastCost :
                            stock.AvgCost > 0 ? stock.AvgCost : (stock.ListCost ?? 0);
                        totalCost = Math.Round(unitCost * line.Quantity * multiplier, 2);
                    }
                }

                // Quantity is stored as an absolute value, but TotalLine keeps its sign. PriceUnit
                // divides the line total by the signed quantity and rounds to three decimals, so
                // 10.50 over 3 gives 3.5.
                orderLines.Add(new DocumentLines
                {
                    DocLineTicketId = headerLine.ID,
                    CashId = cash.ID,
                    Description = line.Description,
                    DocumentId = mainDoc.ID,
                    ItemId = line.ItemId,
                    FormatId = line.FormatId,
                    LineType = (int)DocumentRowType.Sell,
                    Quantity = Math.Abs(line.Quantity),
                    TicketNo = order.DocumentCode,
                    TotalCost = totalCost,
                    TotalLine = line.TotalLineVat,
                    TotalLineNoVat = line.TotalLineNoVat,
                    VatValue = line.VatValue,
                    DateTimeTicket = headerLine.DateTimeTicket,
                    Info = line.Info,
                    CreatedBy = user,
                    CreationDate = nowTick,
                    UpdateBy = user,
                    UpdateDate = nowTick,
                    TotalDiscount = 0,
                    BaseUnitPrice = line.BaseUnitPrice,
                    PriceUnit = line.Quantity != 0 ? Math.Round(line.TotalLineVat / line.Quantity, 3) : 0
                });
            }

            // Eventuale sconto aggiuntivo su totale comanda (negativo su TotalLine)
            var addDisc = Math.Round(additionalDiscount, 2);
            // A non-zero discount, after rounding, adds one line carrying the discount as a
            // negative TotalLine. The header's TotalLine stays the undiscounted sum, and the
            // discount is recorded separately in the header's TotalDiscount.
            if (addDisc != 0)
            {
                orderLines.Add(new DocumentLines
                {
                    DocLineTicketId = headerLine.ID,
                    CashId = cash.ID,
                    Description = "Sconto su Totale",
                    DocumentId = mainDoc.ID,
                    LineType = (int)DocumentRowType.AdditionalDiscount,
                    PriceUnit = 0,
                    Quantity = 1,
                    TicketNo = order.DocumentCode,
                    TotalCost = 0,
                    TotalDiscount = 0,
                    TotalLine = -addDisc,
                    TotalLineNoVat = 0,
                    VatValue = 0,
                    DateTimeTicket = headerLine.DateTimeTicket,
                    CreatedBy = user,
                    CreationDate = nowTick,
                    UpdateBy = user,
                    UpdateDate = nowTick
                });
                // The header was already inserted, so the discount has to be written back with an
                // explicit update.
                headerLine.TotalDiscount = addDisc;
                db.DocumentLines.SingleUpdate(headerLine);
            }

            // Sell lines and the discount line are written in a single bulk insert, and only when
            // there is at least one.
            if (orderLines.Count > 0)
                db.DocumentLines.BulkInsert(orderLines);

            // Aggiorna i totali del documento giornaliero per apparire nel riepilogo della cassa
            mainDoc.PaymentCash = Math.Round((mainDoc.PaymentCash ?? 0) + (headerLine.PaymentCash ?? 0), 2);
            // Each payment total on the daily document grows by the matching header value, with a
            // missing value on either side counted as zero and the sum rounded to two decimals.
            mainDoc.PaymentPos = Math.Round((mainDoc.PaymentPos ?? 0) + (headerLine.PaymentPos ?? 0), 2);
            mainDoc.PaymentBankCheck = Math.Round((mainDoc.PaymentBankCheck ?? 0) + (headerLine.PaymentBankCheck ?? 0), 2);
            mainDoc.PaymentFidelity = Math.Round((mainDoc.PaymentFidelity ?? 0) + (headerLine.PaymentFidelity ?? 0), 2);
            mainDoc.PaymentTicket = Math.Round((mainDoc.PaymentTicket ?? 0) + (headerLine.PaymentTicket ?? 0), 2);
            mainDoc.Credits = Math.Round((mainDoc.Credits ?? 0) + (headerLine.Credits ?? 0), 2);

            // TotalRow on the daily document counts closed tickets, one per order, not sell lines;
            // TotalItems adds the header's rounded item count.
            mainDoc.TotalRow += 1;
            mainDoc.TotalItems += (headerLine.TotalItemTicket ?? 0);
            mainDoc.TotalDiscount = Math.Round(mainDoc.TotalDiscount + headerLine.TotalDiscount, 2);
            mainDoc.TotalNoVat = Math.Round(mainDoc.TotalNoVat + headerLine.TotalLineNoVat, 2);
            mainDoc.Total = Math.Round(mainDoc.Total + headerLine.TotalLine, 2);
            mainDoc.UpdateBy = user;
            mainDoc.UpdateDate = nowTick;
            // The daily document's running totals are saved here, before the order itself is
            // marked closed.
            db.Documents.SingleUpdate(mainDoc);

            // Chiusura ordine impostando TotalDiscountHeader alla somma (sconto globale comanda + sconto aggiuntivo)
            var newHeaderDiscount = order.TotalDiscountHeader + addDisc;

            // This is a direct update on the order row: it sets Closed and adds the extra discount
            // to the existing header discount, so an order discount of 5 plus an extra 2 gives 7.
            db.Documents
                .Where(w => w.ID == orderId)
                .UpdateFromQuery(u => new Documents
                {
                    Closed = true,
                    TotalDiscountHeader = newHeaderDiscount,
                    UpdateBy = user,
                    UpdateDate = nowTick
                });

            // The order is reloaded so the caller sees the closed flag and the new header
            // discount.
            return getDocument(db, orderId, true);
        }

        /// <summary>
        /// Returns the first unconfirmed RestaurantSell document for the given day. The lookup does
        /// not filter by warehouse, so warehouseId is used only when a new document is created.
        /// </summary>
        private Documents getOrAddRestaurantSellDoc(DatabaseEntities db, long dateMainDoc, long warehouseId,
            string createdBy, long nowTick)
        {
            var mainDoc = db.Documents
                .Where(w => w.Type == (int)DocumentType.RestaurantSell && w.Date == dateMainDoc && w.Confirmed == false)
                .FirstOrDefault();

            // A match with ID 0 is treated as not found, and a new document is created.
            if (mainDoc != null && mainDoc.ID != 0)
                return mainDoc;

            // A new daily document takes its code from the RestaurantDoc numeration. All its
            // totals start at zero, so the running sums in closeRestaurantOrder begin from real
            // values.
            var numeration = takeValue(db, NumerationType.RestaurantDoc, false);
            mainDoc = new Documents
            {
                Date = dateMainDoc,
                Type = (int)DocumentType.RestaurantSell,
                Code = numeration.GetNumerationCode(),
                Total = 0,
                TotalCost = 0,
                Revenue = 0,
                TotalDiscount = 0,
                TotalItems = 0,
                TotalNoVat = 0,
                TotalRow = 0,
                PaymentTicket = 0,
                PaymentPos = 0,
                PaymentFidelity = 0,
                PaymentCash = 0,
                PaymentBankCheck = 0,
                Quotations = 0,
                Credits = 0,
                CashOut = 0,
                CashIn = 0,
                WarehouseId = warehouseId,
                CreatedBy = createdBy,
                CreationDate = nowTick,
                UpdateBy = createdBy,
                UpdateDate = nowTick
            };
            // The inserted entity is returned as is, and closeRestaurantOrder uses its ID for the
            // new lines and later updates its totals.
            db.Documents.SingleInsert(mainDoc);
            return mainDoc;
        }

        /// <summary>
        /// Links the given lines to a split-payment record by setting SplitPaymentId. A null or
        /// empty ID list issues no update.
        /// </summary>
        private void markDocumentLinesSplitPayment(DatabaseEntities db, long[] documentLineIds, long splitPaymentId)
        {
            if (documentLineIds == null || documentLineIds.Length == 0)
                return;

            db.DocumentLines
                .Where(w => documentLineIds.Contains(w.ID))
                .UpdateFromQuery(u => new DocumentLines
                {
                    SplitPaymentId = splitPaymentId
                });
        }
    }
}
