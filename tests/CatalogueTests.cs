/*
 * Exercises the catalogue side of the database layer: items, categories, departments, VAT rates,
 * price groups, variants, item lists and bags, scale PLUs, the item and meat-control views, the
 * imports buffer and server maps. Each test gets its interfaces from the out parameters of
 * DbManager.Instance, builds rows through them and reads them back, and sometimes checks tables
 * directly through DatabaseEntities. Basics, Item and Edit build the shared fixture: lookup rows,
 * an item with one barcode and one price, and an edit that reuses stored IDs. Exact counts and
 * empty lists in the assertions assume each test starts with no stored rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Enum;
using Common.GlobalProperties;
using Common.Model;
using Common.Model.Filter;
using Common.Model.Imports;
using Common.Model.View;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using Xunit;

namespace DbManager.Tests
{
    public class CatalogueTests : StandInTest
    {
        /// <summary>
        /// A fixed timestamp keeps every UpdateDate the same and makes the date filters
        /// predictable: the meat-control test counts from Now.Date and from the next day, and the
        /// imports buffer counts rows to import on Now.Date.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2026, 3, 10, 9, 30, 0);
        /// <summary>
        /// Shared by every model that needs a ServerMaps value but has no slave server. An array of
        /// length zero can never hold elements, so sharing one instance is harmless.
        /// </summary>
        private static readonly ServerMapModel[] NoMaps = new ServerMapModel[0];

        /// <summary>
        /// Builds the filter most reads use. The filters test shows that the first constructor
        /// argument turns on OR logic. The Only_default test shows that the third limits prices and
        /// stock to the default group and warehouse. The flags set here load barcodes and prices,
        /// so later PriceTable.Single() and Barcodes.Single() calls have rows to read.
        /// </summary>
        private static ItemsFilter Filter(bool all = true)
        {
            return new ItemsFilter(false, all, false) { WithBarcode = true, WithPricingInfo = true };
        }

        /// <summary>
        /// Stores a VAT rate, a department, a category and a price group through the library and
        /// returns their IDs, as every item needs them.
        /// </summary>
        private static (long vat, long department, long category, long priceGroup) Basics()
        {
            // One Instance call hands out all four interfaces through its out parameters.
            global::DbManager.DbManager.Instance(out IDbVat vats, out IDbDepartment departments, out IDbItemsCategories categories, out IDbPriceGroups groups);
            var vat = vats.AddOrUpdateVat(new VatModel { VatCode = "22", VatValue = 0.22, UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            // DepartmentID is a business number separate from the stored ID returned in
            // department.ID. The departments test filters on the first and looks rows up by the
            // second.
            var department = departments.AddOrUpdateDepartment(new DepartmentModel { DepartmentID = 1, Department = "Grocery", UpdateDate = Now, ServerMaps = NoMaps });
            var category = categories.AddOrUpdateItemsCategory(new ItemsCategoryModel { Category = "Pasta", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps }, false);
            // The item-list test expects a list generated before any server config exists to carry
            // this Retail group.
            var group = groups.AddOrUpdatePriceGroup(new PriceGroupsModel { PriceGroup = "Retail", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            // Each AddOrUpdate call returns the stored model, so its ID is the key that the items
            // built by Item refer to.
            return (vat.ID, department.ID, category.ID, group.ID);
        }

        /// <summary>
        /// Every collection is non-null, and the relations no test uses get empty arrays. Without
        /// arguments, params gives maps an empty array, not null. The server-maps test relies on
        /// this to clear an item's maps.
        /// </summary>
        private static ItemModel Item(string code, string description, (long vat, long department, long category, long priceGroup) b, double price, params ServerMapModel[] maps)
        {
            // The barcode is "800" plus the code, so code "1002" gets barcode "8001002". Lookups
            // by barcode in the tests use that value, and the plain code "1002" is not a barcode.
            return new ItemModel
            {
                ItemCode = code,
                Description = description,
                Brand = "Acme",
                VatId = b.vat,
                DepartmentId = b.department,
                CategoryId = b.category,
                UpdateBy = "t",
                UpdateDate = Now,
                Barcodes = new[] { new BarcodeModel { Barcode = "800" + code, PrimaryBarcode = true, Multiplier = 1, UpdateBy = "t", UpdateDate = Now } },
                PriceTable = new[] { new PriceTableModel { PriceGroupID = b.priceGroup, Price = price, UpdateBy = "t", UpdateDate = Now } },
                SupplierReferences = new SupplierReferenceModel[0],
                BillOfMaterials = new BillOfMaterialModel[0],
                RestaurantIngredients = new RestaurantItemIngredientModel[0],
                PluModels = new PluModel[0],
                ServerMaps = maps,
            };
        }

        /// <summary>
        /// Gives the model the IDs of the stored item and of its price and barcode, as a caller
        /// editing the item would.
        /// </summary>
        private static ItemModel Edit(ItemModel model, ItemModel stored)
        {
            // Overwrites the fresh model in place and returns it. Single() throws unless the
            // stored item has exactly one price and one barcode, so this only fits items built by
            // Item.
            model.ID = stored.ID;
            // The update test expects exactly one price afterwards, holding the new value. That is
            // why the new price row takes the stored row's ID.
            model.PriceTable[0].ID = stored.PriceTable.Single().ID;
            model.Barcodes[0].ID = stored.Barcodes.Single().ID;
            return model;
        }

        [StandInFact]
        public void Items_are_added_found_by_code_and_barcode_filtered_paged_counted_updated_and_deleted()
        {
            var b = Basics();
            global::DbManager.DbManager.Instance(out IDbItems items);
            // AddOrUpdateItem reports success as a bool rather than returning the stored model, so
            // IDs are read back later by code.
            Assert.True(items.AddOrUpdateItem(Item("1001", "Spaghetti 500 g", b, 1.20)));
            Assert.True(items.AddOrUpdateItem(Item("1002", "Penne 500 g", b, 1.10)));

            var byCode = items.GetItemCodeOrBarcode("1001", Filter());
            Assert.Equal("Spaghetti 500 g", byCode.Description);
            Assert.Equal(1.20, byCode.PriceTable.Single().Price);
            // Lookup by the generated barcode "8001002" finds Penne and loads its single barcode.
            Assert.Equal("8001002", items.GetItemBarcode("8001002", Filter()).Barcodes.Single().Barcode);
            // "1002" is an item code, not a barcode, so the barcode-only lookup gives null.
            // GetItemCodeOrBarcode, used above, accepts either.
            Assert.Null(items.GetItemBarcode("1002", Filter()));

            // Both descriptions contain "500". Pages count from zero, so page 1 with one row per
            // page is the second match, and the test expects that to be Spaghetti.
            var page = items.GetItems(new ItemsFilter(false, false, false) { Description = "500", CurrentPage = 1, ItemsPerPage = 1 });
            Assert.Equal("Spaghetti 500 g", page.Single().Description);
            // Lower-case "acme" matches the stored "Acme", so the brand filter is expected to
            // ignore case. The unset All flag does not limit the count.
            Assert.Equal(2, items.GetCount(new ItemsFilter(false, false, false) { Brand = "acme" }));

            // The fresh model takes the stored item's ID and the IDs of its price and barcode, so
            // saving it updates the existing rows.
            var update = Edit(Item("1002", "Penne rigate 500 g", b, 1.15), items.GetItemCodeOrBarcode("1002", Filter()));
            Assert.True(items.AddOrUpdateItem(update));
            var updated = items.GetItem(update.ID, Filter());
            Assert.Equal("Penne rigate 500 g", updated.Description);
            Assert.Equal(1.15, updated.PriceTable.Single().Price);
            // The count stays at 2, so saving the edited model changed the existing row rather
            // than adding a third.
            Assert.Equal(2, items.GetCount(new ItemsFilter(false, false, false)));

            Assert.True(items.DeleteItem(updated));
            // After deletion, reading by ID gives null rather than throwing.
            Assert.Null(items.GetItem(update.ID, Filter()));
            Assert.Equal(new[] { "1001" }, items.GetItems(Filter()).Select(i => i.ItemCode).ToArray());
        }

        [StandInFact]
        public void Only_default_reads_the_prices_and_stock_of_the_default_price_group_and_warehouse()
        {
            // Basics stores the Retail group first. Wholesale below is a second group with a lower
            // price.
            var b = Basics();
            global::DbManager.DbManager.Instance(out IDbItems items, out IDbPriceGroups groups, out IDbWarehouse warehouses);
            var main = warehouses.AddOrUpdateWarehouse(new WarehouseModel { Warehouse = "Main", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            var shop = warehouses.AddOrUpdateWarehouse(new WarehouseModel { Warehouse = "Shop", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            var wholesale = groups.AddOrUpdatePriceGroup(new PriceGroupsModel { PriceGroup = "Wholesale", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            var item = Item("1001", "Spaghetti 500 g", b, 1.20);
            // Appending the Wholesale price gives the item two prices: 1.20 for Retail and 0.90
            // for Wholesale.
            item.PriceTable = item.PriceTable.Append(new PriceTableModel { PriceGroupID = wholesale.ID, Price = 0.90, UpdateBy = "t", UpdateDate = Now }).ToArray();
            items.AddOrUpdateItem(item);
            var id = items.GetItemCodeOrBarcode("1001", Filter()).ID;
            // Stock rows are written straight to the table, since no stock call on the interfaces
            // is used here. Main gets 4 and Shop gets 6.
            using (var db = new DatabaseEntities(false))
            {
                db.ItemStocks.Add(new ItemStocks { ItemId = id, WarehouseId = main.ID, Quantity = 4 });
                db.ItemStocks.Add(new ItemStocks { ItemId = id, WarehouseId = shop.ID, Quantity = 6 });
                db.SaveChanges();
            }
            // The third constructor argument is true. The assertions expect Retail's 1.20, not
            // Wholesale's 0.90, and Main's 4, not Shop's 6, so each list holds one row.
            var read = items.GetItems(new ItemsFilter(false, true, true) { WithPricingInfo = true, WithItemStock = true }).Single();
            Assert.Equal(1.20, read.PriceTable.Single().Price);
            Assert.Equal(4, read.ItemStocks.Single().Quantity);
        }

        [StandInFact]
        public void A_variant_gets_its_own_price_history_when_the_parent_price_changes()
        {
            var b = Basics();
            global::DbManager.DbManager.Instance(out IDbItems items);
            items.AddOrUpdateItem(Item("1001", "Spaghetti 500 g", b, 1.20));
            var parent = items.GetItemCodeOrBarcode("1001", Filter());
            var variant = Item("1002", "Spaghetti 1 kg", b, 1.20);
            // Linking the variant to its parent makes the parent's price change reach the variant.
            variant.MainItem = parent;
            items.AddOrUpdateItem(variant);
            // The parent is re-saved with its price raised from 1.20 to 1.50, reusing its stored
            // IDs.
            var update = Edit(Item("1001", "Spaghetti 500 g", b, 1.50), parent);
            items.AddOrUpdateItem(update);
            var variantId = items.GetItemCodeOrBarcode("1002", Filter()).ID;
            // The check on ID greater than zero requires the 1.50 history entry to be a stored
            // row, not just a value on the model.
            Assert.Contains(items.GetItemInfo(variantId).PriceItemHistoryModels, h => h.ID > 0 && h.Price == 1.50);
        }

        [StandInFact]
        public void Categories_are_listed_counted_and_deleted_with_their_children_moved_up()
        {
            // No Basics call here, so only the two categories below exist and the count of 2
            // holds.
            global::DbManager.DbManager.Instance(out IDbItemsCategories categories);
            var food = categories.AddOrUpdateItemsCategory(new ItemsCategoryModel { Category = "Food", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps }, false);
            // Pasta points to Food through MainCategory and is flagged as a subcategory.
            var pasta = categories.AddOrUpdateItemsCategory(new ItemsCategoryModel { Category = "Pasta", MainCategory = food.ID, IsSubCategory = true, UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps }, false);

            // Only Food has no parent, so it is the only root.
            var roots = categories.GetItemsCategories(new ItemsCategoriesFilter { OnlyRootCategories = true });
            Assert.Equal(new[] { "Food" }, roots.Select(c => c.Category).ToArray());
            // Filtering by Food's name returns Food with its children loaded into SubCategories.
            var withChildren = categories.GetItemsCategories(new ItemsCategoriesFilter { Category = "Food" });
            Assert.Equal("Pasta", withChildren.Single().SubCategories.Single().Category);
            Assert.Equal(new[] { pasta.ID }, categories.GetItemsCategories(new ItemsCategoriesFilter { MainCategoryID = food.ID }).Select(c => c.ID).ToArray());
            Assert.Equal(2, categories.GetCount(new ItemsCategoriesFilter()));

            // Deleting the parent does not delete its child. Pasta remains, and its MainCategory
            // becomes 0, so it is now a root category.
            Assert.True(categories.DeleteItemsCategories(new[] { food }));
            var left = categories.GetItemsCategories(new ItemsCategoriesFilter()).Single();
            Assert.Equal(pasta.ID, left.ID);
            Assert.Equal(0, left.MainCategory);
        }

        [StandInFact]
        public void Departments_are_stored_listed_counted_and_deleted_and_an_unknown_id_gives_null()
        {
            global::DbManager.DbManager.Instance(out IDbDepartment departments);
            // EnabledTicket is set only on Grocery, so the ticket filter below counts 1.
            var grocery = departments.AddOrUpdateDepartment(new DepartmentModel { DepartmentID = 1, Department = "Grocery", EnabledTicket = true, UpdateDate = Now, ServerMaps = NoMaps });
            departments.AddOrUpdateDepartment(new DepartmentModel { DepartmentID = 2, Department = "Butcher", UpdateDate = Now, ServerMaps = NoMaps });

            Assert.Equal("Grocery", departments.GetDepartment(grocery.ID).Department);
            // An ID with no row gives null, as the test name states.
            Assert.Null(departments.GetDepartment(grocery.ID + 100));
            // The list is expected in name order, Butcher before Grocery, regardless of insertion
            // order.
            Assert.Equal(new[] { "Butcher", "Grocery" }, departments.GetDepartments(new DepartmentFilter { All = true }).Select(d => d.Department).ToArray());
            Assert.Equal(1, departments.GetCount(new DepartmentFilter { EnabledTicket = true }));

            grocery.Department = "Food";
            // The returned model carries its stored ID, so saving it again renames the row rather
            // than adding one. The DepartmentId filter then finds it by business number 1.
            departments.AddOrUpdateDepartment(grocery);
            Assert.Equal("Food", departments.GetDepartments(new DepartmentFilter { DepartmentId = 1 }).Single().Department);
            Assert.True(departments.DeleteDepartments(new[] { grocery }));
            // With All unset, the count still sees the one remaining department.
            Assert.Equal(1, departments.GetCount(new DepartmentFilter()));
        }

        [StandInFact]
        public void Vat_rates_are_stored_with_their_sub_account_updated_listed_and_deleted()
        {
            global::DbManager.DbManager.Instance(out IDbVat vats, out IDbServerSlave slaves);
            // The slave server gives the reduced rate a real ServerID to map to.
            var shop = slaves.AddOrUpdateServerSlave(new ServerSlaveModel { Name = "Shop" });
            var normal = vats.AddOrUpdateVat(new VatModel { VatCode = "22", VatValue = 0.224, UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            // The stored model is returned with its server map, so the map list holds the shop's
            // ID.
            var reduced = vats.AddOrUpdateVat(new VatModel { VatCode = "10", VatValue = 0.1, UpdateBy = "t", UpdateDate = Now, ServerMaps = new[] { new ServerMapModel { ServerID = shop.ID } } });
            Assert.Equal(shop.ID, reduced.ServerMaps.Single().ServerID);

            // 0.224 is stored and read back as 0.22, so the value is expected to be rounded to two
            // decimals.
            Assert.Equal(0.22, vats.GetVat(normal.ID).VatValue);
            // Each rate gets its own accounting sub-account, so the two IDs differ.
            Assert.NotEqual(normal.AccountingAccountId, reduced.AccountingAccountId);
            Assert.Equal(new[] { "10", "22" }, vats.GetVats(new VatFilter { All = true }).Select(v => v.VatCode).ToArray());

            // The model returned on insert keeps the account ID, which the check after deletion
            // uses.
            normal.VatCode = "22N";
            vats.AddOrUpdateVat(normal);
            // Lower-case "n" matches the new code "22N", so the code filter is expected to match
            // part of the code and ignore case.
            Assert.Equal(1, vats.GetCount(new VatFilter { VatCode = "n" }));
            Assert.True(vats.DeleteVat(normal));
            Assert.Null(vats.GetVat(normal.ID));
            using (var db = new DatabaseEntities(true))
            {
                // Deleting the rate also removes its accounting account row.
                Assert.False(db.AccountingAccounts.Any(a => a.ID == normal.AccountingAccountId));
            }
            Assert.Equal(new[] { "10" }, vats.GetVats(new VatFilter()).Select(v => v.VatCode).ToArray());
        }

        [StandInFact]
        public void Price_groups_are_stored_updated_listed_counted_and_deleted()
        {
            global::DbManager.DbManager.Instance(out IDbPriceGroups groups);
            // A discount of 0 is passed in. The assertion below shows it is read back as null, so
            // zero counts as no discount.
            var retail = groups.AddOrUpdatePriceGroup(new PriceGroupsModel { PriceGroup = "Retail", CardDiscountPercent = 0, UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            var trade = groups.AddOrUpdatePriceGroup(new PriceGroupsModel { PriceGroup = "Trade", CardDiscountPercent = 5, UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });

            Assert.Null(retail.CardDiscountPercent);
            retail.PriceGroup = "Retail shop";
            // The returned model carries its ID, so this renames Retail instead of adding a group.
            groups.AddOrUpdatePriceGroup(retail);
            Assert.Equal(new[] { "Retail shop", "Trade" }, groups.GetPriceGroupsModels(new PriceGroupsFilter { All = true }).Select(g => g.PriceGroup).ToArray());
            // "shop" matches only "Retail shop", so the name filter matches part of the name and
            // ignores case.
            Assert.Equal(1, groups.GetCount(new PriceGroupsFilter { PriceGroup = "shop" }));

            Assert.True(groups.DeletePriceGroup(retail));
            Assert.Equal(trade.ID, groups.GetPriceGroupsModels(new PriceGroupsFilter()).Single().ID);
        }

        [StandInFact]
        public void Variants_are_stored_with_lines_replaced_on_update_listed_and_deleted()
        {
            global::DbManager.DbManager.Instance(out IDbItemVariant variants);
            // Builds a variant line with the given code. Both dates use Now.
            Func<string, ItemVariantLineModel> line = c => new ItemVariantLineModel { VariantCode = c, Description = "Size " + c, UpdateBy = "t", UpdateDate = Now, CreationDate = Now };
            var size = variants.AddOrUpdateItemVariant(new ItemVariantModel { Code = "SIZE", Description = "Sizes", UpdateBy = "t", UpdateDate = Now, ItemVariantLines = new[] { line("S"), line("M") } });
            // Line order is not guaranteed, so codes are sorted before comparing.
            Assert.Equal(new[] { "M", "S" }, size.ItemVariantLines.Select(l => l.VariantCode).OrderBy(c => c).ToArray());
            // A second variant with no lines, so the list and filter checks have two rows to
            // choose between.
            variants.AddOrUpdateItemVariant(new ItemVariantModel { Code = "COL", Description = "Colours", UpdateBy = "t", UpdateDate = Now, ItemVariantLines = new ItemVariantLineModel[0] });

            Assert.Equal(new[] { "M", "S" }, variants.GetItemVariant(size.ID).ItemVariantLines.Select(l => l.VariantCode).OrderBy(c => c).ToArray());
            size.ItemVariantLines = new[] { line("L") };
            // Saving with only L replaces the existing S and M lines rather than adding to them,
            // as the next assertion expects.
            variants.AddOrUpdateItemVariant(size);
            Assert.Equal("L", variants.GetItemVariant(size.ID).ItemVariantLines.Single().VariantCode);
            Assert.Equal(new[] { "COL", "SIZE" }, variants.GetItemVariants(new ItemVariantFilter { All = true }).Select(v => v.Code).ToArray());
            // "colour" matches "Colours", so the description filter matches part of the text and
            // ignores case.
            Assert.Equal(1, variants.GetCount(new ItemVariantFilter { Description = "colour" }));

            Assert.True(variants.DeleteItemVariants(new[] { size }));
            Assert.Null(variants.GetItemVariant(size.ID));
            using (var db = new DatabaseEntities(true))
            {
                // COL never had lines, so a count of 0 shows that deleting SIZE removed its L line
                // too.
                Assert.Equal(0, db.ItemVariantLine.Count());
            }
        }

        [StandInFact]
        public void An_item_list_takes_one_priced_line_per_item_and_bags_are_stored_with_their_items()
        {
            var b = Basics();
            global::DbManager.DbManager.Instance(out IDbItems items, out IDbItemList lists, out IDbBalances balances);
            items.AddOrUpdateItem(Item("1001", "Spaghetti 500 g", b, 1.20));
            items.AddOrUpdateItem(Item("1002", "Penne 500 g", b, 1.10));
            // The order of the two IDs is not relied on. The list check sorts codes and covers
            // both items.
            var ids = items.GetItems(Filter()).Select(i => i.ID).ToArray();

            // The second ID is passed twice but should yield one line, so the list is expected to
            // have two lines.
            var list = lists.GenerateItemList(new[] { ids[0], ids[1], ids[1] }, "t", "DOC1");
            Assert.Equal("Retail", list.PriceGroups.PriceGroup);
            var read = lists.GetItemList(list.ID);
            Assert.Equal(new[] { "1001", "1002" }, read.ItemListLine.Select(l => l.Item.ItemCode).OrderBy(c => c).ToArray());
            // Only one list exists, so the next ID has no row and the lookup gives null.
            Assert.Null(lists.GetItemList(list.ID + 1));
            Assert.Equal("Retail", lists.GetItemLists(new ItemListFilter { ItemListCode = list.ItemListCode }).Single().PriceGroups.PriceGroup);
            Assert.Equal(1, lists.GetCount(new ItemListFilter()));

            // The bag and its item rows are written with the explicit ID 7, which the reads below
            // use to find them.
            Assert.True(balances.InsertBag(new[]
            {
                new BagModel { ID = 7, Code = "B7", Descr = "Mixed", Enabled = true, SellPrice = 2.5m, BagItem = new List<BagItemModel> { new BagItemModel { BagID = 7, ItemID = ids[0], Qty = 2, SalePrice = 1.2m, UM = "PZ" } } },
            }));
            using (var db = new DatabaseEntities(true))
            {
                // Each line holds its item's Retail price, 1.10 and 1.20, because no back-office
                // group is configured yet.
                Assert.Equal(new[] { 1.10, 1.20 }, db.ItemListLine.Select(l => l.PriceDefaultGroup).OrderBy(p => p).ToArray());
                Assert.Equal("Mixed", db.Bag.Single(x => x.ID == 7).Descr);
                Assert.Equal(2m, db.BagItem.Single(x => x.BagID == 7).Qty);
            }

            // With a back-office price group configured, the lines take that group's price.
            global::DbManager.DbManager.Instance(out IDbPriceGroups groups, out IDbServerConfig config);
            var wholesale = groups.AddOrUpdatePriceGroup(new PriceGroupsModel { PriceGroup = "Wholesale", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            // Retail stays the default group, and Wholesale becomes the back-office group used to
            // price lists generated from now on.
            config.AddOrUpdateServerConfig(new ServerConfigModel { DefaultPriceGroup = b.priceGroup, PriceGroupBO = wholesale.ID });
            var fusilli = Item("1003", "Fusilli 500 g", b, 1.30);
            // Fusilli gets a Retail price of 1.30 and a Wholesale price of 0.90, so the line price
            // shows which group was used.
            fusilli.PriceTable = fusilli.PriceTable.Append(new PriceTableModel { PriceGroupID = wholesale.ID, Price = 0.90, UpdateBy = "t", UpdateDate = Now }).ToArray();
            items.AddOrUpdateItem(fusilli);
            var wholesaleList = lists.GenerateItemList(new[] { items.GetItemCodeOrBarcode("1003", Filter()).ID }, "t", "DOC2");
            using (var db = new DatabaseEntities(true))
            {
                // The new list's line carries 0.90, Wholesale's price, not the default 1.30.
                Assert.Equal(0.90, db.ItemListLine.Single(l => l.ItemListID == wholesaleList.ID).PriceDefaultGroup);
            }
        }

        [StandInFact]
        public void An_imported_plu_is_stored_on_its_scale_and_marks_the_item_as_sold_by_the_scale()
        {
            var b = Basics();
            global::DbManager.DbManager.Instance(out IDbItems items, out IDbBalances balances, out IDbWarehouse warehouses);
            var warehouse = warehouses.AddOrUpdateWarehouse(new WarehouseModel { Warehouse = "Main", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            // The scale belongs to balance group 3. The PLU import below names group 3, which is
            // how it lands on this scale.
            var scale = balances.AddOrUpdateBalance(new BalanceModel { Balance = "Deli", BalanceGroup = 3, Active = true, PluMax = 999, PriceGroupId = b.priceGroup, Warehouse = warehouse, BalanceTextListModels = new BalanceTextListModel[0], ServerMaps = NoMaps, UpdateBy = "t", UpdateDate = Now });
            items.AddOrUpdateItem(Item("1001", "Ham", b, 2.50));

            // The import refers to the item by code and to the scale by group number, not by their
            // stored IDs.
            Assert.True(items.ImportPlu(new PluImportModel { PLU = 45, BalanceGroup = 3, ItemCode = "1001", UpdateBy = "t", UpdateDate = Now }));
            using (var db = new DatabaseEntities(true))
            {
                Assert.Equal(scale.ID, db.PLUTable.Single(p => p.PLU == 45).BalanceID);
                // After the import, the item's SellType is expected to be 1.
                Assert.Equal(1, db.Items.Single(i => i.ItemCode == "1001").SellType);
            }
        }

        [StandInFact]
        public void The_item_view_reads_items_with_the_default_price_group()
        {
            var b = Basics();
            global::DbManager.DbManager.Instance(out IDbItems items, out IDbViews views, out IDbServerConfig config);
            // The view reads prices from the default group set here, so Basics' Retail prices are
            // expected.
            config.AddOrUpdateServerConfig(new ServerConfigModel { ServerType = ServerType.Master, DefaultPriceGroup = b.priceGroup });
            items.AddOrUpdateItem(Item("1001", "Spaghetti 500 g", b, 1.20));
            items.AddOrUpdateItem(Item("1002", "Penne 500 g", b, 1.10));

            Assert.Equal(new[] { "1001", "1002" }, views.GetViewItemModels(new ViewItemFilter { All = true }).Select(v => v.ItemCode).OrderBy(c => c).ToArray());
            Assert.Equal(1, views.GetCount(new ViewItemFilter { Description = "Penne" }));
            // Looked up by the barcode that Item gives code 1002.
            var penne = views.GetViewItemModel(new GetViewItemRequest { Barcode = "8001002" });
            Assert.Equal("Penne 500 g", penne.Description);
            // The view's Price is converted to double to compare with Retail's 1.10.
            Assert.Equal(1.10, (double)penne.Price);
        }

        [StandInFact]
        public void The_meat_control_view_lists_the_records_of_stored_documents()
        {
            global::DbManager.DbManager.Instance(out IDbDocuments documents, out IDbViews views);
            Func<string, string, MeatControlModel> meat = (lot, tag) => new MeatControlModel { Lot = lot, EarTag = tag, BreedingCode = "IT01", Quantity = 12.5m, ProductDescription = "Beef" };
            // Both meat records belong to one document, DDT1, dated at Now.
            documents.AddOrUpdateDocument(new DocumentsModel { DocumentType = DocumentType.DocSuppPackingSlip, DocumentCode = "DDT1", Date = Now, UpdateBy = "t", UpdateDate = DateTime.Now, DocLinesModel = new List<DocumentLinesModel>(), MeatControls = new List<MeatControlModel> { meat("L1", "E1"), meat("L2", "E2") } }, false);

            var all = views.GetViewMeatControls(new ViewMeatControlFilter { All = true });
            Assert.Equal(new[] { "E1", "E2" }, all.Select(m => m.EarTag).OrderBy(t => t).ToArray());
            Assert.All(all, m => Assert.Equal("DDT1", m.DocumentCode));
            // Lower-case "l2" and "ddt1" still match, so both filters ignore case. Together they
            // select one record.
            Assert.Equal(1, views.GetCount(new ViewMeatControlFilter { Lot = "l2", DocumentCode = "ddt1" }));
            // Starting the range the next day excludes the document dated Now.
            Assert.Equal(0, views.GetCount(new ViewMeatControlFilter { FromDate = Now.AddDays(1) }));
            // Both bounds are midnight of the same day, yet the document timed mid-morning is
            // counted. So ToDate is expected to cover the whole day.
            Assert.Equal(2, views.GetCount(new ViewMeatControlFilter { FromDate = Now.Date, ToDate = Now.Date }));
        }

        [StandInFact]
        public void The_imports_buffer_stores_lists_counts_and_deletes_rows()
        {
            global::DbManager.DbManager.Instance(out IDbImportsBuffer buffer, out IDbServerConfig config);
            // The buffer calls run with the server type set to Master in the stored config.
            config.AddOrUpdateServerConfig(new ServerConfigModel { ServerType = ServerType.Master });
            Func<string, ImportModel> row = r => new ImportItemModel { ImportType = ImportType.Items, ImportState = ImportState.Create, DateImport = Now, Reference = r, Description = "Item " + r, Price = 2, PxC = 1, VatValue = 0.22, UM = UMs.Pezzi };
            // Three rows with the same type and date differ only in Reference.
            Assert.True(buffer.UpdateImportedBuffer(new[] { row("A1"), row("A2"), row("A3") }));

            var filter = new ImportModelFilter { ImportType = ImportType.Items, All = true };
            var stored = buffer.GetImportedBuffer(filter);
            // Rows come back newest-stored first, A3 to A1.
            Assert.Equal(new[] { "A3", "A2", "A1" }, stored.Cast<ImportItemModel>().Select(r => r.Reference).ToArray());
            // The ItemCode filter matches Reference, ignoring case, so "a2" finds A2.
            Assert.Equal(1, buffer.GetImportedBufferCount(new ImportModelFilter { ImportType = ImportType.Items, ItemCode = "a2" }));
            Assert.Equal(3, buffer.GetImportedBufferCount(new ImportModelFilter { ImportType = ImportType.Items, ToImport = Now.Date }));

            // stored[0] is A3, given the order checked above, so A3 is deleted by ID. A1 is then
            // deleted through a filter, leaving A2.
            Assert.True(buffer.DeleteImportedBuffer(new[] { stored[0].ID }));
            Assert.True(buffer.DeleteImportedBufferFromFilter(new ImportModelFilter { ImportType = ImportType.Items, ItemCode = "A1" }));
            Assert.Equal("A2", ((ImportItemModel)buffer.GetImportedBuffer(filter).Single()).Reference);
        }

        /// <summary>
        /// Writes a raw buffer row in the Create state with the given JSON and an empty error,
        /// bypassing the interfaces. DateImport is stored as the ticks of Now.
        /// </summary>
        private static void Queue(ImportType type, string json)
        {
            using (var db = new DatabaseEntities(false))
            {
                db.ImportsBuffer.Add(new ImportsBuffer { ImportType = (int)type, ImportState = (int)ImportState.Create, JsonContent = json, ErrorMessage = "", DateImport = Now.Ticks });
                db.SaveChanges();
            }
        }

        [StandInFact]
        public void ProcessImport_applies_queued_customers_and_price_lists_and_marks_a_failing_row_on_error()
        {
            var b = Basics();
            global::DbManager.DbManager.Instance(out IDbItems items, out IDbCustomers customers, out IDbServerConfig config);
            // Master with Retail as the default group, the setup these imports are run under here.
            config.AddOrUpdateServerConfig(new ServerConfigModel { ServerType = ServerType.Master, DefaultPriceGroup = b.priceGroup });
            items.AddOrUpdateItem(Item("1001", "Spaghetti 500 g", b, 1.20));
            // The customer refers to its price group only by ID. It is stored as JSON in the
            // buffer and read back on import.
            var customer = new CustomerModel { Customer = "Rossi Srl", City = "Roma", PriceGroup = new PriceGroupsModel { ID = b.priceGroup }, UpdateBy = "t", UpdateDate = Now, OtherLocations = new OtherLocationModel[0], ServerMaps = NoMaps };
            Queue(ImportType.Customers, System.Text.Json.JsonSerializer.Serialize(customer));
            // Names the item by code and the group by name, so applying it sets 1001's Retail
            // price to 1.35.
            Queue(ImportType.PriceList, "[{\"ItemCode\":\"1001\",\"PriceGroup\":\"Retail\",\"Price\":1.35,\"UpdateBy\":\"t\"}]");
            // Item 9999 does not exist, so this row is the one expected to fail.
            Queue(ImportType.PriceList, "[{\"ItemCode\":\"9999\",\"Price\":3}]");

            Assert.True(items.ProcessImport(ImportType.Customers));
            // Processing still reports true although one row fails. The failure is recorded on
            // that row instead.
            Assert.True(items.ProcessImport(ImportType.PriceList));

            Assert.Equal("Roma", customers.GetCustomers(new CustomersFilter { Customer = "Rossi" }).Single().City);
            Assert.Equal(1.35, items.GetItemCodeOrBarcode("1001", Filter()).PriceTable.Single().Price);
            using (var db = new DatabaseEntities(true))
            {
                var rows = db.ImportsBuffer.OrderBy(r => r.ID).ToArray();
                // Rows are ordered by ID, which is the order they were queued: the customer, the
                // good price list, then the failing one.
                Assert.Equal(new[] { (int)ImportState.Imported, (int)ImportState.Imported, (int)ImportState.OnError }, rows.Select(r => r.ImportState).ToArray());
                // One failed run leaves an error count of 1 and a last error that names the
                // missing item.
                Assert.Equal(1, rows[2].OnErrorCount);
                Assert.Contains("9999", rows[2].LastError);
            }
        }

        [StandInFact]
        public void Filters_join_their_fields_with_AND_unless_IsOrLogic_and_the_item_code_always_with_AND()
        {
            var b = Basics();
            global::DbManager.DbManager.Instance(out IDbItems items);
            items.AddOrUpdateItem(Item("1001", "Spaghetti 500 g", b, 1.20));
            var other = Item("1002", "Penne 500 g", b, 1.10);
            // Only Penne's brand changes, so the two items differ in both description and brand.
            other.Brand = "Bolla";
            items.AddOrUpdateItem(other);

            // With AND, no item has both "spaghetti" in its description and brand "bolla", so the
            // result is empty.
            Assert.Empty(items.GetItems(new ItemsFilter(false, true, false) { Description = "spaghetti", Brand = "bolla" }));
            // With OR, Spaghetti matches on description and Penne on brand, so the count is 2.
            Assert.Equal(2, items.GetCount(new ItemsFilter(true, true, false) { Description = "spaghetti", Brand = "bolla" }));
            // With OR and neither field matching, the count is 0. An empty match set does not fall
            // back to every row.
            Assert.Equal(0, items.GetCount(new ItemsFilter(true, true, false) { Description = "fusilli", Brand = "barilla" }));
            var spaghetti = items.GetItemCodeOrBarcode("1001", Filter()).ID;
            // Even under OR, the item code is joined with AND. Spaghetti's ID combined with code
            // 1002 therefore matches nothing.
            Assert.Equal(0, items.GetCount(new ItemsFilter(true, true, false) { ID = spaghetti, ItemCode = "1002" }));
            // The empty Barcode is not taken as a criterion, so the code alone finds 1002.
            Assert.Equal("1002", items.GetItem(new ItemsFilter(false, true, false) { ItemCode = "1002", Barcode = "" }).ItemCode);
        }

        [StandInFact]
        public void Pages_count_from_zero_and_All_or_a_zero_page_size_return_every_row()
        {
            global::DbManager.DbManager.Instance(out IDbDepartment departments, out IDbVat vats);
            foreach (var name in new[] { "A", "B", "C" })
            {
                // A char converts to its numeric code, so each department gets a distinct
                // DepartmentID, for example 'A' gives 65.
                departments.AddOrUpdateDepartment(new DepartmentModel { DepartmentID = name[0], Department = name, UpdateDate = Now, ServerMaps = NoMaps });
            }

            Func<DepartmentFilter, string> names = f => string.Concat(departments.GetDepartments(f).Select(d => d.Department));
            // Page 0 with one row per page gives the first department in name order, A.
            Assert.Equal("A", names(new DepartmentFilter { CurrentPage = 0, ItemsPerPage = 1 }));
            // Page 1 with two rows per page skips A and B, leaving C.
            Assert.Equal("C", names(new DepartmentFilter { CurrentPage = 1, ItemsPerPage = 2 }));
            // All ignores the page settings and returns every row.
            Assert.Equal("ABC", names(new DepartmentFilter { CurrentPage = 1, ItemsPerPage = 1, All = true }));
            // ItemsPerPage is unset (0), so even page 5 returns every row.
            Assert.Equal("ABC", names(new DepartmentFilter { CurrentPage = 5 }));
            // Basics is not called, so no VAT rows exist. This confirms the test starts from an
            // empty store.
            Assert.Empty(vats.GetVats(new VatFilter { All = true }));
        }

        [StandInFact]
        public void Server_maps_are_stored_and_read_back_only_on_a_master_server_and_an_empty_list_removes_them()
        {
            var b = Basics();
            global::DbManager.DbManager.Instance(out IDbItems items, out IDbServerSlave slaves, out IDbPriceGroups groups, out IDbCustomers customers, out IDbServerConfig config);
            // An empty config is saved. The test then switches server type through the
            // process-wide property rather than the stored config.
            config.AddOrUpdateServerConfig(new ServerConfigModel());
            var shop = slaves.AddOrUpdateServerSlave(new ServerSlaveModel { Name = "Shop", Ip = "127.0.0.12", Enabled = true, ServerType = ServerType.Slave });
            // The property is process-wide, so its value is saved here and restored in finally for
            // later tests.
            var saved = GlobalServerProperty.Instance().ServerType;
            try
            {
                GlobalServerProperty.Instance().ServerType = ServerType.Master;
                // The map is passed through Item's params argument and stored while the server
                // type is Master.
                items.AddOrUpdateItem(Item("1001", "Spaghetti 500 g", b, 1.20, new ServerMapModel { ServerID = shop.ID }));
                var item = items.GetItemCodeOrBarcode("1001", Filter());
                Assert.Equal(shop.ID, item.ServerMaps.Single().ServerID);
                Assert.Equal(shop.ID, groups.AddOrUpdatePriceGroup(new PriceGroupsModel { PriceGroup = "Trade", UpdateBy = "t", UpdateDate = Now, ServerMaps = new[] { new ServerMapModel { ServerID = shop.ID } } }).ServerMaps.Single().ServerID);
                // Filtering by slave ID returns only the Trade group mapped to the shop, loaded
                // with its map.
                var mapped = groups.GetPriceGroupsModels(new PriceGroupsFilter { ServerSlaveIDs = new List<long> { shop.ID } }).Single();
                Assert.Equal("Trade", mapped.PriceGroup);
                Assert.Equal(shop.ID, mapped.ServerMaps.Single().ServerID);
                var customer = new CustomerModel { Customer = "Rossi Srl", City = "Roma", PriceGroup = new PriceGroupsModel { ID = b.priceGroup }, UpdateBy = "t", UpdateDate = Now, OtherLocations = new OtherLocationModel[0], ServerMaps = new[] { new ServerMapModel { ServerID = shop.ID } } };
                Assert.Equal(shop.ID, customers.AddOrUpdateCustomer(customer).ServerMaps.Single().ServerID);

                GlobalServerProperty.Instance().ServerType = ServerType.Slave;
                // On a Slave, maps are not read back at all, so ServerMaps is null rather than
                // empty.
                Assert.Null(items.GetItemCodeOrBarcode("1001", Filter()).ServerMaps);

                GlobalServerProperty.Instance().ServerType = ServerType.Master;
                // Item is called without maps, so the edit carries an empty map list. On a Master
                // this removes the stored map, and it reads back as empty, not null.
                items.AddOrUpdateItem(Edit(Item("1001", "Spaghetti 500 g", b, 1.20), item));
                Assert.Empty(items.GetItemCodeOrBarcode("1001", Filter()).ServerMaps);
            }
            finally
            {
                GlobalServerProperty.Instance().ServerType = saved;
            }
        }
    }
}
