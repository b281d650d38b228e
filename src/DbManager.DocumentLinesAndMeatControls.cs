/*
 * Maps document line and meat control entities to models and back, and builds document lines from
 * two sources: the imports buffer and cash register tickets. getDocumentLines copies one
 * DocumentLines entity into a DocumentLinesModel. It pulls in the cash barrier, supplier reference
 * and referenced document through other DbManager helpers, and runs extra queries on the same
 * context for variant descriptions. loadDocLine turns the buffered import rows of a document
 * number, and optionally a date, into invoice or credit invoice lines, and can mark those rows as
 * imported. getCustDocLineFromTicket converts the lines of one ticket into customer invoice or
 * credit note lines, framed by a start line and an end line that carry the accumulated totals. The
 * meat control methods map MeatControl entities to models and synchronize a document's meat
 * controls from a model list in one bulk operation.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using Z.EntityFramework.Plus;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry,
        IDbCashCategories,
        IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry,
        IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry,
        IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations,
        IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment,
        IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser,
        IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution,
        IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        /// <summary>
        /// Builds a model from one stored line, so each call may run several queries on db: helper
        /// lookups plus up to two variant queries. line is dereferenced directly, so it must not be
        /// null.
        /// </summary>
        private DocumentLinesModel getDocumentLines(DatabaseEntities db, DocumentLines line)
        {
            var ret = new DocumentLinesModel
            {
                ID = line.ID,
                DocLineType = ((int?)line.LineType).ToEnum<DocumentLineType>(),
                Description = line.Description,
                CashBarrier = line.CashId.HasValue ? getCashBarrier(db, line.CashBarrier, false) : null,
                CashBarrierId = line.CashId ?? default(long),
                ItemId = line.ItemId,

                UM = line?.Items != null ? ((int?)line.Items.UM).ToEnum<UMs>() : (UMs?)null,
                ItemCode = line?.Items?.ItemCode,
            };
            // The supplier reference result feeds three fields; when the lookup returns null,
            // ItemReference, ItemReferenceId and _lastCost all stay null.
            var reference = getSupplierReference(db, line.SuppliersReference, false);
            ret.ItemReference = reference?.Reference;
            ret.ItemReferenceId = reference?.ID;
            ret._lastCost = reference?.LastPrice;

            // A referenced document is loaded in full through getDocument, with the same false
            // flag used for the other nested lookups.
            ret.DocumentRef = line.RefDocId != null ? getDocument(db, line.RefDocId.Value, false) : null;
            ret.Lot = line.Lot;
            ret.Quantity = line.Quantity;
            ret.TotalLineNoVat = line.TotalLineNoVat;
            ret.TotalLineVat = line.TotalLine;
            ret.TotalCost = line.TotalCost;
            ret.TotalDiscount = line.TotalDiscount;
            ret.UnitPrice = line.PriceUnit;
            ret.VatValue = line.VatValue;
            ret.DocumentId = line.DocumentId;
            ret.Confirmed = line.Confirmed;
            ret.Closed = line.Closed;
            // The stored expiration value goes through normalizeNoExpiration before conversion; a
            // null column stays a null date.
            ret.Expiration = line.Expiration != null
                ? normalizeNoExpiration((long)line.Expiration).ToDateTime()
                : (DateTime?)null;
            ret.TicketNo = line.TicketNo;
            ret.Info = line.Info;
            ret.CreatedBy = line.CreatedBy;
            ret.CreationDate = line.CreationDate.ToDateTime();
            ret.UpdateBy = line.UpdateBy;
            ret.UpdateDate = line.UpdateDate.ToDateTime();
            // The sell price is the first entry of the item's price table as returned, with no
            // ordering applied here.
            ret._sellPrice = line?.Items?.PriceTable?.FirstOrDefault()?.Price;

            ret.ItemDepartmentId = line?.Items?.Department;
            ret.ItemDepartment = line?.Items?.Departments?.Department;

            ret.PaymentCash = line.PaymentCash;
            ret.PaymentPos = line.PaymentPos;
            ret.PaymentTicket = line.PaymentTicket;
            ret.PaymentCoupon = line.PaymentBankCheck;
            ret.PaymentFidelity = line.PaymentFidelity;
            ret.Credits = line.Credits;

            ret.Quotation = line.Quotations;

            ret.TicketDateTime = line.DateTimeTicket.ToDatetimeOrNull();
            ret.CashIn = line.CashIn;
            ret.CashOut = line.CashOut;
            ret.DocLineTicketId = line.DocLineTicketId;
            // Null ticket totals become 0 and a null IsVoid becomes false, so these model fields
            // never carry null.
            ret.TotalItemTicket = line.TotalItemTicket ?? 0;
            ret.TotalRowTicket = line.TotalRowTicket ?? 0;
            ret.CustomerID = line.CustomerID;
            ret.Customer = line.Customers?.Customer;
            ret.IsVoid = line.IsVoid ?? false;

            ret.Coupons = line.Coupons2;

            ret.FidelityCard = line.FidelityCard;

            ret.Variant1 = line.Variant1;
            ret.Variant2 = line.Variant2;
            ret.TicketsTypeID = line.TicketsTypeID;
            ret.TicketSingleValue = line.TicketSingleValue;
            ret.TicketsNumber = line.TicketsNumber;
            // When no base price was stored, the unit price is reported as the base price.
            ret.BaseUnitPrice = line.BaseUnitPrice ?? line.PriceUnit;
            ret.DiscountApplyed = line.DiscountApplyed;

            //restaurant
            ret.UnitIngredientsVariation = line.UnitIngredientsVariation;
            // ToEnumOrNull keeps a missing kitchen status as null instead of forcing an enum
            // value.
            ret.KitchenStatus =
                global::Common.Helper.Extention.IntExtender.ToEnumOrNull<RestaurantOrderRowStatus>(
                    (int?)line.KitchenStatus);
            // The three kitchen timestamps are raw tick counts passed straight to the DateTime
            // constructor, unlike the creation and update dates, which go through ToDateTime.
            ret.SentAt = line.SentAt != null ? new DateTime((long)line.SentAt) : (DateTime?)null;
            ret.ReadyAt = line.ReadyAt != null ? new DateTime((long)line.ReadyAt) : (DateTime?)null;
            ret.ServedAt = line.ServedAt != null ? new DateTime((long)line.ServedAt) : (DateTime?)null;
            ret.SplitPaymentId = line.SplitPaymentId;
            ret.CourseNumber = line.CourseNumber;
            ret.HalfGroupId = line.HalfGroupId;
            ret.FormatId = line.FormatId;

            ret.LineGuid = line.LineGuid;
            // Ingredients are mapped from the line's own navigation collection, with no extra
            // query through db.
            ret.Ingredients = getDocumentLineIngredientModels(line.DocumentLineIngredients);

            // Each variant ID is resolved to its description with an untracked query; if no
            // ItemVariantLine row has that ID, the code stays null.
            if (line.Variant1 != null)
            {
                ret.Variant1Code = db.ItemVariantLine.AsNoTracking().Where(w => w.ID == line.Variant1.Value)
                    .Select(s => s.Description)
                    .FirstOrDefault();
            }

            if (line.Variant2 != null)
            {
                ret.Variant2Code = db.ItemVariantLine.AsNoTracking().Where(w => w.ID == line.Variant2.Value)
                    .Select(s => s.Description)
                    .FirstOrDefault();
            }

            return ret;
        }

        /// <summary>
        /// Returns one model per matching buffer row, or null after logging when anything throws,
        /// so callers must handle null. It returns an empty array when nothing matches.
        /// </summary>
        private DocumentLinesModel[] loadDocLine(DatabaseEntities db, long docId, long suppId, string documentNo,
            DateTime? date, bool setImported)
        {
            try
            {
                var righe = new List<DocumentLinesModel>();
                // Document numbers are compared case-insensitively by lowering both sides inside
                // the query.
                var docsBuffer = db.ImportsBuffer.AsNoTracking().Where(w => documentNo.ToLower() == w.DocumentNumber.ToLower());
                if (date != null)
                {
                    // Any time of day in date is dropped, so only buffer rows whose DateDocument
                    // equals that day's midnight ticks match.
                    var dateTick = date.Value.Date.Ticks;
                    docsBuffer = docsBuffer.Where(w => w.DateDocument == dateTick);
                }

                var dirIncrement = 1;
                foreach (var row in docsBuffer.ToArray())
                {
                    // The credit flag is reset for every row, so the sign of each row's own
                    // quantity alone decides whether it is a credit line.
                    var isCredit = false;
                    dirIncrement = 1;
                    if (!isCredit)
                    {
                        if (row.Quantity < 0)
                        {
                            isCredit = true;
                            dirIncrement = -1;
                        }
                    }

                    // Quantity is stored as an absolute value, while totals carry the sign.
                    // Example: quantity -2, price 5, VAT 0.22 gives Quantity 2, TotalLineNoVat -10
                    // and TotalLineVat -12.2. When VatValue is null, (1 + null) is null, so
                    // TotalLineVat becomes 0.
                    var docRow = new DocumentLinesModel
                    {
                        DocumentId = docId,
                        Description = row.Description,
                        Quantity = Math.Abs(row.Quantity ?? 0),
                        UnitPrice = row.Price ?? 0,
                        BaseUnitPrice = row.Price ?? 0,
                        DocLineType = isCredit ? DocumentLineType.CreditInvoice : DocumentLineType.Invoice,
                        VatValue = row.VatValue ?? 0,
                        TotalLineNoVat = dirIncrement * Math.Abs((row.Quantity ?? 0) * (row.Price ?? 0)),
                        TotalLineVat = dirIncrement * Math.Abs((row.Quantity ?? 0) * (row.Price ?? 0) *
                                                               ((1 + row.VatValue) ?? 0))
                        ,
                        Lot = row.Lot,
                        Expiration = ((long?)row.Expiration).ToDatetimeOrNull()
                    };

                    // Resolves the buffer row's supplier reference code to an item of supplier
                    // suppId; a match overwrites the buffered description with the item's own.
                    var refItem = getItemRef(db, suppId, row.Reference);

                    if (refItem != null)
                    {
                        docRow.UM = refItem.UM;
                        docRow.ItemId = refItem.ID;
                        docRow.ItemCode = refItem.ItemCode;
                        docRow.Description = refItem.Description;
                        docRow.ItemReference = refItem._reference;
                        docRow.ItemReferenceId = refItem._referenceId;
                        docRow._sellPrice = refItem.DefaultPrice ?? 0;
                        righe.Add(docRow);
                    }
                    else
                    {
                        // Unmatched rows are still added, without ItemId, and the reference code
                        // is prefixed to the description so it is not lost.
                        docRow.Description = row.Reference + " - " + row.Description;
                        righe.Add(docRow);
                    }
                }

                // Marks the buffer rows with this document number as imported. The date filter
                // above is applied here as well.
                if (setImported)
                {
                    // Repeats the same number and date filters on a tracked query, then
                    // UpdateFromQuery sets ImportState to 2 in one database statement without
                    // loading the rows.
                    var importedRows = db.ImportsBuffer.Where(w => documentNo.ToLower() == w.DocumentNumber.ToLower());
                    if (date != null)
                    {
                        var importedTick = date.Value.Date.Ticks;
                        importedRows = importedRows.Where(w => w.DateDocument == importedTick);
                    }

                    importedRows.UpdateFromQuery(u => new ImportsBuffer {ImportState = 2});
                }

                return righe.ToArray();
            }
            catch (Exception ex)
            {
                // Any failure, including the import-state update, is logged and reported as null
                // rather than a partial list.
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Collects the lines of one ticket, identified by the document's day, the cash register
        /// code and the ticket number. notaCredito selects the credit note mapping; otherwise the
        /// regular mapping is used.
        /// </summary>
        private DocumentLinesModel[] getCustDocLineFromTicket(DatabaseEntities db, DateTime dateTime, int cashCode,
            string ticketNo, string user, bool notaCredito)
        {
            try
            {
                var righe = new List<DocumentLinesModel>();
                var dateTick = dateTime.Date.Ticks;
                // Documents, Items and the item's VAT are loaded with IncludeOptimized alongside
                // the lines; the date filter compares against midnight ticks of dateTime.
                var lines = db.DocumentLines.IncludeOptimized(i => i.Documents).IncludeOptimized(i => i.Items)
                    .IncludeOptimized(i => i.Items.VAT1).Where(w =>
                        w.Documents.Date == dateTick && w.CashBarrier.CashCode == cashCode &&
                        w.TicketNo == ticketNo)
                    .ToArray();

                double totDiscount = 0;
                double totNoVat = 0;
                double totVat = 0;
                double totPrd = 0;
                foreach (var line in lines)
                {
                    // FlagNoSoldItem lines are skipped entirely and add nothing to the running
                    // totals.
                    if (line.LineType != (int) DocumentLineType.FlagNoSoldItem)
                    {
                        totPrd++;
                        var lineType = ((int?) line.LineType).ToEnum<DocumentLineType>();
                        var item = getItem(db, line.Items, new ItemsFilter(false, false, false));
                        DocumentLinesModel row;
                        if (notaCredito)
                        {
                            // Credit note mapping: an Article line with an item becomes
                            // CreditSoldItem with dir -1, so its totals are negated; an Article
                            // line without an item becomes CreditSoggettoArticoli and keeps its
                            // sign; every other type becomes CreditIncondizionato.
                            var dir = 1;
                            if (lineType == DocumentLineType.Article)
                            {
                                if (line.ItemId != null)
                                {
                                    lineType = DocumentLineType.CreditSoldItem;
                                    dir = -1;
                                }
                                else
                                {
                                    lineType = DocumentLineType.CreditSoggettoArticoli;
                                }
                            }
                            else
                            {
                                lineType = DocumentLineType.CreditIncondizionato;
                            }

                            // The running totals add the signed values. Example: two item lines
                            // with TotalLine 10 and 5 give totVat -15 on a credit note and 15
                            // otherwise.
                            totDiscount += line.TotalDiscount * dir;
                            totNoVat += line.TotalLineNoVat * dir;
                            totVat += line.TotalLine * dir;
                            // CashId.Value throws for a line without a cash barrier, and the catch
                            // below then turns the whole call into an empty result.
                            row = new DocumentLinesModel
                            {
                                CashBarrierId = line.CashId.Value,
                                Closed = true,
                                Confirmed = true,
                                CreatedBy = user,
                                UpdateBy = user,
                                CreationDate = DateTime.Now.Date,
                                UpdateDate = DateTime.Now.Date,
                                Description = line.Description,
                                DocLineType = lineType,
                                Quantity = line.Quantity,
                                TicketNo = line.TicketNo,
                                TotalDiscount = dir * line.TotalDiscount,
                                TotalLineNoVat = dir * line.TotalLineNoVat,
                                TotalLineVat = dir * line.TotalLine,
                                UnitPrice = line.PriceUnit,
                                VatValue = line.VatValue,
                                ItemCode = item?.ItemCode,
                                ItemId = item?.ID,
                                Info =
                                    $"NC SCONTR|{dateTime}|CASSA {cashCode}|{ticketNo}",
                                DiscountApplyed = line.DiscountApplyed,
                                BaseUnitPrice = line.BaseUnitPrice ?? 0
                            };
                        }
                        else
                        {
                            // Regular mapping: an Article line becomes CreditIncondizionato; other
                            // types become CreditSoldItem when they have an item and
                            // Incondizionato when they do not. dir stays 1 in every case.
                            var dir = 1;
                            if (lineType == DocumentLineType.Article)
                            {
                                lineType = DocumentLineType.CreditIncondizionato;
                            }
                            else
                            {
                                if (line.ItemId != null)
                                {
                                    lineType = DocumentLineType.CreditSoldItem;
                                }
                                else
                                {
                                    lineType = DocumentLineType.Incondizionato;
                                }
                            }

                            totDiscount += line.TotalDiscount * dir;
                            totNoVat += line.TotalLineNoVat * dir;
                            totVat += line.TotalLine * dir;

                            row = new DocumentLinesModel
                            {
                                CashBarrierId = line.CashId.Value,
                                Closed = true,
                                Confirmed = true,
                                CreatedBy = user,
                                UpdateBy = user,
                                CreationDate = DateTime.Now.Date,
                                UpdateDate = DateTime.Now.Date,
                                Description = line.Description,
                                DocLineType = lineType,
                                Quantity = line.Quantity,
                                TicketNo = line.TicketNo,
                                TotalDiscount = dir * line.TotalDiscount,
                                TotalLineNoVat = dir * line.TotalLineNoVat,
                                TotalLineVat = dir * line.TotalLine,
                                UnitPrice = line.PriceUnit,
                                VatValue = line.VatValue,
                                ItemCode = item?.ItemCode,
                                ItemId = item?.ID,
                                Info =
                                    $"SCONTRINO|{dateTime}|CASSA {cashCode}|{ticketNo}",
                                DiscountApplyed = line.DiscountApplyed,
                                BaseUnitPrice = line.BaseUnitPrice ?? line.PriceUnit,
                            };
                        }

                        // When the stored line has no base price, the base price is set to
                        // PriceUnit and the unit price is recomputed as TotalLine / Quantity
                        // rounded to 3 places. This overrides both fallbacks set above. Example:
                        // TotalLine 9 and Quantity 4 give UnitPrice 2.25; TotalDiscount 1 gives
                        // DiscountApplyed "0.25".
                        if (line.BaseUnitPrice == null)
                        {
                            row.BaseUnitPrice = line.PriceUnit;
                            row.UnitPrice = System.Math.Round(line.TotalLine / line.Quantity, 3);
                            row.DiscountApplyed = (System.Math.Round(line.TotalDiscount / line.Quantity, 3)).ToString("0.##");
                        }

                        righe.Add(row);
                    }
                }

                // The start and end lines are built only after the loop, because both take the
                // final totals; the start line goes to index 0 and the end line is appended.
                var startLine = new DocumentLinesModel();
                startLine.InitStartEndCustomerInvoice(user, dateTime, cashCode, ticketNo, totDiscount, totNoVat, totVat, notaCredito);

                var endLine = new DocumentLinesModel();
                endLine.InitStartEndCustomerInvoice(user, dateTime, cashCode, ticketNo, totDiscount, totNoVat, totVat, notaCredito);

                righe.Insert(0, startLine);
                // The end line's description is replaced with "---" after initialization, which
                // sets it apart from the start line.
                endLine.Description = "---";
                righe.Add(endLine);

                return righe.ToArray();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Unlike loadDocLine, a failure here yields an empty array, not null.
                return Array.Empty<DocumentLinesModel>();
            }
        }

        /// <summary>
        /// Produces one model per entity, in collection order; meatControls must not be null.
        /// </summary>
        private List<MeatControlModel> getMeatControls(DatabaseEntities db,
            ICollection<MeatControl> meatControls)
        {
            List<MeatControlModel> meatControlModels = new List<MeatControlModel>();
            foreach (var meatControl in meatControls)
            {
                meatControlModels.Add(getMeatControl(db, meatControl));
            }

            return meatControlModels;
        }

        private MeatControlModel getMeatControl(DatabaseEntities db, MeatControl meatControl)
        {
            // The slaughter date is stored as ticks and converted with ToDatetimeOrNull; the meat
            // type integer is converted to the MeatType enum.
            return new MeatControlModel()
            {
                BreedingCode = meatControl.BreedingCode,
                DateOfSlaughter = meatControl.DateOfSlaughter.ToDatetimeOrNull(),
                EarTag = meatControl.EarTag,
                ID = meatControl.ID,
                Lot = meatControl.Lot,
                MeatType = ((int?)meatControl.MeatType).ToEnum<MeatType>(),
                ProductDescription = meatControl.ProductDescription,
                Quantity = meatControl.Quantity,
                Slaughterhouse = meatControl.Slaughterhouse
            };
        }

        /// <summary>
        /// Matches each model against the document's loaded MeatControl collection by ID and copies
        /// every field onto it. A model with ID 0, or with an ID not in the collection, gets a new
        /// entity. It always returns true, and exceptions are not caught here.
        /// </summary>
        private bool addOrUpdateMeatControls(DatabaseEntities db, Documents document,
        List<MeatControlModel> meatControlModels)
        {
            List<MeatControl> meatControls = new List<MeatControl>();
            foreach (var meatControl in meatControlModels)
            {
                var dbMeatControl = document.MeatControl.FirstOrDefault(t => t.ID == meatControl.ID && t.ID != 0);
                if (dbMeatControl == null)
                {
                    dbMeatControl = new MeatControl();
                    // DocumentId is also reassigned below for existing rows, so every synchronized
                    // row belongs to this document.
                    dbMeatControl.DocumentId = document.ID;
                }

                dbMeatControl.BreedingCode = meatControl.BreedingCode;
                dbMeatControl.DateOfSlaughter = meatControl.DateOfSlaughter?.Ticks;
                dbMeatControl.DocumentId = document.ID;
                dbMeatControl.EarTag = meatControl.EarTag;
                dbMeatControl.Lot = meatControl.Lot;
                dbMeatControl.MeatType = ((MeatType)meatControl.MeatType).ToInt();
                dbMeatControl.ProductDescription = meatControl.ProductDescription;
                dbMeatControl.Quantity = meatControl.Quantity;
                dbMeatControl.Slaughterhouse = meatControl.Slaughterhouse;

                meatControls.Add(dbMeatControl);
            }

            // With no models, every meat control of the document is removed by a single delete
            // query.
            if (meatControls.Count == 0)
            {
                db.MeatControl.Where(w => w.DocumentId == document.ID)
                    .DeleteFromQuery<MeatControl>();
            }
            else
            {
                // BulkSynchronize inserts or updates the listed rows by ID. Because deletion is
                // limited to the DocumentId subset, only this document's rows that are missing
                // from the list are deleted, and other documents are left untouched.
                db.MeatControl.BulkSynchronize(meatControls,
                    (opt) =>
                    {
                        opt.ColumnPrimaryKeyExpression = k => k.ID;
                        opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.DocumentId;
                    });
            }

            return true;
        }
    }
}
