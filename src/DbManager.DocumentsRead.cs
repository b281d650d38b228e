/*
 * Reads one stored document by ID and turns it into a DocumentsModel, with its warehouse,
 * customer, supplier and payment type. When lines are requested, it also loads and maps the
 * document lines, meat controls and cash operations. The id overload builds a no-tracking query,
 * fetches the row and passes the entity to the mapping overload. That overload copies the header
 * fields, adds per-document averages for one document type, then fills the line collections. Cash
 * operations are mapped one at a time through getCashOperation, which also maps each linked cash
 * barrier.
 */
using Common;
using Common.Enum;
using Common.Helper.Extention;
using Common.Model;
using DbManager.DbOperatons;
using StandardHelper.Enum;
using StandardHelper.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Linq;
using static Common.Helper.Extention.IntExtender;

namespace DbManager
{
    public partial class DbManager
    {
        /// <summary>
        /// Returns null both for id 0 and when no row matches, so callers get the same result for
        /// both cases and must handle null.
        /// </summary>
        private DocumentsModel getDocument(DatabaseEntities db, long id, bool withLines)
        {
            // An id of 0 returns before any query reaches the database.
            if (id == 0)
                return null;

            // AsNoTracking keeps the loaded entities out of the context's change tracking. The
            // header relations are included whatever withLines is, because the mapping overload
            // reads them in every case.
            IQueryable<Documents> sql = db.Documents.AsNoTracking()
                                                         .Include(i => i.Warehouses)
                                                         .Include(i => i.Warehouses.AccountingAccounts)
                                                         .Include(i => i.Customers)
                                                         .Include(i => i.Customers.AccountingAccounts)
                                                         .Include(i => i.Suppliers)
                                                         .Include(i => i.Suppliers.AccountingAccounts)
                                                         .Include(i => i.PaymentTypes);

            // Line-level includes are added only on request, since each Include widens the single
            // generated query. The nested Select paths load each line's item with its department
            // and price table, plus its supplier reference, cash barrier and ingredients with
            // their restaurant ingredients.
            if (withLines)
            {
                sql = sql.Include(i => i.DocumentLines)
                         .Include(i => i.DocumentLines.Select(ii => ii.Items))
                         .Include(i => i.DocumentLines.Select(ii => ii.Items.Departments))
                         .Include(i => i.DocumentLines.Select(ii => ii.Items.PriceTable))
                         .Include(i => i.DocumentLines.Select(ii => ii.SuppliersReference))
                         .Include(i => i.DocumentLines.Select(ii => ii.CashBarrier))
                         .Include(i => i.DocumentLines.Select(ii => ii.DocumentLineIngredients))
                         .Include(i => i.DocumentLines.Select(ii => ii.DocumentLineIngredients.Select(iii => iii.RestaurantIngredients)))
                         .Include(i => i.MeatControl)
                         .Include(i => i.CashOperations)
                         .Include(i => i.CashOperations.Select(s => s.CashBarrier));
            }

            // Matching on ID returns at most one row, or null when none exists.
            Documents curr = sql.FirstOrDefault(u => u.ID == id);
            if (curr == null)
                return null;

            return getDocument(db, curr, withLines);
        }

        /// <summary>
        /// Expects curr to be non-null, since its members are read directly. Related models are
        /// built only when the matching navigation property is set, and are null otherwise.
        /// </summary>
        private DocumentsModel getDocument(DatabaseEntities db, Documents curr, bool withLines)
        {
            // The constructor receives default(DocumentType), but the initializer then overwrites
            // DocumentType with the converted Type column.
            DocumentsModel res = new DocumentsModel(default(DocumentType))
            {
                ID = curr.ID,
                Closed = curr.Closed,
                Confirmed = curr.Confirmed,
                Date = curr.Date.ToDateTime(),
                DocumentType = curr.Type.ToEnum<DocumentType>(),
                DocumentCode = curr.Code,
                Paid = curr.Paid,
                PaymentType = curr?.PaymentTypes?.PaymentType,
                PaymentTypeId = curr.PaymentType,
                Revenue = curr.Revenue,
                Total = curr.Total,
                TotalCost = curr.TotalCost,
                TotalItems = curr.TotalItems,
                TotalDiscount = curr.TotalDiscount,
                TotalNoVat = curr.TotalNoVat,
                TotalRow = curr.TotalRow,
                Customer = curr.Customers != null ? getCustomer(db, curr.Customers) : null,
                Warehouse = curr.Warehouses != null ? getWarehouse(db, curr.Warehouses, curr.Warehouses.AccountingAccounts) : null,
                WarehouseDestination = curr.Warehouses1 != null ? getWarehouse(db, curr.Warehouses1, curr.Warehouses1.AccountingAccounts) : null,
                Supplier = curr.Suppliers != null ? getSupplier(db, curr.Suppliers) : null,
                PartialInventory = curr.PartialInventory,
                Associated = curr.Associated,
                Info = curr.Info,
                TableId = curr.TableId,
                TableCode = curr.TableCode,
                Covers = curr.Covers,
                ClientGuid = curr.ClientGuid,
                TotalToPaid = curr.TotalToPaid,
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateDate = curr.UpdateDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
                PaymentCash = curr.PaymentCash,
                PaymentPos = curr.PaymentPos,
                PaymentTicket = curr.PaymentTicket,
                PaymentFidelity = curr.PaymentFidelity,
                Credits = curr.Credits,
                CashIn = curr.CashIn,
                CashOut = curr.CashOut,
                Reverted = curr.Reverted.GetValueOrDefault(),
                PaymentCoupon = curr.PaymentCoupon
            };

            // Nullable totals and flags become zero or false here, so the model cannot tell a
            // missing value from a stored zero.
            res.TotalDiscountHeader = curr.TotalDiscountHeader.GetValueOrDefault();
            res.TotalDiscountRow = curr.TotalDiscountRow.GetValueOrDefault();
            res.TotalPoint = curr.TotalPoint.GetValueOrDefault();
            res.TicketForInvoice = curr.TicketForInvoice.GetValueOrDefault();
            res.TotalTicketInvoice = curr.TotalTicketInvoice;
            res.NumerationID = curr.NumerationID;
            res.OtherLocationID = curr.OtherLocationID;
            res.Quotation = curr.Quotations;
            res.Sended = curr.Sended.GetValueOrDefault();

            // Only Delibery documents get averages. The extra database query runs just for that
            // type.
            if (res.DocumentType == DocumentType.Delibery)
            {
                // Only ItemLine rows of this document are kept, so grouping by DocumentId gives at
                // most one group. FirstOrDefault returns that group's averages, or null when the
                // document has no item lines.
                var avgq = db.DocumentLines.AsNoTracking().Where(w => w.DocumentId == res.ID && w.LineType == (int)Common.Enum.DocLineType.ItemLine).GroupBy(g => g.DocumentId)
                    .Select(s => new
                    {
                        AvgTicket = s.Average(a => a.TotalLine),
                        AvgBag = s.Average(a => a.TotalRowTicket)
                    }).FirstOrDefault();

                // A null result becomes 0, and values round to two decimals, so an average of
                // 12.3449 becomes 12.34. Midpoints round to even by default.
                res.AvgTicket = Math.Round(avgq?.AvgTicket ?? 0, 2);
                res.AvgBag = Math.Round(avgq?.AvgBag ?? 0, 2);
            }

            // These mappings read navigation collections that the id overload loads only when
            // withLines is true.
            if (withLines)
            {
                res.DocLinesModel = getDocumentLines(db, curr);

                res.MeatControls = getMeatControls(db, curr.MeatControl);

                res.CashOperationModels = getCashOperations(db, curr.CashOperations);
            }
            
            return res;
        }

        /// <summary>
        /// Output order matches the input collection's enumeration order, and an empty collection
        /// gives an empty list. Each element is mapped independently.
        /// </summary>
        private List<CashOperationModel> getCashOperations(DatabaseEntities db, ICollection<CashOperations> cashOperations)
        {
            List<CashOperationModel> res = new List<CashOperationModel>();

            foreach (CashOperations curr in cashOperations)
            {
                res.Add(getCashOperation(db, curr));
            }

            return res;
        }

        /// <summary>
        /// Copies the fields one by one. OperationType goes through ToEnum into CashOperationType,
        /// CreationDate through ToDateTime, and the attached cash barrier is mapped by
        /// getCashBarrier with true as its flag.
        /// </summary>
        private CashOperationModel getCashOperation(DatabaseEntities db, CashOperations cashOperation)
        {
            return new CashOperationModel
            {
                AdditionalInfo = cashOperation.AdditionalInfo,
                CashBarrierModel = getCashBarrier(db, cashOperation.CashBarrier, true),
                CashOperationID = cashOperation.CashOperationID,
                CashVariation = cashOperation.CashVariation,
                CouponVariation = cashOperation.CouponVariation,
                CreationDate = cashOperation.CreationDate.ToDateTime(),
                CreditVariation = cashOperation.CreditVariation,
                DocumentID = cashOperation.DocumentID,
                FidelityVariation = cashOperation.FidelityVariation,
                ID = cashOperation.ID,
                OperationType = cashOperation.OperationType.ToEnum<CashOperationType>(),
                PosVariation = cashOperation.PosVariation,
                TicketVariation = cashOperation.TicketVariation,
                TotalVariation = cashOperation.TotalVariation,
                Operator = cashOperation.Operator
            };
        }
    }
}
