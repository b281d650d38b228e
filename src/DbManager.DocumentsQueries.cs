/*
 * Builds one query predicate from a DocumentsFilter and uses it both to count matching documents
 * and to fetch one page of them. getDocuments builds the predicate once and hands a count callback
 * to getStartAndStopVirtualization to get the page window. It then eagerly loads suppliers,
 * warehouses and customers with their accounting accounts, and optionally the document lines. The
 * rows are ordered newest first, cut to the window, and each is mapped through getDocument.
 * getDocumentCount reuses the same predicate, so its total matches the rows that getDocuments
 * pages through.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using Z.EntityFramework.Plus;

namespace DbManager
{
    /// <summary>
    /// DB Operations Documents
    /// </summary>
    public partial class DbManager
        {

            /// <summary>
            /// Builds the document predicate from the filter. The seed ID &gt; 0 gives every later
            /// condition something to combine with. ID is combined with false, while all other
            /// conditions use filter.IsOrLogic among themselves, then are ANDed as one group.
            /// </summary>
            private Expression<Func<DbOperatons.Documents, bool>> getDocumentsFilter(DbOperatons.DatabaseEntities db, DocumentsFilter filter)
        {
            // The Date column is compared against these tick values. A null FromDate or ToDate
            // gives a null here, and that bound is skipped further down.
            var fromDatetimeTick = filter.FromDate?.Ticks;
            var toDatetimeTick = filter.ToDate?.Ticks;

            Expression<Func<DbOperatons.Documents, bool>> expr = l => l.ID > 0;

            if (filter.ID != null)
                expr = expr.AndAlso(l => l.ID == filter.ID.Value, false);

            Expression<Func<DbOperatons.Documents, bool>> crit = null;
            if (!filter.DocumentCode.IsNullOrEmpties())
            {
                // ExactCode chooses equality or substring matching, and both sides are lowercased.
                // With ExactCode false, a DocumentCode of "ab" matches the code "XAB1".
                if (filter.ExactCode)
                    crit = crit.AndAlso(l => l.Code.ToLower() == filter.DocumentCode.ToLower(), filter.IsOrLogic);
                else
                    crit = crit.AndAlso(l => l.Code.ToLower().Contains(filter.DocumentCode.ToLower()), filter.IsOrLogic);
            }

            if (filter.DocumentType.HasValue)
                crit = crit.AndAlso(l => l.Type == (int)filter.DocumentType, filter.IsOrLogic);

            if (fromDatetimeTick.HasValue)
                crit = crit.AndAlso(l => l.Date >= fromDatetimeTick, filter.IsOrLogic);

            if (toDatetimeTick.HasValue)
                crit = crit.AndAlso(l => l.Date <= toDatetimeTick, filter.IsOrLogic);

            // Here SupplierId must have a value, because .Value is read without a check. The match
            // covers that supplier plus every supplier flagged Rebilling whose RebillingFor points
            // to it. For example, supplier 5 with suppliers 8 and 9 rebilling for it gives the
            // list {5, 8, 9}.
            if (filter.ForPayments)
            {
                var supplierId = new List<long?>
                {
                    filter.SupplierId.Value
                };

                // ToArray runs this lookup immediately, so the IDs are fixed before the documents
                // query is built. Distinct keeps repeated IDs out of the list.
                supplierId.AddRange(db.Suppliers.AsNoTracking().Where(w => w.Rebilling && w.RebillingFor == filter.SupplierId.Value).Select(s => (long?)s.ID).Distinct().ToArray());

                crit = crit.AndAlso(l => supplierId.Contains(l.SupplierId), filter.IsOrLogic);
            }
            else if (filter.SupplierId != null)
                crit = crit.AndAlso(l => l.SupplierId == filter.SupplierId.Value, filter.IsOrLogic);

            if (filter.WarehouseId != null)
                crit = crit.AndAlso(l => l.WarehouseId == filter.WarehouseId.Value, filter.IsOrLogic);

            if (filter.Confirmed != null)
                crit = crit.AndAlso(l => l.Confirmed == filter.Confirmed.Value, filter.IsOrLogic);

            if (filter.Paid != null)
                crit = crit.AndAlso(l => l.Paid == filter.Paid.Value, filter.IsOrLogic);

            if (filter.Closed != null)
                crit = crit.AndAlso(l => l.Closed == filter.Closed.Value, filter.IsOrLogic);

            if (filter.CustomerId != null)
                crit = crit.AndAlso(l => l.CustomerId == filter.CustomerId.Value, filter.IsOrLogic);

            if (filter.Associated != null)
                crit = crit.AndAlso(l => l.Associated == filter.Associated.Value, filter.IsOrLogic);

            if (filter.Reverted != null)
                crit = crit.AndAlso(l => l.Reverted == filter.Reverted.Value, filter.IsOrLogic);

            if (filter.PartialInventory != null)
                crit = crit.AndAlso(l => l.PartialInventory == filter.PartialInventory.Value, filter.IsOrLogic);

            // A null or empty ExcludeIDs array adds no condition.
            if (filter.ExcludeIDs != null && filter.ExcludeIDs.Length > 0)
                crit = crit.AndAlso(l => !filter.ExcludeIDs.Contains(l.ID), filter.IsOrLogic);

            if (filter.NumerationID != null)
                crit = crit.AndAlso(l => l.NumerationID == filter.NumerationID, filter.IsOrLogic);

            if (filter.TableId != null)
                crit = crit.AndAlso(l => l.TableId == filter.TableId.Value, filter.IsOrLogic);

            if (!string.IsNullOrWhiteSpace(filter.ClientGuid))
                crit = crit.AndAlso(l => l.ClientGuid == filter.ClientGuid, filter.IsOrLogic);

            // The grouped criteria are joined onto the seed and ID expression.
            return expr.AndAlso(crit);
        }

        #region get

        private Common.Model.DocumentsModel[] getDocuments(DbOperatons.DatabaseEntities db, DocumentsFilter filter)
            {
                //Get PriceGroup
                var priceGroupId = db.ServerConfig.Select(s => s.DefaultPriceGroup).FirstOrDefault() ?? 0;

                var expr = getDocumentsFilter(db, filter);
                // The helper gets a delegate instead of a number so it can run the count itself.
                // For example, if it returns start 20 and stop 40, the query below skips 20 rows
                // and takes 20.
                var (start, stop) = getStartAndStopVirtualization(() => db.Documents.Count(expr), filter);

                var docs = new List<DocumentsModel>();

                var listDoc = db.Documents.IncludeOptimized(i => i.Suppliers)
                                          .Include(i => i.Suppliers.AccountingAccounts)
                                          .IncludeOptimized(i => i.Warehouses)
                                          .Include(i => i.Warehouses.AccountingAccounts)
                                          .IncludeOptimized(i => i.Customers)
                                          .Include(i => i.Customers.AccountingAccounts);

                // The same WithLine flag is passed to getDocument, so each mapped document only
                // uses lines when they were loaded here.
                if (filter.WithLine)
                {
                    listDoc = listDoc.IncludeOptimized(i => i.DocumentLines)
                        .IncludeOptimized(i => i.DocumentLines.Select(ii => ii.Items))
                        .IncludeOptimized(i => i.DocumentLines.Select(ii => ii.Items.PriceTable.Where(w => w.PriceGroupID == priceGroupId)))
                        .IncludeOptimized(i => i.DocumentLines.Select(ii => ii.SuppliersReference))
                        .IncludeOptimized(i => i.DocumentLines.Select(ii => ii.CashBarrier))
                        .IncludeOptimized(i => i.DocumentLines.Select(ii => ii.Items.Departments))
                        .IncludeOptimized(i => i.DocumentLines.Select(ii => ii.DocumentLineIngredients))
                        .IncludeOptimized(i => i.DocumentLines.Select(ii => ii.DocumentLineIngredients.Select(iii => iii.RestaurantIngredients)));
                }

                // Ordering by Date and then Code, both descending, gives Skip and Take a fixed
                // sequence across pages. Rows with the same date are ordered by code.
                var docsDb = listDoc.Where(expr)
                    .OrderByDescending(o => new { o.Date, o.Code })
                    .Skip(() => start)
                    .Take(stop - start)
                    .ToArray(); //Materializing

                foreach (var doc in docsDb)
                {
                    // Each entity is converted with the same context, so any further lookups
                    // getDocument makes go through this db.
                    docs.Add(getDocument(db, doc, filter.WithLine));
                }

                return docs.ToArray();
            }

            private int getDocumentCount(DbOperatons.DatabaseEntities db, DocumentsFilter filter)
            {
                var expr = getDocumentsFilter(db, filter);

                // This is a read-only count with no paging. It gives the full total for the
                // filter, while getDocuments returns only the window.
                return db.Documents
                    .AsNoTracking()
                    .Count(expr);
            }

            #endregion

        }
}
