/*
 * Tests that GetStatistics sums cash sales within a date range and groups them by item, department
 * or VAT, with each group's share of the total. Two items are stored, each in its own department,
 * so the per-department figures match the per-item ones. A local function stores documents whose
 * line totals are given directly. The test then checks the ordering, quantities, totals, average
 * prices and shares, plus an open-ended date range and an item filter that matches nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Enum;
using Common.Model;
using Common.Model.Filter;
using Common.Model.Statistics;
using DbManager.Interfaces;
using Xunit;

namespace DbManager.Tests
{
    public class StatisticsTests : StandInTest
    {
        [StandInFact]
        public void GetStatistics_sums_the_cash_sales_in_the_dates_per_item_and_per_department_with_their_share()
        {
            global::DbManager.DbManager.Instance(out IDbVat vats, out IDbDepartment departments, out IDbItemsCategories categories, out IDbItems items, out IDbDocuments documents);
            var now = DateTime.Now;
            var vat = vats.AddOrUpdateVat(new VatModel { VatCode = "22", VatValue = 0.22, UpdateBy = "test", UpdateDate = now, ServerMaps = new ServerMapModel[0] });
            var category = categories.AddOrUpdateItemsCategory(new ItemsCategoryModel { Category = "Food", UpdateBy = "test", UpdateDate = now, ServerMaps = new ServerMapModel[0] }, false);
            var itemIds = new List<long>();
            var departmentIds = new List<long>();
            foreach (var (code, department) in new[] { ("1001", "Grocery"), ("1002", "Wine") })
            {
                // DepartmentID runs 1 and 2, taken from how many departments were added before.
                var dep = departments.AddOrUpdateDepartment(new DepartmentModel { DepartmentID = departmentIds.Count + 1, Department = department, UpdateDate = now, ServerMaps = new ServerMapModel[0] });
                departmentIds.Add(dep.ID);
                items.AddOrUpdateItem(new ItemModel
                {
                    ItemCode = code,
                    Description = "Item " + code,
                    VatId = vat.ID,
                    DepartmentId = dep.ID,
                    CategoryId = category.ID,
                    UpdateBy = "test",
                    UpdateDate = now,
                    Barcodes = new BarcodeModel[0],
                    SupplierReferences = new SupplierReferenceModel[0],
                    PriceTable = new PriceTableModel[0],
                    BillOfMaterials = new BillOfMaterialModel[0],
                    RestaurantIngredients = new RestaurantItemIngredientModel[0],
                    PluModels = new PluModel[0],
                    ServerMaps = new ServerMapModel[0],
                });
                // Each ID is looked up by code right after its item is added, so itemIds follows
                // the order of the pairs above.
                itemIds.Add(items.GetItems(new ItemsFilter(false, false, false) { All = true }).Single(i => i.ItemCode == code).ID);
            }

            var day = new DateTime(2026, 3, 10);
            // Unlike a per-price helper, this takes each line's totals as given, with cost equal
            // to quantity.
            Func<DocumentType, DateTime, (int item, double quantity, double total, double noVat)[], long> store = (type, date, lines) =>
                documents.AddOrUpdateDocument(new DocumentsModel(type)
                {
                    Date = date,
                    UpdateBy = "test",
                    UpdateDate = now,
                    DocLinesModel = lines.Select(l => new DocumentLinesModel
                    {
                        DocLineType = DocumentLineType.Item,
                        ItemId = itemIds[l.item],
                        Quantity = l.quantity,
                        TotalLineVat = l.total,
                        TotalLineNoVat = l.noVat,
                        TotalCost = l.quantity,
                    }).ToList(),
                    MeatControls = new List<MeatControlModel>(),
                }, false).ID;
            store(DocumentType.SellCashBarrier, day, new[] { (0, 2.0, 6.1, 5.0), (1, 1.0, 24.4, 20.0) });
            store(DocumentType.SellCashBarrier, day.AddDays(1), new[] { (0, 1.0, 3.05, 2.6) });
            store(DocumentType.SellCashBarrier, day.AddDays(5), new[] { (0, 9.0, 99.0, 90.0) });
            // This invoice falls inside the range, but it is not a cash sale, so its 9 units of
            // "1002" never appear.
            store(DocumentType.CustomerInvoice, day, new[] { (1, 9.0, 99.0, 90.0) });

            var statistics = (global::DbManager.DbManager)documents;
            // Empty lists put no limit on the rows, as the results below show; a list of IDs
            // limits the rows to those IDs.
            var all = new StatisticsFilter { Items = new long[0], Departments = new long[0], Cashes = new long[0], Vats = new long[0], Warehouses = new long[0] };

            var perItem = statistics.GetStatistics(StatisticType.Items, day, day.AddDays(1), all).Cast<StatisticsItems>().ToArray();
            // "1002" comes first: its total of 24.4 is larger than the 9.15 of "1001".
            Assert.Equal(new[] { "1002", "1001" }, perItem.Select(s => s.ItemCode).ToArray());
            Assert.Equal(new[] { 1.0, 3.0 }, perItem.Select(s => s.Quantity).ToArray());
            // The total for "1001" is 6.1 + 3.05 = 9.15, from the two cash sales inside the range.
            Assert.Equal(9.15, perItem[1].TotalSell, 6);
            // The average is the no-VAT total over the quantity, (5.0 + 2.6) / 3 = 2.533, rounded
            // to 2.53; for "1002" it is 20 / 1 = 20.
            Assert.Equal(2.53, perItem[1].AvgPrice);
            Assert.Equal(20.0, perItem[0].AvgPrice);
            // The shares use the VAT-inclusive totals: 24.4 / 33.55 = 0.7273 and 9.15 / 33.55 =
            // 0.2727, rounded to four places.
            Assert.Equal(new[] { 0.7273, 0.2727 }, perItem.Select(s => s.Incidence).ToArray());

            var perDepartment = statistics.GetStatistics(StatisticType.DepartmentsCoDeca, day, day.AddDays(1), all).Cast<StatisticsDepartments>().ToArray();
            Assert.Equal(new[] { departmentIds[1], departmentIds[0] }, perDepartment.Select(s => s.ID).ToArray());
            Assert.Equal(new[] { 0.7273, 0.2727 }, perDepartment.Select(s => s.Incidence).ToArray());
            // Both items share one VAT code, so its single row holds the whole share, 1.
            Assert.Equal(1, Assert.Single(statistics.GetStatistics(StatisticType.Vat, day, day.AddDays(1), all)).Incidence);

            var fromOnly = statistics.GetStatistics(StatisticType.Items, day.AddDays(1), null, all);
            // With no end date, "1001" sums 1 + 9 = 10 from the day after onward; "1002" has no
            // cash sale then, so it gets no row.
            Assert.Equal(new[] { 10.0 }, fromOnly.Select(s => ((StatisticsItems)s).Quantity).ToArray());

            all.Items = new long[] { 999999 };
            // One item ID that matches nothing empties the result even with no dates.
            Assert.Empty(statistics.GetStatistics(StatisticType.Items, null, null, all));
        }
    }
}
