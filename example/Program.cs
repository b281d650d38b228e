/*
 * Runs a self-contained demonstration. It creates a throwaway database folder, gets four
 * repository interfaces from DbManager, and saves a VAT rate, a department and a category. It then
 * saves two items that reference their returned IDs and prints every item. The order matters,
 * because each item needs the IDs that the earlier saves hand back. The folder is removed in
 * finally, whether the run succeeds or throws.
 */
using System;
using System.IO;
using Common.Model;
using Common.Model.Filter;
using DbManager.Interfaces;
using SqlServerStandIn;

namespace Example
{
    /// <summary>
    /// Sets up the SQL Server stand-in in a temporary folder, stores a VAT rate, a department, a
    /// category and two items through the library, then lists the items back.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            // A fresh GUID in N format (32 hex digits, no dashes) keeps concurrent runs from
            // sharing a folder.
            var folder = Path.Combine(Path.GetTempPath(), "dbmanager-example-" + Guid.NewGuid().ToString("N"));
            StandInDatabase.CreateFresh(folder);
            try
            {
                global::DbManager.DbManager.Instance(out IDbVat vats, out IDbDepartment departments, out IDbItemsCategories categories, out IDbItems items);
                var now = DateTime.Now;
                // VatValue is a fraction, so 0.22 prints later as 22 %.
                var vat = vats.AddOrUpdateVat(new VatModel { VatCode = "22", VatValue = 0.22, UpdateBy = "example", UpdateDate = now, ServerMaps = new ServerMapModel[0] });
                var department = departments.AddOrUpdateDepartment(new DepartmentModel { DepartmentID = 1, Department = "Grocery", UpdateDate = now, ServerMaps = new ServerMapModel[0] });
                var category = categories.AddOrUpdateItemsCategory(new ItemsCategoryModel { Category = "Pasta", UpdateBy = "example", UpdateDate = now, ServerMaps = new ServerMapModel[0] }, false);
                foreach (var (code, description) in new[] { ("1001", "Spaghetti 500 g"), ("1002", "Penne 500 g") })
                {
                    // Every collection is set to an empty array rather than left null. The single
                    // barcode is 800 followed by the code, so item 1001 gets 8001001.
                    items.AddOrUpdateItem(new ItemModel
                    {
                        ItemCode = code,
                        Description = description,
                        VatId = vat.ID,
                        DepartmentId = department.ID,
                        CategoryId = category.ID,
                        UpdateBy = "example",
                        UpdateDate = now,
                        Barcodes = new[] { new BarcodeModel { Barcode = "800" + code, PrimaryBarcode = true, Multiplier = 1, UpdateBy = "example", UpdateDate = now } },
                        SupplierReferences = new SupplierReferenceModel[0],
                        PriceTable = new PriceTableModel[0],
                        BillOfMaterials = new BillOfMaterialModel[0],
                        RestaurantIngredients = new RestaurantItemIngredientModel[0],
                        PluModels = new PluModel[0],
                        ServerMaps = new ServerMapModel[0],
                    });
                }
                foreach (var item in items.GetItems(new ItemsFilter(false, false, false) { All = true }))
                {
                    // VatValue times 100 with format 0.## drops trailing zeros: 0.22 gives 22, and
                    // 0.055 would give 5.5.
                    Console.WriteLine($"{item.ItemCode}  {item.Description}  VAT {item.VatValue * 100:0.##} %  {item.Department} / {item.CategoryNames}");
                }
                return 0;
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
