using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using DbManager.DbOperatons;

namespace DbManager
{
    public partial class DbManager
    {
        /// <summary>
        /// Proposes order lines for every active item the supplier has a reference for, optionally
        /// limited to one department. Stock is read in the given warehouse and the sell price in the
        /// default price group. With loadPromo the supplier's purchase promo and the lowest sell
        /// promo price are filled in; with loadMrp the quantity is what brings the stock up to the
        /// item's MRP, rounded up to whole packages. Otherwise quantities and totals stay at zero.
        /// Sell promos count only when active, not expired and not yet ended.
        /// </summary>
        private OrderLineItemModel[] getPreOrder(DatabaseEntities db, long supplierId, long warehouseId,
            bool loadPromo, bool loadMrp, long? departmentId)
        {
            long? defaultPriceGroup = db.ServerConfig.AsNoTracking().Select(s => s.DefaultPriceGroup).FirstOrDefault();
            if (defaultPriceGroup == null)
            {
                defaultPriceGroup = db.PriceGroups.AsNoTracking().Select(s => s.ID).FirstOrDefault();
            }

            var query = db.SuppliersReference.AsNoTracking()
                .Where(w => w.Supplier == supplierId && w.Items.State == (int)ItemState.Active);
            if (departmentId.HasValue)
            {
                query = query.Where(w => w.Items.Department == departmentId.Value);
            }

            var references = query
                .Include(i => i.Items)
                .Include(i => i.Items.Departments)
                .Include(i => i.Items.VAT1)
                .OrderBy(o => o.Items.Description)
                .ToArray();

            var itemIds = references.Select(s => s.Item).Distinct().ToArray();
            var stocks = db.ItemStocks.AsNoTracking()
                .Where(w => w.WarehouseId == warehouseId && itemIds.Contains(w.ItemId))
                .GroupBy(g => g.ItemId)
                .Select(s => new { ItemId = s.Key, Quantity = s.Sum(ss => ss.Quantity) })
                .ToDictionary(k => k.ItemId, v => v.Quantity);
            var prices = db.PriceTable.AsNoTracking()
                .Where(w => w.PriceGroupID == defaultPriceGroup && itemIds.Contains(w.ItemID))
                .Select(s => new { s.ItemID, s.Price })
                .ToArray()
                .GroupBy(g => g.ItemID)
                .ToDictionary(k => k.Key, v => v.First().Price);
            var sellPromoPrices = new Dictionary<long, double>();
            if (loadPromo)
            {
                var nowTicks = DateTime.Now.Ticks;
                sellPromoPrices = db.SellPromoDiscount.AsNoTracking()
                    .Where(w => itemIds.Contains(w.ID_Item) && w.SellPromo.Active && !w.SellPromo.Expired && w.SellPromo.ToDateTime >= nowTicks)
                    .GroupBy(g => g.ID_Item)
                    .Select(s => new { ItemId = s.Key, Price = s.Min(m => m.PriceDiscount) })
                    .ToDictionary(k => k.ItemId, v => v.Price);
            }

            var now = DateTime.Now;
            var lines = new List<OrderLineItemModel>();
            foreach (var reference in references)
            {
                var item = reference.Items;
                double stock;
                double? defaultStock = stocks.TryGetValue(item.ID, out stock) ? stock : (double?)null;
                double price;
                double? defaultPrice = prices.TryGetValue(item.ID, out price) ? price : (double?)null;

                var line = new OrderLineItemModel
                {
                    ItemID = item.ID,
                    SuppRefID = reference.ID,
                    SuppRef = reference.Reference,
                    Description = item.Description,
                    Department = item.Departments?.Department,
                    UM = item.UM.ToEnum<UMs>(),
                    PxC = item.PxC,
                    CxS = (int)item.CxS.GetValueOrDefault(),
                    SxP = (int)item.SxP.GetValueOrDefault(),
                    Vat = item.VAT1?.VatValue ?? 0,
                    UnitCost = reference.ListPrice > 0 ? reference.ListPrice : reference.LastPrice,
                    DefaultStock = defaultStock,
                    DefaultPrice = defaultPrice,
                    CreatedBy = "System",
                    CreationDate = now,
                    UpdateBy = "System",
                    UpdateDate = now
                };

                if (loadPromo)
                {
                    line.InPromo = reference.InPromo;
                    line.UnitCostPromo = reference.PricePromo;
                    line.SellPromo = item.Promo;
                    double sellPromoPrice;
                    if (sellPromoPrices.TryGetValue(item.ID, out sellPromoPrice))
                    {
                        line.SellPromoPrice = sellPromoPrice;
                    }
                }

                if (loadMrp && item.MRP.HasValue)
                {
                    var missing = (double)item.MRP.Value - defaultStock.GetValueOrDefault();
                    if (missing > 0)
                    {
                        if (item.PxC > 0)
                        {
                            line.Packages = (int)Math.Ceiling(missing / (double)item.PxC);
                            line.Quantity = line.Packages * (double)item.PxC;
                        }
                        else
                        {
                            line.Packages = 1;
                            line.Quantity = missing;
                        }
                    }
                }

                var cost = line.InPromo ? line.UnitCostPromo : line.UnitCost;
                line.TotalCostNoVat = Math.Round(cost * line.Quantity, 2);
                line.TotalCostVat = Math.Round(cost * line.Quantity * (1 + line.Vat), 2);
                lines.Add(line);
            }

            return lines.ToArray();
        }

        /// <summary>
        /// Adds a cash in/out movement to the payments ledger of the given document; the caller
        /// saves it. The document's customer or supplier decides the cycle, and a return is stored
        /// with a negative value.
        /// </summary>
        private void addPaymentLeadgerEntry(DatabaseEntities db, PaymentLeadgerEntry entry)
        {
            var document = db.Documents.AsNoTracking()
                .Where(w => w.ID == entry.DocId)
                .Select(s => new { s.CustomerId, s.SupplierId })
                .FirstOrDefault();

            db.PaymentsLeadgerEntry.Add(new PaymentsLeadgerEntry
            {
                CycleType = (int)(document?.SupplierId != null ? CycleType.Passive : CycleType.Active),
                DocumentId = entry.DocId,
                CustomerId = document?.CustomerId,
                SupplierId = document?.SupplierId,
                EntryDate = entry.CreationDate.Ticks,
                PaymentLineId = entry.DocLineId,
                PaymentMethodsId = entry.PaymentMethod,
                ValueLine = entry.IsReturn == 1 ? -entry.Value : entry.Value,
                // The ledger listing reads the entry's payment code and date, so the movement gets
                // a payment of its own. Posting reads a party and a payment line, which a till
                // movement lacks, so the entry is written closed: it is listed and never posted.
                Payments = new Payments { PaymentCode = entry.DocumentNumber, PaymentDate = entry.CreationDate.Ticks, PaymentsMethodsId = entry.PaymentMethod, Confirmed = true },
                Closed = true
            });
        }

        /// <summary>
        /// Writes the document's tickets as an Ergon sales file (VENDUTO.DAT, overwritten on every
        /// call) into directory and hands it to sendFileErgon. One "T" record opens each ticket,
        /// then one "V" record per sold line, one "P" record per tender and a closing "F" record
        /// with the ticket total. Amounts are in cents with a sign, quantities in thousandths.
        /// Failures are logged and not rethrown.
        /// </summary>
        private void sendSellToFileErgon(DatabaseEntities db, string directory, DocumentsModel documentsConfirmed, bool sendFromClient)
        {
            string fileName = "";
            var itemCodes = new Dictionary<long, string>();
            var itemDepartments = new Dictionary<long, string>();
            try
            {
                var barriers = db.CashBarrier.AsNoTracking().ToArray();
                var sb = new StringBuilder();
                var tickets = documentsConfirmed.DocLinesModel
                    .Where(w => w.DocLineType == DocumentLineType.Ticket)
                    .OrderBy(o => o.TicketDateTime)
                    .ToArray();

                foreach (var ticket in tickets)
                {
                    var cashNo = barriers.Where(w => w.ID == ticket.CashBarrierId).Select(s => s.CashCode).FirstOrDefault().ToString().PadLeft(3, '0').Right(3);
                    var ticketNo = (ticket.TicketNo ?? "").Split('-')[0].PadLeft(4, '0').Right(4);
                    var when = (ticket.TicketDateTime ?? documentsConfirmed.Date).ToString("ddMMyyyyHHmmss");
                    var head = when + cashNo + ticketNo;

                    sb.AppendLine("T" + head + (ticket.FidelityCard ?? "").Left(13).PadRight(13, ' '));

                    foreach (var line in documentsConfirmed.DocLinesModel.Where(w => w.DocLineType != DocumentLineType.Ticket
                        && w.DocLineType != DocumentLineType.NoShowInSell && w.DocLineTicketId == ticket.ID))
                    {
                        var itemCode = line.ItemCode ?? "";
                        var department = "000";
                        if (line.ItemId.HasValue)
                        {
                            var itemId = line.ItemId.Value;
                            if (!itemCodes.TryGetValue(itemId, out itemCode))
                            {
                                itemCode = db.Barcodes.AsNoTracking().Where(w => w.ItemId == itemId).OrderByDescending(o => o.PrimaryBarcode).Select(s => s.Barcode).FirstOrDefault();
                                if (itemCode.IsNullOrEmpties())
                                {
                                    itemCode = line.ItemCode ?? "";
                                }
                                itemCodes.Add(itemId, itemCode);
                            }
                            if (!itemDepartments.TryGetValue(itemId, out department))
                            {
                                department = db.Items.AsNoTracking().Where(w => w.ID == itemId).Select(s => s.Departments.DepartmentId).FirstOrDefault().ToString().PadLeft(3, '0').Right(3);
                                itemDepartments.Add(itemId, department);
                            }
                        }

                        var sign = line.DocLineType == DocumentLineType.RESO ? -1 : 1;
                        sb.AppendLine("V" + head
                            + itemCode.Left(13).PadRight(13, ' ')
                            + department
                            + ergonNumber(sign * Math.Abs(line.Quantity) * 1000, 8)
                            + ergonNumber(sign * Math.Abs(line.TotalLineVat) * 100, 10)
                            + ergonNumber(line.VatValue * 100, 2).Substring(1)
                            + (line.Description ?? "").Left(30).PadRight(30, ' '));
                    }

                    addErgonTender(sb, head, "01", ticket.PaymentCash);
                    addErgonTender(sb, head, "02", ticket.PaymentPos);
                    addErgonTender(sb, head, "03", ticket.PaymentTicket);
                    addErgonTender(sb, head, "04", ticket.PaymentCoupon);
                    addErgonTender(sb, head, "05", ticket.PaymentFidelity);
                    addErgonTender(sb, head, "06", ticket.Credits);

                    sb.AppendLine("F" + head
                        + ergonNumber(ticket.TotalLineVat * 100, 10)
                        + ergonNumber(ticket.TotalDiscount * 100, 10)
                        + ergonNumber(ticket.TotalItemTicket, 6));
                }

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                fileName = Path.Combine(directory, "VENDUTO.DAT");
                File.WriteAllText(fileName, sb.ToString());

                sendFileErgon(documentsConfirmed, directory, sendFromClient);
            }
            catch (DirectoryNotFoundException exDir)
            {
                Logger.Error("File:" + fileName);
                Logger.Error(exDir);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// One "P" tender record; a null, zero or negative amount writes nothing.
        /// </summary>
        private static void addErgonTender(StringBuilder sb, string head, string tenderCode, double? amount)
        {
            if (amount > 0)
            {
                sb.AppendLine("P" + head + tenderCode + ergonNumber(amount.Value * 100, 10));
            }
        }

        /// <summary>
        /// A sign followed by the rounded value padded with zeros: -12.5 cents at width 4 gives "-0013".
        /// </summary>
        private static string ergonNumber(double value, int width)
        {
            var rounded = (long)Math.Round(value, 0, MidpointRounding.AwayFromZero);
            return (rounded < 0 ? "-" : "+") + Math.Abs(rounded).ToString().PadLeft(width, '0');
        }

        /// <summary>
        /// Hands the sales file in directory to Ergon by starting directory/BATCH/Invio_Ticket.bat,
        /// unless the client sends it itself. The document is marked sent once it is handed over,
        /// and an event records the outcome; both happen in the background, after the call returns.
        /// </summary>
        private void sendFileErgon(DocumentsModel documentsConfirmed, string directory, bool sendFromClient)
        {
            // Runs in the background, like sendFileVeltatec: a confirmation calls this inside its
            // own transaction, which would otherwise hold back the updates below until it ends.
            System.Threading.Tasks.Task.Run(() =>
            {
                using (var db = new DatabaseEntities(false, 180))
                {
                    EventModel model;
                    var eventParams = new string[] { documentsConfirmed.Date.ToString("d"), documentsConfirmed.DocumentCode };
                    try
                    {
                        var sent = sendFromClient;
                        if (!sent)
                        {
                            var pathToBatch = Path.Combine(directory, "BATCH", "Invio_Ticket.bat");
                            if (File.Exists(pathToBatch))
                            {
                                sent = SchedulerWindowsHelper.ScheduleAndStart("InvioVendutoErgon", pathToBatch);
                            }
                            else
                            {
                                Logger.Error($"File '{pathToBatch}' for send sell not found");
                            }
                        }

                        if (sent)
                        {
                            db.Documents.Where(w => w.ID == documentsConfirmed.ID).UpdateFromQuery(u => new Documents { Sended = true });
                            model = new EventModel
                            {
                                HeaderKey = "SendFileErgonHeader",
                                HeaderParams = eventParams,
                                BodyKey = "SendFileErgondBody",
                                BodyParams = eventParams,
                                Priority = Priority.High,
                                Checked = false,
                                Timestamp = DateTime.Now
                            };
                        }
                        else
                        {
                            model = new EventModel
                            {
                                HeaderKey = "SendErrorFileErgonHeader",
                                HeaderParams = eventParams,
                                BodyKey = "SendErrorFileErgonBody",
                                BodyParams = eventParams,
                                Priority = Priority.High,
                                Checked = false,
                                Timestamp = DateTime.Now
                            };
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                        model = new EventModel
                        {
                            HeaderKey = "SendErrorFileErgonHeader",
                            HeaderParams = eventParams,
                            BodyKey = "SendErrorFileErgonBody",
                            BodyParams = eventParams,
                            Priority = Priority.High,
                            Checked = false,
                            Timestamp = DateTime.Now
                        };
                    }
                    addOrUpdateEvent(db, model);
                }
            });
        }

        /// <summary>
        /// Adds one line to the open sell document of the cash barrier, or updates that document's
        /// line with the model's ID; the document's other lines stay as they are. The open sell
        /// document is the newest unconfirmed document of the barrier's sell type (OPENSELL on a
        /// fiscal register, MGCOPENSELL otherwise) whose code ends with "." and the barrier code,
        /// as addLineToDocument codes it. The line is written at once, on the barrier, with the
        /// ticket fields that getDocumentLines reads back.
        /// </summary>
        private void addOrUpdateDocumentLines(DatabaseEntities db, DocumentLinesModel documentLineModel, DbOperatons.CashBarrier barrier)
        {
            int sellType = (int)(barrier.IsRt == 1 ? DocTypes.OPENSELL : DocTypes.MGCOPENSELL);
            string codeEnd = "." + barrier.BarrierCode;
            var document = db.Documents.AsNoTracking()
                .Where(w => w.Type == sellType && !w.Confirmed && w.Code.EndsWith(codeEnd))
                .OrderByDescending(o => o.ID)
                .FirstOrDefault();
            if (document == null)
            {
                throw new global::Common.DBException("No open sell document found for barrier id = " + barrier.ID);
            }

            DocumentLines docLine = null;
            if (documentLineModel.ID != 0)
            {
                docLine = db.DocumentLines.AsNoTracking()
                    .Include(i => i.DocumentLineIngredients)
                    .FirstOrDefault(w => w.ID == documentLineModel.ID && w.DocumentId == document.ID);
            }
            bool isNew = docLine == null;
            if (isNew)
            {
                docLine = new DocumentLines
                {
                    DocumentId = document.ID,
                    CreatedBy = document.UpdateBy,
                    CreationDate = document.UpdateDate
                };
            }

            addOrUpdateDocumentLinesCommon(db, document, docLine, documentLineModel);
            docLine.CashId = barrier.ID;
            docLine.DocLineTicketId = documentLineModel.DocLineTicketId;
            docLine.CustomerID = documentLineModel.CustomerID;
            docLine.FidelityCard = documentLineModel.FidelityCard;
            docLine.Coupons2 = documentLineModel.Coupons;
            docLine.DateTimeTicket = documentLineModel.TicketDateTime?.Ticks;
            docLine.TicketsNumber = documentLineModel.TicketsNumber;
            docLine.TicketSingleValue = documentLineModel.TicketSingleValue;
            docLine.PaymentCash = documentLineModel.PaymentCash;
            docLine.PaymentPos = documentLineModel.PaymentPos;
            docLine.PaymentTicket = documentLineModel.PaymentTicket;
            docLine.PaymentBankCheck = documentLineModel.PaymentCoupon;
            docLine.PaymentFidelity = documentLineModel.PaymentFidelity;
            docLine.Credits = documentLineModel.Credits;
            docLine.CashIn = documentLineModel.CashIn;
            docLine.CashOut = documentLineModel.CashOut;
            docLine.Quotations = documentLineModel.Quotation;
            docLine.Closed = documentLineModel.Closed;
            docLine.Confirmed = documentLineModel.Confirmed;

            if (isNew)
            {
                db.DocumentLines.SingleInsert(docLine);
            }
            else
            {
                db.DocumentLines.SingleUpdate(docLine);
            }
            addOrUpdateDocumentLineIngredients(db, docLine, documentLineModel.Ingredients);
        }

        /// <summary>
        /// The largest number of prices (price table rows, one per price group) that any item
        /// matching the filter has; 0 when no item matches.
        /// </summary>
        private int getItemsMaxPriceCount(DatabaseEntities db, global::Common.Model.Filter.ItemsFilter filter)
        {
            var itemsFilter = getItemsFilter(db, filter);
            return db.Items.AsNoTracking()
                .Where(itemsFilter)
                .Select(s => (int?)s.PriceTable.Count())
                .Max() ?? 0;
        }

        /// <summary>
        /// The number of covers served: the covers of the restaurant table documents, from the day
        /// of DateStart on (every day without it), only document DocId when it is set.
        /// </summary>
        private int getCoversFrequency(DatabaseEntities db, global::Common.Model.Filter.DocumentLinesFilter filter)
        {
            int tableType = (int)DocumentType.Table;
            var query = db.Documents.AsNoTracking().Where(w => w.Type == tableType && w.Covers > 0);
            if (filter.DateStart.HasValue)
            {
                long dateStart = filter.DateStart.Value.Date.Ticks;
                query = query.Where(w => w.Date >= dateStart);
            }
            if (filter.DocId != 0)
            {
                long docId = filter.DocId;
                query = query.Where(w => w.ID == docId);
            }
            return query.Sum(s => s.Covers) ?? 0;
        }
    }
}
