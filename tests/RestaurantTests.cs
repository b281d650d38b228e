/*
 * Exercises the restaurant side of the library: halls and tables with their merging and layout
 * reset, formats, printers, decorations, orders and their closing, sold-out tracking, devices,
 * ingredients, and half-portion and format inheritance through menu categories. Static helpers
 * store the supporting rows (items sharing one VAT, menu categories, halls, tables, a till) and
 * hand them back, so tests can use their ids and the fields the library fills in. Each test gets
 * its interfaces from Library.Instance and builds its data with the helpers. It then checks what
 * the library stores, derives, reorders or rejects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Enum;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using Xunit;
using Library = DbManager.DbManager;

namespace DbManager.Tests
{
    public class RestaurantTests : StandInTest
    {
        private static readonly DateTime Now = DateTime.Now;
        /// <summary>
        /// Every category that AddMenuCategory stores gets this type.
        /// </summary>
        private const CategoryType Menu = (CategoryType)5;
        private static readonly ServerMapModel[] NoMaps = new ServerMapModel[0];

        /// <summary>
        /// Stores an item, giving an empty collection for everything not passed in, and asserts
        /// that the save reports success. It then reads the item back by code, so callers get the
        /// stored id and the fields the library fills in.
        /// </summary>
        private static ItemModel AddItem(string code, long? menuCategoryId = null, bool? allowHalf = null, long? formatGroupId = null,
            RestaurantItemFormatPriceModel[] formatPrices = null, RestaurantItemIngredientModel[] ingredients = null, PriceTableModel[] prices = null)
        {
            Library.Instance(out IDbVat vats, out IDbItems items);
            // The first VAT found is reused, so all items made in one test share a single VAT row
            // instead of adding one per call.
            var vat = vats.GetVats(new VatFilter { All = true }).FirstOrDefault()
                ?? vats.AddOrUpdateVat(new VatModel { VatCode = "10", VatValue = 0.1, UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            Assert.True(items.AddOrUpdateItem(new ItemModel
            {
                ItemCode = code, Description = "Dish " + code, VatId = vat.ID, MenuCategoryId = menuCategoryId, AllowHalf = allowHalf,
                FormatGroupId = formatGroupId, FormatPrices = formatPrices, UpdateBy = "t", UpdateDate = Now,
                Barcodes = new BarcodeModel[0], SupplierReferences = new SupplierReferenceModel[0], PriceTable = prices ?? new PriceTableModel[0],
                BillOfMaterials = new BillOfMaterialModel[0], RestaurantIngredients = ingredients ?? new RestaurantItemIngredientModel[0],
                PluModels = new PluModel[0], ServerMaps = NoMaps,
            }));
            // Returning the read-back item rather than the saved model gives the item as the
            // library presents it on read.
            return items.GetItem(new ItemsFilter(false, false, false) { ItemCode = code });
        }

        /// <summary>
        /// Stores a menu category under the given parent. Null settings leave half portions and
        /// formats to a higher category, as the inheritance test relies on.
        /// </summary>
        private static ItemsCategoryModel AddMenuCategory(string name, long? parent, bool? allowHalf = null, long? formatGroupId = null)
        {
            Library.Instance(out IDbItemsCategories categories);
            return categories.AddOrUpdateItemsCategory(new ItemsCategoryModel
            {
                Category = name, CategoryType = Menu, MainCategory = parent, AllowHalf = allowHalf, FormatGroupId = formatGroupId,
                UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps
            }, false);
        }

        private static RestaurantHallModel AddHall(string name, long? coverItemId = null)
        {
            Library.Instance(out IDbRestaurant restaurant);
            // CoverItemId names the item whose price is added once per cover on orders at this
            // hall's tables, as the order test shows.
            return restaurant.AddOrUpdateRestaurantHall(new RestaurantHallModel { Hall = name, Enabled = true, CoverItemId = coverItemId });
        }

        private static RestaurantTableModel AddTable(long hallId, string name, int x, int y, int width = 80, int height = 40, int rotation = 0)
        {
            Library.Instance(out IDbRestaurant restaurant);
            // The default position equals the starting one, so ResetRestaurantHallLayout moves a
            // table back to where it was first placed.
            return restaurant.AddOrUpdateRestaurantTable(new RestaurantTableModel
            {
                HallId = hallId, Table = name, PosX = x, PosY = y, Width = width, Height = height, Rotation = rotation,
                DefaultPosX = x, DefaultPosY = y
            });
        }

        /// <summary>A till is refused through the library without a licence, so its row is stored directly.</summary>
        private static long AddCashBarrier()
        {
            Library.Instance(out IDbWarehouse warehouses);
            var warehouse = warehouses.AddOrUpdateWarehouse(new WarehouseModel { Warehouse = "Main", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            using (var db = new DatabaseEntities(false))
            {
                // Warehouse holds the id of the warehouse made above. The name 'Till 1' is what
                // the device test expects to read back.
                var cash = new CashBarrier { CashName = "Till 1", Warehouse = warehouse.ID, Enabled = true, UpdateBy = "t" };
                db.CashBarrier.Add(cash);
                // SaveChanges fills cash.ID, which the order and device tests pass on.
                db.SaveChanges();
                return cash.ID;
            }
        }

        [StandInFact]
        public void Halls_and_tables_are_stored_listed_filtered_counted_updated_and_deleted()
        {
            Library.Instance(out IDbRestaurant restaurant);
            var terrace = AddHall("Terrace");
            var inside = AddHall("Inside room");
            var t1 = AddTable(terrace.ID, "T1", 0, 0);
            AddTable(terrace.ID, "T2", 80, 0);

            // Hall names match on a part, so 'Terr' finds only Terrace, and WithTables loads its
            // tables with it.
            var halls = restaurant.GetRestaurantHalls(new RestaurantHallsFilter { Hall = "Terr", WithTables = true, All = true });
            Assert.Equal(new[] { "T1", "T2" }, halls.Single().Tables.Select(t => t.Table).OrderBy(n => n).ToArray());
            Assert.Equal(2, restaurant.GetRestaurantHallsCount(new RestaurantHallsFilter { All = true }));
            // With one row per page, page 1 holds T2.
            Assert.Equal(new[] { "T2" }, restaurant.GetRestaurantTables(new RestaurantTablesFilter { HallId = terrace.ID, CurrentPage = 1, ItemsPerPage = 1 }).Select(t => t.Table).ToArray());

            inside.Description = "Main room";
            // Updating an existing hall returns the stored model with the new description.
            Assert.Equal("Main room", restaurant.AddOrUpdateRestaurantHall(inside).Description);
            t1.Seats = 6;
            Assert.Equal(6, restaurant.AddOrUpdateRestaurantTable(t1).Seats);

            Assert.True(restaurant.DeleteRestaurantTables(new[] { t1 }));
            Assert.True(restaurant.DeleteRestaurantHalls(new[] { inside }));
            // After T1 and the Inside hall are deleted only T2 remains, and it counts as
            // available.
            Assert.Equal(1, restaurant.GetRestaurantTablesCount(new RestaurantTablesFilter { Status = RestaurantTableStatus.Available }));
            // A deleted hall reads back as null.
            Assert.Null(restaurant.GetRestaurantHall(inside.ID));
        }

        [StandInFact]
        public void Adjacent_tables_merge_into_a_temporary_group_and_a_layout_reset_undoes_it()
        {
            Library.Instance(out IDbRestaurant restaurant);
            var hall = AddHall("Terrace");
            var t1 = AddTable(hall.ID, "T1", 0, 0);
            var t2 = AddTable(hall.ID, "T2", 80, 0);
            // T1 spans x 0..80 and T2 starts at 80, so they touch. The group table is stored as
            // temporary, and T2 points to it.
            var group = restaurant.MergeRestaurantTables(new[] { t1.ID, t2.ID }, new RestaurantTableModel { HallId = hall.ID, Table = "T1+T2", Seats = 8 });
            Assert.True(group.IsTemporary);
            Assert.Equal(group.ID, restaurant.GetRestaurantTable(t2.ID).MergedIntoTableId);

            // Moving T2 and saving it while still merged gives the reset both a position and a
            // merge to undo.
            t2.PosX = 120;
            t2.MergedIntoTableId = group.ID;
            restaurant.AddOrUpdateRestaurantTable(t2);
            var reset = restaurant.ResetRestaurantHallLayout(hall.ID);
            // The reset returns the two real tables, both unmerged, with T2 back at its default x
            // of 80.
            Assert.Equal(new long?[] { null, null }, reset.Select(t => t.MergedIntoTableId).ToArray());
            Assert.Equal(80, reset.Single(t => t.Table == "T2").PosX);
        }

        [StandInFact]
        public void Formats_are_grouped_with_one_default_and_their_item_prices_go_with_them()
        {
            Library.Instance(out IDbRestaurant restaurant);
            // The stored Format is trimmed, a multiplier of 0 reads back as 1 and a step of 0.05
            // as 0.1. The group named here is the one the second format joins by GroupId.
            var small = restaurant.AddOrUpdateRestaurantFormat(new RestaurantFormatModel { GroupName = "Pizza", Format = " Small ", IsDefault = true, PriceMultiplier = 0, RoundingStep = 0.05, UpdateBy = "t" });
            // Large is saved as default too, which takes the default away from Small, so the group
            // keeps one default.
            var large = restaurant.AddOrUpdateRestaurantFormat(new RestaurantFormatModel { GroupId = small.GroupId, Format = "Large", SortOrder = 1, IsDefault = true, PriceMultiplier = 1.5, RoundingStep = 0.5 });

            Assert.Equal(("Small", 1.0, 0.1, "Pizza"), (small.Format, small.PriceMultiplier, small.RoundingStep, large.GroupName));
            var formats = restaurant.GetRestaurantFormats(new RestaurantFormatsFilter(null, false, true) { GroupId = small.GroupId });
            // Ordered by sort order: Small with none set first, then Large with 1.
            Assert.Equal(new[] { ("Small", false), ("Large", true) }, formats.Select(f => (f.Format, f.IsDefault)).ToArray());
            // Format names match on a part, so 'Lar' finds only Large.
            Assert.Equal(1, restaurant.GetRestaurantFormatsCount(new RestaurantFormatsFilter(null, false, true) { Format = "Lar" }));

            var item = AddItem("P1", formatGroupId: small.GroupId, formatPrices: new[]
            {
                new RestaurantItemFormatPriceModel { FormatId = small.ID, Price = 6 },
                new RestaurantItemFormatPriceModel { FormatId = large.ID, Price = 8.456 },
            });
            Library.Instance(out IDbItems items);
            // Format prices are kept to two decimals, so 8.456 reads back as 8.46.
            Assert.Equal(new[] { (small.ID, 6), (large.ID, 8.46) }, items.GetItem(item.ID, new ItemsFilter(false, false, false)).FormatPrices.OrderBy(p => p.Price).Select(p => (p.FormatId, p.Price)).ToArray());

            // Deleting every format of a group clears the group from the items using it and
            // removes their format prices and the group row, as checked below.
            Assert.True(restaurant.DeleteRestaurantFormats(new[] { small, large }));
            Assert.Null(items.GetItem(item.ID, new ItemsFilter(false, false, false)).FormatGroupId);
            using (var db = new DatabaseEntities(false))
                Assert.False(db.RestaurantItemFormatPrices.Any() || db.RestaurantFormatGroups.Any());
        }

        [StandInFact]
        public void Printers_are_stored_listed_filtered_counted_updated_and_deleted()
        {
            Library.Instance(out IDbRestaurant restaurant);
            var kitchen = restaurant.AddOrUpdateRestaurantPrinter(new RestaurantPrinterModel { Printer = "Kitchen", Context = (PrinterContext)1, Address = "127.0.0.15", Port = 9100, Enabled = true, ServerMaps = NoMaps });
            restaurant.AddOrUpdateRestaurantPrinter(new RestaurantPrinterModel { Printer = "Bar", Context = (PrinterContext)2, ServerMaps = NoMaps });

            // Only Kitchen is enabled, so Bar is left out.
            Assert.Equal(new[] { "Kitchen" }, restaurant.GetRestaurantPrinters(new RestaurantPrintersFilter { Enabled = true, All = true }).Select(p => p.Printer).ToArray());
            // Bar alone has context 2.
            Assert.Equal(1, restaurant.GetRestaurantPrintersCount(new RestaurantPrintersFilter { Context = (PrinterContext)2 }));
            kitchen.Port = 9101;
            kitchen.ServerMaps = NoMaps;
            // Changing the port keeps the address stored with the first save, as the read below
            // checks.
            Assert.Equal(9101, restaurant.AddOrUpdateRestaurantPrinter(kitchen).Port);
            Assert.Equal("127.0.0.15", restaurant.GetRestaurantPrinter(kitchen.ID).Address);
            Assert.True(restaurant.DeleteRestaurantPrinters(new[] { kitchen }));
            Assert.Null(restaurant.GetRestaurantPrinter(kitchen.ID));
        }

        [StandInFact]
        public void Hall_decorations_are_stored_listed_by_hall_updated_and_deleted()
        {
            Library.Instance(out IDbRestaurant restaurant);
            var hall = AddHall("Terrace");
            var other = AddHall("Inside");
            var plant = restaurant.AddOrUpdateRestaurantHallDecoration(new RestaurantHallDecorationModel { HallId = hall.ID, Type = (RestaurantDecorationType)1, PosX = 5, Width = 10, Height = 10, Info = "Plant" });
            // A decoration in another hall, with only Info set, shows that the hall filter keeps
            // halls apart.
            restaurant.AddOrUpdateRestaurantHallDecoration(new RestaurantHallDecorationModel { HallId = other.ID, Info = "Bar" });

            plant.PosX = 50;
            Assert.Equal(50, restaurant.AddOrUpdateRestaurantHallDecoration(plant).PosX);
            var listed = restaurant.GetRestaurantHallDecorations(new RestaurantHallDecorationsFilter { HallId = hall.ID });
            Assert.Equal(((RestaurantDecorationType)1, "Plant"), (listed.Single().Type, listed.Single().Info));
            Assert.True(restaurant.DeleteRestaurantHallDecorations(new[] { plant }));
            // With no hall filter, only the other hall's decoration is left.
            Assert.Single(restaurant.GetRestaurantHallDecorations(new RestaurantHallDecorationsFilter()));
        }

        [StandInFact]
        public void A_table_order_gets_its_cover_line_is_paid_in_part_and_closes_into_the_days_sales_document()
        {
            Library.Instance(out IDbRestaurant restaurant, out IDbDocuments documents, out IDbPriceGroups priceGroups, out IDbServerConfig config);
            // The cover price of 2.5 is stored in this price group, which is then made the server
            // default.
            var group = priceGroups.AddOrUpdatePriceGroup(new PriceGroupsModel { PriceGroup = "Base", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps });
            config.AddOrUpdateServerConfig(new ServerConfigModel { DefaultPriceGroup = group.ID });
            var cover = AddItem("COV", prices: new[] { new PriceTableModel { PriceGroupID = group.ID, Price = 2.5, UpdateBy = "t", UpdateDate = Now } });
            var dish = AddItem("D1");
            // The hall carries the cover item, so orders at T1 get a cover line.
            var table = AddTable(AddHall("Terrace", cover.ID).ID, "T1", 0, 0);
            var cashId = AddCashBarrier();

            // Two steaks at 10 and a wine at 8 are saved for 2 covers; the library adds the cover
            // line itself.
            var order = documents.AddOrUpdateDocument(new DocumentsModel(DocumentType.Table)
            {
                Date = Now, TableId = table.ID, Covers = 2, DocumentCode = "T1-1", UpdateBy = "t", UpdateDate = Now, MeatControls = new List<MeatControlModel>(),
                DocLinesModel = new List<DocumentLinesModel>
                {
                    new DocumentLinesModel { ItemId = dish.ID, Description = "Steak", Quantity = 2, UnitPrice = 10, TotalLineVat = 20, TotalLineNoVat = 18.18, VatValue = 0.1 },
                    new DocumentLinesModel { ItemId = dish.ID, Description = "Wine", Quantity = 1, UnitPrice = 8, TotalLineVat = 8, TotalLineNoVat = 7.27, VatValue = 0.1 },
                },
            }, false);
            // 20 for the steaks plus 8 for the wine plus 2 covers × 2.5 makes 33.
            Assert.Equal(33, order.Total);
            // The cover line's quantity is the number of covers.
            Assert.Equal(2, order.DocLinesModel.Single(l => l.ItemId == cover.ID).Quantity);
            // Saving the order also makes it the table's open order.
            Assert.Equal(order.ID, restaurant.GetRestaurantTable(table.ID).OpenOrderId);

            var wine = order.DocLinesModel.Single(l => l.Description == "Wine").ID;
            // Cancelling the wine removes its 8 from what the closing bills.
            restaurant.MarkDocumentLinesKitchenStatus(new[] { wine }, RestaurantOrderRowStatus.Cancelled);
            // A payment of 10 by POS. The steak line is then tied to it as a split payment.
            var card = restaurant.AddRestaurantOrderPayment(new RestaurantOrderPaymentModel { OrderId = order.ID, Amount = 10, PaymentPos = 10 });
            restaurant.MarkDocumentLinesSplitPayment(new[] { order.DocLinesModel.Single(l => l.Description == "Steak").ID }, card.ID);
            // A cash payment of 15, recording 20 handed over and 5 change.
            restaurant.AddRestaurantOrderPayment(new RestaurantOrderPaymentModel { OrderId = order.ID, Amount = 15, PaymentCash = 20, CashChange = 5 });
            Assert.Equal(new[] { 10.0, 15.0 }, restaurant.GetRestaurantOrderPayments(new RestaurantOrderPaymentsFilter(order.ID)).Select(p => p.Amount).ToArray());
            // Closing with an unknown till, or an unknown order as on the next line, yields null
            // and leaves the order open.
            Assert.Null(restaurant.CloseRestaurantOrder(order.ID, 999, 0, "t"));
            Assert.Null(restaurant.CloseRestaurantOrder(order.ID + 99, cashId, 0, "t"));

            // The third argument, 1, reappears as the daily document's TotalDiscount.
            var closed = restaurant.CloseRestaurantOrder(order.ID, cashId, 1, "t");
            Assert.True(closed.Closed);
            Assert.Equal(card.ID, closed.DocLinesModel.Single(l => l.Description == "Steak").SplitPaymentId);
            // Closing frees the table.
            Assert.Null(restaurant.GetRestaurantTable(table.ID).OpenOrderId);
            using (var db = new DatabaseEntities(false))
            {
                var daily = db.Documents.Single(d => d.Type == (int)DocumentType.RestaurantSell);
                // 25 is the 33 less the cancelled wine's 8. Cash 15 and POS 10 match the two
                // payments.
                Assert.Equal((25.0, 1.0, 15.0, 10.0, 1), (daily.Total, daily.TotalDiscount, daily.PaymentCash.Value, daily.PaymentPos.Value, daily.TotalRow));
                Assert.Equal(4, db.DocumentLines.Count(l => l.DocumentId == daily.ID));
            }
        }

        [StandInFact]
        public void Sold_out_items_are_set_reset_and_cleared()
        {
            Library.Instance(out IDbRestaurant restaurant);
            var pasta = AddItem("D1");
            var fish = AddItem("D2");

            // A null quantity marks the item sold out outright, and an empty user is stored as
            // 'System'. A quantity of 3 sets a limit and leaves the item available.
            Assert.True(restaurant.SetRestaurantSoldOutItem(pasta.ID, null, ""));
            Assert.True(restaurant.SetRestaurantSoldOutItem(fish.ID, 3, "waiter"));
            Assert.Equal(new[] { ("Dish D1", true, "System"), ("Dish D2", false, "waiter") },
                restaurant.GetRestaurantSoldOutItems().Select(r => (r.ItemDescription, r.IsSoldOut, r.UpdateBy)).ToArray());

            // Setting again replaces the pasta row with a limit of 2.
            Assert.True(restaurant.SetRestaurantSoldOutItem(pasta.ID, 2, "waiter"));
            // Clearing by item id removes only that item's row.
            Assert.True(restaurant.ClearRestaurantSoldOutItems(fish.ID));
            Assert.Equal(new[] { (pasta.ID, (double?)2) }, restaurant.GetRestaurantSoldOutItems().Select(r => (r.ItemId, r.Quantity)).ToArray());
            // Null clears every row.
            Assert.True(restaurant.ClearRestaurantSoldOutItems(null));
            Assert.Empty(restaurant.GetRestaurantSoldOutItems());
        }

        [StandInFact]
        public void Sold_out_counts_uncancelled_order_lines_made_since_the_report_and_lists_the_open_ones_past_the_limit()
        {
            Library.Instance(out IDbRestaurant restaurant, out IDbDocuments documents);
            var dish = AddItem("D1");
            // A limit of 2 portions.
            restaurant.SetRestaurantSoldOutItem(dish.ID, 2, "chef");
            Func<double, RestaurantOrderRowStatus?, DocumentLinesModel> line = (quantity, status) => new DocumentLinesModel { ItemId = dish.ID, Quantity = quantity, KitchenStatus = status };
            // The order lines are 1 with no status, 5 cancelled and 2 ordered. The cancelled one
            // is not counted, so 3 are used.
            var order = documents.AddOrUpdateDocument(new DocumentsModel(DocumentType.Table)
            {
                Date = Now, TableId = AddTable(AddHall("Terrace").ID, "T1", 0, 0).ID, UpdateDate = Now, MeatControls = new List<MeatControlModel>(),
                DocLinesModel = new List<DocumentLinesModel> { line(1, null), line(5, RestaurantOrderRowStatus.Cancelled), line(2, RestaurantOrderRowStatus.Ordered) },
            }, false);

            var report = restaurant.GetRestaurantSoldOutItems().Single();
            // 2 − 3 leaves −1, which marks the item sold out.
            Assert.Equal((-1.0, true), (report.Remaining, report.IsSoldOut));
            // Only the ordered line of 2, which carries the count past the limit, is listed as
            // over.
            Assert.Equal(new[] { order.DocLinesModel.Single(l => l.Quantity == 2).ID }, report.OverLineIds);
        }

        [StandInFact]
        public void Kitchen_table_totem_and_waiter_devices_carry_the_names_of_what_they_point_to()
        {
            Library.Instance(out IDbRestaurant restaurant, out IDbRestaurantDevices devices);
            var printer = restaurant.AddOrUpdateRestaurantPrinter(new RestaurantPrinterModel { Printer = "Kitchen", ServerMaps = NoMaps });
            var hall = AddHall("Terrace");
            var table = AddTable(hall.ID, "T1", 0, 0);
            var cashId = AddCashBarrier();

            // Each device points to a row made above. The underscore fields on the saved model
            // carry that row's name.
            var kitchen = devices.AddOrUpdateRestaurantKitchenDevice(new RestaurantKitchenDeviceModel { DeviceCode = "K1", HardwareId = "hw-k", PrinterId = printer.ID });
            var tableDevice = devices.AddOrUpdateRestaurantTableDevice(new RestaurantTableDeviceModel { DeviceCode = "TB1", TableId = table.ID });
            var totem = devices.AddOrUpdateRestaurantTotemDevice(new RestaurantTotemDeviceModel { DeviceCode = "TO1", CashBarrierId = cashId });
            var waiter = devices.AddOrUpdateRestaurantWaiterDevice(new RestaurantWaiterDeviceModel { DeviceCode = "W1", DefaultHallId = hall.ID });

            Assert.Equal(("Kitchen", "T1", "Terrace", "Till 1", "Terrace"),
                (kitchen._PrinterName, tableDevice._TableName, tableDevice._HallName, totem._CashBarrierName, waiter._DefaultHallName));
            // The hardware id filter finds the kitchen device.
            Assert.Equal(new[] { "K1" }, devices.GetRestaurantKitchenDevices(new RestaurantKitchenDevicesFilter { HardwareId = "hw-k", All = true }).Select(d => d.DeviceCode).ToArray());
            // A table device read through the list still carries its hall's name.
            Assert.Equal("Terrace", devices.GetRestaurantTableDevices(new RestaurantTableDevicesFilter { TableId = table.ID, All = true }).Single()._HallName);
            Assert.Equal("Till 1", devices.GetRestaurantTotemDevices(new RestaurantTotemDevicesFilter { All = true }).Single()._CashBarrierName);
            // Device codes match on a part, so 'W' finds W1.
            Assert.Equal(1, devices.GetRestaurantWaiterDevicesCount(new RestaurantWaiterDevicesFilter { DeviceCode = "W" }));

            waiter.Description = "Anna";
            Assert.Equal("Anna", devices.AddOrUpdateRestaurantWaiterDevice(waiter).Description);
            // Every delete returns true, and each device then reads back as null.
            Assert.True(devices.DeleteRestaurantKitchenDevices(new[] { kitchen }) && devices.DeleteRestaurantTableDevices(new[] { tableDevice })
                && devices.DeleteRestaurantTotemDevices(new[] { totem }) && devices.DeleteRestaurantWaiterDevices(new[] { waiter }));
            Assert.Equal(new object[] { null, null, null, null }, new object[] { devices.GetRestaurantKitchenDevice(kitchen.ID),
                devices.GetRestaurantTableDevice(tableDevice.ID), devices.GetRestaurantTotemDevice(totem.ID), devices.GetRestaurantWaiterDevice(waiter.ID) });
        }

        [StandInFact]
        public void Ingredients_are_stored_and_linked_to_restaurant_items_in_their_order()
        {
            Library.Instance(out IDbRestaurantIngredients ingredients, out IDbItems items);
            var stock = AddItem("S1");
            // Cheese links to the stock item S1, so its saved ItemCode is S1. Ham has no item and
            // is not enabled.
            var cheese = ingredients.AddOrUpdateRestaurantIngredient(new RestaurantIngredientModel { Code = "CH", Ingredient = "Cheese", Enabled = true, AddPrice = 1.5, ItemId = stock.ID, ServerMaps = NoMaps });
            var ham = ingredients.AddOrUpdateRestaurantIngredient(new RestaurantIngredientModel { Code = "HA", Ingredient = "Ham", ServerMaps = NoMaps });

            Assert.Equal("S1", cheese.ItemCode);
            Assert.Equal(new[] { "Ham" }, ingredients.GetRestaurantIngredients(new RestaurantIngredientsFilter { Code = "HA", All = true }).Select(i => i.Ingredient).ToArray());
            // Only Cheese is enabled.
            Assert.Equal(1, ingredients.GetCount(new RestaurantIngredientsFilter { Enabled = true }));
            ham.AddPrice = 2;
            Assert.Equal(2, ingredients.AddOrUpdateRestaurantIngredient(ham).AddPrice);

            // Ham is passed first but has sort order 2 and Cheese 1, so Cheese is read back first;
            // IsRemovable goes with each link.
            var pizza = AddItem("P1", ingredients: new[]
            {
                new RestaurantItemIngredientModel { IngredientId = ham.ID, IsRemovable = true, SortOrder = 2 },
                new RestaurantItemIngredientModel { IngredientId = cheese.ID, Quantity = 0.1, SortOrder = 1 },
            });
            var read = items.GetItem(pizza.ID, new ItemsFilter(false, false, false) { WithRestaurantIngredients = true }).RestaurantIngredients;
            Assert.Equal(new[] { (cheese.ID, false), (ham.ID, true) }, read.Select(i => (i.IngredientId, i.IsRemovable)).ToArray());

            // A deleted ingredient reads back as null.
            Assert.True(ingredients.DeleteRestaurantIngredients(new[] { ham }));
            Assert.Null(ingredients.GetRestaurantIngredient(ham.ID));
        }

        [StandInFact]
        public void Tables_merge_only_when_they_touch_within_five_units_after_rotation_or_through_a_chain()
        {
            Library.Instance(out IDbRestaurant restaurant);
            var hall = AddHall("Terrace");
            // Every merge makes a new group table in the same hall, named Group.
            Func<RestaurantTableModel[], RestaurantTableModel> merge = tables => restaurant.MergeRestaurantTables(tables.Select(t => t.ID).ToArray(),
                new RestaurantTableModel { HallId = hall.ID, Table = "Group" });

            // A spans x 0..80 and B starts at 85. The gap of 5 still counts as touching.
            Assert.NotNull(merge(new[] { AddTable(hall.ID, "A", 0, 0), AddTable(hall.ID, "B", 85, 0) }));
            // A gap of 6, from 80 to 86, is refused with an exception.
            Assert.ThrowsAny<Exception>(() => merge(new[] { AddTable(hall.ID, "C", 0, 100), AddTable(hall.ID, "D", 86, 100) }));
            // 40 x 120 turned by 90 degrees about its centre spans x 80..200, touching E's right edge; unturned it starts at 120.
            Assert.NotNull(merge(new[] { AddTable(hall.ID, "E", 0, 200), AddTable(hall.ID, "F", 120, 160, 40, 120, 90) }));
            var g = AddTable(hall.ID, "G", 0, 300);
            var i = AddTable(hall.ID, "I", 160, 300);
            Assert.ThrowsAny<Exception>(() => merge(new[] { g, i }));
            // H fills x 80..160 and touches both, so the chain merges all three.
            Assert.NotNull(merge(new[] { g, AddTable(hall.ID, "H", 80, 300), i }));
        }

        [StandInFact]
        public void Half_portions_and_formats_come_from_the_item_or_else_its_nearest_menu_category_that_sets_them()
        {
            Library.Instance(out IDbRestaurant restaurant, out IDbItems items);
            // Each format saved with a new GroupName starts its own group.
            var pizzaFormats = restaurant.AddOrUpdateRestaurantFormat(new RestaurantFormatModel { GroupName = "Pizza", Format = "Small" }).GroupId;
            var drinkFormats = restaurant.AddOrUpdateRestaurantFormat(new RestaurantFormatModel { GroupName = "Drinks", Format = "Glass" }).GroupId;
            // Food sets half portions and the pizza formats. Pizzas under it sets nothing, and
            // Specials under Pizzas sets both to other values.
            var food = AddMenuCategory("Food", null, allowHalf: true, formatGroupId: pizzaFormats);
            var pizzas = AddMenuCategory("Pizzas", food.ID);
            var specials = AddMenuCategory("Specials", pizzas.ID, allowHalf: false, formatGroupId: drinkFormats);
            var other = AddMenuCategory("Other", null);
            Func<ItemModel, ItemModel> read = item => items.GetItem(item.ID, new ItemsFilter(false, false, false));

            var inherited = read(AddItem("I1", pizzas.ID));
            // An item in Pizzas takes Food's settings, and the format group it finds sets
            // _UsesFormats.
            Assert.Equal((true, pizzaFormats, true), (inherited._CanBeHalved, inherited._FormatGroupId, inherited._UsesFormats));
            var nearest = read(AddItem("I2", specials.ID));
            // Specials is the nearest category that sets them, so its values win over Food's.
            Assert.Equal((false, drinkFormats), (nearest._CanBeHalved, nearest._FormatGroupId));
            var own = read(AddItem("I3", specials.ID, allowHalf: true, formatGroupId: pizzaFormats));
            // The item's own settings win over every category.
            Assert.Equal((true, pizzaFormats), (own._CanBeHalved, own._FormatGroupId));
            var unset = read(AddItem("I4", other.ID));
            // With nothing set on the item or its category, half portions are off and there is no
            // format group.
            Assert.Equal((false, (long?)null, false), (unset._CanBeHalved, unset._FormatGroupId, unset._UsesFormats));
            var noMenu = read(AddItem("I5"));
            // An item with no menu category gets the same defaults.
            Assert.Equal((false, (long?)null), (noMenu._CanBeHalved, noMenu._FormatGroupId));
        }
    }
}
