/*
 * Tests the library's report queries against a fresh database that the base class prepares for
 * each test. Setup stores the shared reference data, a supplier and two items, and returns the
 * manager on which the reports are called. Store writes documents of a chosen type and date,
 * deriving each line's totals from its quantity and price. Each test then checks what the
 * sold-item, items-sold, covers, document-type-count, stock and movement reports return. Setup
 * must run before Store, because Store looks up items through the IDs that Setup fills in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Enum;
using Common.Model;
using Common.Model.Filter;
using DbManager.Interfaces;
using Xunit;
using Lib = DbManager.DbManager;

namespace DbManager.Tests
{
    public class ReportsTests : StandInTest
    {
        static readonly DateTime Now = DateTime.Now;
        /// <summary>
        /// Every document date is an offset from this fixed day, so the hours and days each test
        /// adds land predictably on either side of its date filters.
        /// </summary>
        static readonly DateTime Day = new DateTime(2026, 3, 10);
        /// <summary>
        /// One empty array, shared by every model that takes server maps.
        /// </summary>
        static readonly ServerMapModel[] NoMaps = new ServerMapModel[0];

        /// <summary>
        /// Filled by Setup in item-code order, so index 0 is item "1001" and index 1 is "1002";
        /// Store reads item IDs from here.
        /// </summary>
        long[] itemIds;
        /// <summary>
        /// Kept so the sold report can be filtered by the supplier that only item "1001"
        /// references.
        /// </summary>
        SupplierModel supplier;

        /// <summary>VAT, department, category, a supplier and two items, the first one bought from the supplier.</summary>
        Lib Setup()
        {
            Lib.Instance(out IDbVat vats, out IDbDepartment departments, out IDbItemsCategories categories, out IDbItems items);
            Lib.Instance(out IDbSuppliers suppliers, out IDbInterface manager);
            var vat = vats.AddOrUpdateVat(new VatModel { VatCode = "22", VatValue = 0.22, UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            var department = departments.AddOrUpdateDepartment(new DepartmentModel { DepartmentID = 1, Department = "Grocery", UpdateDate = Now, ServerMaps = NoMaps });
            var category = categories.AddOrUpdateItemsCategory(new ItemsCategoryModel { Category = "Food", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps }, false);
            supplier = suppliers.AddOrUpdateSupplier(new SupplierModel { Society = "Mill Ltd", UpdateBy = "t", UpdateDate = Now, OtherLocations = new OtherLocationModel[0], ServerMaps = NoMaps });
            foreach (var code in new[] { "1001", "1002" })
            {
                items.AddOrUpdateItem(new ItemModel
                {
                    ItemCode = code, Description = "Item " + code, VatId = vat.ID, DepartmentId = department.ID, CategoryId = category.ID, UpdateBy = "t", UpdateDate = Now,
                    Barcodes = new BarcodeModel[0], PriceTable = new PriceTableModel[0], BillOfMaterials = new BillOfMaterialModel[0],
                    SupplierReferences = code == "1001" ? new[] { new SupplierReferenceModel { SupplierId = supplier.ID, Reference = "M-1", ListPrice = 1, UpdateBy = "t", UpdateDate = Now } } : new SupplierReferenceModel[0],
                    RestaurantIngredients = new RestaurantItemIngredientModel[0], PluModels = new PluModel[0], ServerMaps = NoMaps,
                });
            }
            // Ordering by item code gives a fixed index for each item, whatever order the database
            // returns them in.
            itemIds = items.GetItems(new ItemsFilter(false, false, false) { All = true }).OrderBy(i => i.ItemCode).Select(i => i.ID).ToArray();
            // The IDbInterface instance is cast to the library class, which carries the report
            // methods the tests call.
            return (Lib)manager;
        }

        /// <summary>Stores a document of the type and date with lines of (item index, quantity, unit price), 22% VAT included.</summary>
        long Store(DocumentType type, DateTime date, int? covers, params (int item, double quantity, double price)[] lines)
        {
            Lib.Instance(out IDbDocuments documents);
            // For the line (0, 2, 3.05), the totals are 6.1 with VAT and 6.1 / 1.22 = 5.0 without,
            // and TotalCost is 2; every line's cost equals its quantity, so summed costs can be
            // checked against summed quantities.
            return documents.AddOrUpdateDocument(new DocumentsModel(type)
            {
                Date = date, Covers = covers, UpdateBy = "t", UpdateDate = Now, MeatControls = new List<MeatControlModel>(),
                DocLinesModel = lines.Select(l => new DocumentLinesModel
                {
                    DocLineType = DocumentLineType.Item, ItemId = itemIds[l.item], Quantity = l.quantity, UnitPrice = l.price,
                    TotalLineVat = l.quantity * l.price, TotalLineNoVat = l.quantity * l.price / 1.22, TotalCost = l.quantity,
                }).ToList(),
            }, false).ID;
        }

        [StandInFact]
        public void Sold_item_report_and_items_sold_sum_the_sales_in_the_dates_per_item()
        {
            var reports = Setup();
            // This cash sale falls on the start day and counts for both items.
            Store(DocumentType.SellCashBarrier, Day, null, (0, 2, 3.05), (1, 1, 24.4));
            // A negative quantity later on the same day is expected to come back as a separate
            // return row, not netted into the sale.
            Store(DocumentType.SellCashBarrier, Day.AddHours(18), null, (0, -1, 3.05));
            // This invoice falls on the end day; it adds to the cash sale in the sold report but
            // not in getItemsSold.
            Store(DocumentType.CustomerInvoice, Day.AddDays(1), null, (0, 3, 3.05));
            // A supplier delivery note is not a sale, and none of its 9 units appear below.
            Store(DocumentType.SupplierDeliveryNote, Day, null, (0, 9, 3.05));
            // This sale is five days before the start, so only the undated getItemsSold call
            // counts it.
            Store(DocumentType.SellCashBarrier, Day.AddDays(-5), null, (0, 9, 3.05));

            var filter = new SoldReportFilter { WithoutBarrier = true, DateStart = Day, DateEnd = Day.AddDays(1) };
            // Sorting by IsReturn puts the sale row of "1001" before its return row.
            var sold = reports.getSoldItemReport(filter, 0).OrderBy(r => r.ItemCode).ThenBy(r => r.IsReturn).ToArray();
            Assert.Equal(new[] { "1001", "1001", "1002" }, sold.Select(r => r.ItemCode).ToArray());
            // The first row's 5 is 2 from the cash sale plus 3 from the invoice; the return stays
            // at -1.
            Assert.Equal(new[] { 5.0, -1, 1 }, sold.Select(r => r.Quantity).ToArray());
            Assert.Equal(new[] { false, true, false }, sold.Select(r => r.IsReturn).ToArray());
            // The total is 6.1 + 9.15 = 15.25, and the asset value sums the line costs 2 + 3 = 5;
            // the VAT is the total less its no-VAT part.
            Assert.Equal(15.25, sold[0].Total, 6);
            Assert.Equal(5.0, (double)sold[0].AssetValue, 6);
            Assert.Equal(15.25 - 15.25 / 1.22, (double)sold[0].VatAmountTotal, 3);
            Assert.Equal("Grocery", sold[2].Department);
            Assert.Equal("22", sold[2].VatCode);

            // Best sellers by amount collected: each row's share of the quantity times its total, largest first.
            filter.BestSellerType = BestSeller.INCASSATO;
            // The quantities sum to 5 - 1 + 1 = 5, so the rows give 5/5 × 15.25 = 15.25, 1/5 ×
            // 24.4 = 4.88 and -1/5 × -3.05 = 0.61.
            Assert.Equal(new[] { 15.25, 4.88, 0.61 }, reports.getSoldItemReport(filter, 0).Select(r => r.Incassato).ToArray());
            filter.BestSellerType = BestSeller.NONE;

            // Documents keep the day only; the end day is included.
            filter.Supplier = supplier;
            filter.DateEnd = Day;
            // With the supplier filter only "1001" is left, and ending on Day keeps the sale and
            // the 18:00 return but drops the next day's invoice.
            Assert.Equal(new[] { -1.0, 2 }, reports.getSoldItemReport(filter, 0).Select(r => r.Quantity).OrderBy(q => q).ToArray());

            // Only the cash sales count, from the start date on.
            var itemsSold = reports.getItemsSold(new DocumentLinesFilter { DateStart = Day }, 0);
            // Item "1001" nets 2 - 1 = 1, and the invoice's 3 is left out.
            Assert.Equal(new Dictionary<string, double> { { "1001", 1 }, { "1002", 1 } }, itemsSold);
            // With no dates, the five-days-earlier sale counts too: 9 + 2 - 1 + 1 = 11.
            Assert.Equal(11, reports.getItemsSold(new DocumentLinesFilter(), 0).Values.Sum());
            Assert.Empty(reports.getItemsSold(new DocumentLinesFilter { DateStart = Day.AddDays(2) }, 0));
        }

        [StandInFact]
        public void Covers_and_document_type_counts_follow_their_filters()
        {
            var reports = Setup();
            // Its ID is kept to filter by document and to exclude it from the type count.
            var table = Store(DocumentType.Table, Day, 4, (0, 1, 1));
            Store(DocumentType.Table, Day.AddDays(-1), 2, (0, 1, 1));
            Store(DocumentType.Table, Day, null, (0, 1, 1));
            Store(DocumentType.SellCashBarrier, Day, 9, (0, 1, 1));

            // Only the tables' covers add up, 4 + 2 = 6; the table with no covers adds nothing,
            // and the cash sale's 9 is not counted.
            Assert.Equal(6, reports.getCoversFrequency(new DocumentLinesFilter()));
            // A start at 20:00 still keeps the table dated Day, because only the day is compared;
            // it drops the table from the day before.
            Assert.Equal(4, reports.getCoversFrequency(new DocumentLinesFilter { DateStart = Day.AddHours(20) }));
            Assert.Equal(4, reports.getCoversFrequency(new DocumentLinesFilter { DocId = table }));
            // An unknown document ID gives 0 rather than failing.
            Assert.Equal(0, reports.getCoversFrequency(new DocumentLinesFilter { DocId = 999 }));

            var counts = reports.getDocumentTypeCount(new DocumentsFilter());
            // Counts are keyed by the integer value of the document type.
            Assert.Equal(new Dictionary<int, int> { { (int)DocumentType.Table, 3 }, { (int)DocumentType.SellCashBarrier, 1 } }, counts);
            Assert.Empty(reports.getDocumentTypeCount(new DocumentsFilter { CustomerId = 999 }));
            var filter = new DocumentsFilter { DocumentType = DocumentType.Table, FromDate = Day, ExcludeIDs = new[] { table } };
            // Tables from Day on, minus the excluded one, leave the table stored without covers.
            Assert.Equal(new Dictionary<int, int> { { (int)DocumentType.Table, 1 } }, reports.getDocumentTypeCount(filter));
        }

        [StandInFact]
        public void Stock_and_movement_reports_read_the_stock_the_database_keeps()
        {
            // Stock rows and the item ledger are written by the database, not by the library:
            // with documents stored these reports still find nothing, without failing.
            var reports = Setup();
            Lib.Instance(out IDbWarehouse warehouses);
            var warehouse = warehouses.AddOrUpdateWarehouse(new WarehouseModel { Warehouse = "Main", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            Store(DocumentType.CustomerInvoice, Day, null, (0, 3, 3.05));

            var keyStock = new Dictionary<long, Dictionary<long, double>>();
            var status = new Dictionary<long, List<ItemStocksModel>>();
            Assert.Equal(0, reports.getItemsStock(new ItemsStockFilter { Warehouse = warehouse, Promo = 0 }, keyStock, status));
            // Both Promo values return 0 when there are no stock rows, and the stock dictionary
            // stays empty.
            Assert.Equal(0, reports.getItemsStock(new ItemsStockFilter { Warehouse = warehouse, Promo = 2 }, keyStock, status));
            Assert.Empty(keyStock);
            Assert.Empty(reports.getItemsStockGroupByWarehouse(null));
            var moves = new MovimentoFilter { DateFrom = Day.AddDays(-1), DateTo = Day.AddDays(1) };
            Assert.Empty(reports.getItemMovementReport(moves, 0, new ItemStockSmall[0], true));

            // An item stocked both plain and in a variant has two stock rows.
            Lib.Instance(out IDbItemVariant variants);
            var size = variants.AddOrUpdateItemVariant(new ItemVariantModel { Code = "SIZE", Description = "Sizes", UpdateBy = "t", UpdateDate = Now, ItemVariantLines = new ItemVariantLineModel[0] });
            // The stock rows are added directly through the entity context, since the library does
            // not write them.
            using (var db = new DbOperatons.DatabaseEntities(false))
            {
                db.ItemStocks.Add(new DbOperatons.ItemStocks { ItemId = itemIds[0], WarehouseId = warehouse.ID, Quantity = 4 });
                db.ItemStocks.Add(new DbOperatons.ItemStocks { ItemId = itemIds[0], WarehouseId = warehouse.ID, Quantity = 2, Variant1 = size.ID });
                db.SaveChanges();
            }
            // The count returned is the number of stock rows found: one plain row and one variant
            // row.
            Assert.Equal(2, reports.getItemsStock(new ItemsStockFilter { Warehouse = warehouse, Promo = 0 }, keyStock, status));
            // Stock is keyed by item ID and then by variant ID, with 0 for the plain stock.
            Assert.Equal(new Dictionary<long, double> { { 0, 4 }, { size.ID, 2 } }, keyStock[itemIds[0]]);
        }
    }
}
