/*
 * Tests the DbManager services for documents, numerations, rates, payments, orders, ledgers and
 * accounting accounts against a database, with each test building its own data. Setup fills
 * instance fields with the warehouse, supplier, customer, payment method and the id of the only
 * item. The builders Order, Document, Line and PaymentType read those fields, so Setup must run
 * before any of them. Services come from Lib.Instance out parameters, and Manager casts the
 * IDbInterface instance for the calls the test makes on the concrete class. PaidInvoice chains
 * Setup, a payment numeration, a two-rate invoice and a payment of its first rate for the rate and
 * ledger tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Enum;
using Common.Model;
using Common.Model.Filter;
using Common.Model.Imports;
using DbManager.Interfaces;
using Xunit;
using Lib = DbManager.DbManager;

namespace DbManager.Tests
{
    public class DocumentsTests : StandInTest
    {
        /// <summary>
        /// Read once, so every timestamp, document date and rate expiry in these tests comes from
        /// the same instant; the rate expiry checks subtract Now.Date from RateExp.
        /// </summary>
        static readonly DateTime Now = DateTime.Now;
        /// <summary>
        /// Empty arrays handed to models that take server maps or other locations, so those
        /// collections are set to an empty array instead of null.
        /// </summary>
        static readonly ServerMapModel[] NoMaps = new ServerMapModel[0];
        static readonly OtherLocationModel[] NoPlaces = new OtherLocationModel[0];

        /// <summary>
        /// Filled by Setup by listing all items and taking the only one. Single throws unless the
        /// database holds exactly one item at that point.
        /// </summary>
        long itemId;
        /// <summary>
        /// Filled by Setup and read by the builders and by assertions that filter on the supplier,
        /// customer or warehouse id.
        /// </summary>
        WarehouseModel warehouse;
        SupplierModel supplier;
        CustomerModel customer;
        PaymentMethodsModel method;

        /// <summary>Server config, VAT, department, category, price group, warehouse, supplier, one item, customer and payment method.</summary>
        void Setup(string itemCode = "1001", long numerationId = 0)
        {
            // Each Instance overload returns several service interfaces through out parameters;
            // these three calls supply every service Setup uses.
            Lib.Instance(out IDbServerConfig config, out IDbVat vats, out IDbDepartment departments, out IDbItemsCategories categories);
            Lib.Instance(out IDbItems items, out IDbPriceGroups priceGroups, out IDbWarehouse warehouses, out IDbSuppliers suppliers);
            Lib.Instance(out IDbCustomers customers, out IDbPaymentMethods methods);
            // Stored with the Single server type; one test later stores a config with the
            // BackOffice type.
            config.AddOrUpdateServerConfig(new ServerConfigModel { ServerType = ServerType.Single });
            // The 0.22 VAT value is the same one Line puts on every document line.
            var vat = vats.AddOrUpdateVat(new VatModel { VatCode = "22", VatValue = 0.22, UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            var department = departments.AddOrUpdateDepartment(new DepartmentModel { DepartmentID = 1, Department = "Grocery", UpdateDate = Now, ServerMaps = NoMaps });
            var category = categories.AddOrUpdateItemsCategory(new ItemsCategoryModel { Category = "Pasta", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps }, false);
            var priceGroup = priceGroups.AddOrUpdatePriceGroup(new PriceGroupsModel { PriceGroup = "Base", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            warehouse = warehouses.AddOrUpdateWarehouse(new WarehouseModel { Warehouse = "Main", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            supplier = suppliers.AddOrUpdateSupplier(new SupplierModel { Society = "Mill Ltd", UpdateBy = "t", UpdateDate = Now, OtherLocations = NoPlaces, ServerMaps = NoMaps });
            // The item has one supplier reference, M-1 at list price 1.2, which GetPreOrder later
            // returns as SuppRef and UnitCost. The item code and numeration id parameters let the
            // numeration test store an item that uses a code it has drawn.
            items.AddOrUpdateItem(new ItemModel
            {
                ItemCode = itemCode, NumerationID = numerationId, Description = "Spaghetti", VatId = vat.ID, DepartmentId = department.ID, CategoryId = category.ID, UpdateBy = "t", UpdateDate = Now,
                Barcodes = new BarcodeModel[0], SupplierReferences = new[] { new SupplierReferenceModel { SupplierId = supplier.ID, Reference = "M-1", ListPrice = 1.2, UpdateBy = "t", UpdateDate = Now } }, PriceTable = new PriceTableModel[0], BillOfMaterials = new BillOfMaterialModel[0],
                RestaurantIngredients = new RestaurantItemIngredientModel[0], PluModels = new PluModel[0], ServerMaps = NoMaps,
            });
            // The item id is read back by query rather than from the AddOrUpdateItem call.
            itemId = items.GetItems(new ItemsFilter(false, false, false) { All = true }).Single().ID;
            // The customer is linked to the price group stored above.
            customer = customers.AddOrUpdateCustomer(new CustomerModel { Customer = "Rossi", PriceGroup = priceGroup, UpdateBy = "t", UpdateDate = Now, OtherLocations = NoPlaces, ServerMaps = NoMaps });
            // PaymentType links every payment type to this method, and the payment test tries to
            // delete it.
            method = methods.AddOrUpdatePaymentMethod(new PaymentMethodsModel { PaymentMethods = "Bank transfer", ServerMaps = NoMaps });
        }

        /// <summary>
        /// Builds an unsaved supplier order with one line for the Setup item. TotalItems is the
        /// quantity cut to an int, and the line cost is quantity times 1.2, so quantity 10 gives
        /// TotalCostNoVat 12.
        /// </summary>
        OrderModel Order(string code, double quantity)
        {
            return new OrderModel
            {
                OrderCode = code, DateOrder = Now, Supplier = supplier, Warehouse = warehouse, TotalItems = (int)quantity, UpdateBy = "t", UpdateDate = Now,
                OrderLinesItem = new[] { new OrderLineItemModel { ItemID = itemId, Description = "Spaghetti", Quantity = quantity, UM = UMs.Pezzi, UnitCost = 1.2, TotalCostNoVat = quantity * 1.2 } },
            };
        }

        /// <summary>
        /// The cast to the concrete class gives access to GetSellCashTicket, CanDeleteDocument,
        /// GetSummaryCustInvoice and ConvertIntoInvoice. The cast throws InvalidCastException if
        /// the instance is of another type.
        /// </summary>
        static Lib Manager()
        {
            Lib.Instance(out IDbInterface manager);
            return (Lib)manager;
        }

        /// <summary>
        /// Stores a new payment type on the Setup method, named after its rate count. The first
        /// rate falls due 30 days out, with 30 days between rates, so three rates fall due at 30,
        /// 60 and 90 days. Each call adds a new type.
        /// </summary>
        PaymentTypesModel PaymentType(int rates, bool autoClosed = false)
        {
            Lib.Instance(out IDbPaymentTypes types);
            return types.AddOrUpdatePaymentType(new PaymentTypesModel
            {
                PaymentType = rates + " rates", RateTotal = rates, PaymentMethodsId = method.ID, AutoClosed = autoClosed,
                BeforeFirstRate = TimeSpan.FromDays(30), BetweenRate = TimeSpan.FromDays(30), ServerMaps = NoMaps,
            });
        }

        /// <summary>
        /// Builds an unsaved document with one item line. Total, TotalNoVat and the line totals are
        /// all quantity times price with no VAT added, so 20 at 5 gives 100. Supplier is set only
        /// for supplier delivery notes and credit notes, and Customer only for customer invoices.
        /// Every document gets the code type plus "-1", so two documents of one type share a code
        /// unless it is changed.
        /// </summary>
        DocumentsModel Document(DocumentType type, double quantity, double price, long? paymentTypeId = null, bool confirmed = false)
        {
            var total = quantity * price;
            return new DocumentsModel(type)
            {
                Confirmed = confirmed,
                Date = Now.Date, DocumentCode = type + "-1", Warehouse = warehouse, PaymentTypeId = paymentTypeId,
                Supplier = type == DocumentType.SupplierDeliveryNote || type == DocumentType.CreditNote ? supplier : null,
                Customer = type == DocumentType.CustomerInvoice ? customer : null,
                Total = total, TotalNoVat = total, TotalRow = 1, TotalItems = quantity, UpdateBy = "t", UpdateDate = Now,
                MeatControls = new List<MeatControlModel>(),
                DocLinesModel = new List<DocumentLinesModel>
                {
                    Line(quantity, price),
                },
            };
        }

        /// <summary>
        /// The line carries VatValue 0.22, but its totals with and without VAT are both quantity
        /// times price, matching the document totals set by Document.
        /// </summary>
        DocumentLinesModel Line(double quantity, double price)
        {
            return new DocumentLinesModel { ItemId = itemId, Description = "Spaghetti", DocLineType = DocumentLineType.ItemLine, Quantity = quantity, UnitPrice = price, VatValue = 0.22, TotalLineVat = quantity * price, TotalLineNoVat = quantity * price };
        }

        /// <summary>A customer invoice of 100 on two rates, saved, confirmed (making its rates), with its first rate paid.</summary>
        DocumentsModel PaidInvoice()
        {
            Setup();
            Lib.Instance(out IDbDocuments documents, out IDbNumerations numerations, out IDbRates rates);
            // A PaymentCode series is stored before any rate is paid; with no such series, the
            // numeration test expects TakeValue for PaymentCode to throw.
            numerations.AddOrUpdateNumeration(new NumerationsModel { NumerationType = NumerationType.PaymentCode, Name = "Payments", Prefix = "RC", Start = 0, Step = 1, UpdateBy = "t", UpdateDate = Now });
            // The total is 20 × 5 = 100 on a two-rate type, so each rate is 50.
            var invoice = documents.AddOrUpdateDocument(Document(DocumentType.CustomerInvoice, 20, 5, PaymentType(2).ID), false);
            // Saved first unconfirmed, then saved again with Confirmed set; this second save is
            // the step that makes the rates.
            invoice.Confirmed = true;
            invoice = documents.AddOrUpdateDocument(invoice, false);
            // Taking the single rate with NRate 1 over all rates works only while this invoice is
            // the only document with rates.
            var first = rates.GetRates(new RatesFilter { All = true }).Single(r => r.NRate == 1);
            // UpdateBy is set on the rate before it is paid; the rates test does the same before
            // paying the second rate.
            first.UpdateBy = "t";
            Assert.True(rates.PaymentRate(first, "cash", Now).Result);
            return invoice;
        }

        [StandInFact]
        public void Supplier_note_and_customer_invoice_are_stored_confirmed_validated_summed_and_deleted()
        {
            Setup();
            Lib.Instance(out IDbDocuments documents);
            var paymentType = PaymentType(1);

            // A supplier packing slip of 10 at 2.5 is saved unconfirmed and must pass validation.
            var note = documents.AddOrUpdateDocument(Document(DocumentType.DocSuppPackingSlip, 10, 2.5), false);
            Assert.True(documents.ValidationDocument(note).Result);
            var line = Assert.Single(documents.GetDocumentLines(new DocumentLinesFilter { DocId = note.ID, All = true }));
            // The cash ticket read for the note's only line repeats its quantity of 10 and has no
            // lines of its own.
            var ticket = Manager().GetSellCashTicket(line.ID);
            Assert.Equal(new[] { 10d, 10d }, new[] { line.Quantity, ticket.Ticket.Quantity });
            Assert.Empty(ticket.Lines);
            // Deletion is allowed while the note is unconfirmed. After ConfirmedDocument it is
            // refused, and DeleteDocument returns false instead of throwing.
            Assert.True(Manager().CanDeleteDocument(note.ID).Result);
            note = documents.ConfirmedDocument(note, false);
            Assert.True(note.Confirmed);
            Assert.False(Manager().CanDeleteDocument(note.ID).Result);
            Assert.False(documents.DeleteDocument(note.ID));

            // 4 at 5 gives a total of 20 on a single-rate type, so its one rate is also 20.
            var invoice = documents.AddOrUpdateDocument(Document(DocumentType.CustomerInvoice, 4, 5, paymentType.ID), false);
            invoice.Confirmed = true;
            invoice = documents.AddOrUpdateDocument(invoice, false);
            // Two confirmed documents: the confirmed packing slip and this invoice.
            Assert.Equal(2, documents.GetCount(new DocumentsFilter { Confirmed = true }));
            // The summary for the customer covers only the invoice: one row, a total of 20, and
            // the same without VAT.
            var summary = Manager().GetSummaryCustInvoice(new DocumentsFilter { CustomerId = customer.ID });
            Assert.Equal(new[] { 1, 20d, 20d }, new[] { summary.TotalRow, summary.Total, summary.TotalNoVat });
            Lib.Instance(out IDbRates rates);
            Assert.Equal(20, Assert.Single(rates.GetRates(new RatesFilter { CustomerId = customer.ID })).RateValue);

            // A customer delivery note is converted into a customer invoice and keeps its id. It
            // is then deleted, and RevertDocuments returns false for that id.
            var draft = documents.AddOrUpdateDocument(Document(DocumentType.CustomerDeliveryNote, 1, 5), false);
            Manager().ConvertIntoInvoice(new[] { draft.ID }, DocumentType.CustomerInvoice);
            Assert.Equal(DocumentType.CustomerInvoice, documents.GetDocument(draft.ID, false).DocumentType);
            Assert.True(documents.DeleteDocuments(new[] { draft.ID }));
            Assert.False(documents.RevertDocuments(new[] { draft.ID }, "t"));
            // After the deletion only the note and the invoice remain; the ids are compared in
            // ascending order.
            Assert.Equal(new[] { note.ID, invoice.ID }, documents.GetDocuments(new DocumentsFilter { All = true }).Select(d => d.ID).OrderBy(id => id));
        }

        [StandInFact]
        public void Supplier_lines_loaded_from_the_import_buffer_keep_each_row_sign_and_mark_only_that_date_imported()
        {
            // No Setup here: the rows go straight into the import buffer under the file name F1.
            Lib.Instance(out IDbImportsBuffer buffer, out IDbDocuments documents);
            // Every row has price 10, so its line total is 10 times its quantity.
            Func<int, double, DateTime, ImportModel> row = (n, quantity, date) => new ImportDocumentModel("F1", ImportType.Document) { RowNumber = n, Reference = "R" + n, Price = 10, VatValue = 0.22, Quantity = quantity, DateDocument = date, DateImport = Now };
            // Two rows dated today, with quantities -1 and 2, and one row dated a week earlier.
            Assert.True(buffer.UpdateImportedBuffer(new[] { row(1, -1, Now.Date), row(2, 2, Now.Date), row(3, 1, Now.Date.AddDays(-7)) }));

            // Loading today's lines for F1 gives -10 and 20. The negative quantity keeps its sign,
            // and the week-old row is not returned.
            Assert.Equal(new[] { -10.0, 20.0 }, documents.LoadDocLine(0, 0, "F1", Now.Date).Select(l => l.TotalLineNoVat).ToArray());
            // Exactly one buffer row is still in the Create state afterwards, which is how the
            // test checks that only the rows of the loaded date were marked.
            Assert.Equal(1, buffer.GetImportedBufferCount(new ImportModelFilter { ImportType = ImportType.Document, ImportState = new[] { ImportState.Create } }));
        }

        [StandInFact]
        public void Document_type_decides_confirmation_revert_and_duplicate_validation()
        {
            Setup();
            Lib.Instance(out IDbDocuments documents);
            // ConfirmedDocument returns null for a null document and for a restaurant order.
            Assert.Null(documents.ConfirmedDocument(null, false));
            Assert.Null(documents.ConfirmedDocument(new DocumentsModel(DocumentType.RestaurantOrder), false));

            // An inventory merges its lines per item when confirmed and can then not be set back.
            var inventory = Document(DocumentType.DocInventory, 3, 2);
            // A second line for the same item, 2 at 2, is added beside the first line of 3 at 2.
            inventory.DocLinesModel.Add(Line(2, 2));
            inventory = documents.ConfirmedDocument(documents.AddOrUpdateDocument(inventory, false), false);
            // The two lines merge into one: quantity 3 + 2 = 5 and cost 5 × 2 = 10.
            Assert.Equal(5, Assert.Single(inventory.DocLinesModel).Quantity);
            Assert.Equal(new[] { 5d, 10d }, new[] { inventory.TotalItems, inventory.TotalCost });
            // Saving the confirmed inventory back as unconfirmed throws.
            inventory.Confirmed = false;
            Assert.Throws<Exception>(() => documents.AddOrUpdateDocument(inventory, false));

            // Only some types can be reverted: a confirmed credit note can, an inventory cannot.
            var credit = documents.AddOrUpdateDocument(Document(DocumentType.CreditNote, 1, 5, confirmed: true), false);
            // The inventory is refused and the confirmed credit note is accepted. The credit note
            // is then the only document the Reverted filter finds.
            Assert.False(documents.RevertDocuments(new[] { inventory.ID }, "t"));
            Assert.True(documents.RevertDocuments(new[] { credit.ID }, "t"));
            Assert.Equal(credit.ID, Assert.Single(documents.GetDocuments(new DocumentsFilter { Reverted = true, All = true })).ID);

            // A numbered supplier note of the same day, total and supplier as another is a duplicate.
            var numbered = Document(DocumentType.SupplierDeliveryNote, 10, 2.5);
            // The note gets numeration id 1 before it is saved, and the copy checked below keeps
            // that id.
            numbered.NumerationID = 1;
            var first = documents.AddOrUpdateDocument(numbered, false);
            // Resetting the id and changing the code makes the same model look like a new note
            // with the same day, total and supplier as the stored one.
            numbered.ID = 0;
            numbered.DocumentCode = "second";
            var check = documents.ValidationDocument(numbered);
            Assert.False(check.Result);
            // Validation fails with DocumentAlreadyExist, and the stored document's code is its
            // only message parameter.
            Assert.Equal((int)ResponseCodes.DocumentAlreadyExist, check.MessageCode);
            Assert.Equal(new[] { first.DocumentCode }, check.MessageParams);
        }

        [StandInFact]
        public void Voiding_stock_writes_a_confirmed_stock_balance_with_a_line_per_stock_row()
        {
            Setup();
            // The context is disposed at the end of the using block, after SaveChanges has written
            // a stock row of 4 units.
            using (var db = new DbOperatons.DatabaseEntities(false))
            {
                // Stock rows are written by the database, not by the library.
                db.ItemStocks.Add(new DbOperatons.ItemStocks { ItemId = itemId, WarehouseId = warehouse.ID, Quantity = 4 });
                db.SaveChanges();
            }
            Lib.Instance(out IDbItems items, out IDbDocuments documents, out IDbNumerations numerations);
            // A DocStock series is stored before the void call.
            numerations.AddOrUpdateNumeration(new NumerationsModel { NumerationType = NumerationType.DocStock, Prefix = "S", Start = 0, Step = 1, UpdateBy = "t", UpdateDate = Now });
            // Voiding the item's quantity yields exactly one StockBalance document.
            items.ToVoidQuantityOnSalesNoStock(new[] { itemId });
            var balance = Assert.Single(documents.GetDocuments(new DocumentsFilter { DocumentType = DocumentType.StockBalance, All = true }));
            // The balance is read again by id with true as the second argument; its only line
            // carries the 4 units of the stock row.
            Assert.Equal(4, Assert.Single(documents.GetDocument(balance.ID, true).DocLinesModel).Quantity);
        }

        [StandInFact]
        public void Numerations_are_stored_read_and_hand_out_their_next_value()
        {
            Lib.Instance(out IDbNumerations numerations);
            // Start 10 and step 2: the values taken are 12, then 14, then 16.
            var orders = numerations.AddOrUpdateNumeration(new NumerationsModel { NumerationType = NumerationType.OrderCode, Name = "Orders", Prefix = "ORD", Suffix = "/26", Start = 10, Step = 2, SetDefault = true, UpdateBy = "t", UpdateDate = Now });
            // The code joins prefix, value and suffix: ORD + 12 + /26.
            Assert.Equal("ORD12/26", numerations.TakeValue(NumerationType.OrderCode, false).GetNumerationCode());
            // The overload that takes a prefix finds the series from "ord" in lower case, so the
            // prefix match ignores case.
            Assert.Equal(14, numerations.TakeValue(NumerationType.OrderCode, "ord", "", false).CurrValue);
            // TakeValueDefault finds this series because it was stored with SetDefault.
            Assert.Equal(16, numerations.TakeValueDefault(NumerationType.OrderCode, false).CurrValue);
            // The stored series shows the last value handed out, 16.
            Assert.Equal(16, Assert.Single(numerations.GetNumerations(new NumerationsFilter { Prefix = "ORD", All = true })).CurrValue);
            Assert.Equal(1, numerations.GetCount(new NumerationsFilter { NumerationType = NumerationType.OrderCode }));
            // Deleting the one series leaves no numerations at all.
            Assert.True(numerations.DeleteNumerations(new[] { orders }));
            Assert.Equal(0, numerations.GetCount(new NumerationsFilter()));
        }

        [StandInFact]
        public void Numeration_moves_on_only_once_its_value_is_used_and_refuses_closed_or_unknown_series()
        {
            Lib.Instance(out IDbNumerations numerations);
            // With no series, the item code type makes its own, which is not the default one.
            Assert.Equal("ART100001", numerations.TakeValue(NumerationType.ItemCode, true).GetNumerationCode());
            // A second take gives 100001 again: the value does not move while no item uses it.
            Assert.Equal(100001, numerations.TakeValue(NumerationType.ItemCode, true).CurrValue);
            var series = Assert.Single(numerations.GetNumerations(new NumerationsFilter { NumerationType = NumerationType.ItemCode, All = true }));
            // Setup stores the item with code ART100001 on that series, which counts as using the
            // value.
            Setup("ART100001", series.ID);
            // Now that the value is used, the next take gives 100002.
            Assert.Equal(100002, numerations.TakeValue(NumerationType.ItemCode, true).CurrValue);
            // TakeValueDefault finds nothing for item codes, because the series made here is not
            // the default.
            Assert.Null(numerations.TakeValueDefault(NumerationType.ItemCode, true));

            // With no PaymentCode series, TakeValue throws instead of making one.
            Assert.Throws<Exception>(() => numerations.TakeValue(NumerationType.PaymentCode, true));
            // A closed Inventory series is refused with an exception as well.
            numerations.AddOrUpdateNumeration(new NumerationsModel { NumerationType = NumerationType.Inventory, Prefix = "INV", Start = 1, Step = 1, Closed = true, UpdateBy = "t", UpdateDate = Now });
            Assert.Throws<Exception>(() => numerations.TakeValue(NumerationType.Inventory, false));
        }

        [StandInFact]
        public void Rates_of_an_invoice_are_listed_summed_and_paid()
        {
            // PaidInvoice leaves two rates of 50 on a total of 100, with the first one paid.
            var invoice = PaidInvoice();
            Lib.Instance(out IDbRates rates, out IDbDocuments documents);
            Assert.Equal(2, rates.GetCount(new RatesFilter { CustomerId = customer.ID }));
            // Only rate 2 is still open; it is worth 50 of the document total of 100.
            var open = Assert.Single(rates.GetRates(new RatesFilter { Closed = false, All = true }));
            Assert.Equal(new[] { 2d, 50d, 100d }, new[] { open.NRate, open.RateValue, open.DocumentTotal });
            // The rate whose id is one less than the open one is taken as the first, so this
            // relies on the two rates having consecutive ids.
            Assert.True(rates.GetRate(open.ID - 1).Closed);
            var summary = rates.GetSummaryRates(new RatesFilter());
            // The summary gives 2 rates, a total of 100, 50 paid and 50 to pay; the invoice's
            // TotalToPaid matches.
            Assert.Equal(new[] { 2d, 100d, 50d, 50d }, new[] { summary.TotalRates, summary.Total, summary.TotalPaied, summary.TotalToPay });
            Assert.Equal(50, documents.GetDocument(invoice.ID, false).TotalToPaid);
            // Paying the closed first rate again is refused, and GetRate returns null for an
            // unknown id.
            Assert.False(rates.PaymentRate(rates.GetRate(open.ID - 1), "again", Now).Result);
            Assert.Null(rates.GetRate(999));
            open.UpdateBy = "t";
            // Paying the second rate brings the invoice's TotalToPaid to 0 and sets Paid.
            Assert.True(rates.PaymentRate(open, "cash", Now).Result);
            Assert.Equal(new object[] { 0d, true }, new object[] { documents.GetDocument(invoice.ID, false).TotalToPaid, documents.GetDocument(invoice.ID, false).Paid });
        }

        [StandInFact]
        public void A_payment_line_without_a_rate_on_an_invoice_with_no_rates_leaves_the_rest_as_one_rate()
        {
            Setup();
            Lib.Instance(out IDbServerConfig config, out IDbDocuments documents, out IDbPayment payments, out IDbRates rates);
            // The server config is switched to BackOffice before the invoice is saved.
            config.AddOrUpdateServerConfig(new ServerConfigModel { ServerType = ServerType.BackOffice });
            // The invoice is saved already confirmed in one call, on a two-rate type with a total
            // of 100.
            var invoice = documents.AddOrUpdateDocument(Document(DocumentType.CustomerInvoice, 20, 5, PaymentType(2).ID, true), false);
            // An active payment of 60 with one line on the invoice and no rate set on that line.
            var payment = payments.AddOrUpdatePayment(new PaymentsModel(CycleType.Active) { CustomerId = customer.ID, PaymentMethodId = method.ID, PaymentDate = Now, PaymentCode = "P1", Total = 60, UpdateBy = "t", UpdateDate = Now, PaymentLines = new List<PaymentLineModel> { new PaymentLineModel { DocumentId = invoice.ID, ValueLine = 60 } } });
            Assert.NotNull(payments.ConfirmPayment(payment));
            // After the payment is confirmed, a single rate of 100 − 60 = 40 remains.
            Assert.Equal(40, Assert.Single(rates.GetRates(new RatesFilter { All = true })).RateValue);
        }

        [StandInFact]
        public void Rates_split_the_total_with_the_remainder_on_the_last_and_auto_closed_types_pay_them_at_once()
        {
            Setup();
            // Two types: one with three rates, and one with a single rate that is closed at once.
            var threeRates = PaymentType(3);
            var autoClosed = PaymentType(1, true);
            Lib.Instance(out IDbDocuments documents, out IDbRates rates, out IDbNumerations numerations);
            // A PaymentCode series is stored before the invoices are confirmed, as PaidInvoice
            // does.
            numerations.AddOrUpdateNumeration(new NumerationsModel { NumerationType = NumerationType.PaymentCode, Prefix = "RC", Start = 0, Step = 1, UpdateBy = "t", UpdateDate = Now });
            foreach (var type in new[] { threeRates, autoClosed })
            {
                // Each invoice totals 1 × 100; it is saved, then saved again confirmed, to make
                // its rates.
                var invoice = documents.AddOrUpdateDocument(Document(DocumentType.CustomerInvoice, 1, 100, type.ID), false);
                invoice.Confirmed = true;
                documents.AddOrUpdateDocument(invoice, false);
            }
            // Rates are ordered by id so the three-rate invoice's rates come first.
            var all = rates.GetRates(new RatesFilter { All = true }).OrderBy(r => r.ID).ToArray();
            // 100 / 3 gives 33.33 for the first two rates, and the last takes the rest: 100 −
            // 66.66 = 33.34. The auto-closed invoice gets one rate of 100.
            Assert.Equal(new[] { 33.33, 33.33, 33.34, 100 }, all.Select(r => r.RateValue));
            // Expiry is 30 days out, then 30 more per rate: 30, 60, 90. The single rate falls due
            // at 30.
            Assert.Equal(new[] { 30d, 60d, 90d, 30d }, all.Select(r => (r.RateExp - Now.Date).TotalDays));
            // Only the auto-closed rate is closed.
            Assert.Equal(new[] { false, false, false, true }, all.Select(r => r.Closed));

            using (var db = new DbOperatons.DatabaseEntities(false))
            {
                // A credit note of 1 at -10 on the three-rate type, saved unconfirmed. CreateRates
                // is then called directly with the open context and CycleType.In.
                var credit = documents.AddOrUpdateDocument(Document(DocumentType.CreditNote, 1, -10, threeRates.ID), false);
                var ids = Lib.CreateRates(db, credit, CycleType.In);
                // The negative total splits the same way: -3.33, -3.33 and -3.34, rounded to two
                // places before the comparison.
                Assert.Equal(new[] { -3.33, -3.33, -3.34 }, ids.Select(id => Math.Round(rates.GetRate(id).RateValue, 2)));
            }
            // Saved already confirmed in one call, a new invoice gets its rates as well.
            var four = documents.AddOrUpdateDocument(Document(DocumentType.CustomerInvoice, 1, 40, PaymentType(4).ID, true), false);
            // Only this invoice's rates are counted among all rates, by its id.
            Assert.Equal(4, rates.GetRates(new RatesFilter { All = true }).Count(r => r.DocumentId == four.ID));
        }

        [StandInFact]
        public void Payment_methods_types_and_payments_are_stored_read_confirmed_and_deleted()
        {
            Setup();
            Lib.Instance(out IDbPaymentMethods methods, out IDbPaymentTypes types, out IDbPayment payments, out IDbServerSlave slaves);
            // A server slave named Shop is stored, and the payment method's server map comes back
            // with its id.
            var shop = slaves.AddOrUpdateServerSlave(new ServerSlaveModel { Name = "Shop" });
            Assert.Equal(shop.ID, methods.AddOrUpdatePaymentMethod(new PaymentMethodsModel { PaymentMethods = "Card", ServerMaps = new[] { new ServerMapModel { ServerID = shop.ID } } }).ServerMaps.Single().ServerID);
            var type = PaymentType(3);
            // Filtering types by the Setup method returns only the three-rate type just made.
            Assert.Equal(new[] { type.ID }, types.GetPaymentTypes(new PaymentTypeFilter { PaymentMethodsId = method.ID, All = true }).Select(t => t.ID));
            Assert.Equal(TimeSpan.FromDays(30), types.GetPaymentType(type.ID).BeforeFirstRate);
            // The name "3 rates" matches the filter "RATES", so the type filter ignores case;
            // "bank" matches "Bank transfer" below in the same way.
            Assert.Equal(1, types.GetCount(new PaymentTypeFilter { PaymentType = "RATES" }));
            Assert.Equal("Bank transfer", methods.GetPaymentMethod(method.ID).PaymentMethods);
            Assert.Equal(1, methods.GetCount(new PaymentMethodsFilter { PaymentMethods = "bank" }));

            // A passive payment of 30 to the supplier with no lines, confirmed below.
            var payment = payments.AddOrUpdatePayment(new PaymentsModel(CycleType.Passive) { SupplierId = supplier.ID, PaymentMethodId = method.ID, PaymentCode = "P1", PaymentDate = Now, Total = 30, UpdateBy = "t", UpdateDate = Now, PaymentLines = new List<PaymentLineModel>() });
            Assert.True(payments.ConfirmPayment(payment).Confirmed);
            Assert.Equal(payment.ID, Assert.Single(payments.GetPayments(new PaymentsFilter { CycleType = CycleType.Passive, SupplierId = supplier.ID, All = true })).ID);
            Assert.Empty(payments.GetPayments(new PaymentsFilter { CycleType = CycleType.Active, All = true }));
            Assert.Equal(1, payments.GetCount(new PaymentsFilter { CycleType = CycleType.Passive, Confirmed = true }));
            Assert.Equal(30, payments.GetSummaryPayments(new PaymentsFilter { CycleType = CycleType.Passive }).Total);

            // The method cannot be deleted while the payment and the type exist. Once both are
            // deleted, it can be.
            Assert.False(methods.DeletePaymentMethod(method));
            Assert.True(payments.DeletePayment(payment));
            // GetPayment returns null once the payment is deleted.
            Assert.Null(payments.GetPayment(payment.ID));
            Assert.True(types.DeletePaymentType(type));
            Assert.True(methods.DeletePaymentMethod(method));
        }

        [StandInFact]
        public void Orders_are_added_merged_read_as_pre_order_and_deleted()
        {
            Setup();
            Lib.Instance(out IDbOrder orders);
            // Two orders of 10 and 5 for the same supplier and warehouse.
            var first = orders.AddOrUpdateOrder(Order("O1", 10));
            var second = orders.AddOrUpdateOrder(Order("O2", 5));
            Assert.Equal(10, Assert.Single(orders.GetOrder(first.ID).OrderLinesItem).Quantity);
            Assert.Equal(2, orders.GetCount(new OrdersFilter { Supplier = supplier.ID }));
            Assert.Equal("O2", Assert.Single(orders.GetOrders(new OrdersFilter { OrderCode = "O2", WithLine = true, All = true })).OrderCode);

            // Merging returns an unsaved order (id 0) for the shared supplier. It keeps both
            // lines, with quantities 10 and 5, and TotalItems 10 + 5 = 15.
            var merged = orders.MargeOrders(new[] { first.ID, second.ID });
            Assert.Equal(new[] { 0L, supplier.ID }, new[] { merged.ID, merged.Supplier.ID });
            Assert.Equal(new[] { 10d, 5d }, merged.OrderLinesItem.Select(l => l.Quantity));
            Assert.Equal(15, merged.TotalItems);

            // The pre-order for the supplier and warehouse has one line, with reference M-1 and
            // cost 1.2 from the supplier reference set in Setup.
            var line = Assert.Single(orders.GetPreOrder(supplier.ID, warehouse.ID, true, true, null));
            Assert.Equal(new object[] { itemId, "M-1", 1.2 }, new object[] { line.ItemID, line.SuppRef, line.UnitCost });

            // Once marked as sent and saved, the order can no longer be deleted and DeleteOrder
            // throws. The unsent first order deletes, leaving one order.
            second.Sent = true;
            orders.AddOrUpdateOrder(second);
            Assert.Throws<Exception>(() => orders.DeleteOrder(second));
            Assert.True(orders.DeleteOrder(first));
            Assert.Null(orders.GetOrder(first.ID));
            Assert.Equal(1, orders.GetCount(new OrdersFilter()));
        }

        [StandInFact]
        public void Paying_a_rate_writes_a_payment_ledger_entry_that_posts_with_opposite_sign_to_the_customer_account()
        {
            var invoice = PaidInvoice();
            Lib.Instance(out IDbPaymentLeadgerEntry payments, out IDbAccountingLeadgerEntry accounting, out IDbPayment payment);
            // Paying the first rate in PaidInvoice wrote one payment ledger entry of 50 for the
            // customer.
            var entry = Assert.Single(payments.GetPaymentLeadgerEntryModels(new PaymentsLeadgerEntryFilter { CustomerId = customer.ID, All = true }));
            Assert.Equal(50, entry.ValueLine);
            Assert.Equal(50, payments.GetSummaryPaymentsLegerEntry(new PaymentsLeadgerEntryFilter()).Total);
            // No entry is dated before today, and an OR filter on a customer and a supplier that
            // do not exist finds none.
            Assert.Equal(0, payments.GetCount(new PaymentsLeadgerEntryFilter { ToDateDocument = Now.Date.AddDays(-1) }));
            Assert.Equal(0, payments.GetCount(new PaymentsLeadgerEntryFilter { IsOrLogic = true, CustomerId = customer.ID + 1, SupplierId = supplier.ID + 1 }));

            // Processing closes the payment entry and posts one accounting entry of -50 on the
            // invoice, against the customer's account.
            Assert.True(payment.ProcessPaymentLedgerEntry().Result);
            Assert.Equal(1, payments.GetCount(new PaymentsLeadgerEntryFilter { Closed = true }));
            var posted = Assert.Single(accounting.GetAccountingLeadgerEntryModels(new AccountingLeadgerEntryFilter { DocumentId = invoice.ID, All = true }));
            Assert.Equal(-50, posted.ValueLine);
            Assert.Equal(customer.AccountId, posted.AccountingId);
            Assert.Equal(1, accounting.GetCount(new AccountingLeadgerEntryFilter { CustomerId = customer.ID }));
            Assert.Equal(1, accounting.GetCount(new AccountingLeadgerEntryFilter { DocumentCode = invoice.DocumentCode }));
            Assert.Equal(-50, accounting.GetSummaryAccountingLegerEntry(new AccountingLeadgerEntryFilter()).Total);

            Lib.Instance(out IDbItemLeadgerEntry items, out IDbItemValueLeadgerEntry values, out IDbPointFidelityLeadgerEntry points);
            // Stock and point ledgers are not written by the library (the database does that), so entries with no document go straight in.
            using (var db = new DbOperatons.DatabaseEntities(false))
            {
                // EntryDate is stored as ticks; one row is added to each of the three ledgers.
                db.ItemLeadgerEntry.Add(new DbOperatons.ItemLeadgerEntry { ItemId = itemId, WarehouseId = warehouse.ID, EntryDate = Now.Ticks, Quantity = 2 });
                db.ItemValueLeadgerEntry.Add(new DbOperatons.ItemValueLeadgerEntry { ItemId = itemId, WarehouseId = warehouse.ID, EntryDate = Now.Ticks, Quantity = 2, Value = 3 });
                db.PointFidelityLeadgerEntry.Add(new DbOperatons.PointFidelityLeadgerEntry { CustomerId = customer.ID, WarehouseId = warehouse.ID, EntryDate = Now.Ticks, Quantity = 5 });
                db.SaveChanges();
            }
            // The single item row is read three ways, by count, by list and by summary, and the
            // three results are added.
            Assert.Equal(3, items.GetCount(new ItemLeadgerEntryFilter()) + items.GetItemLeadgerEntryModels(new ItemLeadgerEntryFilter { All = true }).Length + items.GetSummaryItemLegerEntry(new ItemLeadgerEntryFilter()).TotalItemLeadgerEntry);
            Assert.Equal(3, values.GetCount(new ItemValueLeadgerEntryFilter()) + values.GetItemValueLeadgerEntryModels(new ItemValueLeadgerEntryFilter { All = true }).Length + points.GetPointFidelityLeadgerEntryModels(new PointFidelityLeadgerEntryFilter { All = true }).Length);
            // An OR filter on a customer and a warehouse that do not exist matches no point entry.
            Assert.Equal(0, points.GetCount(new PointFidelityLeadgerEntryFilter { IsOrLogic = true, CustomerId = customer.ID + 1, WarehouseId = warehouse.ID + 1 }));
        }

        [StandInFact]
        public void Accounting_accounts_are_stored_with_sub_accounts_and_a_main_account_in_use_is_kept()
        {
            Lib.Instance(out IDbAccountingAccounts accounts);
            var main = accounts.AddOrUpdateAccountingAccount(new AccountingAccountsModel { AccountingAccount = "Customers", UpdateBy = "t", UpdateDate = Now });
            // The sub-account is linked to the main account through MainAccountID and the
            // IsSubAccount flag.
            var sub = accounts.AddOrUpdateAccountingAccount(new AccountingAccountsModel { AccountingAccount = "C_Rossi", IsSubAccount = true, MainAccountID = main.ID, UpdateBy = "t", UpdateDate = Now });
            // Listing all accounts returns only the main account, with the sub-account nested in
            // SubAccounts.
            var tree = Assert.Single(accounts.GetAccountingAccounts(new AccountingAccountFilter { All = true }));
            Assert.Equal(sub.ID, Assert.Single(tree.SubAccounts).ID);
            // Asked for by filter, sub-accounts are looked up across the whole table.
            Assert.Equal(sub.ID, Assert.Single(Assert.Single(accounts.GetAccountingAccounts(new AccountingAccountFilter { MainAccountOnly = true, WithSubAccount = true })).SubAccounts).ID);
            // "rossi" matches C_Rossi, so the name filter ignores case.
            Assert.Equal(1, accounts.GetCount(new AccountingAccountFilter { SubAccountOnly = true, AccountingAccount = "rossi" }));
            // Deleting the main account while its sub-account exists throws; once the sub-account
            // is deleted, the main account can be deleted too.
            Assert.ThrowsAny<Exception>(() => accounts.DeleteAccountingAccount(main));
            Assert.True(accounts.DeleteAccountingAccount(sub));
            Assert.True(accounts.DeleteAccountingAccount(main));
            Assert.Equal(0, accounts.GetCount(new AccountingAccountFilter()));
        }
    }
}
