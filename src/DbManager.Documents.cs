/*
 * Confirms stored documents and derives what follows from confirming them. confirmDocument sets
 * Confirmed and hands the model to a handler chosen by DocumentType. Every handler saves through
 * addOrUpdateDocuments with the flag set to true. Inventory handling first merges lines per item
 * and recomputes the totals, and invoice handling sets TotalToPaid to Total. A cash sell can also
 * write a sell file whose format is picked from ServerConfig. Payment instalments are built by the
 * separate Generate*Payment methods: CreateRates splits the total into rates, and an auto-closed
 * payment type pays each rate at once.
 */
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.IO;
using System.Linq;
using System.Text;

namespace DbManager
{
    public partial class DbManager : IDbInterface, IDbPriceGroups, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbDocuments, IDbEvents, IDbCoupons,
    IDbGroups, IDbItemValueLeadgerEntry, IDbItemVariant, IDbPaymentLeadgerEntry, IDbWarehouse,
    IDbMobile, IDbPointFidelityLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories,
    IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics,
    IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbRestaurantDevices, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbOnStartup
    {
        #region privte   

        #region Confirm        

        /// <summary>
        /// Returns null for a null model, for RestaurantOrder, and for any type without a handler;
        /// the last two also log an error. Confirmed is set before the switch, so the passed model
        /// is flagged even when null comes back.
        /// </summary>
        private DocumentsModel confirmDocument(DatabaseEntities db, DocumentsModel documentsModel, bool sendSellFlag)
        {
            if (documentsModel == null)
            {
                return null;
            }
            documentsModel.Confirmed = true;
            switch (documentsModel.DocumentType)
            {
                case DocumentType.DocInventory:
                    return confirmDocInventary(db, documentsModel);
                case DocumentType.DocSuppPackingSlip:
                    return confirmDocSuppPackingSlip(db, documentsModel);
                case DocumentType.DocSuppInvoice:
                    return confirmDocSuppInvoice(db, documentsModel);
                case DocumentType.DocCustPackingSlip:
                    return confirmDocCustPackingSlip(db, documentsModel);
                case DocumentType.DocCustInvoice:
                    return confirmDocCustInvoice(db, documentsModel);
                case DocumentType.DocWarehouseAdj:
                    return confirmDocWarehouseAdj(db, documentsModel);
                case DocumentType.CashSell:
                    return confirmSellCash(db, documentsModel, sendSellFlag);
                case DocumentType.RestaurantOrder:
                    Logger.Error(new Exception("Restaurant order is not confirmable: the daily sell document carries it"));
                    return null;
                default:
                    Logger.Error(new Exception("DocumentType not managed"));
                    break;
            }
            return null;
        }

        /// <summary>
        /// Loads the document by id through getDocument and confirms it; whatever getDocument
        /// returns, including null, goes straight to confirmDocument.
        /// </summary>
        public DocumentsModel ConfirmDocument(DatabaseEntities db, long documentID, bool sendSellFlag)
        {
            return confirmDocument(db, getDocument(db, documentID, true), sendSellFlag);
        }


        private DocumentsModel confirmDocInventary(DatabaseEntities db, DocumentsModel documentsModel)
        {
            // Merges lines that share an ItemId into one line per item. Quantity and both totals
            // are summed, while price, VAT, line type and description come from the first line of
            // the group. For example, two lines of one item with quantities 2 and 3 at unit price
            // 1.5 become a single line of quantity 5 at 1.5.
            documentsModel.DocLinesModel = documentsModel.DocLinesModel.GroupBy(g => g.ItemId)
                .Select(s => new DocumentLinesModel
                {
                    DocumentId = documentsModel.ID,
                    ItemId = s.Key,
                    Quantity = s.Sum(ss => ss.Quantity),
                    TotalLineNoVat = s.Sum(ss => ss.TotalLineNoVat),
                    UnitPrice = s.First().UnitPrice,
                    VatValue = s.First().VatValue,
                    TotalLineVat = s.Sum(ss => ss.TotalLineVat),
                    DocLineType = s.First().DocLineType,
                    Description = s.First().Description,
                    CreatedBy = documentsModel.CreatedBy,
                    CreationDate = documentsModel.CreationDate,
                    UpdateBy = documentsModel.UpdateBy,
                    UpdateDate = documentsModel.UpdateDate
                }).ToList();

            int TotalRow = 0;
            int TotalItems = 0;
            double TotalCost = 0;
            // A merged line with negative quantity is clamped to zero, and its totals are cleared.
            // TotalCost is rebuilt as Quantity times UnitPrice rather than from the summed line
            // totals: quantity 5 at 1.5 adds 7.5, and a clamped line adds 0. TotalRow counts
            // merged lines, not the lines originally entered.
            foreach (var el in documentsModel.DocLinesModel ?? new List<DocumentLinesModel>())
            {
                if (el.Quantity < 0)
                {
                    el.Quantity = 0;
                    el.TotalLineNoVat = 0;
                    el.TotalLineVat = 0;
                }
                TotalRow++;
                TotalItems += el.Quantity.ToInt();
                TotalCost += el.Quantity * el.UnitPrice;
            }
            documentsModel.TotalCost = TotalCost;
            documentsModel.TotalItems = TotalItems;
            documentsModel.TotalRow = TotalRow;
            documentsModel.Confirmed = true;

            return addOrUpdateDocuments(db, documentsModel, true);
        }

        private DocumentsModel confirmDocSuppPackingSlip(DatabaseEntities db, DocumentsModel documentsModel)
        {
            return addOrUpdateDocuments(db, documentsModel, true);
        }

        private DocumentsModel confirmDocSuppInvoice(DatabaseEntities db, DocumentsModel documentsModel)
        {
            // Sets the amount still owed to the full total at confirmation; the matching
            // instalments are created separately by GenerateDocSuppInvoicePayment.
            documentsModel.TotalToPaid = documentsModel.Total;
            documentsModel = addOrUpdateDocuments(db, documentsModel, true);

            return documentsModel;
        }

        public void GenerateDocSuppInvoicePayment(DatabaseEntities db, DocumentsModel documentsModel)
        {
            // When the first ServerConfig row has ServerType 2, no rates are created at all; a
            // null ServerType counts as 0 and lets generation proceed. Passive rates are created,
            // and when the document's payment type is AutoClosed, each new rate is reloaded and
            // paid immediately.
            if (db.ServerConfig.AsNoTracking().Select(s => s.ServerType).First().GetValueOrDefault() != 2)
            {
                long[] RatesIDs = CreateRates(db, documentsModel, CycleType.Passive);
                if (db.PaymentTypes.AsNoTracking()
                   .Where(w => w.ID == documentsModel.PaymentTypeId)
                   .Select(s => s.AutoClosed).FirstOrDefault().GetValueOrDefault()
                   )
                {
                    foreach (var ID in RatesIDs)
                    {
                        RatesModel rateModel = getRate(db, ID);

                        rateModel.UpdateBy = documentsModel.UpdateBy;
                        // The rate's update stamp and the payment date both use the document date
                        // rather than the current time, so auto-closed rates appear paid on the
                        // day of the document.
                        rateModel.UpdateDate = documentsModel.Date;

                        paymentRate(db, rateModel, "Auto Close", documentsModel.Date);
                    }
                }
            }
        }

        private DocumentsModel confirmDocCustPackingSlip(DatabaseEntities db, DocumentsModel documentsModel)
        {
            return addOrUpdateDocuments(db, documentsModel, true);
        }

        private DocumentsModel confirmDocCustInvoice(DatabaseEntities db, DocumentsModel documentsModel)
        {
            documentsModel.TotalToPaid = documentsModel.Total;
            documentsModel = addOrUpdateDocuments(db, documentsModel, true);

            return documentsModel;
        }

        public void GenerateDocCustInvoicePayment(DatabaseEntities db, DocumentsModel documentsModel)
        {
            // Mirrors the supplier path with the Active cycle: same ServerType 2 exclusion, the
            // same per-rate reload, and the "Auto Close" payment when the payment type is
            // AutoClosed.
            if (db.ServerConfig.AsNoTracking().Select(s => s.ServerType).First().GetValueOrDefault() != 2)
            {
                long[] RatesIDs = CreateRates(db, documentsModel, CycleType.Active);

                if (db.PaymentTypes.AsNoTracking()
                    .Where(w => w.ID == documentsModel.PaymentTypeId)
                    .Select(s => s.AutoClosed).FirstOrDefault().GetValueOrDefault()
                    )
                {
                    foreach (var ID in RatesIDs)
                    {
                        RatesModel rateModel = getRate(db, ID);

                        rateModel.UpdateBy = documentsModel.UpdateBy;
                        // As in the supplier path, the update stamp takes the document date so the
                        // auto-payment is dated with the document.
                        rateModel.UpdateDate = documentsModel.Date;

                        paymentRate(db, rateModel, "Auto Close", documentsModel.Date);
                    }
                }
            }
        }

        private DocumentsModel confirmDocWarehouseAdj(DatabaseEntities db, DocumentsModel documentsModel)
        {
            return addOrUpdateDocuments(db, documentsModel, true);
        }

        private DocumentsModel confirmSellCash(DatabaseEntities db, DocumentsModel documentsModel, bool sendSellFlag)
        {
            // The sell file is written from the saved model returned by addOrUpdateDocuments, and
            // only after saving succeeds; sendFromClient is passed as false here.
            DocumentsModel documentsConfirmed = addOrUpdateDocuments(db, documentsModel, true);
            if (sendSellFlag)
            {
                sendSell(documentsConfirmed, false);
            }
            return documentsConfirmed;
        }

        /// <summary>
        /// Send a Selldata file with item sold informations
        /// </summary>
        /// <param name="documentsConfirmed"></param>
        private void sendSell(DocumentsModel documentsConfirmed, bool sendFromClient)
        {
            try
            {
                // Uses its own DatabaseEntities instance rather than the caller's, so reading
                // ServerConfig here is independent of the caller's context. Any exception is
                // logged and swallowed, so a failed file write never undoes the confirmation
                // already saved.
                using (var db = new DatabaseEntities(false, 3 * 60))
                {
                    var SellToFile = db.ServerConfig.AsNoTracking().Select(s => new { s.SellFileDirectory, s.SellToFile, s.CeDiType }).FirstOrDefault();
                    if (SellToFile.SellToFile.GetValueOrDefault())
                    {
                        // Ergon and CustomDitron have their own writers; any other CeDiType value
                        // falls through to the Sisa format.
                        switch (SellToFile.CeDiType.ToEnum<CeDiType>())
                        {
                            case CeDiType.Ergon:
                                sendSellToFileErgon(db, SellToFile.SellFileDirectory, documentsConfirmed, sendFromClient);
                                break;
                            case CeDiType.CustomDitron:
                                sendSellToFileCustomDitron(db, SellToFile.SellFileDirectory, documentsConfirmed, sendFromClient);
                                break;
                            default:
                                sendSellToFileSisa(SellToFile.SellFileDirectory, documentsConfirmed, sendFromClient);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Splits docModel.Total into NumberRates instalments and inserts each as a Rates row,
        /// returning their ids in rate order. Each rate except the last gets Total/NumberRates
        /// rounded to two decimals, and the last takes the remainder so the rates sum to the total.
        /// For example, 100 over 3 rates gives 33.33, 33.33 and 33.34. With NumberRates 0 the loop
        /// never runs and an empty array is returned.
        /// </summary>
        public static long[] CreateRates(DatabaseEntities db, DocumentsModel docModel, CycleType cycleType)
        {
            List<long> ids = new List<long>();
            var paymentType = db.PaymentTypes.AsNoTracking().FirstOrDefault(f => f.ID == docModel.PaymentTypeId);
            double docValue = docModel.Total;
            if (docValue > 0)
            {
                double subValue = Math.Round(docValue / paymentType.NumberRates, 2);
                int n_rate = 1;
                var RateExp = docModel.Date;
                // EndMonth moves the base date to the last day of its month, for example any day
                // of a 30-day month becomes the 30th, before the BeforeFirstRate delay is added.
                if (paymentType.EndMonth)
                {
                    RateExp = new DateTime(RateExp.Year, RateExp.Month, DateTime.DaysInMonth(RateExp.Year, RateExp.Month));
                }
                if (paymentType.BeforeFirstRate > 0)
                {
                    // BeforeFirstRate is converted with ToTimeSpan and added as a number of days,
                    // which may be fractional, so the first due date is the base date plus that
                    // delay.
                    RateExp = RateExp.AddDays(paymentType.BeforeFirstRate.ToTimeSpan().TotalDays);
                }

                for (int i = 0; i < paymentType.NumberRates; i++)
                {
                    var rateExp = RateExp;
                    // Rate n falls BetweenRate × (n−1) after the first due date; if BetweenRate
                    // converts to 30 days, the third rate is due 60 days after the first.
                    if (n_rate > 1) rateExp = rateExp.AddDays(paymentType.BetweenRate.ToTimeSpan().TotalDays * (n_rate - 1));

                    if (docValue <= 0)
                        throw new Exception("Rate cannot be negative");
                    if (n_rate > paymentType.NumberRates)
                        throw new Exception("Rate N. cannot be highter then total rates");

                    double rateValue;
                    // The last rate takes whatever docValue remains after earlier subtractions,
                    // which absorbs the rounding of subValue.
                    if (n_rate == paymentType.NumberRates)
                    {
                        rateValue = docValue;
                    }
                    else
                    {
                        rateValue = subValue;
                        docValue -= subValue;
                    }
                    Rates rate = new Rates
                    {
                        CycleType = cycleType.ToInt(),
                        DocumentId = docModel.ID,
                        NRate = n_rate,
                        PaymentMethods = paymentType.PaymentMethods,
                        RateExp = rateExp.Ticks,
                        RateRemains = rateValue,
                        RateValue = rateValue,
                        TotalRates = paymentType.NumberRates,
                        Closed = false,
                        UpdateDate = DateTime.Now.Ticks
                    };
                    // The row is inserted one at a time, and its ID is read after the insert, when
                    // the key has been assigned, so the returned array holds the stored keys.
                    db.Rates.SingleInsert(rate);
                    ids.Add(rate.ID);
                    n_rate++;
                }
            }
            else //mandiamo una rata anche su doc negativi (NC, ...)
            {
                double subValue = Math.Round(docValue / paymentType.NumberRates, 2);
                int n_rate = 1;
                var RateExp = docModel.Date;
                if (paymentType.EndMonth)
                {
                    RateExp = new DateTime(RateExp.Year, RateExp.Month, DateTime.DaysInMonth(RateExp.Year, RateExp.Month));
                }
                if (paymentType.BeforeFirstRate > 0)
                {
                    RateExp = RateExp.AddDays(paymentType.BeforeFirstRate.ToTimeSpan().TotalDays);
                }

                for (int i = 0; i < paymentType.NumberRates; i++)
                {
                    var rateExp = RateExp;
                    if (n_rate > 1) rateExp = rateExp.AddDays(paymentType.BetweenRate.ToTimeSpan().TotalDays * (n_rate - 1));

                    if (n_rate > paymentType.NumberRates)
                        throw new Exception("Rate N. cannot be highter then total rates");

                    double rateValue;
                    if (n_rate == paymentType.NumberRates)
                    {
                        rateValue = docValue;
                    }
                    else
                    {
                        rateValue = subValue;
                        docValue -= subValue;
                    }
                    Rates rate = new Rates
                    {
                        CycleType = cycleType.ToInt(),
                        DocumentId = docModel.ID,
                        NRate = n_rate,
                        PaymentMethods = paymentType.PaymentMethods,
                        RateExp = rateExp.Ticks,
                        RateRemains = rateValue,
                        RateValue = rateValue,
                        TotalRates = paymentType.NumberRates,
                        Closed = false,
                        UpdateDate = DateTime.Now.Ticks
                    };
                    db.Rates.SingleInsert(rate);
                    ids.Add(rate.ID);
                    n_rate++;
                }
            }
            return ids.ToArray();
        }

        #region sendSellMethod
        /// <summary>
        /// Send a Selldata file with item sold informations by sisa ip6
        /// </summary>
        /// <param name="documentsConfirmed"></param>
        private void sendSellToFileSisa(string directory, DocumentsModel documentsConfirmed, bool sendFromClient)
        {
            // Writes one fixed-width record per line, skipping NoShowInSell lines. Each record
            // holds: "79"; the VAT-inclusive total rounded to 2 decimals, left-padded to 10; the
            // quantity left-padded to 6; the ticket number cut to 4; the item code right-padded to
            // 22 but not cut; the fidelity card cut and padded to 13; a literal "  0"; and the
            // ticket time as HH.mm.ss. Commas in the two numbers are replaced with dots so a
            // culture with comma decimals still yields dotted values.
            string file = "";
            try
            {
                var sb = new StringBuilder();
                foreach (var line in documentsConfirmed.DocLinesModel)
                {
                    if (line.DocLineType != DocumentLineType.NoShowInSell)
                        sb.AppendLine("79" +
                                      Math.Round(line.TotalLineVat, 2).ToString().PadLeft(10, ' ').Replace(",", ".") +
                                      Math.Round(line.Quantity, 2).ToString().PadLeft(6, ' ').Replace(",", ".") +
                                      (line.TicketNo ?? "").Left(4).PadLeft(4, ' ') +
                                      (line.ItemCode ?? "").PadRight(22, ' ') +
                                      (line.FidelityCard).Left(13).PadLeft(13, ' ') +
                                      "  0" +
                                      (line.TicketDateTime.Value.ToString("HH.mm.ss")));
                }

                // The output directory is created on demand, so a configured but missing folder
                // does not stop the write.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // The file name is "RA", then the document date as ddMMyy, then ".c01".
                // WriteAllText replaces any existing file of that name, so a later sell with the
                // same date overwrites the earlier content.
                file = "RA" + (documentsConfirmed.Date).ToString("ddMMyy") + ".c01";
                file = Path.Combine(directory, file);

                File.WriteAllText(file, sb.ToString());
            }
            catch (DirectoryNotFoundException ex)
            {
                // For a missing directory, the target path is logged before the exception so the
                // configured folder can be checked; other errors log only the exception.
                Logger.Error("File:" + file);
                Logger.Error(ex);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion

        #endregion
    }

    #endregion

}
