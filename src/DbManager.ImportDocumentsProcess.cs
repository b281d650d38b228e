/*
 * Turns buffered import rows into supplier documents and summarizes the buffer for paging. One
 * method groups buffer rows by import type and document number and returns a slice of those
 * groups. The other works through each distinct document number: it checks for a matching saved
 * document, builds lines through loadDocLine and may add an additional-cost line. It then saves
 * through addOrUpdateDocuments and either deletes the buffer rows or flags them with state 3 and a
 * higher error count. Both methods log exceptions and return an empty array or false rather than
 * throwing.
 */
using System;
using System.Data.Entity;
using System.Linq;
using Common.Model.Filter;
using Common.Helper.Extention;

namespace DbManager
{
    public partial class DbManager
    {
        #region metodi private

        /// <summary>
        /// Returns one summary per (ImportType, DocumentNumber) group, newest first by latest
        /// DateImport. The count lambda lets getStartAndStopVirtualization size the page against
        /// the number of groups rather than raw rows, and Skip/Take apply the resulting start and
        /// stop bounds.
        /// </summary>
        private Common.Model.Imports.ImportDocumentModel[] getImportModelsDistinct(DbOperatons.DatabaseEntities db, ImportModelFilter filter)
        {
            try
            {
                var importBufferFilter = getImportBufferFilter(db, filter);
                (int start, int stop) = getStartAndStopVirtualization(() => db.ImportsBuffer.Where(importBufferFilter).
                    GroupBy(s => new { s.ImportType, s.DocumentNumber }).Count(), filter);
                // The anonymous projection runs in the query, and the first ToArray materializes
                // it so the model constructor and new DateTime(ticks) run in memory. Each field is
                // the per-group Max, so mixed values in a group resolve to the largest.
                // DateDocument falls back to the latest import time when no row in the group has a
                // document date.
                return db.ImportsBuffer.AsNoTracking().Where(importBufferFilter).
                    GroupBy(s => new { s.ImportType, s.DocumentNumber }).
                    OrderByDescending(o => o.Max(m => m.DateImport)).Skip(start).Take(stop - start).
                    Select(s => new
                    {
                        s.Key.DocumentNumber,
                        s.Key.ImportType,
                        RowNumber = s.Max(m => m.RowNumber),
                        CediCode = s.Max(m => m.CediCode),
                        DateImport = s.Max(m => m.DateImport),
                        DateDocument = s.Max(m => m.DateDocument) ?? s.Max(m => m.DateImport),
                        CreatedBy = s.Max(m => m.CreatedBy)
                    }).ToArray().Select(s => new Common.Model.Imports.ImportDocumentModel(s.DocumentNumber, (Common.Enum.ImportType)s.ImportType) {
                        RowNumber = s.RowNumber,
                        CediCode = s.CediCode,
                        DateImport = new DateTime(s.DateImport),
                        DateDocument = new DateTime(s.DateDocument),
                        CreatedBy = s.CreatedBy
                    }).ToArray();
            }
            catch (Exception ex)
            {
                Common.Helper.Logger.Error(ex);
                // Callers get an empty array on failure, not null.
                return new Common.Model.Imports.ImportDocumentModel[0];
            }
        }

        /// <summary>
        /// Handles the rows one distinct DocumentNumber at a time and returns false only when an
        /// exception escapes, after logging it. Deletes and updates already issued for earlier
        /// documents are not undone by a later exception.
        /// </summary>
        private bool processImportDocuments(DbOperatons.DatabaseEntities db, DbOperatons.ImportsBuffer[] importsBuffers)
        {
            try
            {
                var rowSuccess = 0;
                var rowError = 0;
                string[] docNums = importsBuffers.Select(s => s.DocumentNumber).Distinct().ToArray();
                // The server configuration is read once before the loop. FirstOrDefault yields
                // null or default values when the table is empty.
                var defaultWh = db.ServerConfig.AsNoTracking().Select(s => s.DefaultWarehouse).FirstOrDefault();
                var _serverType = db.ServerConfig.AsNoTracking().Select(s => s.ServerType).FirstOrDefault();
                foreach (var documentCode in docNums)
                {
                    var reimport = true;
                    // Only the first buffer row for a number supplies the supplier, date and
                    // CediCode for the whole document.
                    var documentLine = importsBuffers.Where(w => w.DocumentNumber == documentCode).FirstOrDefault();
                    
                    var documentDate = documentLine.DateDocument.ToDatetimeOrNull();
                    bool inError = false;
                    // When no supplier matches, supp stays null, so no document is built and the
                    // number falls into the reimport branch.
                    var supp = db.Suppliers.AsNoTracking().Where(w => w.ID == documentLine.SupplierId).FirstOrDefault();
                    // PackingSlip only when the supplier flag is true; a missing supplier gives
                    // Invoice.
                    Common.Enum.DocumentType docType = (supp?.ImportAsPackingSlip ?? false) ? Common.Enum.DocumentType.PackingSlip : Common.Enum.DocumentType.Invoice;
                    
                    // If a document with the same type, code, date and supplier already exists,
                    // nothing is created and the rows are flagged for reimport.
                    if (documentLine.DateDocument.HasValue && supp != null)
                    { inError = db.Documents.AsNoTracking().Any(w => w.Type == (int)docType && w.Code == documentCode && w.Date == documentLine.DateDocument && w.SupplierId == supp.ID); }

                    if (!inError)
                    {
                        if (supp != null && supp.ID != 0 && documentDate.HasValue)
                        {
                            // When loadDocLine returns null, DocLinesModel is null, and saving and
                            // buffer deletion are skipped.
                            Common.Model.DocumentsModel model = new Common.Model.DocumentsModel(docType)
                            {
                                DocLinesModel = loadDocLine(db, 0, supp.ID, documentCode, documentDate, false)?.ToList()
                            };
                            if (model.DocLinesModel != null)
                            {
                                foreach (Common.Model.DocumentLinesModel docLine in model.DocLinesModel)
                                {
                                    // TotalItems counts a weight-based line as 1 and any other
                                    // line as its quantity truncated to int. A 2.5 kg line adds 1,
                                    // and 3.7 pieces adds 3. Lines without a UM add nothing here
                                    // but still count toward TotalRow and the money totals.
                                    if (docLine.UM.HasValue)
                                    {
                                        if (Common.Enum.EnumHelper.GetUMsAttribute(docLine.UM.Value).IsWeight)
                                            model.TotalItems += 1;
                                        else
                                            model.TotalItems += (int)docLine.Quantity;
                                    }
                                    model.TotalRow += 1;
                                    model.TotalNoVat += docLine.TotalLineNoVat;
                                    model.Total += docLine.TotalLineVat;
                                }
                                // A negative VAT-inclusive sum marks the document as a storno,
                                // which flips the sign of the added cost line.
                                bool isStorno = model.DocLinesModel.Sum(a => a.TotalLineVat) < 0;
                                int signStorno = 1;
                                if (isStorno) signStorno = -1;
                                if (supp.AdditionalCostMaxPerc.HasValue)
                                {
                                    // The base is always positive. For example, TotalNoVat -200
                                    // with 5 percent gives 10, so the storno line carries -10
                                    // without VAT and -12.2 with the fixed 22 percent. A regular
                                    // document with +200 gets +10 and +12.2. Unit prices stay at
                                    // +10 in both cases.
                                    double addBase = Math.Abs(model.TotalNoVat * (supp.AdditionalCostMaxPerc.Value / 100D));
                                    Common.Model.DocumentLinesModel linesModel;
                                    if (isStorno)
                                    {
                                        linesModel = new Common.Model.DocumentLinesModel()
                                        {
                                            Description = "STORNO COSTO ADDIZIONALE",
                                            DocLineType = Common.Enum.DocumentLineType.CostStorno,
                                            Quantity = 1,
                                            VatValue = 0.22D,
                                            BaseUnitPrice = addBase,
                                            UnitPrice = addBase,
                                            UM = Common.Enum.UMs.NA,
                                            TotalLineNoVat = signStorno * addBase,
                                            TotalLineVat = signStorno * addBase * 1.22D,
                                        };
                                    }
                                    else
                                    {
                                        linesModel = new Common.Model.DocumentLinesModel()
                                        {
                                            Description = "COSTO ADDIZIONALE",
                                            DocLineType = Common.Enum.DocumentLineType.Cost,
                                            Quantity = 1,
                                            VatValue = 0.22D,
                                            BaseUnitPrice = addBase,
                                            UnitPrice = addBase,
                                            UM = Common.Enum.UMs.NA,
                                            TotalLineNoVat = addBase,
                                            TotalLineVat = addBase * 1.22D,
                                        };                                    
                                    }
                                    // The cost line is added after the totals loop, so the three
                                    // lines below add it to the totals. It never counts toward
                                    // TotalItems.
                                    model.DocLinesModel.Add(linesModel);
                                    model.TotalRow += 1;
                                    model.TotalNoVat += linesModel.TotalLineNoVat;
                                    model.Total += linesModel.TotalLineVat;
                                }

                                if (model != null)
                                {
                                    model.DocumentCode = documentLine.DocumentNumber;
                                    model._suppId = supp.ID;
                                    model.Date = documentDate.Value;
                                    model.PaymentTypeId = supp.DefaultPayment;
                                    // ServerType 1 picks the warehouse by the document's CediCode;
                                    // any other value uses the configured default warehouse.
                                    if (_serverType == 1)
                                    {
                                        // When no warehouse matches the CediCode, FirstOrDefault
                                        // gives ID 0.
                                        model._warehouseId = db.Warehouses.AsNoTracking().Where(w => w.CediCode == documentLine.CediCode).Select(s => s.ID).FirstOrDefault();
                                    }
                                    else
                                    {
                                        // With no default warehouse, _warehouseId keeps whatever
                                        // value the model already had.
                                        if (defaultWh.HasValue)
                                            model._warehouseId = defaultWh.Value;
                                    }
                                    model.CreatedBy = "System";
                                    model.UpdateBy = model.CreatedBy;
                                    model.CreationDate = DateTime.Now;
                                    model.UpdateDate = model.CreationDate;
                                    // The returned model replaces the local one. Only a non-null
                                    // result with a positive ID counts as saved.
                                    model = addOrUpdateDocuments(db, model, true, false);
                                    if (model != null && model.ID > 0)
                                    {
                                        reimport = false;
                                        // Deletes only rows whose date equals the first row's
                                        // DateDocument. Rows with the same number but another date
                                        // stay in the buffer.
                                        db.ImportsBuffer.AsNoTracking().Where(w => w.DocumentNumber == documentCode && w.DateDocument == documentLine.DateDocument).DeleteFromQuery();
                                    }
                                }
                            }
                        }
                    }
                    if (reimport)
                    {
                        // Every row with this number, whatever its date, gets ImportState 3 and
                        // OnErrorCount increased by one.
                        db.ImportsBuffer.AsNoTracking().Where(w => w.DocumentNumber == documentCode)
                            .UpdateFromQuery(u => new DbOperatons.ImportsBuffer() { ImportState = 3, OnErrorCount = u.OnErrorCount + 1 });
                        rowSuccess++;
                    }
                    else
                    {                                       
                        rowError++;
                    }                          
                }
                // Each loop pass increments exactly one counter, so an event is written whenever
                // at least one document number was processed.
                if (rowError>0 || rowSuccess>0) {           
                        // Header parameters are the entity label and the two counters. The body
                        // uses ProcessBufferBody when rowSuccess is positive and otherwise reuses
                        // the header key.
                        Common.Model.EventModel model = new Common.Model.EventModel() 
                        {
                            HeaderKey = "ProcessBufferHeader",
                            HeaderParams = new string[] { "Document", rowError.ToString(), rowSuccess.ToString() },
                            BodyKey = rowSuccess > 0 ? $"ProcessBufferBody" : "ProcessBufferHeader",
                            BodyParams = rowSuccess > 0 ? new string[] { "Document", rowError.ToString(), rowSuccess.ToString() } : new string[] { "Document", rowError.ToString(), rowSuccess.ToString() },
                            Priority = Common.Enum.Priority.Normal,
                            Checked = false, 
                            Timestamp = DateTime.Now,
                        }; 
                        AddOrUpdateEvent(model);                        
                    }

                // Returns true even when individual documents were not saved; their outcome is
                // recorded only in the buffer rows and the event.
                return true;
            }
            catch (Exception ex)
            {
                Common.Helper.Logger.Error(ex);
                return false;
            }
        }

        #endregion
    }
}
