/*
 * Part of the DbManager partial class that deletes and reverts documents and reads and writes
 * their lines. Deletion and revert first check confirmation and payment records, then run
 * set-based deletes or updates through Z.EntityFramework.Plus. Line reads build a predicate from
 * the filter, page through the matching rows, eager-load related entities and convert each entity
 * with the single-line getDocumentLines overload. Line writes copy model fields onto entities,
 * bulk-synchronize the document's lines, and then update ingredients per line in the same order as
 * the input models.
 */
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Z.EntityFramework.Plus;

namespace DbManager
{
	public partial class DbManager
	{

		/// <summary>
		/// Refuses to delete when the document is confirmed or has a confirmed line with nonzero
		/// LineType. Confirmed lines of type 0 do not block deletion. Returns true even when no
		/// document has that ID.
		/// </summary>
		private bool deleteDocuments(DatabaseEntities db, long documentId)
		{
			var existConfirmed = db.Documents.AsNoTracking().Where(u => u.ID == documentId && u.Confirmed == true).Any();
			if (existConfirmed)
				return false;

			var existConfirmed2 = db.DocumentLines.AsNoTracking().Where(w => w.DocumentId == documentId && w.Confirmed == true && w.LineType != 0).Any();
			if (existConfirmed2)
				return false;


			// DeleteFromQuery runs in the database at once, without the change tracker or
			// SaveChanges.
			db.Documents.Where(u => u.ID == documentId).DeleteFromQuery();

			return true;
		}



		/// <summary>
		/// Returns true only for confirmed documents of a qualifying type. Invoices and receipts
		/// must not be Associated, and closures must not be Paid. Neither may have payment ledger
		/// entries or payment lines. Credit and debit notes need only be confirmed. A missing
		/// document or any other type returns false.
		/// </summary>
		private bool revertDocuments(DatabaseEntities db, long documentId, string user)
		{
			var doc = db.Documents.AsNoTracking().Where(w => w.ID == documentId).FirstOrDefault();
			bool result = false;
			if (doc == null)
				return false;




			switch ((DocumentType)doc.Type)
			{
				case DocumentType.Invoice:
				case DocumentType.Receipt:

					if (doc.Associated == false && doc.Confirmed)
					{
						if (!(db.PaymentsLeadgerEntry.Where(w => w.DocumentId == documentId).Any()))
						{
							if (!(db.PaymentLines.Where(w => w.DocumentId == documentId).Any()))
							{
								result = true;
							}
						}
					}
					break;
				case DocumentType.DepositClosure:
				case DocumentType.TillClosure:

					if (doc.Paid == false && doc.Confirmed)
					{
						if (!(db.PaymentsLeadgerEntry.Where(w => w.DocumentId == documentId).Any()))
						{
							if (!(db.PaymentLines.Where(w => w.DocumentId == documentId).Any()))
							{
								result = true;
							}
						}
					}
					break;
				case DocumentType.CreditNote:
				case DocumentType.DebitNote:
					if (doc.Confirmed)
						result = true;
					break;



				default:
					break;
			}

			// Only the Reverted flag is changed, by a direct database update.
			if (result)
				db.Documents.Where(w => w.ID == documentId).UpdateFromQuery(u => new DbOperatons.Documents { Reverted = true });




			return result;
		}
		///////////////////////////LINES

		private Expression<Func<DocumentLines, bool>> getDocumentLinesFilter(DatabaseEntities db, DocumentLinesFilter filter)
		{
			// Every query is scoped to the filter's DocId. A non-null ID narrows it to one line.
			Expression<Func<DocumentLines, bool>> predicate = l => l.DocumentId == filter.DocId;
			if (filter.ID != null)
			{
				predicate = predicate.AndAlso(l => l.ID == filter.ID.Value);
			}


			return predicate;
		}

		private DocumentLinesModel[] getDocumentLines(DatabaseEntities db, DocumentLinesFilter filter)
		{

			// Uses the first ServerConfig row's default price group, or 0 when it is absent or
			// null. Only price rows of that group are loaded.
			var priceGroupId = db.ServerConfig.Select(s => s.DefaultPriceGroup).FirstOrDefault() ?? 0;
			var predicate = getDocumentLinesFilter(db, filter);

			// The count delegate lets the helper size the page. The second value acts as an end
			// position, so (20, 40) yields 20 rows starting after the first 20.
			var (skipNumber, takeNumber) = getStartAndStopVirtualization(() => db.DocumentLines.Count(predicate), filter);
			var len = takeNumber - skipNumber;

			var resultModel = new List<DocumentLinesModel>();
			// Ordering by ID gives Skip and Take a stable order between pages.
			var dbResult =
				db.DocumentLines
				.IncludeOptimized(i => i.Items)
				.IncludeOptimized(i => i.Items.Departments)
				.IncludeOptimized(i => i.Items.PriceTable.Where(w => w.PriceGroupID == priceGroupId))
				.IncludeOptimized(i => i.Items.VAT1)
				.IncludeOptimized(i => i.SuppliersReference)
				.IncludeOptimized(i => i.CashBarrier)
				.IncludeOptimized(i => i.Customers)
				.Where(predicate)
				.OrderBy(o => o.ID)
				.Skip(skipNumber)
				.Take(len)
				.ToArray();
			foreach (var d in dbResult)
			{
				resultModel.Add(getDocumentLines(db, d));
			}

			return resultModel.ToArray();
		}

		/// <summary>
		/// Counts every line matching the filter, ignoring paging.
		/// </summary>
		private int getDocumentLinesCount(DatabaseEntities db, DocumentLinesFilter filter)
		{
			var predicate = getDocumentLinesFilter(db, filter);
			return db.DocumentLines.AsNoTracking().Count(predicate);
		}

		/// <summary>
		/// Models with ID 0, or with an ID absent from the document, become new lines on the
		/// document. These take their creator and date from the document's update fields. docLines
		/// keeps the model order, which the ingredient loop below relies on.
		/// </summary>
		private bool addOrUpdateDocumentLines(DatabaseEntities db, DbOperatons.Documents document, List<DocumentLinesModel> documentLinesModel)
		{
			List<DocumentLines> docLines = new List<DocumentLines>();

			foreach (DocumentLinesModel line in documentLinesModel)
			{
				var docLine = document.DocumentLines.FirstOrDefault(t => t.ID == line.ID && t.ID != 0);

				if (docLine == null)
				{
					docLine = new DocumentLines()
					{
						DocumentId = document.ID,
						CreatedBy = document.UpdateBy,
						CreationDate = document.UpdateDate
					};
					document.DocumentLines.Add(docLine);
				}

				addOrUpdateDocumentLinesCommon(db, document, docLine, line);
				docLines.Add(docLine);
			}

			// New lines still have ID 0 and are excluded. Ingredients of this document's lines
			// whose IDs are not kept are deleted before the lines themselves are removed.
			var survivingLineIds = docLines
				.Where(w => w.ID != 0L)
				.Select(w => w.ID)
				.ToArray();

			// Cancellazione esplicita degli ingredienti delle righe rimosse.
			DbContextExtensions.DeleteFromQuery(db.DocumentLineIngredients
				.Where(w => w.DocumentLines.DocumentId == document.ID
					&& !survivingLineIds.Contains(w.DocumentLineId)));

			// With an empty list there is no DocumentId value to scope a synchronize, so all lines
			// are deleted explicitly.
			if (docLines.Count == 0)
			{
				db.DocumentLines.Where(w => w.DocumentId == document.ID).DeleteFromQuery();
			}
			else
			{
				// Inserts new lines, updates those matched by ID, and deletes unlisted rows only
				// within this document's DocumentId, leaving other documents' lines untouched.
				db.DocumentLines.BulkSynchronize(docLines, opt =>
				{
					opt.ColumnPrimaryKeyExpression = k => k.ID;
					opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.DocumentId;
				});
			}
			for (int i = 0; i < docLines.Count; i++)
			{
				// docLines[i] pairs with documentLinesModel[i] because both follow the input
				// order.
				addOrUpdateDocumentLineIngredients(db, docLines[i], documentLinesModel[i].Ingredients);
			}

			return true;
		}

		private void addOrUpdateDocumentLinesCommon(DatabaseEntities db, DbOperatons.Documents document, DocumentLines docLine, DocumentLinesModel docLineModel)
		{
			docLine.Description = docLineModel.Description;
			// A missing cash barrier or one with ID 0 is stored as null. RefDocId below follows
			// the same rule.
			docLine.CashId = docLineModel?.CashBarrier == null || docLineModel.CashBarrier.ID == 0 ? null : (long?)docLineModel.CashBarrier.ID;
			docLine.LineType = docLineModel.DocLineType.ToInt();
			docLine.ItemId = docLineModel.ItemId;
			docLine.ReferenceId = docLineModel.ItemReferenceId;
			docLine.Lot = docLineModel.Lot;
			docLine.PriceUnit = docLineModel.UnitPrice;
			docLine.VatValue = docLineModel.VatValue;
			docLine.Quantity = docLineModel.Quantity;
			if (docLineModel.DocumentRef == null || docLineModel.DocumentRef.ID == 0)
				docLine.RefDocId = null;
			else
				docLine.RefDocId = docLineModel.DocumentRef.ID;
			docLine.TotalLine = docLineModel.TotalLineVat;
			docLine.TotalLineNoVat = docLineModel.TotalLineNoVat;
			docLine.TotalCost = docLineModel.TotalCost;
			docLine.TotalDiscount = docLineModel.TotalDiscount;
			docLine.Info = docLineModel.Info;
			// A null expiration becomes 0 ticks before normalization.
			docLine.Expiration = normalizeNoExpiration(docLineModel?.Expiration?.Ticks ?? 0L);
			docLine.TicketNo = docLineModel.TicketNo;
			docLine.UpdateBy = document.UpdateBy;
			docLine.UpdateDate = document.UpdateDate;
			docLine.TotalRowTicket = docLineModel.TotalRowTicket;
			docLine.TotalItemTicket = docLineModel.TotalItemTicket;
			docLine.IsVoid = docLineModel.IsVoid;
			docLine.Variant1 = docLineModel.Variant1;
			docLine.Variant2 = docLineModel.Variant2;
			docLine.TicketsTypeID = docLineModel.TicketsTypeID;
			docLine.BaseUnitPrice = docLineModel.BaseUnitPrice;
			docLine.DiscountApplyed = docLineModel.DiscountApplyed;
			docLine.UnitIngredientsVariation = docLineModel.UnitIngredientsVariation;
			docLine.KitchenStatus = docLineModel.KitchenStatus.ToIntOrNull();
			// Timestamps are stored as ticks, and null stays null.
			docLine.SentAt = docLineModel.SentAt?.Ticks;
			docLine.ReadyAt = docLineModel.ReadyAt?.Ticks;
			docLine.ServedAt = docLineModel.ServedAt?.Ticks;
			docLine.SplitPaymentId = docLineModel.SplitPaymentId;
			docLine.CourseNumber = docLineModel.CourseNumber;
			docLine.HalfGroupId = docLineModel.HalfGroupId;
			docLine.FormatId = docLineModel.FormatId;
			// Keeps a supplied LineGuid. Otherwise only delivery notes get a fresh GUID on this
			// save, and other types get null.
			docLine.LineGuid = !String.IsNullOrWhiteSpace(docLineModel.LineGuid)
				? docLineModel.LineGuid
				: (document.Type == (long)DocumentType.DeliveryNote ? Guid.NewGuid().ToString() : null);
		}

		/// <summary>
		/// Positive tick values below TicksGiornoIa collapse to 0, the no-expiration value. Zero,
		/// negative values and values at or above the threshold pass through unchanged.
		/// </summary>
		private static long normalizeNoExpiration(long ticks)
			=> ticks > 0 && ticks < TicksGiornoIa ? 0L : ticks;

		private List<DocumentLinesModel> getDocumentLines(DatabaseEntities db, DbOperatons.Documents documents)
		{
			// Entries of types 1 and 2 are loaded by default. Purchase orders reload every entry
			// type, and the array is only consumed in the purchase order branch.
			var lot =
				db.ItemLeadgerEntry
				.AsNoTracking()
				.Where(w => w.DocumentId == documents.ID && new[] { 1, 2 }.Contains(w.EntryType))
				.ToArray();
			if (documents.Type == (long)DocumentType.PurchaseOrder)
			{
				lot = db.ItemLeadgerEntry.AsNoTracking().Where(w => w.DocumentId == documents.ID).ToArray();
			}
			var resultModel = new List<DocumentLinesModel>();
			foreach (var docLine in documents.DocumentLines)
			{
				var model = getDocumentLines(db, docLine);
				if (documents.Type == (long)DocumentType.PurchaseOrder)
				{
					model = updateWithInventaryFields(db, model, lot);
				}

				resultModel.Add(model);
			}
			// Debit notes sort by CashBarrierId then TicketNo, and all other types sort by ID.
			if (documents.Type == DocumentType.DebitNote.ToInt()) resultModel = resultModel.OrderBy(o => o.CashBarrierId).ThenBy(oo => oo.TicketNo).ToList();
			else resultModel = resultModel.OrderBy(o => o.ID).ToList();

			return resultModel;
		}

		/// <summary>
		/// Sums Loading minus Unloading quantities for entries of this line and ignores other entry
		/// types. For example, loading 10 and unloading 3 gives 7, valued at UnitPrice × 7. The
		/// same model instance is mutated and returned.
		/// </summary>
		private DocumentLinesModel updateWithInventaryFields(DatabaseEntities db, DocumentLinesModel documentLinesModel, ItemLeadgerEntry[] itemLeadgerEntries)
		{
			var itemLeadgers = itemLeadgerEntries.Where(w => w.DocumentLineId == documentLinesModel.ID).ToArray();
			double quantity = 0;
			foreach (var itemLeadger in itemLeadgers)
			{
				switch ((EntryType)itemLeadger.EntryType)
				{
					case EntryType.Loading:
						quantity += itemLeadger.Quantity;
						break;
					case EntryType.Unloading:
						quantity -= itemLeadger.Quantity;
						break;
				}
			}
			documentLinesModel.InventaryDifference = quantity;
			documentLinesModel.InventaryDifferenceValue = documentLinesModel.UnitPrice * quantity;
			return documentLinesModel;
		}

		/// <summary>
		/// Converts each entity in array order.
		/// </summary>
		private DocumentLinesModel[] getDocumentLines(DatabaseEntities db, DocumentLines[] lines)
		{
			var resultModel = new List<DocumentLinesModel>();
			foreach (var line in lines)
			{
				resultModel.Add(getDocumentLines(db, line));
			}
			return resultModel.ToArray();
		}
	}
}
