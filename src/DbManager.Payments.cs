/*
 * Reads, saves, confirms and deletes payments and their lines through a caller-supplied Entity
 * Framework context, then turns confirmed lines into ledger entries. The summary and count queries
 * share the where-clause built by getPaymentsFilter. addOrUpdatePayment writes the payment header,
 * synchronises its lines, and reloads the result through getPayment, which uses getPaymentLines to
 * map each line. confirmPayment recomputes each document's balance, replaces open rates, flags the
 * payment confirmed and queues open payment ledger entries. processPaymentLedgerEntry later turns
 * those queued entries into accounting entries and closes them, so it only has work after
 * confirmPayment has run.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Linq;
using System.Linq.Expressions;
using Common.Helper.Extention;
using Common.Model.Filter;
using Z.EntityFramework.Plus;
using DbManager.DbOperatons;
using MySqlConnector;
using IsolationLevel = System.Transactions.IsolationLevel;
using DbManager.Interfaces;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices,
        IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories,
        IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry,
        IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers,
        IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant,
        IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics,
        IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards,
        IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse,
        IDbOnStartup, IDbPriceGroups
    {
        #region Payments

        /// <summary>
        /// Groups the filtered payments by Closed inside the database, so at most two rows come
        /// back, then folds them into one response; for example an open group of 3 payments
        /// totalling 50 and a closed group of 2 totalling 120 give TotalPayments 5, Total 170,
        /// TotalOpenPayment 50 and TotalClosedPayment 120.
        /// </summary>
        private Common.Service.ServiceModel.PaymentMethod.GetSummaryPaymentsResponse getSummaryPayments(
            DatabaseEntities db, PaymentsFilter filter)
        {
            Expression<Func<Payments, bool>> conditionWhere = getPaymentsFilter(db, filter);

            var paymentSummary =
                db.Payments.AsNoTracking()
                    .Where(conditionWhere)
                    .GroupBy(g => g.Closed)
                    .Select(s => new
                    {
                        Closed = s.Key,
                        TotalPayments = s.Count(),
                        Total = s.Sum(ss => ss.Total)
                    })
                    .ToArray();

            var result = new Common.Service.ServiceModel.PaymentMethod.GetSummaryPaymentsResponse(true);


            // Every group adds to the overall count and total, and its sum also goes to either the
            // closed or the open total, chosen by the group key.
            foreach (var summary in paymentSummary)
            {
                result.TotalPayments += summary.TotalPayments;
                result.Total += summary.Total;

                if (summary.Closed)
                {
                    result.TotalClosedPayment += summary.Total;
                }
                else
                {
                    result.TotalOpenPayment += summary.Total;
                }


            }

            return result;
        }

        /// <summary>
        /// Uses the same filter as the summary, so the count matches what the summary covers; only
        /// the count is returned, not the rows.
        /// </summary>
        private int getPaymentsCount(DatabaseEntities db, PaymentsFilter filter)
        {
            Expression<Func<Payments, bool>> conditionWhere = getPaymentsFilter(db, filter);

            return db.Payments.AsNoTracking()
                    .Where(conditionWhere).Count();
        }

        /// <summary>
        /// Maps a loaded payment row to its model. The stored CycleType integer becomes the enum
        /// passed to the constructor, and tick columns become DateTime values. The customer,
        /// supplier and method names come from navigation properties, and the null-conditionals
        /// yield null when a related row is absent. Lines are mapped only when withLines is set,
        /// which reads curr.PaymentLines.
        /// </summary>
        private Common.Model.PaymentsModel getPayment(DatabaseEntities db, Payments curr, bool withLines)
        {
            var result = new Common.Model.PaymentsModel(Common.Helper.Extention.IntExtender.ToEnum<Common.Enum.CycleType>(curr.CycleType))
            {
                ID = curr.ID,

                Closed = curr.Closed,
                Confirmed = curr.Confirmed,

                Customer = curr?.Customers?.Customer,
                CustomerId = curr.CustomerId,

                Supplier = curr?.Suppliers?.Society,
                SupplierId = curr.SupplierId,
                UpdateBy = curr.UpdatetBy,
                UpdateDate = curr.UpdateDate.ToDateTime(),

                Info = curr.Info,

                PaymentCode = curr.PaymentCode,
                PaymentDate = curr.PaymentDate.ToDateTime(),
                PaymentMethod = curr?.PaymentMethods?.PaymentMethod,
                PaymentMethodId = curr.PaymentsMethodsId,
                Total = curr.Total
            };

            if (withLines)
            {
                result.PaymentLines = getPaymentLines(curr.PaymentLines);
            }

            return result;
        }

        /// <summary>
        /// Loads a single payment by ID with its customer and supplier, adding its lines only when
        /// they are asked for, and returns null when no row has that ID.
        /// </summary>
        private Common.Model.PaymentsModel getPayment(DatabaseEntities db, long id, bool withLines)
        {


            var query = db.Payments.AsNoTracking().Where(u => u.ID == id)
                            .Include(i => i.Customers).Include(i => i.Suppliers);


            if (withLines)
            {
                query = query.Include(i => i.PaymentLines);
            }

            var temp = query.FirstOrDefault();

            if (temp == null)
            {
                return null;
            }

            return getPayment(db, temp, withLines);
        }

        /// <summary>
        /// Saves a payment and its lines, then returns the reloaded model. An ID of 0 creates a new
        /// row; any other ID edits the existing row. Dates are stored as ticks, and a null Info is
        /// stored as an empty string.
        /// </summary>
        private Common.Model.PaymentsModel addOrUpdatePayment(DatabaseEntities db, Common.Model.PaymentsModel currModel)
        {
            Payments curr;

            if (currModel.ID == 0L)
            {
                curr = new Payments();
                curr = db.Payments.Add(curr);
            }
            else
            {
                curr = db.Payments.FirstOrDefault(u => u.ID == currModel.ID);
            }

            curr.CustomerId = currModel.CustomerId;
            curr.SupplierId = currModel.SupplierId;
            curr.CycleType = currModel.CycleType.ToInt();
            curr.UpdateDate = currModel.UpdateDate.Ticks;
            curr.UpdateDate = currModel.UpdateDate.Ticks;
            curr.Info = currModel.Info ?? "";
            curr.PaymentCode = currModel.PaymentCode;
            curr.PaymentDate = currModel.PaymentDate.Ticks;
            curr.PaymentsMethodsId = currModel.PaymentMethodId;
            curr.Total = currModel.Total;
            curr.UpdateDate = currModel.UpdateDate.Ticks;
            curr.UpdatetBy = currModel.UpdateBy;

            // The header is written before the lines because new lines take their PaymentID from
            // curr.ID.
            db.Payments.SingleMerge(curr);

            List<PaymentLines> paymentLines = new List<PaymentLines>();

            foreach (var lineModel in currModel.PaymentLines)
            {
                // A model line with ID 0 never matches an existing child, so it always becomes a
                // new line under this payment.
                var paymentLine = curr.PaymentLines.FirstOrDefault(t => t.ID == lineModel.ID && t.ID != 0);

                if (paymentLine == null)
                {
                    paymentLine = new PaymentLines { PaymentID = curr.ID };
                    curr.PaymentLines.Add(paymentLine);
                }

                paymentLine.RateId = lineModel.RateId;
                paymentLine.DocumentId = lineModel.DocumentId;
                paymentLine.ValueLine = lineModel.ValueLine;

                // The list holds every line the payment should keep after the save, whether it was
                // matched or newly created.
                paymentLines.Add(paymentLine);
            }

            // The synchronise call limits its deletes to PaymentID values found in the list. An
            // empty list would give it no such value, so this payment's lines are deleted directly
            // instead.
            if (paymentLines.Count == 0)
            {
                db.PaymentLines.Where(w => w.PaymentID == curr.ID).DeleteFromQuery();
            }
            else
            {
                // The lines are inserted or updated by ID, and any stored line of the same payment
                // missing from the list is deleted.
                db.PaymentLines.BulkSynchronize(paymentLines, opt => { opt.ColumnPrimaryKeyExpression = k => k.ID; opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.PaymentID; });
            }

            return getPayment(db, curr.ID, true);
        }

        /// <summary>
        /// Refuses to delete a closed payment and returns false in that case. Otherwise it deletes
        /// by ID in one statement and returns true, even when no row matched.
        /// </summary>
        private bool deletePayment(DatabaseEntities db, Common.Model.PaymentsModel currModel)
        {
            if (db.Payments.Where(w => w.ID == currModel.ID).Any(a => a.Closed))
            {
                return false;
            }

            db.Payments.Where(u => u.ID == currModel.ID).DeleteFromQuery();

            return true;
        }

        /// <summary>
        /// The document code, date and totals come from each line's Documents row. A null
        /// TotalToPaid becomes 0.
        /// </summary>
        private List<Common.Model.PaymentLineModel> getPaymentLines(ICollection<PaymentLines> paymentLines)
        {
            List<Common.Model.PaymentLineModel> result = new List<Common.Model.PaymentLineModel>();

            foreach (PaymentLines curr in paymentLines)
            {
                result.Add(new Common.Model.PaymentLineModel
                {
                    ID = curr.ID,

                    Closed = curr.Closed,
                    Confirmed = curr.Confirmed,
                    DocumentCode = curr.Documents.Code,
                    DocumentDate = curr.Documents.Date.ToDateTime(),
                    DocumentId = curr.DocumentId,
                    PaymentId = curr.PaymentID,
                    RateId = curr.RateId,
                    ValueLine = curr.ValueLine,
                    DocumentTotal = curr.Documents.Total,
                    DocumentTotalToPaid = curr.Documents.TotalToPaid.GetValueOrDefault()
                });
            }

            return result;
        }

        /// <summary>
        /// Confirms a payment using the model's lines, not the stored ones. It queues one open
        /// payment ledger entry per line, dated with the model's UpdateDate, and updates each
        /// line's document and rates.
        /// </summary>
        private Common.Model.PaymentsModel confirmPayment(DatabaseEntities db, Common.Model.PaymentsModel currModel)
        {

            List<PaymentsLeadgerEntry> payLead = new List<PaymentsLeadgerEntry>();

            // The remainder below leaves out this payment's own confirmed lines (PaymentID
            // differs), so confirming the same payment again does not count its lines twice.
            foreach (var line in currModel.PaymentLines)
            {
                payLead.Add(new PaymentsLeadgerEntry
                {
                    CycleType = currModel.CycleType.ToInt(),
                    ValueLine = line.ValueLine,
                    SupplierId = currModel.SupplierId,
                    RateId = line.RateId,
                    PaymentMethodsId = currModel.PaymentMethodId,
                    PaymentLineId = line.ID,
                    PaymentId = currModel.ID,
                    EntryDate = currModel.UpdateDate.Ticks,
                    DocumentId = line.DocumentId,
                    CustomerId = currModel.CustomerId,
                    Closed = false
                });

                // Remainder owed on the document after this line: the total less the lines of other
                // confirmed payments and this line. For example, a document total of 100 paid with a
                // line of 60 leaves 40, which reopens as a new instalment; a later line of 40 leaves
                // 0 and marks the document paid.
                double remainsToPay = line.DocumentTotal - (db.PaymentLines.Where(w => w.DocumentId == line.DocumentId && w.Confirmed && w.PaymentID != currModel.ID).Sum(s => (double?)s.ValueLine) ?? 0) - line.ValueLine;

                // Only lines not tied to a rate cancel the document's open rates and may create a
                // replacement. A line with a RateId leaves the rates alone but still updates the
                // document.
                if (line.RateId == null)
                {
                    //chiudo eventuali rate precedentemente aperta per questo documento
                    var previRate = db.Rates.Where(w => w.Closed == false && w.DocumentId == line.DocumentId).FirstOrDefault();

                    db.Rates.Where(w => w.Closed == false && w.DocumentId == line.DocumentId)
                        .UpdateFromQuery
                        (u => new Rates { Cancel = true, UpdateDate = DateTime.Now.Ticks });

                    //se il pagamento è inferiore al totale backend crea una nuova rata.
                    if (remainsToPay > 0)
                    {
                        // The whole remainder becomes a single instalment, number 1 of 1.
                        // Without an open rate to copy, the rate is due on the payment date and
                        // takes the payment's method.
                        db.Rates.SingleInsert(new DbOperatons.Rates
                        {
                            Closed = false,
                            CycleType = currModel.CycleType.ToInt(),
                            DocumentId = line.DocumentId,
                            NRate = 1,
                            RateRemains = remainsToPay,
                            RateValue = remainsToPay,
                            TotalRates = 1,
                            UpdateDate = DateTime.Now.Ticks,
                            RateExp = previRate?.RateExp ?? currModel.PaymentDate.Ticks,
                            PaymentMethods = previRate?.PaymentMethods ?? currModel.PaymentMethodId
                        });
                    }

                }


                // A document counts as paid only when the remainder is exactly zero. A total of
                // 100 paid with a line of 120 leaves -20, which is stored as TotalToPaid while
                // Paid stays false.
                bool paid = false;

                if (remainsToPay == 0)
                {
                    paid = true;
                }

                // TotalToPaid, Paid and UpdateDate are written straight to the database, without
                // loading the document.
                db.Documents
                    .Where(w => w.ID == line.DocumentId)
                    .UpdateFromQuery(u => new Documents { TotalToPaid = remainsToPay, Paid = paid, UpdateDate = DateTime.Now.Ticks });
            }

            // The payment and every stored line it owns are flagged confirmed after the loop, so
            // the per-line sums above never include this payment's lines.
            db.Payments.Where(w => w.ID == currModel.ID)
                .UpdateFromQuery(p => new Payments { Confirmed = true });

            db.PaymentLines.Where(w => w.PaymentID == currModel.ID).UpdateFromQuery(p => new PaymentLines { Confirmed = true });

            // The entries stay open (Closed false) until processPaymentLedgerEntry handles them.
            db.PaymentsLeadgerEntry.BulkInsert(payLead);

            return getPayment(db, currModel.ID, true);
        }

        /// <summary>
        /// Turns open payment ledger entries into accounting entries. A customer cycle posts to the
        /// customer's CustomerAccount, and any other cycle posts to the supplier's
        /// SubAccountingAccount. The value is negated, so a line of 60 posts -60. Each handled
        /// entry and its payment line are marked closed. The result is always true.
        /// </summary>
        private Common.Model.Internal.BooleanResponse processPaymentLedgerEntry(DatabaseEntities db)
        {
            // At most 10 open entries are handled per call, so draining a backlog
            // takes repeated calls.
            var payLeadg = db.PaymentsLeadgerEntry.Where(w => w.Closed == false).Take(10).ToArray();

            List<PaymentLines> paymentLines = new List<PaymentLines>();

            List<AccountingLeadgerEntry> accountingEntries = new List<AccountingLeadgerEntry>();

            foreach (var currPayment in payLeadg)
            {
                long accountingId;

                // The account comes from the entry's Customers or Suppliers navigation property,
                // chosen by cycle type.
                if (currPayment.CycleType == (int)Common.Enum.CycleType.Customer)
                {
                    accountingId = currPayment.Customers.CustomerAccount;
                }
                else
                {
                    accountingId = currPayment.Suppliers.SubAccountingAccount;
                }


                accountingEntries.Add(new AccountingLeadgerEntry()
                {
                    AccountingId = accountingId,
                    Closed = false,
                    DocumentId = currPayment.DocumentId,
                    EntryDate = currPayment.EntryDate,
                    ValueLine = -currPayment.ValueLine
                });

                // The entry is changed in memory here and written by the bulk update at the end.
                currPayment.Closed = true;



                // Runs one query per entry to fetch the matching payment line, which is then
                // marked closed.
                var pl = db.PaymentLines.Where(w => w.ID == currPayment.PaymentLineId).FirstOrDefault(); ;
                pl.Closed = true;
                paymentLines.Add(pl);
            }

            // Each bulk call is skipped when it has nothing to write.
            if (paymentLines.Any())
            {
                //chisura riga pagamenti
                db.PaymentLines.BulkUpdate(paymentLines);
            }

            if (accountingEntries.Any())
            {
                db.AccountingLeadgerEntry.BulkInsert(accountingEntries);
            }


            // The entries are closed last, after their lines are updated and the accounting
            // entries are inserted.
            if (payLeadg.Any())
            {
                //chisura scritture di pagamenti
                db.PaymentsLeadgerEntry.BulkUpdate(payLeadg);

            }

            return new Common.Model.Internal.BooleanResponse(true);
        }

        #endregion
    }
}
