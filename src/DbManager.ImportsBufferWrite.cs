/*
 * Writes import records into the ImportsBuffer table and runs filtered reads, counts and deletes
 * over it, plus an insert-or-update for Events. addOrUpdateImports sends each model to a per-type
 * addOrUpdateImport* method. Each of those looks up a tracked ImportsBuffer row, or creates one
 * through populateImportsBuffer, and copies fields onto it. Nothing is written until
 * addOrUpdateImports calls BulkSaveChanges once for the whole batch. The deletes use
 * DeleteFromQuery, which runs at once in the database and does not wait for SaveChanges.
 * getImportModels and getImportModelsCount share the predicate built by getImportBufferFilter, so
 * a count and the matching page are built from the same filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using DbManager.DbOperatons;
using Z.EntityFramework.Plus;
using Common.Model;
using Common.Model.Imports;
using Common.Enum;
using Common.Helper;
using Common.Model.Filter;
using Common.Helper.Extention;
using System.Security.Cryptography;
using StandardHelper;
using System.Net.NetworkInformation;

namespace DbManager
{
    public partial class DbManager
    {

        #region EVENT MANAGEMENT
        /// <summary>
        /// Upserts one event. An existing row is read with AsNoTracking, so the context never
        /// tracks it, and SingleMerge then writes the entity straight to the database on its own,
        /// outside any later SaveChanges. The returned model is rebuilt by getEvent from the merged
        /// entity rather than echoing the input.
        /// </summary>
        private EventModel addOrUpdateEvent(DatabaseEntities db, EventModel eventModel)
        {
            // ID 0 marks a new event; any other ID is loaded so that the merge updates that row.
            Events e = eventModel.ID == 0
               ? new Events()
               : db.Events.AsNoTracking().Where(u => u.ID == eventModel.ID).FirstOrDefault();

            e.HeaderKey = eventModel.HeaderKey;
            // Header and body parameter collections are each stored in one text column via
            // ToStringable with '|' as the separator.
            e.HeaderParams = eventModel.HeaderParams.ToStringable('|');
            e.BodyKey = eventModel.BodyKey;
            e.BodyParams = eventModel.BodyParams.ToStringable('|');
            e.Checked = eventModel.Checked;
            e.Priority = eventModel.Priority.ToInt();
            // Stored as DateTime ticks (a long), so reads must convert back from ticks.
            e.Timestamp = eventModel.Timestamp.Ticks;


            db.Events.SingleMerge(e);


            return getEvent(db, e);
        }
        #endregion

        #region IMPORTS

        /// <summary>
        /// Returns true only if every model was dispatched and the single BulkSaveChanges at the
        /// end succeeded. An exception from any model stops the loop before the save, is logged,
        /// and yields false, so this call writes nothing.
        /// </summary>
        private bool addOrUpdateImports(DatabaseEntities db, ImportModel[] importModels)
        {
            try
            {
                foreach (ImportModel importModel in importModels)
                {
                    // Items and Categories share one handler and App reuses the document model
                    // type. Each case casts with as, so a model's runtime class must match its
                    // ImportType.
                    switch (importModel.ImportType)
                    {
                        case ImportType.Items:
                        case ImportType.Categories:
                            addOrUpdateImportItem(db, importModel as ImportItemModel);
                            break;
                        case ImportType.Barcode:
                            addOrUpdateImportBarcode(db, importModel as ImportBarcodeModel);
                            break;
                        case ImportType.Rifatt:
                            addOrUpdateImportRifatt(db, importModel as ImportRifattModel);
                            break;
                        case ImportType.Document:
                            addOrUpdateImportDocument(db, importModel as ImportDocumentModel);
                            break;
                        case ImportType.Promo:
                            addOrUpdateImportPromo(db, importModel as ImportPromoModel);
                            break;
                        case ImportType.App:
                            addOrUpdateImportApp(db, importModel as ImportDocumentModel);
                            break;
                        default:
                            // Unknown types are only logged; the loop continues and the rest of
                            // the batch is still saved.
                            Common.Helper.Logger.Error("Import Type not managed.");
                            break;
                    }
                }
                // Saves all rows added or modified by the handlers above in one bulk operation.
                // This works because the handlers load rows without AsNoTracking, so their
                // property changes are tracked.
                db.BulkSaveChanges();
                return true;
            }
            catch (Exception ex)
            {
                Common.Helper.Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes buffer rows by ID in chunks of 500, which keeps each IN list bounded. Example
        /// with 1,200 IDs: chunks cover 0–499 and 500–999; then skip is 1000 and 1000 + 500 exceeds
        /// 1200, so take shrinks to 200 for the last chunk, skip becomes 1200 and the loop ends. An
        /// empty array skips the loop and returns true.
        /// </summary>
        private bool deleteImportsBuffer(DatabaseEntities db, long[] idsToDel)
        {
            try
            {
                int take = 500;
                int skip = 0;
                while (idsToDel.Length > skip)
                {
                    // Shrinks the final chunk to the remaining count, so the last batch is not
                    // padded past the end of the array.
                    if (idsToDel.Length < skip + take)
                        take = idsToDel.Length - skip;
                    
                    if (take == 0)
                        return true;

                    long[] pool = idsToDel.Skip(skip).Take(take).ToArray();
                    // DeleteFromQuery issues the delete directly in the database without loading
                    // entities, so each chunk is committed as it runs. A failure midway leaves the
                    // earlier chunks already deleted.
                    db.ImportsBuffer.Where(w => pool.Contains(w.ID)).DeleteFromQuery();

                    skip += take;
                }

                return true;
            }
            catch (Exception ex)
            {
                Common.Helper.Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes every row matching the same predicate that the count and page reads use, in one
        /// database statement. An exception is logged and reported as false.
        /// </summary>
        private bool deleteImportsBufferFromFilter(DatabaseEntities db, ImportModelFilter filter)
        {
            try
            {
                var Qry = this.getImportBufferFilter(db, filter);
                db.ImportsBuffer.Where(Qry).DeleteFromQuery();

                return true;
            }
            catch (Exception ex)
            {
                Common.Helper.Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Fills only the fields common to every import type. Callers use it only when no row
        /// exists, so ErrorCount, DateImport and ErrorMessage are set on insert and never changed
        /// by the update paths here. A null error message is stored as an empty string.
        /// </summary>
        private ImportsBuffer populateImportsBuffer(DatabaseEntities db, ImportModel importModel)
        {
            return new ImportsBuffer()
            {
                ImportType = importModel.ImportType.ToInt(),
                ImportState = importModel.ImportState.ToInt(),
                OnErrorCount = importModel.ErrorCount,
                ErrorMessage = importModel.ErrorMessage ?? "",
                DateImport = importModel.DateImport.Ticks,
            };
        }

        /// <summary>
        /// Barcode rows are matched by ID only. The supplier, reference, multiplier and barcode
        /// fields are overwritten on both insert and update.
        /// </summary>
        private void addOrUpdateImportBarcode(DatabaseEntities db, ImportBarcodeModel importBarcodeModel)
        {
            ImportsBuffer importsBuffer = db.ImportsBuffer.FirstOrDefault(i => i.ID == importBarcodeModel.ID);

            if (importsBuffer == null)
            {
                importsBuffer = populateImportsBuffer(db, importBarcodeModel);
                db.ImportsBuffer.Add(importsBuffer);
            }

            importsBuffer.ImportState = importBarcodeModel.ImportState.ToInt();

            // Proprietà di ImportItemModel
            importsBuffer.SupplierId = importBarcodeModel.SupplierId;
            importsBuffer.Reference = importBarcodeModel.Reference;
            importsBuffer.Multiplier = importBarcodeModel.Multiplier;

            // Proprietà di ImportBarcodeModel
            importsBuffer.Barcode = importBarcodeModel.Barcode;
            importsBuffer.BarcodeType = importBarcodeModel.BarcodeType.ToInt();
            importsBuffer.UM = importBarcodeModel.UM.ToInt();
        }

        /// <summary>
        /// Promo fields are written only when the row is new; for an existing row, only ImportState
        /// and Price change, so other promo edits in the model are ignored on update.
        /// </summary>
        private void addOrUpdateImportPromo(DatabaseEntities db, ImportPromoModel importPromoModel)
        {
            ImportsBuffer importsBuffer = db.ImportsBuffer.FirstOrDefault(i => i.ID == importPromoModel.ID);

            if (importsBuffer == null)
            {
                importsBuffer = populateImportsBuffer(db, importPromoModel);
                db.ImportsBuffer.Add(importsBuffer);
                // Proprietà di ImportPromoModel
                importsBuffer.SupplierId = importPromoModel.SupplierId;
                importsBuffer.Reference = importPromoModel.Reference;
                importsBuffer.Description = importPromoModel.Description;
                importsBuffer.FromDate = importPromoModel.FromDate.Ticks;
                importsBuffer.ToDate = importPromoModel.ToDate.Ticks;
                importsBuffer.PromoCode = importPromoModel.PromoCode;
                importsBuffer.PromoType = importPromoModel.PromoType.ToInt();
                importsBuffer.PricePromo = importPromoModel.PricePromo;
                importsBuffer.Price = importPromoModel.Price;
                importsBuffer.PromoCategory = importPromoModel.PromoCategory.ToIntOrNull();
                importsBuffer.Take = importPromoModel.Take;
                importsBuffer.Buy = importPromoModel.Buy;
                importsBuffer.TriggerQuantity = importPromoModel.TriggerQuantity;
                importsBuffer.TriggerItem = importPromoModel.TriggerItem;
                importsBuffer.TriggerItemDescr = importPromoModel.TriggerItemDescr;
                importsBuffer.OnlyFidelity = importPromoModel.OnlyFidelity;
            }

            importsBuffer.ImportState = importPromoModel.ImportState.ToInt();
            // Price is set again here so it also refreshes on existing rows; for new rows it
            // repeats the value set above.
            importsBuffer.Price = importPromoModel.Price;

        }

        /// <summary>
        /// Item and category imports overwrite every listed field on both insert and update;
        /// nullable enums go through ToIntOrNull, so an unset enum is stored as null rather than a
        /// default integer.
        /// </summary>
        private void addOrUpdateImportItem(DatabaseEntities db, ImportItemModel importItemModel)
        {
            ImportsBuffer importsBuffer = db.ImportsBuffer.FirstOrDefault(i => i.ID == importItemModel.ID);
            if (importsBuffer == null)
            {
                importsBuffer = populateImportsBuffer(db, importItemModel);
                db.ImportsBuffer.Add(importsBuffer);
            }

            importsBuffer.ImportState = importItemModel.ImportState.ToInt();

            importsBuffer.Description = importItemModel.Description;
            importsBuffer.DescriptionShort = importItemModel.DescriptionShort;
            importsBuffer.SupplierId = importItemModel.SupplierId;
            importsBuffer.Reference = importItemModel.Reference;
            importsBuffer.UM = importItemModel.UM.ToInt();
            importsBuffer.Price = importItemModel.Price;
            importsBuffer.PxC = importItemModel.PxC;
            importsBuffer.CxS = importItemModel.CxS;
            importsBuffer.SxP = importItemModel.SxP;
            importsBuffer.VatValue = importItemModel.VatValue;
            importsBuffer.Brand = importItemModel.Brand;
            importsBuffer.ListCost = importItemModel.ListCost;
            importsBuffer.Category = importItemModel.Category;
            importsBuffer.MainCategory = importItemModel.MainCategory;
            importsBuffer.Department = importItemModel.Department;
            importsBuffer.Ingredients1 = importItemModel.Ingredients1;
            importsBuffer.Ingredients2 = importItemModel.Ingredients2;
            importsBuffer.Ingredients3 = importItemModel.Ingredients3;
            // CategoryItem, OriginItem and CaliberItem are cut by Left(20) to at most 20
            // characters before storage.
            importsBuffer.CategoryItem = importItemModel.CategoryItem.Left(20);
            importsBuffer.OriginItem = importItemModel.OriginItem.Left(20);
            importsBuffer.CaliberItem = importItemModel.CaliberItem.Left(20);
            importsBuffer.Weight = importItemModel.Weight;
            importsBuffer.Volume = importItemModel.Volume;
            importsBuffer.Height = importItemModel.Height;
            importsBuffer.Thickness = importItemModel.Thickness;
            importsBuffer.Length = importItemModel.Length;
            importsBuffer.ItemState = importItemModel.ItemState.ToIntOrNull();
            importsBuffer.Balance = importItemModel.Balance;
            importsBuffer.PLU = importItemModel.Plu;
            importsBuffer.PLUType = importItemModel.PluType.ToIntOrNull();
            importsBuffer.VariablePricePLU = importItemModel.VariablePricePlu;
            importsBuffer.ItemSellType = importItemModel.ItemSellType.ToIntOrNull();
            importsBuffer.ItemType = importItemModel.ItemType.ToIntOrNull();
            importsBuffer.CashCategory = importItemModel.CashCategory;
            importsBuffer.CashCategoryOrder = importItemModel.CashCategoryOrder;
        }

        /// <summary>
        /// Supplier, VAT, brand, costs, categories and the three Rifatt* fields are fixed when the
        /// row is created. Reference, descriptions, UM, price and the PxC/CxS/SxP values are
        /// refreshed on every call.
        /// </summary>
        private void addOrUpdateImportRifatt(DatabaseEntities db, ImportRifattModel importRifattModel)
        {
            ImportsBuffer importsBuffer = db.ImportsBuffer.FirstOrDefault(i => i.ID == importRifattModel.ID);

            if (importsBuffer == null)
            {
                importsBuffer = populateImportsBuffer(db, importRifattModel);
                db.ImportsBuffer.Add(importsBuffer);

                importsBuffer.SupplierId = importRifattModel.SupplierId;
                importsBuffer.VatValue = importRifattModel.VatValue;
                importsBuffer.Brand = importRifattModel.Brand;
                importsBuffer.ListCost = importRifattModel.ListCost;
                importsBuffer.Category = importRifattModel.Category;
                importsBuffer.MainCategory = importRifattModel.MainCategory;
                importsBuffer.RifattSuppCode = importRifattModel.RifattSuppCode;
                importsBuffer.RifattReference = importRifattModel.RifattReference;
                importsBuffer.RifattSuppName = importRifattModel.RifattSuppName;
            }

            importsBuffer.ImportState = importRifattModel.ImportState.ToInt();

            importsBuffer.Reference = importRifattModel.Reference;
            importsBuffer.Description = importRifattModel.Description;
            importsBuffer.DescriptionShort = importRifattModel.DescriptionShort;
            importsBuffer.UM = importRifattModel.UM.ToInt();
            importsBuffer.Price = importRifattModel.Price;
            importsBuffer.PxC = importRifattModel.PxC;
            importsBuffer.CxS = importRifattModel.CxS;
            importsBuffer.SxP = importRifattModel.SxP;

        }

        private void addOrUpdateImportDocument(DatabaseEntities db, ImportDocumentModel importDocumentModel)
        {
            // Converted once so the lookup query below compares DateDocument, stored as ticks,
            // with a plain long.
            long docDateTick = importDocumentModel.DateDocument.Ticks;

            // A document row matches either by ID or by the composite key supplier + reference +
            // document number + row number + document date. Re-importing the same document line
            // with ID 0 therefore updates the existing row instead of adding a duplicate.
            ImportsBuffer importsBuffer = db.ImportsBuffer.FirstOrDefault(i => i.ID == importDocumentModel.ID
                || (i.SupplierId == importDocumentModel.SupplierId && i.Reference == importDocumentModel.Reference &&
                       i.DocumentNumber == importDocumentModel.DocumentNumber && i.RowNumber == importDocumentModel.RowNumber && i.DateDocument == docDateTick));

            if (importsBuffer == null)
            {
                importsBuffer = populateImportsBuffer(db, importDocumentModel);
                db.ImportsBuffer.Add(importsBuffer);
            }

            importsBuffer.ImportState = importDocumentModel.ImportState.ToInt();

            importsBuffer.SupplierId = importDocumentModel.SupplierId;
            importsBuffer.Reference = importDocumentModel.Reference;
            importsBuffer.Description = importDocumentModel.Description;
            importsBuffer.UM = importDocumentModel.UM.ToInt();
            importsBuffer.Price = importDocumentModel.Price;
            importsBuffer.PxC = importDocumentModel.PxC;
            importsBuffer.VatValue = importDocumentModel.VatValue;
            importsBuffer.DocumentNumber = importDocumentModel.DocumentNumber;
            importsBuffer.Quantity = importDocumentModel.Quantity;
            importsBuffer.DateDocument = importDocumentModel.DateDocument.Ticks;
            importsBuffer.RowNumber = importDocumentModel.RowNumber;
            importsBuffer.Lot = importDocumentModel.Lot;
            importsBuffer.CediCode = importDocumentModel.CediCode;
            // Expiration is nullable; when the model has none, the column is left unchanged, so an
            // existing row keeps its previous expiration.
            if (importDocumentModel?.Expiration != null)
            {
                importsBuffer.Expiration = importDocumentModel?.Expiration.Value.Ticks;
            }
        }

        /// <summary>
        /// App imports use the document model but match only by ID, and do not write SupplierId,
        /// UM, Price, PxC, VatValue or CediCode.
        /// </summary>
        private void addOrUpdateImportApp(DatabaseEntities db, ImportDocumentModel importDocumentModel)
        {
            _ = importDocumentModel.DateDocument.Ticks;

            ImportsBuffer importsBuffer = db.ImportsBuffer.FirstOrDefault(i => i.ID == importDocumentModel.ID);

            if (importsBuffer == null)
            {
                importsBuffer = populateImportsBuffer(db, importDocumentModel);
                db.ImportsBuffer.Add(importsBuffer);
            }

            importsBuffer.ImportState = importDocumentModel.ImportState.ToInt();
            importsBuffer.Reference = importDocumentModel.Reference;
            importsBuffer.Description = importDocumentModel.Description;
            importsBuffer.DocumentNumber = importDocumentModel.DocumentNumber;
            importsBuffer.Quantity = importDocumentModel.Quantity;
            importsBuffer.DateDocument = importDocumentModel.DateDocument.Ticks;
            importsBuffer.RowNumber = importDocumentModel.RowNumber;
            importsBuffer.Lot = importDocumentModel.Lot;
            if (importDocumentModel?.Expiration != null)
            {
                importsBuffer.Expiration = importDocumentModel?.Expiration.Value.Ticks;
            }
        }

        /// <summary>
        /// Counts rows matching the filter. An exception is logged and reported as 0, which a
        /// caller cannot tell apart from an empty result.
        /// </summary>
        private int getImportModelsCount(DatabaseEntities db, ImportModelFilter filter)
        {
            try
            {
                var Qry = this.getImportBufferFilter(db, filter);
                int count = db.ImportsBuffer.Count(Qry);

                return count;
            }
            catch (Exception exc)
            {
                Common.Helper.Logger.Error(exc);
                return 0;
            }
        }

        /// <summary>
        /// Returns one page of filtered rows converted to models, newest ID first.
        /// getStartAndStopVirtualization receives the count as a deferred function together with
        /// the filter and yields the start/stop window used for Skip/Take.
        /// </summary>
        private ImportModel[] getImportModels(DatabaseEntities db, ImportModelFilter filter)
        {
            try
            {
                var Qry = this.getImportBufferFilter(db, filter);
                List<ImportModel> res = new List<ImportModel>();

                (int start, int stop) = getStartAndStopVirtualization(() => db.ImportsBuffer.Count(Qry), filter);

                // Ordering by descending ID before Skip/Take keeps paging stable between calls.
                ImportsBuffer[] itemsResult = db.ImportsBuffer.AsNoTracking().Where(Qry).OrderByDescending(o => o.ID).Skip(start).Take(stop - start).ToArray();

                // Server configuration is read once and passed to every getImportBuffer
                // conversion, rather than being queried per row.
                ServerConfig serverConfig = db.ServerConfig.AsNoTracking().FirstOrDefault();
                foreach (ImportsBuffer item in itemsResult)
                {
                    res.Add(getImportBuffer(db, item, serverConfig));
                }

                // The price-change sub-filter runs in memory after paging, so a page can hold
                // fewer than stop − start rows, and getImportModelsCount does not reflect it.
                if (filter.ImportType == ImportType.Items && filter.ImportItemType != null)
                {
                    switch (filter.ImportItemType)
                    {
                        case ImportItemType.New:
                            // New means no previous price: OldPrice is null or 0.
                            res = res.Where(w => (w as ImportItemModel).OldPrice == null || (w as ImportItemModel).OldPrice == 0).ToList();
                            break;
                        case ImportItemType.PriceOff:
                            // Price drop: for example OldPrice 3.00 and Price 2.50 qualifies,
                            // since 3.00 > 2.50.
                            res = res.Where(w => (w as ImportItemModel).OldPrice != null && (w as ImportItemModel).OldPrice > (w as ImportItemModel).Price).ToList();
                            break;
                        case ImportItemType.PriceUp:
                            // Price rise requires a positive OldPrice, so items with OldPrice 0
                            // count as New, not PriceUp; for example OldPrice 2.50 and Price 3.00
                            // qualifies.
                            res = res.Where(w => (w as ImportItemModel).OldPrice != null && (w as ImportItemModel).OldPrice > 0 && (w as ImportItemModel).OldPrice < (w as ImportItemModel).Price).ToList();
                            break;
                        case ImportItemType.PriceNeutral:
                            // Unchanged price: OldPrice present and exactly equal to Price.
                            res = res.Where(w => (w as ImportItemModel).OldPrice != null && (w as ImportItemModel).OldPrice == (w as ImportItemModel).Price).ToList();
                            break;

                    }
                }

                return res.ToArray();
            }
            catch (Exception exc)
            {
                Common.Helper.Logger.Error(exc);
                // Any failure while querying or converting is logged and yields an empty array
                // instead of propagating.
                return new ImportModel[0];
            }
        }

        #endregion
    }
}
