using System;
using System.IO;
using System.Linq;
using Common;
using Common.Enum;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using Xunit;

namespace DbManager.Tests
{
    public class CashRegisterTests : StandInTest
    {
        /// <summary>
        /// Fixed time stamp for the rows the tests build. The clean-up test uses DateTime.Now
        /// instead, because its cut-offs are measured from the real clock.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2026, 3, 2, 10, 0, 0);
        private static readonly ServerMapModel[] NoMaps = new ServerMapModel[0];

        /// <summary>
        /// Zero until Catalogue runs.
        /// </summary>
        private long warehouseId, itemId;

        /// <summary>
        /// Instance hands out an IDbDocuments, and the cast shows that the object behind it is the
        /// DbManager itself. Tests can therefore call the class's own methods and the interface's
        /// methods on one instance.
        /// </summary>
        private static global::DbManager.DbManager Manager(out IDbDocuments documents)
        {
            global::DbManager.DbManager.Instance(out documents);
            return (global::DbManager.DbManager)documents;
        }

        /// <summary>A warehouse and an item, through the library.</summary>
        private void Catalogue()
        {
            global::DbManager.DbManager.Instance(out IDbVat vats, out IDbDepartment departments, out IDbItemsCategories categories, out IDbWarehouse warehouses, out IDbItems items);
            // The VAT, department and category ids feed the item below.
            var vatId = vats.AddOrUpdateVat(new VatModel { VatCode = "22", VatValue = 0.22, UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps }).ID;
            var departmentId = departments.AddOrUpdateDepartment(new DepartmentModel { DepartmentID = 7, Department = "Deli", UpdateDate = Now, ServerMaps = NoMaps }).ID;
            var categoryId = categories.AddOrUpdateItemsCategory(new ItemsCategoryModel { Category = "Cheese", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps }, false).ID;
            warehouseId = warehouses.AddOrUpdateWarehouse(new WarehouseModel { Warehouse = "Main", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps }).ID;
            Assert.True(items.AddOrUpdateItem(new ItemModel
            {
                ItemCode = "300", Description = "Ham", ShortDescription = "Ham", VatId = vatId, DepartmentId = departmentId, CategoryId = categoryId,
                UpdateBy = "t", UpdateDate = Now, Barcodes = new BarcodeModel[0], PluModels = new PluModel[0], ServerMaps = NoMaps, PriceTable = new PriceTableModel[0],
                SupplierReferences = new SupplierReferenceModel[0], BillOfMaterials = new BillOfMaterialModel[0], RestaurantIngredients = new RestaurantItemIngredientModel[0],
            }));
            // Single fails unless the catalogue holds exactly this one item.
            itemId = items.GetItems(new ItemsFilter(false, false, false) { All = true }).Single().ID;
        }

        /// <summary>The licence refuses registers through the library, so they go straight into the database.</summary>
        private long StoreRegister(string barrierCode, int isRt = 0)
        {
            using (var db = new DatabaseEntities(false))
            {
                // CreationDate and UpdateDate are stored as ticks. Session and HeaderCode are
                // built from barrierCode, so each register differs; isRt = 1 marks a fiscal
                // register.
                var row = new CashBarrier { CashName = "Till " + barrierCode, CashType = 2, CashCode = 3, Warehouse = warehouseId, Enabled = true, BarrierCode = barrierCode, Session = "S" + barrierCode, HeaderCode = "H" + barrierCode, IsRt = isRt, Description = "", SerialNo = "", CreatedBy = "t", UpdateBy = "t", CreationDate = Now.Ticks, UpdateDate = Now.Ticks };
                db.CashBarrier.Add(row);
                db.SaveChanges();
                // The ID is filled in by SaveChanges from the table's generated key.
                return row.ID;
            }
        }

        private static CashBarrier Register(long id)
        {
            using (var db = new DatabaseEntities(true))
            {
                // AsNoTracking makes each call read the values now in the table, not an entity
                // cached by a context.
                return db.CashBarrier.AsNoTracking().Single(s => s.ID == id);
            }
        }

        [StandInFact]
        public void The_last_register_gets_the_restaurant_table_state_and_operator()
        {
            Catalogue();
            var manager = Manager(out _);
            var first = StoreRegister("11");
            var last = StoreRegister("12");

            // The last register is the one stored last, here "12".
            Assert.Equal(last, manager.getLastRestaurantBarrier());
            // With (3, 1), Restaurant takes the model's ID 40, RestaurantState 3 and TakeAway 1;
            // updateOpenedOperator writes its text into Notes.
            Assert.True(manager.updateLastCashBarrier(new RestaurantModel { ID = 40 }, 3, 1));
            Assert.True(manager.updateOpenedOperator("anna open"));
            var row = Register(last);
            Assert.Equal((3, 40L, 1, "anna open"), (row.RestaurantState, row.Restaurant, row.TakeAway, row.Notes));

            // Given only the model, the call changes Restaurant to 41 and keeps the earlier state
            // 3 and take-away 1.
            Assert.True(manager.updateLastCashBarrier(new RestaurantModel { ID = 41 }));
            row = Register(last);
            Assert.Equal((3, 41L, 1), (row.RestaurantState, row.Restaurant, row.TakeAway));
            var untouched = Register(first);
            // The first register keeps all four columns null.
            Assert.Equal((null, null, null, null), (untouched.RestaurantState, untouched.Restaurant, untouched.TakeAway, untouched.Notes));
        }

        [StandInFact]
        public void Clean_ups_remove_only_old_unknown_codes_of_the_device_and_old_negative_entries_and_keep_one_run_record()
        {
            Catalogue();
            var manager = Manager(out _);
            // Thirty-one days back lies past the cut-off; row D, at 29 days, stays.
            var old = DateTime.Now.AddDays(-31);
            // Nothing in the library writes unknown scanned codes or ledger entries: they go straight in.
            using (var db = new DatabaseEntities(false))
            {
                db.TrCode.Add(new TrCode { Code = "A", Device = 5, ItemId = itemId, Registration = old });
                db.TrCode.Add(new TrCode { Code = "B", Device = null, ItemId = itemId, Registration = old });
                db.TrCode.Add(new TrCode { Code = "C", Device = 6, ItemId = itemId, Registration = old });
                db.TrCode.Add(new TrCode { Code = "D", Device = 5, ItemId = itemId, Registration = DateTime.Now.AddDays(-29) });
                db.ItemLeadgerEntry.Add(new ItemLeadgerEntry { EntryType = -1, EntryDate = DateTime.Now.AddDays(-8).Ticks, ItemId = itemId, WarehouseId = warehouseId, Quantity = 1 });
                db.ItemLeadgerEntry.Add(new ItemLeadgerEntry { EntryType = -1, EntryDate = DateTime.Now.AddDays(-6).Ticks, ItemId = itemId, WarehouseId = warehouseId, Quantity = 2 });
                db.ItemLeadgerEntry.Add(new ItemLeadgerEntry { EntryType = 1, EntryDate = DateTime.Now.AddDays(-8).Ticks, ItemId = itemId, WarehouseId = warehouseId, Quantity = 3 });
                db.SaveChanges();
            }

            // A device code that is not a number makes the clean-up return false.
            Assert.False(manager.clearOldCodeNoFound(new DevicesConfigModel { DeviceCode = "till" }));
            // For device "5", A (device 5) and B (no device) are removed. C belongs to device 6
            // and D is too recent, so both are kept.
            Assert.True(manager.clearOldCodeNoFound(new DevicesConfigModel { DeviceCode = "5" }));
            // Of the ledger rows, only the negative entry from eight days back goes. The negative
            // one from six days back and the positive one from eight days back stay.
            Assert.True(manager.clearOldItemRegisStock(null));
            using (var db = new DatabaseEntities(true))
            {
                Assert.Equal(new[] { "C", "D" }, db.TrCode.Select(s => s.Code).OrderBy(o => o).ToArray());
                Assert.Equal(new[] { 2.0, 3.0 }, db.ItemLeadgerEntry.Select(s => s.Quantity).OrderBy(o => o).ToArray());
                // A single run record is kept, with Days 1 and a LastExecution within the last
                // minute.
                var run = db.CleanOldCodeNotFoundDays.Single();
                Assert.Equal(1, run.Days);
                Assert.True(run.LastExecution > DateTime.Now.AddMinutes(-1));
            }
        }

        [StandInFact]
        public void Register_lines_go_into_one_open_sell_document_per_register_and_cash_movements_into_the_payments_ledger()
        {
            Catalogue();
            var manager = Manager(out var documents);
            // With no register stored yet, adding a line throws DBException.
            Assert.Throws<DBException>(() => manager.addLineToDocument(4, new DocumentLinesModel { CashBarrierId = 1 }, false, out _));
            var till = StoreRegister("20");
            var newest = StoreRegister("21", 1);

            // An item line for a known register opens a sell document. docId stays null, and the
            // new document's id comes back in undo.Nuovo.
            var undo = manager.addLineToDocument(4, new DocumentLinesModel { CashBarrierId = till, Device = "4", Registration = Now, DocLineType = DocumentLineType.ItemLine, ItemId = itemId, Quantity = 2, TotalLineVat = 5, TicketNo = "7-1" }, false, out long? docId);
            Assert.Null(docId);
            var sellId = Assert.Single(undo.Nuovo).Id;
            // A CASHINOUT line naming that document through DocLineTicketId joins it. It also
            // writes the single payments-ledger entry: 20, payment method 1.
            manager.addLineToDocument(4, new DocumentLinesModel { CashBarrierId = till, Registration = Now, DocLineType = DocumentLineType.CASHINOUT, DocLineTicketId = sellId, Quantity = 20 }, true, out docId);
            var sell = Assert.Single(documents.GetDocuments(new DocumentsFilter { All = true }));
            // The code joins 4 and the register's BarrierCode "20" as "4.20". A non-fiscal
            // register gives CashSell.
            Assert.Equal((sellId, "4.20", DocumentType.CashSell, warehouseId), (sell.ID, sell.DocumentCode, sell.DocumentType, sell.Warehouse.ID));
            Assert.Equal(new[] { 2.0, 20.0 }, documents.GetDocument(sellId, true).DocLinesModel.Select(s => s.Quantity).OrderBy(o => o).ToArray());
            // HasLines becomes 1 only on the register that received lines.
            Assert.Equal((1, 0), (Register(till).HasLines, Register(newest).HasLines));

            // An unknown register falls back to the newest one, a fiscal (RT) one.
            manager.addLineToDocument(4, new DocumentLinesModel { CashBarrierId = newest + 9, Registration = Now, DocLineType = DocumentLineType.ItemLine, ItemId = itemId, Quantity = 1 }, false, out docId);
            // The fallback register is fiscal (IsRt 1), so its document is "4.21" of type
            // SellCashBarrier.
            Assert.Equal(new[] { ("4.20", DocumentType.CashSell), ("4.21", DocumentType.SellCashBarrier) }, documents.GetDocuments(new DocumentsFilter { All = true }).Select(s => (s.DocumentCode, s.DocumentType)).OrderBy(o => o.DocumentCode).ToArray());
            Assert.Equal(1, Register(newest).HasLines);
            using (var db = new DatabaseEntities(true))
            {
                var entry = db.PaymentsLeadgerEntry.Single();
                Assert.Equal((sellId, 20.0, 1L), (entry.DocumentId, entry.ValueLine, entry.PaymentMethodsId));
            }
            global::DbManager.DbManager.Instance(out IDbPaymentLeadgerEntry ledger, out IDbPayment payments);
            Assert.Equal("4.20", Assert.Single(ledger.GetPaymentLeadgerEntryModels(new PaymentsLeadgerEntryFilter { All = true })).DocumentCode);
            // ProcessPaymentLedgerEntry returns a task whose result is true here.
            Assert.True(payments.ProcessPaymentLedgerEntry().Result);
        }

        [StandInFact]
        public void Veltatec_hand_over_marks_the_document_sent_and_records_an_event_or_the_error()
        {
            Catalogue();
            var manager = Manager(out var documents);
            // Lines and meat controls are passed as empty lists.
            var sale = documents.AddOrUpdateDocument(new DocumentsModel(DocumentType.CashSell) { Date = Now.Date, DocumentCode = "SELL-1", Warehouse = new WarehouseModel { ID = warehouseId }, UpdateBy = "t", UpdateDate = Now, DocLinesModel = new System.Collections.Generic.List<DocumentLinesModel>(), MeatControls = new System.Collections.Generic.List<MeatControlModel>() }, false);

            var folder = Path.Combine(Folder, "veltatec");
            // Without BATCH/Invio_Ticket.bat in ErgoPath, the document stays unsent and an error
            // event is recorded.
            manager.sendFileVeltatec(new DevicesConfigModel { ErgoPath = folder }, sale, false);
            Assert.False(documents.GetDocument(sale.ID, false).Sended);
            Directory.CreateDirectory(Path.Combine(folder, "BATCH"));
            File.WriteAllText(Path.Combine(folder, "BATCH", "Invio_Ticket.bat"), "echo sent > ../sent\n");
            // Once the batch file exists, the document is marked sent and the file is run.
            manager.sendFileVeltatec(new DevicesConfigModel { ErgoPath = folder }, sale, false);
            Assert.True(documents.GetDocument(sale.ID, false).Sended);
            // The script may still be running when the call returns, so the test polls up to 100
            // times at 100 ms, about ten seconds, for its output.
            for (int i = 0; i < 100 && !File.Exists(Path.Combine(folder, "sent")); i++) System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(Path.Combine(folder, "sent")));
            // An empty ErgoPath records a second error event.
            manager.sendFileVeltatec(new DevicesConfigModel(), sale, false);
            using (var db = new DatabaseEntities(true))
            {
                Assert.Equal(new[] { "SendErrorFileVeltatecHeader", "SendFileVeltatecHeader", "SendErrorFileVeltatecHeader" }, db.Events.OrderBy(o => o.ID).Select(s => s.HeaderKey).ToArray());
                // The event parameters are the document date in short date format, then '|', then
                // the document code.
                Assert.Equal(Now.Date.ToString("d") + "|SELL-1", db.Events.First().HeaderParams);
            }
        }
    }
}
