/*
 * Handles the item side of DbManager: it turns buffered import rows into documents, price changes
 * or customers, purges old buffer rows, and looks items up by id, code, barcode or scale PLU, with
 * lot/expiry and supplier-reference helpers. ProcessImport reads pending ImportsBuffer rows
 * without tracking and runs each one in its own executeTransaction call. It marks each row
 * Imported or OnError, adds a SyncroUpdate for every slave when this server is a Master, and
 * raises one summary event at the end. Most other methods open a short-lived DatabaseEntities in a
 * using block and pass it to shared helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using Common.Enum;
using Common.Helper;
using Common.Model;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using Z.EntityFramework.Plus;

namespace DbManager
{
    public partial class DbManager :
        IDbRestaurantDevices,IDbInterface,IDbAccountingAccounts,IDbAccountingLeadgerEntry ,IDbCashCategories,IDbCap,IDbEvents,IDbCoupons,IDbGroups,IDbItemVariant,IDbMobile, IDbPointFidelityLeadgerEntry ,IDbPaymentLeadgerEntry ,IDbItemValueLeadgerEntry ,IDbItemLeadgerEntry , IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig,IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution , IDbTicketsType , IDbVat , IDbLettureIa , IDbAvvisi, IDbViews , IDbNation , IDbWarehouse , IDbOnStartup , IDbPriceGroups
    {
        #region IDbItems Members

        /// <summary>
        /// Returns false only when an exception escapes outside the per-row handler, such as while
        /// reading the config or the buffer; rows that fail are logged and counted, but the method
        /// still returns true.
        /// </summary>
        bool IDbItems.ProcessImport(ImportType importType)
        {
            // Declared outside the try so that the finally block can dispose it on every exit
            // path; it stays null if the constructor throws.
            DatabaseEntities db = null;
            try
            {
                db = new DatabaseEntities();
                // The config decides two things below: whether documents take the batch shortcut,
                // and whether slave sync rows are written.
                var serverConfig = getServerConfig(db);
                int errorCounter = 0, correctCounter = 0;

                ImportsBuffer[] import;
                // With document auto-generation on, rows in Create, Standby or OnError with
                // OnErrorCount under 2 go as one batch to processImportDocuments, and the method
                // returns at once. In that path no counters, no per-row state change, no slave
                // sync and no summary event are produced here.
                if (importType == ImportType.Document && serverConfig.AutoGenerationImportDocument)
                {
                    import =
                        db.ImportsBuffer.Where(i => i.ImportType == (int)importType && i.OnErrorCount < 2
                        && (i.ImportState == (int)TypeImportState.Create ||
                            i.ImportState == (int)TypeImportState.Standby ||
                            i.ImportState == (int)TypeImportState.OnError)).AsNoTracking().ToArray();

                    processImportDocuments(db, import);
                    return true;
                }
                import =
                        db.ImportsBuffer.Where(i => i.ImportType == (int)importType
                        &&
                            (i.ImportState == (int)TypeImportState.Create ||
                            (i.ImportState == (int)TypeImportState.OnError && i.OnErrorCount < 3)
                            )).AsNoTracking().ToArray();

                // Defaults to an empty array, so non-master servers build no SyncroUpdate rows.
                // The loop below works on rows in Create state, or in OnError while OnErrorCount
                // is under 3; Standby rows are not picked here.
                var serverSlave = new ServerSlave[0];

                if (serverConfig.ServerType == ServerType.Master)
                {
                    serverSlave = db.ServerSlave.ToArray();
                }

                // The rows were loaded with AsNoTracking, so every state change must go through
                // update(db, importsBuffer) before save to be persisted.
                foreach (var importsBuffer in import)
                {
                    // Each buffer row is handled in its own executeTransaction call; the catch
                    // rolls back only this row's transaction before it records the failure.
                    executeTransaction(db, delegate (DbContextTransaction transaction)
                    {
                        // Taken once so that TimeStampImport and DateImport receive the same tick
                        // value.
                        var date = System.DateTime.Now;

                        try
                        {
                            var message = new List<string>();

                            // Null content sends the row to the catch, which counts it as an error
                            // and raises its OnErrorCount.
                            if (importsBuffer.JsonContent == null)
                            {
                                throw new Exception("Not readable import: " + importsBuffer.ID);
                            }

                            switch (importType)
                            {
                                //Gestione documenti
                                case ImportType.Document:
                                    // Both the Documents and the Ticket lists go through
                                    // addOrUpdateDocuments with true as the third argument; a null
                                    // list makes its foreach throw, and the row fails.
                                    var importDocumentModel = importsBuffer.JsonContent.ToObject<Common.Model.Imports.ImportDocumentModel>();
                                    foreach (var documentModel in importDocumentModel.Documents)
                                    {
                                        addOrUpdateDocuments(db, documentModel, true);
                                    }

                                    foreach (var ticketModel in importDocumentModel.Ticket)
                                    {
                                        addOrUpdateDocuments(db, ticketModel, true);
                                    }
                                    break;
                                //Gestione Listini
                                case ImportType.PriceList:
                                    // Each price change is applied on its own first, then
                                    // processSingleCalculate gets the whole array once.
                                    var priceChangeImported = importsBuffer.JsonContent.ToObject<PriceChangeModel[]>();
                                    foreach (var priceChange in priceChangeImported)
                                    {
                                        processSinglePriceChange(db, priceChange);
                                    }

                                    processSingleCalculate(db, priceChangeImported);
                                    break;
                                //Gestione Fornitori
                                case ImportType.Supplier:
                                    // Supplier rows parse nothing here, but they still reach the
                                    // success block below, so they are marked Imported and counted
                                    // as correct.
                                    break;
                                case ImportType.Customers:
                                    var custModel = importsBuffer.JsonContent.ToObject<CustomerModel>();

                                    // OperationCode is compared with DocumentStatus.ToDelete to
                                    // choose between deleting the customer and adding or updating
                                    // it.
                                    if (custModel.OperationCode == (int)DocumentStatus.ToDelete)
                                    {
                                        deleteCustomer(db, custModel);
                                    }
                                    else
                                    {
                                        addOrUpdateCustomer(db, custModel);
                                    }

                                    break;
                                // DeleteOldImport rows skip the success block, so their state is
                                // left as loaded and they are not counted.
                                case ImportType.DeleteOldImport:

                                    break;
                            }
                            // Checks the row's stored ImportType; the query already limited rows
                            // to the requested importType.
                            if (importsBuffer.ImportType != (int)ImportType.DeleteOldImport)
                            {
                                correctCounter++;
                                importsBuffer.ImportState = (int)TypeImportState.Imported;
                                importsBuffer.TimeStampImport = date.Ticks;
                                importsBuffer.DateImport = date.Ticks;

                                // One SyncroUpdate per slave, addressed by its IP and
                                // ProgressiveId, with the buffer row ID as Operation; two slaves
                                // give two rows, and a non-master server gives none.
                                var syncroUpdate = serverSlave.Select(s => new SyncroUpdate
                                {
                                    SynchroDateTime = DateTime.Now.Ticks,
                                    OperationType = (int)TypeOperation.UpdateBufferState,
                                    Operation = importsBuffer.ID.ToString(),
                                    IpDestination = s.IP,
                                    ProgressiveId = s.ProgressiveId,
                                }).ToArray();

                                bulkSync(db, syncroUpdate);
                                update(db, importsBuffer);
                                save(db);
                            }
                        }
                        catch (Exception e)
                        {
                            // After the rollback, LastError, the raised OnErrorCount and the
                            // OnError state are written and saved on the same context. The next
                            // run picks the row again only while OnErrorCount stays under 3 (under
                            // 2 on the document shortcut).
                            errorCounter++;
                            transaction.Rollback();

                            Logger.Error(e, 013_010_001, "Errore in Process" + importType);

                            importsBuffer.LastError = e.Message;
                            importsBuffer.OnErrorCount = importsBuffer.OnErrorCount + 1;
                            importsBuffer.ImportState = (int)TypeImportState.OnError;
                            update(db, importsBuffer);
                            save(db);
                        }


                    });
                }
                // The event is raised only if at least one row succeeded or failed. Example: 5
                // successes and 1 failure give params [importType, "5", "1"] and BodyKey
                // ProcessBufferBody; with no failures BodyKey is ProcessBufferHeader. Both
                // branches of BodyParams build the same array.
                if (correctCounter > 0 || errorCounter > 0)
                {
                    var evt = new EventModel()
                    {
                        HeaderKey = "ProcessBufferHeader",
                        HeaderParams = new[] { importType.ToString(), correctCounter.ToString(), errorCounter.ToString() },
                        BodyKey = errorCounter > 0 ? "ProcessBufferBody" : "ProcessBufferHeader",
                        BodyParams = errorCounter > 0 ? new[] { importType.ToString(), correctCounter.ToString(), errorCounter.ToString() } : new[] { importType.ToString(), correctCounter.ToString(), errorCounter.ToString() },
                        Priority = Priority.Medium,
                        Checked = false,
                        Timestamp = DateTime.Now
                    };
                    // Called once after the loop, not per row.
                    AddOrUpdateEvent(evt);
                }



                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e, 1000);
                return false;
            }
            finally
            {
                // Also runs on the early return of the document shortcut, so the context is
                // disposed there too.
                db?.Dispose();
            }
        }

        /// <summary>
        /// Delegates to getItemPrice inside the using, so the context is disposed once the result
        /// is returned.
        /// </summary>
        Common.Model.ItemModel IDbItems.GetItemPrice(long id, long priceGroupId)
        {
            using (var db = new DatabaseEntities(true))
                return getItemPrice(db, id, priceGroupId);
        }

        Common.Model.ItemModel IDbItems.GetItemPrice(string searchCodeAndBarcode, long priceGroupId)
        {
            using (var db = new DatabaseEntities(true))
                return getItemPrice(db, searchCodeAndBarcode, priceGroupId);

        }

        /// <summary>
        /// Builds an IncludeOptimized query; the filter flags add pricing, cost or stock (with both
        /// ItemVariant links) before it matches the search text exactly against ItemCode or any
        /// barcode.
        /// </summary>
        Common.Model.ItemModel IDbItems.GetItemCodeOrBarcode(string searchCodeAndBarcode, Common.Model.Filter.ItemsFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                var list = db.Items
                    .IncludeOptimized(i => i.Barcodes);

                if (filter.WithPricingInfo)
                {
                    list = list.IncludeOptimized(i => i.PriceTable);
                }

                if (filter.WithItemCost)
                {
                    list = list.IncludeOptimized(i => i.ItemsCost);
                }

                if (filter.WithItemStock)
                {
                    list = list.IncludeOptimized(i => i.ItemStocks)
                               .IncludeOptimized(i => i.ItemValueStocks)
                               .IncludeOptimized(i => i.ItemStocks.Select(s => s.ItemVariant))
                               .IncludeOptimized(i => i.ItemStocks.Select(s => s.ItemVariant1));
                }

                // There is no ordering, so if the text is one item's code and another item's
                // barcode, FirstOrDefault takes whichever row the database returns first.
                list = list.Where(w => w.ItemCode == searchCodeAndBarcode ||
                                          w.Barcodes.Any(a => a.Barcode == searchCodeAndBarcode));

                // With no match, item is null and getItem receives null.
                var item = list.FirstOrDefault();

                return getItem(db, item, filter);
            }
        }

        /// <summary>
        /// Same include rules as GetItemCodeOrBarcode, but it matches barcodes only and ignores
        /// ItemCode.
        /// </summary>
        Common.Model.ItemModel IDbItems.GetItemBarcode(string searchBarcode, Common.Model.Filter.ItemsFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                var list = db.Items
                    .IncludeOptimized(i => i.Barcodes);

                if (filter.WithPricingInfo)
                {
                    list = list.IncludeOptimized(i => i.PriceTable);
                }

                if (filter.WithItemCost)
                {
                    list = list.IncludeOptimized(i => i.ItemsCost);
                }

                if (filter.WithItemStock)
                {
                    list = list.IncludeOptimized(i => i.ItemStocks)
                               .IncludeOptimized(i => i.ItemValueStocks)
                               .IncludeOptimized(i => i.ItemStocks.Select(s => s.ItemVariant))
                               .IncludeOptimized(i => i.ItemStocks.Select(s => s.ItemVariant1));
                }

                list = list.Where(w => w.Barcodes.Any(a => a.Barcode == searchBarcode));

                var item = list.FirstOrDefault();

                return getItem(db, item, filter);
            }

        }

        /// <summary>
        /// Deletes buffer rows by age, through one set-based DeleteFromQuery that loads no
        /// entities; any exception is logged and gives false.
        /// </summary>
        bool IDbItems.DeleteOldImport()
        {
            try
            {
                using (var db = new DatabaseEntities(true))
                {
                    var nowTime = DateTime.Now.Ticks;
                    // Cutoffs in ticks: Imported rows 2 hours, Standby rows 2 days, any other
                    // state (Create included) 12 hours, and Item or mobile import types 7 days
                    // whatever their state. Example: an Imported document row with DateImport 3
                    // hours ago is deleted, while an Item row of the same age is kept until 7
                    // days.
                    long cutoffImported = nowTime - new TimeSpan(2, 0, 0).Ticks;
                    long cutoffStandBy = nowTime - new TimeSpan(2, 0, 0, 0).Ticks;
                    long cutoffError = nowTime - new TimeSpan(12, 0, 0).Ticks;
                    long cutoffMobile = nowTime - new TimeSpan(7, 0, 0, 0).Ticks;

                    // The type test comes first, so Item and mobile rows never use the state-based
                    // cutoffs; DateImport is compared as DateTime ticks, as ProcessImport stores
                    // it.
                    db.ImportsBuffer.Where(w => (w.ImportType == (int)ImportType.Item ||
                                                 w.ImportType == (int)ImportType.Mobile ||
                                                 w.ImportType == (int)ImportType.MobileCompleteUpload ||
                                                 w.ImportType == (int)ImportType.DeleteMobile) ?
                                               w.DateImport < cutoffMobile :
                                               (w.ImportState == (int)TypeImportState.Imported) ? w.DateImport < cutoffImported :
                                               (w.ImportState == (int)TypeImportState.Standby ? w.DateImport < cutoffStandBy :
                                                                              w.DateImport < cutoffError))
                        .DeleteFromQuery();

                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, 1000);
                return false;
            }
        }

        /// <summary>
        /// Thin wrapper; the count comes from getItemLotsAndExpCount with the same filter.
        /// </summary>
        int IDbItems.GetItemsLotsAndExpCount(Common.Model.Filter.ItemLotsAndExpirationsFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return getItemLotsAndExpCount(db, filter);
            }
        }

        /// <summary>
        /// Thin wrapper; the filter is passed unchanged to getItemLotsAndExp.
        /// </summary>
        Common.Model.ItemLotsAndExpirationModel[] IDbItems.GetItemsLotsAndExp(Common.Model.Filter.ItemLotsAndExpirationsFilter filter)
        {

            using (var db = new DatabaseEntities(true))
            {
                return getItemLotsAndExp(db, filter);
            }

        }

        /// <summary>
        /// Runs updateLotAndExp inside a ReadCommitted transaction and returns its boolean result.
        /// </summary>
        bool IDbItems.UpdateLotAndExp(Common.Model.ItemLotsAndExpirationModel[] listToUpd)
        {
            using (var db = new DatabaseEntities(true))
            {
                return executeTransaction(db, delegate (DbContextTransaction transaction)
                {
                    return updateLotAndExp(db, listToUpd);

                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Maps the model to a new SuppliersReference with TotalQuantity set to 0 and both dates
        /// stored as ticks.
        /// </summary>
        Common.Model.SupplierReferenceModel IDbItems.AddItemReference(Common.Model.SupplierReferenceModel suppReferenceModel)
        {
            using (var db = new DatabaseEntities())
            {
                return executeTransaction(db, delegate (DbContextTransaction transaction)
                {
                    var newRef = new SuppliersReference
                    {
                        AvgPrice = suppReferenceModel.AvgPrice,
                        CreatedBy = suppReferenceModel.CreatedBy,
                        CreatedDate = suppReferenceModel.CreationDate.Ticks,
                        InPromo = suppReferenceModel.InPromo,
                        Item = suppReferenceModel.ItemID,
                        LastPrice = suppReferenceModel.LastPrice,
                        ListPrice = suppReferenceModel.ListPrice,
                        PricePromo = suppReferenceModel.PricePromo,
                        Reference = suppReferenceModel.Reference,
                        Supplier = suppReferenceModel.SupplierId,
                        TotalQuantity = 0,
                        UpdateBy = suppReferenceModel.UpdateBy,
                        UpdateDate = suppReferenceModel.UpdateDate.Ticks
                    };
                    // SingleInsert writes the row at once, so the generated ID can be copied back
                    // into the same model object, which is then returned.
                    db.SuppliersReference.SingleInsert(newRef);
                    suppReferenceModel.ID = newRef.ID;

                    return suppReferenceModel;
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Supports two modes. A single PLU is looked up by balance and PLU in PLUTable; a bag is
        /// expanded with getBag, and each of its entries is looked up the same way. Returns an
        /// empty array if neither flag is set or nothing matches.
        /// </summary>
        Common.Model.ItemModel[] IDbItems.GetItemPlu(StandardHelper.Helper.ParseCodePluModel parseCodePluModel, long priceGroup)
        {
            if (parseCodePluModel.IsPlu)
            {
                using (var db = new DatabaseEntities())
                {
                    var itemID = db.PLUTable.AsNoTracking().Where(w => w.BalanceID == parseCodePluModel.Balance.ID && w.PLU == parseCodePluModel.Plu)
                                                  .Select(s => s.ItemID).FirstOrDefault();
                    // FirstOrDefault on a long gives 0 when no PLUTable row matches, so a value
                    // above 0 means an item was found.
                    if (itemID > 0)
                    {
                        var item = getItemPrice(db, itemID, priceGroup);
                        // The parsed price is in hundredths: 1234 becomes 12.34; a missing price
                        // gives 0.
                        item.tempPriceForBag = Math.Round((parseCodePluModel?.Price ?? 0) / 100.0, 2);

                        return new[] { item };
                    }
                }
            }
            else if (parseCodePluModel.IsBag)
            {
                // Both nullable values must be set, since their .Value is read below.
                if (parseCodePluModel.BalanceGroup != null && parseCodePluModel.Bag != null)
                {
                    var items = new List<Common.Model.ItemModel>();

                    var bag = getBag(parseCodePluModel.BalanceGroup.Value, parseCodePluModel.Bag.Value);
                    using (var db = new DatabaseEntities())
                    {
                        foreach (var plu in bag)
                        {
                            // Entries with no PLUTable match are skipped, so the result can hold
                            // fewer items than the bag.
                            var itemID = db.PLUTable.AsNoTracking().Where(w => w.BalanceID == plu.BalanceID && w.PLU == plu.Plu)
                                                          .Select(s => s.ItemID).FirstOrDefault();
                            if (itemID > 0)
                            {
                                var item = getItemPrice(db, itemID, priceGroup);
                                // The bag entry's Price is copied as-is, without the division by
                                // 100 used in the single PLU path.
                                item.tempPriceForBag = plu.Price;
                                items.Add(item);
                            }
                        }
                    }
                    return items.ToArray();
                }
            }

            return new Common.Model.ItemModel[] { };
        }

        #endregion
    }
}
