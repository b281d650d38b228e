/*
 * Stages barcode lines sent from a mobile device into the ImportsBuffer table and counts
 * point-fidelity ledger entries that match a filter. The three sendDataToBo methods do the same
 * work and differ only in the ImportType they clear and write (Mobile, Item or
 * MobileCompleteUpload). Each one removes earlier buffer rows for the same document name and type,
 * looks up the item for each barcode, and builds buffer rows that share one timestamp and carry
 * sequential row numbers. It then bulk-inserts those rows. getPointFidelityLeadgerEntryFilter
 * builds the predicate that getPointFidelityLeadgerEntryCount runs as a database count.
 */
using System;
using System.Linq;
using DbManager.DbOperatons;
using Common.Model.Filter;
using Common.Helper;
using Common.Helper.Extention;
using System.Collections.Generic;
using Common.Service.ServiceModel.Events;
using StandardHelper.Models.Services.Interfaces;
using Common.Model;
using System.Data;

namespace DbManager
{
    public partial class DbManager
    {
        private SendDataToBoResponse sendDataToBoInventary(DatabaseEntities db, ISendDataToBoRequest iRequest)
        {
            try
            {
                // One timestamp is taken before the loop, so every row of this upload gets the
                // same DateImport and DateDocument, stored as ticks.
                DateTime dnow = DateTime.Now;
                List<ImportsBuffer> buffers = new List<ImportsBuffer>();
                // Only lines whose barcode is found take a number. For example, with three lines
                // where the second barcode is unknown, the stored rows get RowNumber 1 and 2.
                int rownumber = 1;

                // Deleting the earlier rows for this document name and import type means sending
                // the same name again replaces its buffer content instead of adding duplicates.
                // DeleteFromQuery runs directly against the database, without SaveChanges.
                db.ImportsBuffer.Where(w => w.ImportType == (int)Common.Enum.ImportType.Mobile && w.DocumentNumber == iRequest.Name).DeleteFromQuery();

                foreach (var d in iRequest.DataToSend)
                {
                    // Resolves the scanned barcode to its item without change tracking, because
                    // the item is only read. If several barcode rows match, the first one returned
                    // is used. The result is null when the barcode is unknown.
                    Items row = db.Barcodes.AsNoTracking().Where(w => w.Barcode == d.Barcode).Select(s => s.Items).FirstOrDefault();
                    // Lines with an unknown barcode are skipped with no error row, so the buffer
                    // can hold fewer rows than DataToSend.
                    if (row != null)
                    {
                        ImportsBuffer importsBuffer = new ImportsBuffer()
                        {
                            Barcode = d.Barcode,
                            Reference = row.ItemCode,
                            Description = row?.Description ?? "",
                            DateImport = dnow.Ticks,
                            DateDocument = dnow.Ticks,
                            DocumentNumber = iRequest.Name,
                            ImportType = (int)Common.Enum.ImportType.Mobile,
                            Quantity = d.Quantity,
                            Lot = d.Lot,
                            Expiration = d.Expiration?.Ticks,
                            ErrorMessage = "",
                            RowNumber = rownumber++,
                            CediCode = iRequest.Operatore
                        };
                        buffers.Add(importsBuffer);
                    }
                }
                // All collected rows are written in one bulk operation. When no barcode matched,
                // the list is empty.
                db.ImportsBuffer.BulkInsert(buffers);

                // The response carries no data; success is signalled only by returning without an
                // exception.
                return new SendDataToBoResponse();
            }
            catch (Exception ex)
            {
                // The exception is logged here and then rethrown, so the caller still sees the
                // failure.
                Common.Helper.Logger.Error(ex);
                throw ex;
            }
        }

        private SendDataToBoResponse sendDataToBoOrder(DatabaseEntities db, ISendDataToBoRequest iRequest)
        {
            try
            {
                DateTime dnow = DateTime.Now;
                List<ImportsBuffer> buffers = new List<ImportsBuffer>();
                int rownumber = 1;

                // Same flow as the inventory method, but it clears and writes rows tagged
                // ImportType.Item.
                db.ImportsBuffer.Where(w => w.ImportType == (int)Common.Enum.ImportType.Item && w.DocumentNumber == iRequest.Name).DeleteFromQuery();

                foreach (var d in iRequest.DataToSend)
                {
                    Items row = db.Barcodes.AsNoTracking().Where(w => w.Barcode == d.Barcode).Select(s => s.Items).FirstOrDefault();
                    if (row != null)
                    {
                        ImportsBuffer importsBuffer = new ImportsBuffer()
                        {
                            Barcode = d.Barcode,
                            Reference = row.ItemCode,
                            Description = row?.Description ?? "",
                            DateImport = dnow.Ticks,
                            DateDocument = dnow.Ticks,
                            DocumentNumber = iRequest.Name,
                            ImportType = (int)Common.Enum.ImportType.Item,
                            Quantity = d.Quantity,
                            Lot = d.Lot,
                            Expiration = d.Expiration?.Ticks,
                            ErrorMessage = "",
                            RowNumber = rownumber++,
                            CediCode = iRequest.Operatore
                        };
                        buffers.Add(importsBuffer);
                    }
                }
                db.ImportsBuffer.BulkInsert(buffers);

                return new SendDataToBoResponse();
            }
            catch (Exception ex)
            {
                Common.Helper.Logger.Error(ex);
                throw ex;
            }
        }
        private SendDataToBoResponse sendDataToBoPackingSlip(DatabaseEntities db, ISendDataToBoRequest iRequest)
        {
            try
            {
                DateTime dnow = DateTime.Now;
                List<ImportsBuffer> buffers = new List<ImportsBuffer>();
                int rownumber = 1;

                // Same flow again, using ImportType.MobileCompleteUpload for both the delete and
                // the new rows.
                db.ImportsBuffer.Where(w => w.ImportType == (int)Common.Enum.ImportType.MobileCompleteUpload && w.DocumentNumber == iRequest.Name).DeleteFromQuery();

                foreach (var d in iRequest.DataToSend)
                {
                    Items row = db.Barcodes.AsNoTracking().Where(w => w.Barcode == d.Barcode).Select(s => s.Items).FirstOrDefault();
                    if (row != null)
                    {
                        ImportsBuffer importsBuffer = new ImportsBuffer()
                        {
                            Barcode = d.Barcode,
                            Reference = row.ItemCode,
                            Description = row?.Description ?? "",
                            DateImport = dnow.Ticks,
                            DateDocument = dnow.Ticks,
                            DocumentNumber = iRequest.Name,
                            ImportType = (int)Common.Enum.ImportType.MobileCompleteUpload,
                            Quantity = d.Quantity,
                            Lot = d.Lot,
                            Expiration = d.Expiration?.Ticks,
                            ErrorMessage = "",
                            RowNumber = rownumber++,
                            CediCode = iRequest.Operatore
                        };
                        buffers.Add(importsBuffer);
                    }
                }
                db.ImportsBuffer.BulkInsert(buffers);

                return new SendDataToBoResponse();
            }
            catch (Exception ex)
            {
                Common.Helper.Logger.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns an expression tree rather than a compiled delegate, so the query provider can
        /// translate the whole condition into the database query.
        /// </summary>
        private System.Linq.Expressions.Expression<Func<PointFidelityLeadgerEntry, bool>> getPointFidelityLeadgerEntryFilter(DatabaseEntities db, PointFidelityLeadgerEntryFilter filter)
        {
            // The seed condition gives the later AndAlso calls an expression to extend, and it
            // limits results to entries with a positive ID.
            System.Linq.Expressions.Expression<Func<PointFidelityLeadgerEntry, bool>> exp = l => l.ID > 0;

            // The date bounds become ticks because EntryDate is compared as a tick count. A null
            // FromDatetime leaves fromDatetimeTick null, and that bound is then not applied.
            long? fromDatetimeTick = filter?.FromDatetime?.Ticks ?? (long?)null;
            long? toDatetimeTick = filter?.ToDatetime?.Ticks ?? (long?)null;
            // The entry type is converted to an int so it can be compared with the PointEntryType
            // column.
            int? pointEntryType = filter?.PointEntryType?.ToInt() ?? (int?)null;

            // Each non-null filter field adds one condition; a null field leaves the predicate
            // unchanged.
            if (filter.ID != null)
            {
                exp = exp.AndAlso(l => l.ID == filter.ID.Value);
            }

            if (filter.DocumentId != null)
            {
                exp = exp.AndAlso(l => l.DocumentId == filter.DocumentId.Value);
            }

            if (!string.IsNullOrWhiteSpace(filter.DocumentCode))
            {
                // Matches through the navigation from the entry to its document line and then to
                // the document, comparing the document's Code.
                exp = exp.AndAlso(l => l.DocumentLines.Documents.Code == filter.DocumentCode);
            }

            // ID, DocumentId and DocumentCode above are always combined with AND; the criteria
            // from here on pass IsOrLogic to the combining call and are then ANDed as one group.
            System.Linq.Expressions.Expression<Func<PointFidelityLeadgerEntry, bool>> crit = null;
            if (fromDatetimeTick != null)
            {
                // Both date bounds are inclusive, so an entry whose EntryDate equals either bound
                // matches.
                crit = crit.AndAlso(l => l.EntryDate >= fromDatetimeTick, filter.IsOrLogic);
            }
            if (toDatetimeTick != null)
            {
                crit = crit.AndAlso(l => l.EntryDate <= toDatetimeTick, filter.IsOrLogic);
            }

            if (filter.WarehouseId != null)
            {
                crit = crit.AndAlso(l => l.WarehouseId == filter.WarehouseId.Value, filter.IsOrLogic);
            }

            if (filter.CustomerId != null)
            {
                crit = crit.AndAlso(l => l.CustomerId == filter.CustomerId.Value, filter.IsOrLogic);
            }

            if (filter.Processed != null)
            {
                crit = crit.AndAlso(l => l.Processed == filter.Processed.Value, filter.IsOrLogic);
            }

            if (pointEntryType != null)
            {
                crit = crit.AndAlso(l => l.PointEntryType == pointEntryType, filter.IsOrLogic);
            }

            // An entry must satisfy the fixed ID and document conditions together with the grouped
            // criteria built in crit.
            return exp.AndAlso(crit);
        }
        private int getPointFidelityLeadgerEntryCount(DatabaseEntities db, PointFidelityLeadgerEntryFilter filter)
        {

            var exp = getPointFidelityLeadgerEntryFilter(db, filter);

            // Count with the expression is executed by the database and returns only the number,
            // without loading any entries.
            var query = db.PointFidelityLeadgerEntry.AsNoTracking().Count(exp);

            return query;
        }
    }
}
