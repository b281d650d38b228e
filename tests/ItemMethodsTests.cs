/*
 * Tests item and recipe methods of the library object that no interface lists, reaching it by
 * casting the instance returned for IDbItems. Tests that need items call Basics first. It stores
 * one VAT rate, one department and two price groups, and Add then puts their IDs on every item and
 * price row. Item costs and the user who queued an import are written straight through
 * DatabaseEntities before the methods run. The expected numbers at the assertions are traced in
 * the comments beside them.
 */
using System;
using System.Linq;
using Common.Enum;
using Common.Model;
using Common.Model.Filter;
using Common.Model.Imports;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using Xunit;
using Db = DbManager.DbManager;

namespace DbManager.Tests
{
    public class ItemMethodsTests : StandInTest
    {
        /// <summary>
        /// One fixed timestamp stamps every row, so a later edit can be dated strictly after it by
        /// adding minutes.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2026, 4, 7, 8, 15, 0);
        private static readonly ServerMapModel[] NoMaps = new ServerMapModel[0];

        /// <summary>
        /// Set by Basics and read by Add; they stay zero until Basics has run in the current test.
        /// </summary>
        private long vat, department;
        /// <summary>
        /// Holds two price-group IDs, so Add accepts at most two prices: a third index would run
        /// past the array.
        /// </summary>
        private long[] priceGroups;

        /// <summary>The library object, as a caller reaching the methods no interface lists gets it.</summary>
        private static Db Library()
        {
            Db.Instance(out IDbItems items);
            // The cast throws InvalidCastException if the instance behind IDbItems is not a Db.
            return (Db)items;
        }

        /// <summary>
        /// Must run before Add in each test, since Add copies vat, department and priceGroups into
        /// the new item.
        /// </summary>
        private void Basics()
        {
            Db.Instance(out IDbVat vats, out IDbDepartment departments, out IDbPriceGroups groups);
            vat = vats.AddOrUpdateVat(new VatModel { VatCode = "10", VatValue = 0.1, UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps }).ID;
            department = departments.AddOrUpdateDepartment(new DepartmentModel { DepartmentID = 1, Department = "Bakery", UpdateDate = Now, ServerMaps = NoMaps }).ID;
            // Groups are added in array order, so Add pairs the i-th price with the i-th group:
            // the first price goes to the first group.
            priceGroups = new[] { "Retail", "Wholesale" }.Select(g => groups.AddOrUpdatePriceGroup(new PriceGroupsModel { PriceGroup = g, UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps }).ID).ToArray();
        }

        /// <summary>Stores an item with a barcode, one price per given value and its components; returns it as read back.</summary>
        private ItemModel Add(string code, double[] prices, params (ItemModel Material, decimal Quantity)[] components)
        {
            Db.Instance(out IDbItems items);
            // The barcode is the code prefixed with 77, so code 502 gets barcode 77502, which the
            // lookup test relies on. Collections the item does not use are set to empty arrays.
            Assert.True(items.AddOrUpdateItem(new ItemModel
            {
                ItemCode = code, Description = "Item " + code, VatId = vat, DepartmentId = department, UpdateBy = "t", UpdateDate = Now,
                Barcodes = new[] { new BarcodeModel { Barcode = "77" + code, PrimaryBarcode = true, Multiplier = 1, UpdateBy = "t", UpdateDate = Now } },
                PriceTable = prices.Select((p, i) => new PriceTableModel { PriceGroupID = priceGroups[i], Price = p, UpdateBy = "t", UpdateDate = Now }).ToArray(),
                BillOfMaterials = components.Select(c => new BillOfMaterialModel { ItemMaterial = c.Material, Quantity = c.Quantity }).ToArray(),
                SupplierReferences = new SupplierReferenceModel[0], RestaurantIngredients = new RestaurantItemIngredientModel[0], PluModels = new PluModel[0], ServerMaps = NoMaps,
            }));
            // Reading the item back by code gives a model carrying the ID the store assigned.
            return items.GetItemCodeOrBarcode(code, new ItemsFilter(false, false, false));
        }

        [StandInFact]
        public void Item_ids_are_found_by_code_or_barcode_and_the_most_prices_an_item_has_are_counted()
        {
            Basics();
            // The first item carries two prices and the second one, which sets the expected
            // maximum counts below.
            var rolls = Add("501", new[] { 0.5, 0.4 });
            var bread = Add("502", new[] { 2.0 });
            var library = Library();

            // 501 matches an item code directly, 77502 matches the second item's barcode, and 999
            // matches neither, giving null.
            Assert.Equal(rolls.ID, library.getIdFromItemCode(501));
            Assert.Equal(bread.ID, library.getIdFromItemCode(77502));
            Assert.Null(library.getIdFromItemCode(999));

            // Across all items the largest price count is 2. Restricted to code 502 it is 1, and a
            // code matching no item gives 0.
            Assert.Equal(2, library.getItemsMaxPriceCount(new ItemsFilter(false, true, false)));
            Assert.Equal(1, library.getItemsMaxPriceCount(new ItemsFilter(false, true, false) { ItemCode = "502" }));
            Assert.Equal(0, library.getItemsMaxPriceCount(new ItemsFilter(false, true, false) { ItemCode = "999" }));
        }

        [StandInFact]
        public void ValidateItem_holds_while_the_item_is_unchanged_and_fails_once_it_was_updated_since_it_was_read()
        {
            Basics();
            var read = Add("601", new[] { 1.0 });
            Db.Instance(out IDbItems items);
            var library = Library();
            Assert.True(library.validateItem(read));

            // This filter loads only barcodes and prices, so the other collections are set to
            // empty arrays before the item is saved back.
            var edit = items.GetItem(read.ID, new ItemsFilter(false, false, false) { WithBarcode = true, WithPricingInfo = true });
            edit.Description = "Changed";
            // Dating the edit five minutes after the stored date is what makes the earlier copy
            // stale.
            edit.UpdateDate = Now.AddMinutes(5);
            edit.SupplierReferences = new SupplierReferenceModel[0];
            edit.BillOfMaterials = new BillOfMaterialModel[0];
            edit.RestaurantIngredients = new RestaurantItemIngredientModel[0];
            edit.PluModels = new PluModel[0];
            edit.ServerMaps = NoMaps;
            Assert.True(items.AddOrUpdateItem(edit));

            // The copy read before the update now fails, while a fresh read taken after it passes.
            Assert.False(library.validateItem(read));
            Assert.True(library.validateItem(items.GetItem(read.ID, new ItemsFilter(false, false, false))));
        }

        [StandInFact]
        public void Recipe_costs_take_direct_components_or_every_level_and_a_single_component_share()
        {
            Basics();
            Db.Instance(out IDbWarehouse warehouses);
            long warehouse = warehouses.AddOrUpdateWarehouse(new WarehouseModel { Warehouse = "Main", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps }).ID;
            // Flour and egg have no components. Dough is 1.5 flour and 2 eggs, and pie is 2 dough
            // and 1 egg.
            var flour = Add("F", new double[0]);
            var egg = Add("E", new double[0]);
            var dough = Add("D", new double[0], (flour, 1.5m), (egg, 2m));
            var pie = Add("P", new double[0], (dough, 2m), (egg, 1m));
            // Average and last purchase costs are kept by the purchase side, outside the library.
            using (var db = new DatabaseEntities(false))
            {
                // Each tuple is (item ID, average cost, last cost); pie has no cost row of its
                // own.
                foreach (var c in new[] { (flour.ID, 2.0, 3.0), (egg.ID, 0.5, 0.4), (dough.ID, 10.0, 9.0) })
                {
                    db.ItemsCost.Add(new ItemsCost { ItemId = c.Item1, WarehouseId = warehouse, AvgCost = c.Item2, LastCost = c.Item3, UpdateDate = Now.Ticks });
                }
                db.SaveChanges();
            }
            var library = Library();

            // Basic cost sums each direct component's quantity times its last cost: 2 × 9 + 1 ×
            // 0.4 = 18.4. Actual cost uses average cost instead: 2 × 10 + 1 × 0.5 = 20.5.
            Assert.Equal(18.4, library.getRecipeBasicCost("P"), 6);
            Assert.Equal(20.5, library.getRecipeActualCost("P"), 6);
            // For dough the same rule gives 1.5 × 3 + 2 × 0.4 = 5.3.
            Assert.Equal(5.3, library.getRecipeBasicCost("D"), 6);
            // Expanding every level with average costs, pie needs 2 × 1.5 = 3 flour and 2 × 2 + 1
            // = 5 eggs. That gives 3 × 2 + 5 × 0.5 = 8.5.
            Assert.Equal(8.5, library.getItemSubLevelRecipeCost("P"), 6);
            // Only dough's share, expanded, is 2 × (1.5 × 2 + 2 × 0.5) = 8. Flour is not a direct
            // component of pie, so its share is 0.
            Assert.Equal(8.0, library.getItemSubLevelRecipeCostForSingleItem("P", "D"), 6);
            Assert.Equal(0.0, library.getItemSubLevelRecipeCostForSingleItem("P", "F"), 6);
            // An item with no components costs its own average, 0.5 for the egg.
            Assert.Equal(0.5, library.getItemSubLevelRecipeCost("E"), 6);
            // An unknown code throws rather than giving zero.
            Assert.Throws<InvalidOperationException>(() => library.getRecipeActualCost("NONE"));
        }

        [StandInFact]
        public void Last_imports_give_one_row_per_document_by_state_or_by_user_and_are_counted_per_document()
        {
            Db.Instance(out IDbImportsBuffer buffer);
            // Builds one buffer row per call. D1 gets two rows and D2 and D3 one each, with
            // different states.
            Func<string, int, ImportState, ImportModel> row = (doc, n, state) => new ImportDocumentModel(doc, ImportType.Document) { RowNumber = n, ImportState = state, Reference = doc + n, DateDocument = Now, DateImport = Now, Quantity = 1 };
            Assert.True(buffer.UpdateImportedBuffer(new[] { row("D1", 1, ImportState.Imported), row("D1", 2, ImportState.Imported), row("D2", 1, ImportState.OnError), row("D3", 1, ImportState.Create) }));
            // The user who queued an import is written by the import side, outside the library.
            using (var db = new DatabaseEntities(false))
            {
                // Only D3 is marked as queued by user 5.
                db.ImportsBuffer.Single(r => r.DocumentNumber == "D3").FromUser = 5;
                db.SaveChanges();
            }
            var library = Library();
            var byState = new ImportModelFilter { ImportType = ImportType.Document, ImportState = new[] { ImportState.Imported } };

            // With user 0 and states Imported and OnError, D3 in state Create is left out. One row
            // per document comes back, D2 before D1.
            var last = library.getLastImports(byState, 0, (int)ImportState.Imported, (int)ImportState.OnError);
            Assert.Equal(new[] { "D2", "D1" }, last.Select(r => r.DocumentNumber).ToArray());
            Assert.Equal(new[] { ImportState.OnError, ImportState.Imported }, last.Select(r => r.ImportState).ToArray());
            // User 5 with no states yields only the document that user queued, and a type with no
            // rows yields nothing.
            Assert.Equal(new[] { "D3" }, library.getLastImports(new ImportModelFilter { ImportType = ImportType.Document }, 5).Select(r => r.DocumentNumber).ToArray());
            Assert.Empty(library.getLastImports(new ImportModelFilter { ImportType = ImportType.Promo }, 5));

            // Counts are per document, not per row: D1 and D2 give 2 though D1 has two rows. The
            // filter's Imported state then narrows the count to 1.
            Assert.Equal(2, library.getExportResultModelCount(new ImportModelFilter { ImportType = ImportType.Document }, (int)ImportState.Imported, (int)ImportState.OnError));
            Assert.Equal(1, library.getExportResultModelCount(byState, (int)ImportState.Imported, (int)ImportState.OnError));

            // A third D1 row dated a minute later must not add a second D1 to the distinct list.
            Assert.True(buffer.UpdateImportedBuffer(new[] { new ImportDocumentModel("D1", ImportType.Document) { RowNumber = 3, Reference = "D13", DateDocument = Now, DateImport = Now.AddMinutes(1), Quantity = 1 } }));
            Assert.Equal(new[] { "D1", "D2", "D3" }, buffer.GetImportedBufferDistinct(new ImportModelFilter { ImportType = ImportType.Document, All = true }).Select(d => d.DocumentNumber).OrderBy(d => d).ToArray());
        }

        [StandInFact]
        public void Cap_suppliers_are_replaced_by_the_given_list_leaving_other_caps_alone()
        {
            Db.Instance(out IDbCap caps, out IDbSuppliers suppliers);
            var milano = caps.AddOrUpdateCap(new CapTableModel { CAP = "20100", City = "Milano", Province = "MI", Nation = "IT" });
            var roma = caps.AddOrUpdateCap(new CapTableModel { CAP = "00100", City = "Roma", Province = "RM", Nation = "IT" });
            var s = new[] { "Mill", "Farm" }.Select(n => suppliers.AddOrUpdateSupplier(new SupplierModel { Society = n, UpdateDate = Now, OtherLocations = new OtherLocationModel[0], ServerMaps = NoMaps })).ToArray();
            var library = Library();

            // Both caps first get both suppliers.
            Assert.True(library.updateCapSuppliers(new CapModel { ID = roma.ID, Suppliers = s.ToList() }));
            Assert.True(library.updateCapSuppliers(new CapModel { ID = milano.ID, Suppliers = s.ToList() }));
            // The call replaces rather than merges, so afterwards this cap links only the second
            // supplier.
            Assert.True(library.updateCapSuppliers(new CapModel { ID = milano.ID, Suppliers = s.Skip(1).ToList() }));

            using (var db = new DatabaseEntities(false))
            {
                Assert.Equal(new[] { s[1].ID }, db.CapSuppliers.Where(c => c.CapID == milano.ID).Select(c => c.SupplierID).ToArray());
                // The other cap still holds both links.
                Assert.Equal(2, db.CapSuppliers.Count(c => c.CapID == roma.ID));
            }
        }

        [StandInFact]
        public void Server_date_is_now_and_commit_or_rollback_end_the_transaction_begun_on_the_same_manager()
        {
            var library = Library();
            var before = DateTime.Now;
            // The test expects the server date to fall between two local clock readings taken
            // around the call.
            var onServer = library.getDateOnServer();
            Assert.InRange(onServer.Value, before, DateTime.Now);

            // Commit ends the transaction, so a rollback right after has nothing to end and
            // returns false. A new Begin lets the rollback succeed.
            Assert.True(library.BeginTransaction());
            Assert.True(library.CommitTransaction());
            Assert.False(library.RollbackTransaction());
            Assert.True(library.BeginTransaction());
            Assert.True(library.RollbackTransaction());
        }
    }
}
