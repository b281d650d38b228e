/*
 * Checks and saves document headers for a database manager that implements many data-area
 * interfaces. validationDocument compares a DocumentsModel with stored documents and returns a
 * ResponseModel whose Result turns false, with a message code and the offending document code,
 * when a rule fails. addOrUpdateDocuments copies the model onto a Documents entity, inserts or
 * updates it through the DatabaseEntities context passed in, and then saves lines and creates
 * invoice payments. Warehouse adjustments first get their costs and totals recomputed by
 * updateCostWarehousAdjustment. When a stored invoice changes payment type, its payments, rates
 * and ledger rows are removed and the customer or supplier account is credited back. The saved
 * document is read back through getDocument.
 */
using Common.Enum;
using Common.GlobalProperties;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Statistics;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts,
        IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons,
        IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry,
        IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations,
        IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates,
        IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment,
        IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews,
        IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        /// <summary>
        /// Duplicate and date rules run only when the model has a NumerationID; the warehouse rule
        /// for invoices runs regardless. A failed rule sets MessageCode and MessageParams on the
        /// same result object rather than throwing.
        /// </summary>
        private ResponseModel validationDocument(DatabaseEntities db, DocumentsModel documentsModel)
        {
            ResponseModel result = new ResponseModel(true);
            if (result.Result)
            {
                if (documentsModel.NumerationID != null)
                {
                    if (documentsModel.DocumentType == DocumentType.CustomerDeliveryNote && GlobalServerProperty.Instance().ValidateCustInvoice)
                    {
                        // A duplicate is another document of the same type with identical date
                        // ticks, total and customer; the ID != check keeps a document from
                        // matching itself when it is saved again.
                        var doc = db.Documents.AsNoTracking().Where(w => w.Type == (int)documentsModel.DocumentType && w.ID != documentsModel.ID && w.Date == documentsModel.Date.Ticks && w.Total == documentsModel.Total && w.CustomerId == documentsModel._custId).FirstOrDefault();
                        if (doc != null && doc.ID > 0)
                        {
                            result.Result = false;
                            result.MessageCode = (int)ResponseCodes.DocumentAlreadyExist;
                            result.MessageParams = new string[] { doc.Code };
                        }
                    }
                    else if (documentsModel.DocumentType == DocumentType.CustomerInvoice && GlobalServerProperty.Instance().ValidateCustInvoice)
                    {
                        // An existing invoice whose stored date and code match the model returns
                        // success at once, which also skips the warehouse check further down.
                        if (documentsModel.ID > 0)
                        {
                            var doceExist = db.Documents.AsNoTracking().Where(w => w.ID == documentsModel.ID).FirstOrDefault();
                            if (doceExist.Date == documentsModel.Date.Ticks && doceExist.Code == documentsModel.DocumentCode)
                            {
                                return result;
                            }
                        }
                        else
                        {
                            // For a new invoice, the latest confirmed date in the same numeration
                            // must not be after the new date, compared by calendar day. Example:
                            // last confirmed on 10 March and new dated 9 March gives
                            // DateLessThanSelect, while a new date of 10 March passes.
                            var maxDate = db.Documents.AsNoTracking().Where(w => w.NumerationID == documentsModel.NumerationID && w.Confirmed).Max(d => (long?)d.Date);
                            if (maxDate != null && maxDate != default)
                            {
                                if (((long)maxDate).ToDateTime().Date > documentsModel.Date.Date)
                                {
                                    result.Result = false;
                                    result.MessageCode = (int)ResponseCodes.DateLessThanSelect;
                                    result.MessageParams = new string[] { documentsModel.DocumentCode };
                                }
                            }
                        }
                    }
                    else if (documentsModel.DocumentType == DocumentType.SupplierInvoice || documentsModel.DocumentType == DocumentType.SupplierDeliveryNote)
                    {
                        // Supplier invoices and delivery notes use the same duplicate test,
                        // matched on supplier instead of customer, and are not gated by
                        // ValidateCustInvoice.
                        var doc = db.Documents.AsNoTracking().Where(w => w.Type == (int)documentsModel.DocumentType && w.ID != documentsModel.ID && w.Date == documentsModel.Date.Ticks && w.Total == documentsModel.Total && w.SupplierId == documentsModel._suppId).FirstOrDefault();
                        if (doc != null && doc.ID > 0)
                        {
                            result.Result = false;
                            result.MessageCode = (int)ResponseCodes.DocumentAlreadyExist;
                            result.MessageParams = new string[] { doc.Code };
                        }
                    }
                }
                // Documents referenced from the invoice's already stored lines must share the
                // model's warehouse; the first mismatch stops the loop and reports that document's
                // code. Customer invoices look at DocumentLine rows, supplier invoices at ItemLine
                // rows.
                if (documentsModel.DocumentType == DocumentType.CustomerInvoice)
                {
                    var rows = db.DocumentLines.AsNoTracking().Where(w => w.LineType == (int)DocumentLineType.DocumentLine && w.DocumentId == documentsModel.ID && w.RefDocId != null).Select(s => (long)s.RefDocId).Distinct().ToArray();
                    var refDocuments = db.Documents.AsNoTracking().Where(w => rows.Contains(w.ID)).ToArray();
                    foreach (var refDocument in refDocuments)
                    {
                        if (refDocument.WarehouseId != documentsModel._warehouseId)
                        {
                            result.Result = false;
                            result.MessageCode = (int)ResponseCodes.CannotChangeWarehouseDN;
                            result.MessageParams = new string[] { refDocument.Code };
                            break;
                        }
                    }
                }
                else if (documentsModel.DocumentType == DocumentType.SupplierInvoice)
                {
                    var rows = db.DocumentLines.AsNoTracking().Where(w => w.LineType == (int)DocumentLineType.ItemLine && w.DocumentId == documentsModel.ID && w.RefDocId != null).Select(s => (long)s.RefDocId).Distinct().ToArray();
                    var refDocuments = db.Documents.AsNoTracking().Where(w => rows.Contains(w.ID)).ToArray();
                    foreach (var refDocument in refDocuments)
                    {
                        if (refDocument.WarehouseId != documentsModel._warehouseId)
                        {
                            result.Result = false;
                            result.MessageCode = (int)ResponseCodes.CannotChangeWarehouseDN;
                            result.MessageParams = new string[] { refDocument.Code };
                            break;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// withLine decides whether lines and meat controls are saved after the header. The order
        /// matters: the model is adjusted first, then the entity is written, then children and
        /// payments, then the document is reloaded.
        /// </summary>
        private DocumentsModel addOrUpdateDocuments(DatabaseEntities db, DocumentsModel documentsModel, bool withLine,
            bool fromCash = false)
        {
            Documents documents;
            bool confirmedMovement = false;
            // Captured before the save so the payment step at the end knows whether this is an
            // invoice.
            bool isCustSuppInvoice = documentsModel.DocumentType == DocumentType.SupplierInvoice || documentsModel.DocumentType == DocumentType.CustomerInvoice;
            if (documentsModel.DocumentType == DocumentType.WarehouseAdjustment)
            {
                // Recomputes line costs and header totals before they are copied onto the entity
                // below.
                documentsModel = updateCostWarehousAdjustment(db, documentsModel);
            }
            if (withLine && documentsModel.DocumentType == DocumentType.Table)
            {
                syncRestaurantCoverLine(db, documentsModel);
            }
            if (documentsModel.ID == 0)
            {
                // A new entity keeps UpdateDate at zero, so the staleness check below cannot
                // reject it.
                documents = new Documents() { CreationDate = DateTime.Now.Ticks, CreatedBy = documentsModel.UpdateBy };
            }
            else
            {
                // Loaded without tracking, so changes are written back explicitly with
                // SingleUpdate rather than by the context.
                documents = db.Documents.AsNoTracking().FirstOrDefault(u => u.ID == documentsModel.ID);
                if (documents.Type == DocumentType.SupplierInvoice.ToInt() || documents.Type == DocumentType.CustomerInvoice.ToInt())
                {
                    // A payment type change on a stored invoice resets its payment state so it can
                    // be created again on confirmation.
                    if (documents.PaymentType != documentsModel.PaymentTypeId)
                    {
                        ServerSlave serverSlave = null;
                        var serverType = db.ServerConfig.AsNoTracking().Select(s => s.ServerType).FirstOrDefault();
                        var paymentID = db.PaymentLines.Where(w => w.DocumentId == documents.ID).Select(s => s.PaymentID).FirstOrDefault();
                        // A payment that also covers other documents cannot be split, so the
                        // change is refused.
                        if (paymentID > 0)
                        {
                            if (db.PaymentLines.AsNoTracking().Where(w => w.PaymentID == paymentID).Count() > 1)
                            {
                                throw new Exception("Cannot change payment for specific payment do.");
                            }
                        }
                        // These bulk deletes run straight against the database: ledger entries and
                        // rates by document, payment lines and the payment by payment ID.
                        db.PaymentsLeadgerEntry.Where(w => w.DocumentId == documents.ID).DeleteFromQuery();
                        db.PaymentLines.Where(w => w.PaymentID == paymentID).DeleteFromQuery();
                        db.Payments.Where(w => w.ID == paymentID).DeleteFromQuery();
                        db.Rates.Where(w => w.DocumentId == documents.ID).DeleteFromQuery();
                        // On a master the slave server is found through the document's warehouse;
                        // a slave refuses the change, and any other server type leaves serverSlave
                        // null so no slave cleanup runs.
                        if (serverType == ((int)ServerType.Master))
                        {
                            serverSlave = db.Documents.Where(w => w.ID == documents.ID).Select(s => s.Warehouses.ServerSlave).FirstOrDefault();
                        }
                        else if (serverType == ((int)ServerType.Slave))
                        {
                            throw new Exception("Server type cannot change payment type");
                        }
                        if (serverSlave != null && serverSlave.Enabled)
                        {
                            using (var dbSlave = new DatabaseEntities(true, 60, GlobalStaticMethods.DbAddressOrDefault(serverSlave.DbAddress, serverSlave.Ip), GlobalStaticMethods.DbNameOrDefault(serverSlave.DbName), "sa", "DB_PASSWORD_PLACEHOLDER"))
                            {
                                // Slave rows are matched through ServerID, which holds the
                                // master's document ID, and are removed only when the stored Total
                                // and TotalToPaid differ.
                                if (documents.Total != documents.TotalToPaid)
                                {
                                    dbSlave.PaymentsLeadgerEntry.Where(w => w.Documents.ServerID == documents.ID).DeleteFromQuery();
                                    dbSlave.Rates.Where(w => w.Documents.ServerID == documents.ID).DeleteFromQuery();
                                }
                            }
                        }
                        if (documents.Total != documents.TotalToPaid)
                        {
                            if (documents.CustomerId != null)
                            {
                                // The stored difference is added back to the account. Example:
                                // Total 100 and TotalToPaid 40 add 60; a null TotalToPaid counts
                                // as 0, so the whole 100 is added.
                                db.AccountingAccounts.AsNoTracking().Where(w => w.ID == documents.Customers.AccountingAccounts.ID).UpdateFromQuery(u => new AccountingAccounts() { Value = u.Value + (documents.Total - (documents.TotalToPaid ?? 0)) });
                            }

                            if (documents.SupplierId != null)
                            {
                                db.AccountingAccounts.AsNoTracking().Where(w => w.ID == documents.Suppliers.AccountingAccounts.ID).UpdateFromQuery(u => new AccountingAccounts() { Value = u.Value + (documents.Total - (documents.TotalToPaid ?? 0)) });
                            }
                        }
                        // The model's TotalToPaid is reset to the full total, and it is then
                        // copied onto the entity further down.
                        documents.Paid = false;
                        documentsModel.TotalToPaid = documents.Total;
                    }

                }
            }
            // Rejects a model that is older than the stored row by more than 0.1 seconds. Example:
            // stored 12:00:00.50 against a model stamp of 12:00:00.30 gives 0.40 < 0.50, so it
            // throws.
            if (documents.UpdateDate.ToDateTime() > documentsModel.UpdateDate.AddSeconds(0.1))
            {
                throw new Exception("Oldest data");
            }

            // Only the calendar day is kept, stored as the ticks of midnight.
            documents.Date = documentsModel.Date.Date.Ticks;
            documents.Type = documentsModel.DocumentType.ToInt();
            documents.Code = documentsModel.DocumentCode;
            documents.PaymentType = documentsModel.PaymentTypeId;
            documents.Revenue = documentsModel.Revenue;
            // Money totals are rounded to two decimals, and a null TotalToPaid is stored as 0.
            documents.Total = Math.Round(documentsModel.Total, 2);
            documents.TotalToPaid = Math.Round(documentsModel.TotalToPaid ?? 0, 2);
            documents.TotalCost = Math.Round(documentsModel.TotalCost, 2);
            documents.TotalItems = documentsModel.TotalItems;
            documents.TotalDiscount = Math.Round(documentsModel.TotalDiscount, 2);
            documents.TotalNoVat = Math.Round(documentsModel.TotalNoVat, 2);
            documents.TotalRow = documentsModel.TotalRow;
            documents.PaymentCoupon = documentsModel.PaymentCoupon;
            documents.TotalDiscountHeader = documentsModel.TotalDiscountHeader;
            documents.TotalDiscountRow = documentsModel.TotalDiscountRow;
            documents.TotalPoint = documentsModel.TotalPoint;
            documents.TicketForInvoice = documentsModel.TicketForInvoice;
            documents.TotalTicketInvoice = documentsModel.TotalTicketInvoice;
            documents.NumerationID = documentsModel.NumerationID;
            documents.OtherLocationID = documentsModel.OtherLocationID;
            documents.Sended = documentsModel.Sended;
            // A missing related object or one with ID 0 is stored as a null foreign key; the same
            // applies to warehouse, destination warehouse and supplier below.
            if (documentsModel.Customer != null && documentsModel.Customer.ID != 0)
            {
                documents.CustomerId = documentsModel.Customer.ID;
            }
            else
            {
                documents.CustomerId = null;
            }
            if (documentsModel.Warehouse != null && documentsModel.Warehouse.ID != 0)
            {
                documents.WarehouseId = documentsModel.Warehouse.ID;
            }
            else
            {
                documents.WarehouseId = null;
            }
            if (documentsModel.WarehouseDestination != null && documentsModel.WarehouseDestination.ID != 0)
            {
                documents.WarehouseDestinationID = documentsModel.WarehouseDestination.ID;
            }
            else
            {
                documents.WarehouseDestinationID = null;
            }
            if (documentsModel.Supplier != null && documentsModel.Supplier.ID != 0)
            {
                documents.SupplierId = documentsModel.Supplier.ID;
            }
            else
            {
                documents.SupplierId = null;
            }
            documents.PartialInventory = documentsModel.PartialInventory;
            // Confirmation cannot be undone. confirmedMovement is set only on the change from
            // unconfirmed to confirmed, so invoice payments are generated once.
            if (!documentsModel.Confirmed && documents.Confirmed)
            {
                throw new Exception("Confirmed Mistake");
            }
            if (documentsModel.Confirmed && !documents.Confirmed)
            {
                confirmedMovement = true;
            }
            documents.Confirmed = documentsModel.Confirmed;
            documents.Info = documentsModel.Info;
            documents.TableId = documentsModel.TableId;
            documents.TableCode = documentsModel.TableCode;
            documents.Covers = documentsModel.Covers;
            // An empty or blank ClientGuid leaves the stored value untouched.
            if (!string.IsNullOrWhiteSpace(documentsModel.ClientGuid))
            {
                documents.ClientGuid = documentsModel.ClientGuid;
            }
            // Closed is copied only for table documents; other types keep their stored value.
            if (documentsModel.DocumentType == DocumentType.Table)
            {
                documents.Closed = documentsModel.Closed;
            }
            // Associated is set only while it is still empty and is never overwritten later.
            if (documents.Associated == null)
            {
                documents.Associated = documentsModel.Associated;
            }
            documents.UpdateDate = DateTime.Now.Ticks;
            documents.UpdateBy = documentsModel.UpdateBy;
            // A positive ID means the row came from the database, so it is updated; otherwise it
            // is inserted.
            if (documents.ID > 0)
            {
                db.SingleUpdate(documents);
            }
            else
            {
                db.SingleInsert(documents);
                // The rates made below read the document's ID from the model.
                documentsModel.ID = documents.ID;
            }

            if (withLine)
            {
                // Children are saved after the header so they can refer to documents.ID, which is
                // set by the insert for new documents.
                addOrUpdateDocumentLines(db, documents, documentsModel.DocLinesModel);
                addOrUpdateMeatControls(db, documents, documentsModel.MeatControls);
            }

            // Payments for an invoice are generated only on the save that confirms it, based on
            // the model, whose ID is now set.
            if (isCustSuppInvoice && confirmedMovement)
            {
                if (documents.CustomerId != null)
                {
                    GenerateDocCustInvoicePayment(db, documentsModel);
                }

                if (documents.SupplierId != null)
                {
                    GenerateDocSuppInvoicePayment(db, documentsModel);
                }
            }



            // Reloads the document, so the caller gets stored values rather than the model that
            // was passed in.
            return getDocument(db, documents.ID, true);
        }

        /// <summary>
        /// Recomputes cost totals for a warehouse adjustment and writes them into the model's
        /// header; if anything throws, the error is logged and the model is returned as it stands,
        /// possibly with only some lines updated.
        /// </summary>
        private DocumentsModel updateCostWarehousAdjustment(DatabaseEntities db, DocumentsModel documentsModel)
        {
            try
            {
                int rowCount = 0;
                int itemCount = 0;
                double totalCost = 0;
                foreach (var line in documentsModel.DocLinesModel)
                {
                    // Only lines with an item that are not InventoryItem lines count toward rows,
                    // items and cost.
                    if (line.ItemId != null && line.ItemId != 0 && line.DocLineType != DocumentLineType.InventoryItem)
                    {
                        // A line with zero unit cost takes the item's average cost at the
                        // document's warehouse. Example: AvgCost 2.5 and Quantity 4 give TotalCost
                        // 10, and both line totals also become 10.
                        if (line.UnitCost == 0)
                        {
                            var costActual = db.ItemsCost.Where(w => w.ItemId == (long)line.ItemId && w.WarehouseId == documentsModel.Warehouse.ID).Select(s => s.AvgCost).FirstOrDefault();
                            line.UnitPrice = costActual;
                            line.TotalCost = Math.Round(line.UnitPrice * line.Quantity, 2);
                            line.TotalLineNoVat = line.TotalCost;
                            line.TotalLineVat = line.TotalCost;
                        }
                        totalCost += line.TotalCost;
                        rowCount++;
                        // A weight-based unit counts as one item per line, and other units count
                        // their quantity. Example: a 3-piece line plus a 1.75 kg line gives 4.
                        itemCount += line.UM.GetValueOrDefault().GetUMsAttribute().IsWeight ? 1 : line.Quantity.ToInt();
                    }
                }
                // The total, the total without VAT and the cost total all take the same summed
                // cost.
                documentsModel.TotalCost = totalCost;
                documentsModel.TotalNoVat = totalCost;
                documentsModel.Total = totalCost;
                documentsModel.TotalItems = itemCount;
                documentsModel.TotalRow = rowCount;
                return documentsModel;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return documentsModel;
            }
        }

    }
}
