/*
 * Tests the data managers for customers, suppliers, caps, nations, users and login, events,
 * groups, coupons, gift cards, ticket types, scheduled executions, server slaves and sell promos,
 * each obtained through Db.Instance out parameters. Helpers build minimal models with empty child
 * collections. AddItems first stores the VAT rate and department its items point to. Most tests
 * add rows, read them back, filter, count and delete them. The rest check rules the managers keep:
 * sub-accounts following renames, imports reusing known rows, and promos and groups resisting
 * changes while in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Enum;
using Common.Model;
using Common.Model.Filter;
using DbManager.Interfaces;
using Xunit;
using Db = DbManager.DbManager;

namespace DbManager.Tests
{
    public class PartiesTests : StandInTest
    {
        /// <summary>
        /// One fixed timestamp for all rows; the gift-card date filters below are set as day
        /// offsets from it.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2026, 3, 2, 10, 0, 0);
        private static readonly ServerMapModel[] NoMaps = new ServerMapModel[0];

        /// <summary>
        /// Stores a server configuration with no property set. Tests that write customers, promos
        /// or accounts call it before anything else.
        /// </summary>
        private static void AddServerConfig()
        {
            Db.Instance(out IDbServerConfig config);
            config.AddOrUpdateServerConfig(new ServerConfigModel());
        }

        private static PriceGroupsModel AddPriceGroup()
        {
            Db.Instance(out IDbPriceGroups priceGroups);
            return priceGroups.AddOrUpdatePriceGroup(new PriceGroupsModel { PriceGroup = "Retail", UpdateDate = Now, ServerMaps = NoMaps });
        }

        private static CustomerModel Customer(string name, string city, PriceGroupsModel priceGroup)
        {
            return new CustomerModel { Customer = name, City = city, PriceGroup = priceGroup, UpdateDate = Now, OtherLocations = new OtherLocationModel[0], ServerMaps = NoMaps };
        }

        private static SupplierModel Supplier(string society)
        {
            return new SupplierModel { Society = society, UpdateDate = Now, OtherLocations = new OtherLocationModel[0], ServerMaps = NoMaps };
        }

        /// <summary>
        /// Each call stores a new VAT rate and department before the items. It then returns every
        /// stored item, not only the ones just added.
        /// </summary>
        private static ItemModel[] AddItems(params (string Code, SupplierReferenceModel[] References)[] items)
        {
            Db.Instance(out IDbVat vats, out IDbDepartment departments, out IDbItems itemsDb);
            var vat = vats.AddOrUpdateVat(new VatModel { VatCode = "22", VatValue = 0.22, UpdateDate = Now, ServerMaps = NoMaps });
            var department = departments.AddOrUpdateDepartment(new DepartmentModel { DepartmentID = 1, Department = "Grocery", UpdateDate = Now, ServerMaps = NoMaps });
            foreach (var i in items)
            {
                Assert.True(itemsDb.AddOrUpdateItem(new ItemModel
                {
                    ItemCode = i.Code, Description = "Item " + i.Code, VatId = vat.ID, DepartmentId = department.ID, UpdateDate = Now,
                    Barcodes = new BarcodeModel[0], SupplierReferences = i.References ?? new SupplierReferenceModel[0], PriceTable = new PriceTableModel[0],
                    BillOfMaterials = new BillOfMaterialModel[0], RestaurantIngredients = new RestaurantItemIngredientModel[0], PluModels = new PluModel[0], ServerMaps = NoMaps,
                }));
            }

            return itemsDb.GetItems(new ItemsFilter(false, false, false) { All = true });
        }

        /// <summary>
        /// The promo runs for seven days from Now and carries no lines; callers fill in the line
        /// kinds they test.
        /// </summary>
        private static SellPromoModel Promo(PromoType type, string code, long supplierId = 0)
        {
            return new SellPromoModel(type)
            {
                SellPromoCode = code, FromDatetime = Now, ToDatetime = Now.AddDays(7), SupplierId = supplierId, ServerMaps = NoMaps,
                SellPromoDiscountModel = new SellPromoDiscountModel[0], SellPromoTakeBuyModel = new SellPromoTakeBuyModel[0], SellPromoTriggerModel = new SellPromoTriggerModel[0],
                SellPromoExtraPointModel = new SellPromoExtraPointModel[0], SellPromoLastCallModel = new SellPromoLastCallModel[0],
            };
        }

        [StandInFact]
        public void Server_config_is_one_row_giving_the_defaults()
        {
            Db.Instance(out IDbServerConfig config);
            // Before any row is written there is no configuration.
            Assert.Null(config.GetServerConfig());
            config.AddOrUpdateServerConfig(new ServerConfigModel { CeDiType = CeDiType.CustomDitron, DefaultPriceGroup = 99 });
            // The second write replaces the first rather than adding a row. The read therefore
            // gives its values and a default price group of 5, not 99.
            config.AddOrUpdateServerConfig(new ServerConfigModel { CeDiType = CeDiType.FattoriaSolution, CeDiImportPlu = true, DefaultPriceGroup = 5, DefaultWarehouse = 7, SellFileDirectory = "out" });

            var read = config.GetServerConfig();
            Assert.Equal((CeDiType.FattoriaSolution, true, "out"), (read.CeDiType, read.CeDiImportPlu, read.SellFileDirectory));
            Assert.Equal(5, config.GetDefaultPriceGroup());
            Assert.Equal(7, config.GetDefaultWarehouse());
            // GetMainAccount comes back empty when none is set.
            Assert.Empty(config.GetMainAccount());
        }

        [StandInFact]
        public void Customers_job()
        {
            Db.Instance(out IDbCustomers customers);
            AddServerConfig();
            var priceGroup = AddPriceGroup();
            var rossi = customers.AddOrUpdateCustomer(Customer("Rossi Srl", "Milano", priceGroup));
            var bianchi = customers.AddOrUpdateCustomer(Customer("Bianchi Spa", "Roma", priceGroup));

            var read = customers.GetCustomer(rossi.ID);
            // Reading by ID returns the name and the price group given.
            Assert.Equal(("Rossi Srl", priceGroup.ID), (read.Customer, read.PriceGroup.ID));
            // The city filter matches part of the name, so Rom selects only the customer in Roma.
            Assert.Equal(new[] { "Bianchi Spa" }, customers.GetCustomers(new CustomersFilter { City = "Rom" }).Select(c => c.Customer));
            // One item per page at CurrentPage 1 gives only the customer added first.
            Assert.Equal(new[] { "Rossi Srl" }, customers.GetCustomers(new CustomersFilter { CurrentPage = 1, ItemsPerPage = 1 }).Select(c => c.Customer));
            Assert.Equal(2, customers.GetCount(new CustomersFilter()));

            Assert.True(customers.DeleteCustomers(new[] { bianchi }));
            // Deletion is checked by the read returning null.
            Assert.Null(customers.GetCustomer(bianchi.ID));
        }

        [StandInFact]
        public void Suppliers_job_with_item_references()
        {
            Db.Instance(out IDbSuppliers suppliers, out IDbItems items);
            var acme = suppliers.AddOrUpdateSupplier(Supplier("Acme"));
            var beta = suppliers.AddOrUpdateSupplier(Supplier("Beta"));
            // Only the first supplier gets a reference, on item 1001, with a five-decimal price.
            AddItems(("1001", new[] { new SupplierReferenceModel { SupplierId = acme.ID, Reference = "A-1", LastPrice = 1.23456 } }));

            Assert.Equal("Acme", suppliers.GetSupplier(acme.ID).Society);
            // The society filter ignores case and matches part of the name.
            Assert.Equal(new[] { "Beta" }, suppliers.GetSuppliers(new SuppliersFilter { Society = "bet" }).Select(s => s.Society));
            Assert.Equal(2, suppliers.GetCount(new SuppliersFilter()));
            var reference = Assert.Single(items.GetSupplierRefernceModels(acme.ID));
            // The last price comes back rounded to three decimals: 1.23456 reads as 1.235.
            Assert.Equal(("A-1", "1001", 1.235), (reference.Reference, reference.ItemCode, reference.LastPrice));
            // A supplier without references gets an empty list.
            Assert.Empty(items.GetSupplierRefernceModels(beta.ID));

            Assert.True(suppliers.DeleteSupplier(beta));
            Assert.Null(suppliers.GetSupplier(beta.ID));

            // A sixty-character name is imported twice. Both imports return the same ID, so an
            // import with a known society reuses the stored supplier.
            var longName = new string('L', 60);
            var imported = suppliers.AddOrUpdateSupplier(new SupplierModel { Society = longName, _IsImport = true, UpdateDate = Now, OtherLocations = new OtherLocationModel[0], ServerMaps = NoMaps });
            Assert.Equal(imported.ID, suppliers.AddOrUpdateSupplier(new SupplierModel { Society = longName, _IsImport = true, UpdateDate = Now, OtherLocations = new OtherLocationModel[0], ServerMaps = NoMaps }).ID);
        }

        [StandInFact]
        public void Importing_an_item_adds_its_supplier_references_and_keeps_the_others()
        {
            Db.Instance(out IDbSuppliers suppliers, out IDbItems items, out IDbItemsCategories categories);
            var acme = suppliers.AddOrUpdateSupplier(Supplier("Acme"));
            // The category's import alias matches the CategoryAlias given to ImportItem below.
            categories.AddOrUpdateItemsCategory(new ItemsCategoryModel { Category = "Imported", ImportAlias = "Imported", UpdateDate = Now, ServerMaps = NoMaps }, false);
            var item = AddItems(("1001", new[] { new SupplierReferenceModel { SupplierId = acme.ID, Reference = "A-1" } })).Single();

            // The import targets the existing item's ID with a new code and one new reference.
            Assert.True(items.ImportItem(new ItemModel
            {
                ID = item.ID, ItemCode = "1002", Description = "Item 1002", VatId = item.VatId, DepartmentId = 1, CategoryAlias = "Imported", UpdateDate = Now,
                Barcodes = new BarcodeModel[0], SupplierReferences = new[] { new SupplierReferenceModel { SupplierId = acme.ID, Reference = "A-2" } }, PriceTable = new PriceTableModel[0],
                BillOfMaterials = new BillOfMaterialModel[0], RestaurantIngredients = new RestaurantItemIngredientModel[0], PluModels = new PluModel[0], ServerMaps = NoMaps,
            }));
            // The earlier reference A-1 stays beside the imported A-2.
            Assert.Equal(new[] { "A-1", "A-2" }, items.GetSupplierRefernceModels(acme.ID).Select(r => r.Reference).OrderBy(r => r));
        }

        [StandInFact]
        public void Caps_job()
        {
            Db.Instance(out IDbCap caps);
            var milano = caps.AddOrUpdateCap(new CapTableModel { CAP = "20100", City = "Milano", Province = "MI", Nation = "IT" });
            var roma = caps.AddOrUpdateCap(new CapTableModel { CAP = "00100", City = "Roma", Province = "RM", Nation = "IT" });

            Assert.Equal("Milano", caps.GetCap(milano.ID).City);
            // The province filter ignores case.
            Assert.Equal(new[] { "Roma" }, caps.GetCaps(new CapTableFilter { Province = "rm" }).Select(c => c.City));
            // Counting by CAP gives the one row with that value.
            Assert.Equal(1, caps.GetCount(new CapTableFilter { CAP = "20100" }));

            // Single and list deletion are both checked, ending with no rows.
            Assert.True(caps.DeleteCap(milano));
            Assert.Null(caps.GetCap(milano.ID));
            Assert.True(caps.DeleteCaps(new[] { roma }));
            Assert.Equal(0, caps.GetCount(new CapTableFilter()));
        }

        [StandInFact]
        public void Nations_job_filters_by_whole_code()
        {
            Db.Instance(out IDbNation nations);
            var italy = nations.AddOrUpdateNation(new NationModel { Nation = "IT" });
            var france = nations.AddOrUpdateNation(new NationModel { Nation = "FR" });

            Assert.Equal("IT", nations.GetNation(italy.ID).Nation);
            // Case is ignored but the whole code must match: fr finds FR while F counts zero.
            Assert.Equal(new[] { "FR" }, nations.GetNations(new NationsFilter { Nation = "fr" }).Select(n => n.Nation));
            Assert.Equal(0, nations.GetCount(new NationsFilter { Nation = "F" }));

            Assert.True(nations.DeleteNation(italy));
            Assert.Null(nations.GetNation(italy.ID));
            Assert.True(nations.DeleteNations(new[] { france }));
            Assert.Equal(0, nations.GetCount(new NationsFilter()));
        }

        [StandInFact]
        public void Users_job_and_login_check()
        {
            Db.Instance(out IDbUser users, out IDbLogin login);
            // The user level is cast from 1, and the filter below uses the same value.
            var mario = users.AddOrUpdateUser(new UserModel { Username = "mario", Password = "secret", UserLevel = (UserLevel)1, UpdateDate = Now, ServerMaps = NoMaps });
            users.AddOrUpdateUser(new UserModel { Username = "luigi", Password = "pw", Name = "Luigi", UpdateDate = Now, ServerMaps = NoMaps });

            Assert.Equal(new[] { "mario" }, users.GetUsers(new UsersFilter { UserLevel = (UserLevel)1 }).Select(u => u.Username));
            Assert.Equal(1, users.GetCount(new UsersFilter { Name = "Lui" }));
            // The password check is case-sensitive while the username lookup ignores case.
            Assert.True(login.CheckUser("mario", "secret"));
            Assert.False(login.CheckUser("mario", "Secret"));
            Assert.Equal(mario.ID, login.GetUser("MARIO").ID);

            Assert.True(users.DeleteUsers(new[] { mario }));
            // After deletion the login lookup no longer finds the user.
            Assert.Null(login.GetUser("mario"));
        }

        [StandInFact]
        public void Events_job()
        {
            Db.Instance(out IDbEvents events);
            // Adding goes through the manager cast from the interface, while the reads use
            // IDbEvents.
            var manager = (Db)events;
            var first = manager.AddOrUpdateEvent(new EventModel { HeaderKey = "H", HeaderParams = new[] { "a", "b" }, BodyParams = new string[0], Priority = Priority.High, Timestamp = Now });
            var second = manager.AddOrUpdateEvent(new EventModel { HeaderKey = "H2", HeaderParams = new string[0], BodyParams = new[] { "x" }, Timestamp = Now.AddHours(1) });

            var read = events.GetEvent(first.ID);
            // Header parameters come back as the same ordered array, with priority and timestamp
            // intact.
            Assert.Equal(new[] { "a", "b" }, read.HeaderParams);
            Assert.Equal((Priority.High, Now), (read.Priority, read.Timestamp));
            // MinID leaves out the event with that ID itself, so only the second event remains.
            Assert.Equal(new[] { "H2" }, events.GetEvents(new EventsFilter { MinID = first.ID }).Select(e => e.HeaderKey));

            // Deletion takes event IDs, not models.
            Assert.True(events.DeleteEvents(new[] { first.ID, second.ID }));
            Assert.Equal(0, events.GetCount(new EventsFilter()));
        }

        [StandInFact]
        public void Groups_job_with_lines()
        {
            Db.Instance(out IDbGroups groups, out IDbDepartment departments);
            var fresh = departments.AddOrUpdateDepartment(new DepartmentModel { DepartmentID = 1, Department = "Fresh", UpdateDate = Now, ServerMaps = NoMaps });
            // The single line holds only the department's ID.
            var lines = new List<GroupLinesModel> { new GroupLinesModel { ElementID = fresh.ID } };
            var group = groups.AddOrUpdateGroups(new GroupsModel(GroupsType.Departments) { GroupName = "Food", GroupCode = "F1", UpdateDate = Now, GroupLinesModel = lines, ServerMaps = NoMaps });

            var line = Assert.Single(groups.GetGroup(group.ID).GroupLinesModel);
            // Reading the group fills the line's description from the department it points to.
            Assert.Equal((fresh.ID, "Fresh"), (line.ElementID, line.ElementDescription));
            // Code and name filters ignore case and match parts, so f1 and OO both match the
            // stored group. WithLine also loads its lines.
            var listed = Assert.Single(groups.GetGroups(new GroupsFilter { GroupsType = GroupsType.Departments, GroupCode = "f1", GroupName = "OO", WithLine = true }));
            Assert.Equal(("Food", fresh.ID), (listed.GroupName, Assert.Single(listed.GroupLinesModel).ElementID));
            // No group of the Items type exists, so the count is 0.
            Assert.Equal(0, groups.GetCount(new GroupsFilter { GroupsType = GroupsType.Items }));

            Assert.True(groups.DeleteGroups(new[] { group.ID }));
            Assert.Null(groups.GetGroup(group.ID));
        }

        [StandInFact]
        public void Coupons_job_and_cash_desk_lookup()
        {
            Db.Instance(out IDbCoupons coupons);
            // The second argument is true here, so the consumption fields are written. The last
            // test shows that false keeps them.
            var spent = coupons.AddOrUpdateCoupon(new CouponModel { Code = "SPENT10", Value = 10, Consumed = true, ValueConsumed = 10, TicketConsumed = "T9", UpdateDate = Now }, true);
            var open = coupons.AddOrUpdateCoupon(new CouponModel { Code = "OPEN5", Value = 5, MinTotal = 50, ValidityFrom = Now, ValidityTo = Now.AddDays(30), UpdateDate = Now }, true);

            var read = coupons.GetCoupon(spent.ID);
            Assert.Equal((10d, true, "T9"), (read.ValueConsumed, read.Consumed, read.TicketConsumed));
            // The code filter ignores case.
            Assert.Equal(new[] { "OPEN5" }, coupons.GetCoupons(new CouponsFilter { Code = "open5" }).Select(c => c.Code));
            Assert.Equal(1, coupons.GetCount(new CouponsFilter { Consumed = true }));
            // The cash-desk lookup finds the open coupon by code regardless of case, and MinTotal
            // reads back as stored.
            Assert.Equal((open.ID, 50d), (coupons.GetCouponForCash("Open5").ID, coupons.GetCoupon(open.ID).MinTotal));
            // An unknown code gives null.
            Assert.Null(coupons.GetCouponForCash("NONE"));

            Assert.True(coupons.DeleteCoupon(spent));
            Assert.True(coupons.DeleteCoupons(new[] { open }));
            Assert.Equal(0, coupons.GetCount(new CouponsFilter()));
        }

        [StandInFact]
        public void Gift_cards_job_and_cash_desk_lookup_of_open_cards()
        {
            Db.Instance(out IDbGiftCards cards);
            // GC1 has a one-year validity window. GC2 has no window, is fully spent and closed,
            // and is updated twenty days later.
            var open = cards.AddOrUpdateGiftCard(new GiftCardsModel { CardCode = "GC1", Amount = 50, Info = "Christmas gift", ValidityFrom = Now, ValidityTo = Now.AddYears(1), UpdateDate = Now }, true);
            var closed = cards.AddOrUpdateGiftCard(new GiftCardsModel { CardCode = "GC2", Amount = 20, Spent = 20, Closed = true, Info = "Birthday", UpdateDate = Now.AddDays(20) }, true);

            var read = cards.GetGiftCard(open.ID);
            Assert.Equal(("GC1", 50d, (DateTime?)Now), (read.CardCode, read.Amount, read.ValidityFrom));
            // The info filter ignores case and matches part of the text.
            Assert.Equal(new[] { "GC2" }, cards.GetGiftCards(new GiftCardsFilter { Info = "BIRTH" }).Select(c => c.CardCode));
            // A ValidityFrom one day in returns only GC1, whose window it falls in; GC2 has no
            // window.
            Assert.Equal(new[] { "GC1" }, cards.GetGiftCards(new GiftCardsFilter { ValidityFrom = Now.AddDays(1) }).Select(c => c.CardCode));
            // The expected cards follow the update dates given: GC2 at day 20 lies between days 10
            // and 30, and GC1 at day 0 lies before day 10.
            Assert.Equal(new[] { "GC2" }, cards.GetGiftCards(new GiftCardsFilter { CreationDateFrom = Now.AddDays(10), UpdateDateTo = Now.AddDays(30) }).Select(c => c.CardCode));
            Assert.Equal(new[] { "GC1" }, cards.GetGiftCards(new GiftCardsFilter { UpdateDateFrom = Now, CreationDateTo = Now.AddDays(10) }).Select(c => c.CardCode));
            Assert.Equal(1, cards.GetCount(new GiftCardsFilter { Closed = true }));
            // The cash-desk lookup ignores case and returns only open cards, so the closed GC2
            // gives null.
            Assert.Equal(open.ID, cards.GetGiftCardForCash("gc1").ID);
            Assert.Null(cards.GetGiftCardForCash("GC2"));

            Assert.True(cards.DeleteGiftCards(new[] { open, closed }));
            Assert.Equal(0, cards.GetCount(new GiftCardsFilter()));
        }

        [StandInFact]
        public void Ticket_types_job()
        {
            Db.Instance(out IDbTicketsType tickets);
            var lunch = tickets.AddOrUpdateTicketsType(new TicketsTypeModel { Code = "LUNCH7", Description = "Lunch", ValueForTicket = 7, UpdateDate = Now, ServerMaps = NoMaps });
            var meal = tickets.AddOrUpdateTicketsType(new TicketsTypeModel { Code = "MEAL5", ValueForTicket = 5.29, UpdateDate = Now, ServerMaps = NoMaps });

            Assert.Equal("Lunch", tickets.GetTicketsType(lunch.ID).Description);
            // The code filter matches a part regardless of case, so eal selects MEAL5.
            Assert.Equal(new[] { "MEAL5" }, tickets.GetTicketsTypes(new TicketsTypeFilter { Code = "eal" }).Select(t => t.Code));
            Assert.Equal(2, tickets.GetCount(new TicketsTypeFilter()));

            Assert.True(tickets.DeleteTicketsType(lunch));
            Assert.Null(tickets.GetTicketsType(lunch.ID));
            Assert.True(tickets.DeleteTicketsTypes(new[] { meal }));
            Assert.Equal(0, tickets.GetCount(new TicketsTypeFilter()));
        }

        [StandInFact]
        public void Scheduled_executions_job()
        {
            Db.Instance(out IDbScheduledExecution executions);
            // Only the first execution is active and has a time, offset and last run; the second
            // keeps its defaults.
            var nightly = executions.AddOrUpdateScheduledExecution(new ScheduledExecutionModel { Name = "Nightly export", Active = true, ExecutionTime = new TimeSpan(2, 30, 0), Offset = 3, LastExecution = Now, UpdateDate = Now });
            var weekly = executions.AddOrUpdateScheduledExecution(new ScheduledExecutionModel { Name = "Weekly report", UpdateDate = Now });

            var read = executions.GetScheduledExecution(nightly.ID);
            Assert.Equal((new TimeSpan(2, 30, 0), 3, (DateTime?)Now), (read.ExecutionTime, read.Offset, read.LastExecution));
            // Enabled false selects only the inactive execution.
            Assert.Equal(new[] { "Weekly report" }, executions.GetScheduledExecutions(new ScheduledExecutionFilter { Enabled = false }).Select(e => e.Name));
            // The name filter ignores case and matches a part.
            Assert.Equal(1, executions.GetCount(new ScheduledExecutionFilter { Name = "NIGHT" }));

            Assert.True(executions.DeleteScheduledExecution(nightly));
            Assert.Null(executions.GetScheduledExecution(nightly.ID));
            Assert.True(executions.DeleteScheduledExecutions(new[] { weekly }));
            Assert.Equal(0, executions.GetCount(new ScheduledExecutionFilter()));
        }

        [StandInFact]
        public void Server_slaves_job_and_assignment_to_warehouses_once()
        {
            Db.Instance(out IDbServerSlave slaves, out IDbWarehouse warehouses);
            // DbName is padded with spaces and DbAddress is blank, to check how they are stored.
            var shop = slaves.AddOrUpdateServerSlave(new ServerSlaveModel { Name = "Shop 1", Ip = "127.0.0.11", Port = 8080, ServerType = ServerType.Slave, DbName = " shop1 ", DbAddress = " " });
            var spare = slaves.AddOrUpdateServerSlave(new ServerSlaveModel { Name = "Spare" });
            var warehouse = warehouses.AddOrUpdateWarehouse(new WarehouseModel { Warehouse = "Main", UpdateDate = Now, ServerMaps = NoMaps });
            // A warehouse created with a ServerSlaveId reads back with the same slave ID.
            Assert.Equal(shop.ID, warehouses.GetWarehouse(warehouses.AddOrUpdateWarehouse(new WarehouseModel { Warehouse = "Shop", ServerSlaveId = shop.ID, UpdateDate = Now, ServerMaps = NoMaps }).ID).ServerSlaveId);

            var read = slaves.GetServerSlave(shop.ID);
            // DbName comes back trimmed and the blank DbAddress comes back as null.
            Assert.Equal((8080, ServerType.Slave, "shop1", (string)null), (read.Port, read.ServerType, read.DbName, read.DbAddress));
            Assert.Equal(new[] { "Spare" }, slaves.GetServerSlaves(new ServerSlaveFilter { Name = "spa" }).Select(s => s.Name));

            // A null entry among the IDs does not make the call fail. Assigning the same pair
            // again leaves one server map on the warehouse.
            Assert.True(slaves.AssignServerSlaves(EntityType.Warehouse, new long?[] { warehouse.ID, null }, new[] { shop.ID }));
            Assert.True(slaves.AssignServerSlaves(EntityType.Warehouse, new long?[] { warehouse.ID }, new[] { shop.ID }));
            Assert.Equal(new[] { shop.ID }, warehouses.GetWarehouse(warehouse.ID).ServerMaps.Select(m => m.ServerID));
            // Assignment for the DOCUMENT entity type returns false.
            Assert.False(slaves.AssignServerSlaves(EntityType.DOCUMENT, new long?[] { warehouse.ID }, new[] { shop.ID }));

            // Only the spare slave is deleted, leaving one.
            Assert.True(slaves.DeleteServerSlaves(new[] { spare }));
            Assert.Equal(1, slaves.GetCount(new ServerSlaveFilter()));
        }

        [StandInFact]
        public void Sell_promos_job_with_every_kind_and_line_kind()
        {
            Db.Instance(out IDbSellPromo promos);
            AddServerConfig();
            var items = AddItems(("1001", null), ("1002", null));
            long a = items[0].ID, b = items[1].ID;
            var discount = Promo(PromoType.Discount, "D1");
            // Each line kind points at one of the two items; MaxQuantity is given as 2.6.
            discount.SellPromoDiscountModel = new[] { new SellPromoDiscountModel { ItemId = a, PriceDiscount = 1.5, MaxQuantity = 2.6 } };
            discount.SellPromoTakeBuyModel = new[] { new SellPromoTakeBuyModel { ItemId = b, Buy = 3, Take = 2 } };
            discount.SellPromoTriggerModel = new[] { new SellPromoTriggerModel { ItemId = a, TriggerItemId = b } };
            discount.SellPromoExtraPointModel = new[] { new SellPromoExtraPointModel { ItemId = b, ExtraPoint = 10 } };
            discount.SellPromoLastCallModel = new[] { new SellPromoLastCallModel { ItemId = a, PriceDiscount = 0.5, Pieces = 4 } };
            var saved = promos.AddOrUpdateSellPromo(discount, true);
            var secondum = promos.AddOrUpdateSellPromo(Promo(PromoType.Secondum, "S1", 77), true);

            // The saved promo returns MaxQuantity 2.6 as 3.0.
            Assert.Equal(3.0, saved.SellPromoDiscountModel.Single().MaxQuantity);
            var read = promos.GetSellPromos(new SellPromoFilter { SellPromoType = PromoType.Discount, SellPromoCode = "d1", WithLine = true }).Single();
            // Reading with lines fills the trigger's item code from the second item, 1002.
            Assert.Equal((3, "1002", 10d, 4), (read.SellPromoTakeBuyModel.Single().Buy, read.SellPromoTriggerModel.Single().TriggerItemCode,
                read.SellPromoExtraPointModel.Single().ExtraPoint, read.SellPromoLastCallModel.Single().Pieces));
            // The supplier ID passed to Promo, 77, reads back on the Secondum promo.
            Assert.Equal(77, promos.GetSellPromos(new SellPromoFilter { SellPromoType = PromoType.Secondum }).Single().SupplierId);
            Assert.Equal(1, promos.GetCount(new SellPromoFilter { SellPromoType = PromoType.Discount }));

            // One promo is deleted by ID alone and the other through the list call.
            Assert.True(promos.DeleteSellPromo(secondum.ID));
            Assert.Empty(promos.GetSellPromos(new SellPromoFilter { SellPromoType = PromoType.Secondum }));
            Assert.True(promos.DeleteSellPromos(new[] { saved.ID }));
            Assert.Equal(0, promos.GetCount(new SellPromoFilter()));
        }

        [StandInFact]
        public void Customers_and_suppliers_own_a_sub_account_that_follows_renames_and_deletion()
        {
            Db.Instance(out IDbCustomers customers, out IDbSuppliers suppliers, out IDbAccountingAccounts accounts);
            AddServerConfig();
            var customer = customers.AddOrUpdateCustomer(Customer("Rossi", "Milano", AddPriceGroup()));
            var supplier = suppliers.AddOrUpdateSupplier(Supplier("Acme"));
            // Lists sub-account names only, in the order the manager returns them.
            Func<string[]> subAccounts = () => accounts.GetAccountingAccounts(new AccountingAccountFilter { SubAccountOnly = true }).Select(a => a.AccountingAccount).ToArray();
            // Each party gets a sub-account named from it, prefixed C_ for a customer and F_ for a
            // supplier.
            Assert.Equal(new[] { "C_Rossi", "F_Acme" }, subAccounts());

            customer.Customer = "Verdi";
            customers.AddOrUpdateCustomer(customer);
            supplier.Society = "Beta";
            suppliers.AddOrUpdateSupplier(supplier);
            // Renaming either party renames its sub-account too.
            Assert.Equal(new[] { "C_Verdi", "F_Beta" }, subAccounts());

            customers.DeleteCustomer(customer);
            suppliers.DeleteSuppliers(new[] { supplier });
            // Deleting both parties removes both sub-accounts.
            Assert.Empty(subAccounts());
        }

        [StandInFact]
        public void Known_imported_customer_comes_back_unchanged_and_rebilling_needs_a_target()
        {
            Db.Instance(out IDbCustomers customers, out IDbSuppliers suppliers);
            AddServerConfig();
            var priceGroup = AddPriceGroup();
            var customer = customers.AddOrUpdateCustomer(Customer("Rossi", "Milano", priceGroup));
            var imported = Customer("Rossi", "Torino", priceGroup);
            imported._IsImport = true;
            // Importing a customer with a known name returns the stored ID. The stored city stays
            // Milano rather than the imported Torino.
            Assert.Equal((customer.ID, "Milano"), (customers.AddOrUpdateCustomer(imported).ID, customers.GetCustomer(customer.ID).City));

            var untargeted = Supplier("Untargeted");
            (untargeted.Rebilling, untargeted.RebillingNo) = (true, "R2");
            untargeted = suppliers.AddOrUpdateSupplier(untargeted);
            // Rebilling was asked for without a RebillingForId. The supplier is saved with
            // rebilling off, no target and an empty number.
            Assert.Equal((false, (long?)null, ""), (untargeted.Rebilling, untargeted.RebillingForId, untargeted.RebillingNo));
        }

        [StandInFact]
        public void Groups_refuse_a_used_name_and_deletion_while_a_promo_trigger_uses_them()
        {
            Db.Instance(out IDbGroups groups, out IDbSellPromo promos);
            AddServerConfig();
            var item = AddItems(("1001", null)).Single();
            var lines = new List<GroupLinesModel> { new GroupLinesModel { ElementID = item.ID } };
            var food = groups.AddOrUpdateGroups(new GroupsModel(GroupsType.Items) { GroupName = "Food", UpdateDate = Now, GroupLinesModel = lines, ServerMaps = NoMaps });
            // A second group with the same name throws even though its type differs.
            Assert.ThrowsAny<Exception>(() => groups.AddOrUpdateGroups(new GroupsModel(GroupsType.Departments) { GroupName = "Food", UpdateDate = Now, GroupLinesModel = new List<GroupLinesModel>(), ServerMaps = NoMaps }));

            var promo = Promo(PromoType.Discount, "P1");
            // This trigger uses the group rather than a trigger item.
            promo.SellPromoTriggerModel = new[] { new SellPromoTriggerModel { ItemId = item.ID, TriggerGroupId = food.ID } };
            var trigger = promos.AddOrUpdateSellPromo(promo, true).SellPromoTriggerModel.Single();
            // The saved trigger takes the group's name as its description.
            Assert.Equal("Food", trigger.TriggerDescription);
            // Deletion is refused while the trigger uses the group, and the group is still there
            // afterwards.
            Assert.False(groups.DeleteGroups(new[] { food.ID }));
            Assert.NotNull(groups.GetGroup(food.ID));
        }

        [StandInFact]
        public void Sell_promos_change_state_only_by_server_keep_lines_sent_and_stay_while_active()
        {
            Db.Instance(out IDbSellPromo promos);
            AddServerConfig();
            var promo = Promo(PromoType.Discount, "P1");
            promo.Active = true;
            promo.SellPromoDiscountModel = AddItems(("1001", null), ("1002", null)).Select(i => new SellPromoDiscountModel { ItemId = i.ID, PriceDiscount = 1 }).ToArray();
            var saved = promos.AddOrUpdateSellPromo(promo, true);
            // Saved with the flag true, the promo is stored active.
            Assert.True(saved.Active);

            (saved.Active, saved.Description) = (false, "Changed");
            // Only the 1002 line is kept. Its ID is noted to check that the line survives the
            // update as the same row.
            saved.SellPromoDiscountModel = saved.SellPromoDiscountModel.Where(d => d.ItemCode == "1002").ToArray();
            var kept = saved.SellPromoDiscountModel.Single().ID;
            // Saved with false, Active stays true though false was sent. The description changes
            // and the dropped 1001 line is gone.
            var updated = promos.AddOrUpdateSellPromo(saved, false);
            Assert.Equal((true, "Changed", kept), (updated.Active, updated.Description, updated.SellPromoDiscountModel.Single().ID));

            // Deleting the still-active promo throws.
            Assert.ThrowsAny<Exception>(() => promos.DeleteSellPromo(saved.ID));
            // It remains the one active promo.
            Assert.Equal(1, promos.GetCount(new SellPromoFilter { Active = true }));
        }

        [StandInFact]
        public void Item_price_comes_with_the_lowest_active_promo_discount()
        {
            Db.Instance(out IDbSellPromo promos, out IDbItems items);
            AddServerConfig();
            var item = AddItems(("1001", null)).Single();
            // Two active promos discount the same item, by 0.9 and 0.5.
            foreach (var (code, discount) in new[] { ("P1", 0.9), ("P2", 0.5) })
            {
                var promo = Promo(PromoType.Discount, code);
                promo.Active = true;
                promo.SellPromoDiscountModel = new[] { new SellPromoDiscountModel { ItemId = item.ID, PriceDiscount = discount } };
                promos.AddOrUpdateSellPromo(promo, true);
            }
            // Price lookups by ID and by code each give a single discount line, the lower 0.5.
            Assert.Equal(0.5, items.GetItemPrice(item.ID, 0).SellPromoDiscountModel.Single().PriceDiscount);
            Assert.Equal(0.5, items.GetItemPrice("1001", 0).SellPromoDiscountModel.Single().PriceDiscount);
        }

        [StandInFact]
        public void Coupons_and_gift_cards_keep_consumption_unless_all_is_updated()
        {
            Db.Instance(out IDbCoupons coupons, out IDbGiftCards cards);
            var coupon = coupons.AddOrUpdateCoupon(new CouponModel { Code = "C1", Value = 10, Consumed = true, ValueConsumed = 10, UpdateDate = Now }, true);
            var card = cards.AddOrUpdateGiftCard(new GiftCardsModel { CardCode = "G1", Amount = 30, Spent = 30, Closed = true, UpdateDate = Now }, true);

            // These updates pass false and leave the consumption fields unset.
            coupons.AddOrUpdateCoupon(new CouponModel { ID = coupon.ID, Code = "C1", Value = 12, UpdateDate = Now }, false);
            cards.AddOrUpdateGiftCard(new GiftCardsModel { ID = card.ID, CardCode = "G1", Amount = 40, UpdateDate = Now }, false);
            var readCoupon = coupons.GetCoupon(coupon.ID);
            var readCard = cards.GetGiftCard(card.ID);
            // Value and amount take the new figures. The consumed and closed flags and the
            // consumed and spent amounts keep what was stored.
            Assert.Equal((12d, true, 10d), (readCoupon.Value, readCoupon.Consumed, readCoupon.ValueConsumed));
            Assert.Equal((40d, true, 30d), (readCard.Amount, readCard.Closed, readCard.Spent));
        }
    }
}
