/*
 * Exercises the database library's cash-side operations: till registers, cash categories, scales
 * with their PLU lists and bags, the variation export to till and scale files and to a MySQL
 * table, and the hand-over of cash sales to till-specific files. Each test first builds a small
 * catalogue through the library with Catalogue, then adds registers, items and scales through the
 * private helpers, and checks the files or rows that result. Registers go straight into the
 * database because the licence refuses them through the library. Dispose puts back the folder
 * setting and the image folder that the tests change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Enum;
using Common.GlobalProperties;
using Common.Helper;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using MySqlConnector;
using Xunit;

namespace DbManager.Tests
{
    public class CashTests : StandInTest, IDisposable
    {
        /// <summary>
        /// Fixed clock for every UpdateDate, ticket time and build time, so the dates and times
        /// written into the export files do not change between runs.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2026, 3, 2, 10, 0, 0);
        /// <summary>
        /// Empty server-map array that every saved model carries.
        /// </summary>
        private static readonly ServerMapModel[] NoMaps = new ServerMapModel[0];
        /// <summary>
        /// Connection string that the MySQL helper and the PoswareMySql setting both use.
        /// </summary>
        private const string PoswareDb = "Server=127.0.0.1;Port=3306;Database=cassamaster;User ID=posware;Password=posware";

        /// <summary>
        /// Keys of the catalogue rows that Catalogue creates, which later helpers and tests use as
        /// foreign keys.
        /// </summary>
        private long vatId, departmentId, categoryId, priceGroupId, warehouseId;

        /// <summary>VAT, department, category, price group, warehouse and settings, through the library.</summary>
        private void Catalogue()
        {
            // One Instance call hands back five library interfaces, and Catalogue saves one row
            // through each of them.
            global::DbManager.DbManager.Instance(out IDbVat vats, out IDbDepartment departments, out IDbItemsCategories categories, out IDbPriceGroups priceGroups, out IDbWarehouse warehouses);
            vatId = vats.AddOrUpdateVat(new VatModel { VatCode = "22", VatValue = 0.22, UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps }).ID;
            departmentId = departments.AddOrUpdateDepartment(new DepartmentModel { DepartmentID = 7, Department = "Deli", UpdateDate = Now, ServerMaps = NoMaps }).ID;
            categoryId = categories.AddOrUpdateItemsCategory(new ItemsCategoryModel { Category = "Cheese", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps }, false).ID;
            priceGroupId = priceGroups.AddOrUpdatePriceGroup(new PriceGroupsModel { PriceGroup = "Shop", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps }).ID;
            warehouseId = warehouses.AddOrUpdateWarehouse(new WarehouseModel { Warehouse = "Main", UpdateBy = "t", UpdateDate = Now, ServerMaps = NoMaps }).ID;
            // Must come after the price group and warehouse are saved, because Config reads
            // priceGroupId and warehouseId.
            Config(CeDiType.Ergon, null);
            // Points the current-folder setting into the test folder, so that Output and the
            // generated files resolve there; Dispose removes it again.
            ConfigHelper.Settings["Folders:Current"] = Path.Combine(Folder, "cur");
        }

        /// <summary>Server settings, through the library.</summary>
        private void Config(CeDiType ceDiType, string sellFileDirectory)
        {
            // SellToFile is true only when a directory is given, so Catalogue's call with null
            // turns writing sales to a file off.
            Get<IDbServerConfig>().AddOrUpdateServerConfig(new ServerConfigModel
            {
                ServerType = ServerType.Single, DefaultPriceGroup = priceGroupId, CeDiType = ceDiType, DefaultWarehouse = warehouseId,
                SellPriceGroup = priceGroupId, SellToFile = sellFileDirectory != null, SellFileDirectory = sellFileDirectory,
            });
        }

        /// <summary>
        /// Saves an item with one price-table row for the shared price group, then reads it back by
        /// code so the caller gets its database ID; Single throws if the code is missing or appears
        /// twice. noDepartment leaves DepartmentId null.
        /// </summary>
        private ItemModel Item(string code, double price, BarcodeModel[] barcodes, PluModel[] plus, StandardHelper.Enum.SellType sellType = StandardHelper.Enum.SellType.Pz, bool promo = false, bool noDepartment = false)
        {
            var items = Get<IDbItems>();
            // AddOrUpdateItem must report success, otherwise the test stops here rather than
            // failing later on a missing item.
            Assert.True(items.AddOrUpdateItem(new ItemModel
            {
                ItemCode = code, Description = "Ham", ShortDescription = "Ham", VatId = vatId, DepartmentId = noDepartment ? null : departmentId, CategoryId = categoryId, SellType = sellType, Promo = promo,
                UpdateBy = "t", UpdateDate = Now, Barcodes = barcodes, PluModels = plus, ServerMaps = NoMaps,
                PriceTable = new[] { new PriceTableModel { PriceGroupID = priceGroupId, Price = price, UpdateBy = "t", UpdateDate = Now } },
                SupplierReferences = new SupplierReferenceModel[0], BillOfMaterials = new BillOfMaterialModel[0], RestaurantIngredients = new RestaurantItemIngredientModel[0],
            }));
            return items.GetItems(new ItemsFilter(false, false, false) { All = true }).Single(s => s.ItemCode == code);
        }

        private static BarcodeModel[] Barcode(string code)
        {
            // One primary barcode with multiplier 1, the shape every barcoded item in these tests
            // uses.
            return new[] { new BarcodeModel { Barcode = code, PrimaryBarcode = true, Multiplier = 1, UpdateBy = "t", UpdateDate = Now } };
        }

        private static PluModel Plu(BalanceModel scale, int plu)
        {
            // Links a weight PLU number to the given scale's ID, so the scale must already be
            // saved.
            return new PluModel { BalanceID = scale.ID, PLU = plu, PluType = PluType.Weight };
        }

        /// <summary>The licence refuses registers through the library, so they go straight into the database.</summary>
        private static long StoreRegister(string name, int type, long warehouse, bool enabled = true)
        {
            // Writes the CashBarrier row directly and saves it, so the generated ID is filled in
            // when it is returned.
            using (var db = new DatabaseEntities(false))
            {
                // Creation and update dates are stored as ticks of the fixed clock.
                var row = new CashBarrier { CashName = name, CashType = type, CashCode = 3, Warehouse = warehouse, Enabled = enabled, Description = "", SerialNo = "", CreatedBy = "t", UpdateBy = "t", CreationDate = Now.Ticks, UpdateDate = Now.Ticks };
                db.CashBarrier.Add(row);
                db.SaveChanges();
                return row.ID;
            }
        }

        /// <summary>
        /// Saves a prepacked, active scale bound to the shared price group and warehouse; mask is
        /// passed through and stays null unless a test needs a label mask.
        /// </summary>
        private BalanceModel Scale(string name, BalanceBrandsEnum brand, int group, string mask = null)
        {
            // The brand enum is cast to the model's BalanceBrand type, so both enums must keep
            // matching values.
            return Get<IDbBalances>().AddOrUpdateBalance(new BalanceModel
            {
                Balance = name, BalanceBrand = (BalanceBrand)brand, BalanceGroup = group, Active = true, PluMax = 999, PriceGroupId = priceGroupId,
                TypeOperation = (TypeOperation)BalanceType.Prepacked, Mask = mask, Warehouse = new WarehouseModel { ID = warehouseId },
                BalanceTextListModels = new BalanceTextListModel[0], ServerMaps = NoMaps, UpdateBy = "t", UpdateDate = Now,
            });
        }

        private static T Get<T>() where T : IDbInterface
        {
            // Resolves whichever library interface T names from the same DbManager entry point
            // that Catalogue uses.
            global::DbManager.DbManager.Instance(out T library);
            return library;
        }

        private static bool Build(bool sendRemote, int step, out bool updateBalances)
        {
            // Runs one variation build at the fixed time, passing sendRemote and step through; the
            // continueProcess result is discarded.
            return Get<IDbCashBarrier>().BuildVariations(sendRemote, 0, step, false, Now, null, out updateBalances, out bool continueProcess);
        }

        private static string Output(string name)
        {
            // Joins the folder and name with a backslash, so the path is built in Windows form.
            return File.ReadAllText(FolderHelper.Current.Path + "\\" + name);
        }

        /// <summary>Waits for the events the background hand-overs record, so none is left running.</summary>
        private static string[] HandedOver(int count)
        {
            // Polls the Events table up to 100 times at 100 ms, about ten seconds at most, until
            // at least count rows exist, then returns every HeaderKey whether or not the count was
            // reached.
            using (var db = new DatabaseEntities(true))
            {
                for (int i = 0; i < 100 && db.Events.Count() < count; i++)
                {
                    System.Threading.Thread.Sleep(100);
                }
                return db.Events.Select(s => s.HeaderKey).ToArray();
            }
        }

        /// <summary>
        /// Captured when the test instance is built, before any test replaces the image folder, so
        /// Dispose can restore it.
        /// </summary>
        private readonly string imageFolder = GlobalServerProperty.Instance().CashCategoryImageFolder;

        void IDisposable.Dispose()
        {
            // Removes the folder setting that Catalogue added, so it cannot leak into tests that
            // run later.
            ConfigHelper.Settings.TryRemove("Folders:Current", out _);
            GlobalServerProperty.Instance().CashCategoryImageFolder = imageFolder;
            // Calls the base class Dispose after the local settings are restored.
            Dispose();
        }

        [StandInFact]
        public void Cash_registers_stay_behind_the_licence_and_stored_ones_are_listed_counted_deleted()
        {
            Catalogue();
            var registers = Get<IDbCashBarrier>();
            // Saving a register through the library is expected to throw the licence message,
            // which is why the registers below are stored directly.
            var refused = Assert.Throws<Exception>(() => registers.AddOrUpdateCashBarrier(new CashBarrierModel { CashName = "Till 1", CashType = (CashType)2, Enabled = true, Warehouse = new WarehouseModel { ID = warehouseId }, ServerMaps = NoMaps, UpdateBy = "t", UpdateDate = Now }));
            Assert.Equal("Maximum number of cash registers exceeded.", refused.Message);
            StoreRegister("Till 1", 2, warehouseId);
            // The second register is stored disabled, so it is the only match for the Enabled =
            // false filter.
            StoreRegister("Till 2", 3, warehouseId, false);

            // The lowercase name still finds "Till 1", so the name filter is expected to ignore
            // case.
            var found = registers.GetCashBarrierModels(new CashBarrierFilter { CashName = "till 1", All = true });
            Assert.Equal(("Till 1", "Main"), (found.Single().CashName, found[0].Warehouse.Warehouse));
            Assert.Equal("Till 2", registers.GetCashBarrierModels(new CashBarrierFilter { Enabled = false, All = true }).Single().CashName);
            // The count by warehouse includes the disabled register, giving 2.
            Assert.Equal(2, registers.GetCount(new CashBarrierFilter { WarehouseID = warehouseId }));
            Assert.Empty(registers.GetCashBarrierModels(new CashBarrierFilter { ID = 999, All = true }));
            // Only "Till 2" should remain after deleting the first register.
            Assert.True(registers.DeleteCashBarrier(found[0]));
            Assert.Equal(new[] { "Till 2" }, registers.GetCashBarrierModels(new CashBarrierFilter { All = true }).Select(s => s.CashName).ToArray());
        }

        [StandInFact]
        public void Cash_categories_keep_their_picture_until_emptied_and_are_listed_counted_deleted()
        {
            Catalogue();
            // Image files go to a folder inside the test folder; Dispose restores the previous
            // setting.
            GlobalServerProperty.Instance().CashCategoryImageFolder = Path.Combine(Folder, "img");
            var cashCategories = Get<IDbCashCategories>();
            // Arbitrary small byte array that is expected to come back unchanged.
            var picture = new byte[] { 0xFF, 0xD8, 1, 2, 3 };
            var fruit = cashCategories.AddOrUpdateCashCategory(new CashCategoryModel { Name = "Fruit", VatId = vatId, Image = picture, ServerMaps = NoMaps, UpdateDate = Now });
            cashCategories.AddOrUpdateCashCategory(new CashCategoryModel { Name = "Bread", VatId = vatId, ServerMaps = NoMaps, UpdateDate = Now });

            // Reading a single category by ID returns its image and the VAT code joined from the
            // VAT row.
            var read = cashCategories.GetCashCategory(fruit.ID);
            Assert.Equal(picture, read.Image);
            Assert.Equal("22", read.VatCode);
            Assert.Equal(new[] { "Bread", "Fruit" }, cashCategories.GetCashCategories(new CashCategoryFilter { All = true }).Select(s => s.Name).ToArray());
            // The list query leaves Image null even for the category that has one; only
            // GetCashCategory loads it.
            Assert.Null(cashCategories.GetCashCategories(new CashCategoryFilter { Name = "fru", All = true }).Single().Image);
            Assert.Equal(1, cashCategories.GetCount(new CashCategoryFilter { Name = "fru" }));
            Assert.Null(cashCategories.GetCashCategory(0));
            // Saving with a null image is expected to remove the stored picture, as the next read
            // shows.
            read.Image = null;
            cashCategories.AddOrUpdateCashCategory(read);
            Assert.Null(cashCategories.GetCashCategory(fruit.ID).Image);
            Assert.True(cashCategories.DeleteCashCategory(read));
            // After deleting Fruit, the unfiltered count is 1 because Bread remains.
            Assert.Equal(1, cashCategories.GetCount(new CashCategoryFilter()));
        }

        [StandInFact]
        public void Scales_keep_their_plu_list_with_prices_and_bags_keep_their_items()
        {
            Catalogue();
            var scale = Scale("Deli scale", BalanceBrandsEnum.OMEGA, 1);
            var cheese = Item("500", 18.9, new BarcodeModel[0], new[] { Plu(scale, 42) });
            var balances = Get<IDbBalances>();
            // Filtering by "deli" with WithPlu finds "Deli scale" and returns group 1.
            Assert.Equal(1, balances.GetBalanceModels(new BalancesFilter { Balance = "deli", WithPlu = true, All = true }).Single().BalanceGroup);
            Assert.Equal(1, balances.GetCount(new BalancesFilter()));

            // The PLU list carries the price-table price for the price group, 18.9 here.
            var plu = balances.GetPluList(scale.ID, priceGroupId).Single();
            Assert.Equal((42, "500", 18.9), (plu.PLU, plu.ItemCode, plu.PriceModel.Price));
            plu.Price = 21.5;
            plu.VariablePrice = true;
            // Balance is set before saving, so the list row refers to its scale object.
            plu.Balance = scale;
            // Saving the row with 21.5 and a variable price must be read back as both values.
            Assert.True(balances.AddOrUpdatePluList(scale.ID, priceGroupId, new[] { plu }));
            plu = balances.GetPluList(scale.ID, priceGroupId).Single();
            Assert.Equal((21.5, true), (plu.PriceModel.Price, plu.VariablePrice));

            // The bag row and its item row both use ID 900, so the item is linked to the bag
            // inserted with it.
            var bagItems = new List<BagItemModel> { new BagItemModel { BagID = 900, ItemID = cheese.ID, Qty = 3, Descr = "Parmesan" } };
            Assert.True(balances.InsertBag(new[] { new BagModel { ID = 900, Descr = "Cheese bag", Enabled = true, BagItem = bagItems } }));
            using (var db = new DatabaseEntities(true))
            {
                // Qty is read back as the decimal 3.
                Assert.Equal(("Cheese bag", 3m), (db.Bag.Single().Descr, db.BagItem.Single(w => w.BagID == 900).Qty));
            }
            // A bag lookup for IDs that were never stored returns an empty result.
            Assert.Empty(Get<IDbCashBarrier>().GetBag(1, 77));
            Assert.True(balances.DeleteBalance(scale));
            Assert.Equal(0, balances.GetCount(new BalancesFilter()));
        }

        [StandInFact]
        public void BuildVariations_writes_ditron_omega_and_bizerba_files_and_after_clearing_sends_nothing()
        {
            Catalogue();
            // Register type 3 makes the build write the ArticoliDitron and OfferteDitron files.
            StoreRegister("Ditron", 3, warehouseId);
            // One barcoded item sold on two scales of different brands and groups (1 and 12), with
            // PLUs 42 and 43, so one build feeds both scale files.
            Item("100", 12.5, Barcode("8001234567890"), new[] { Plu(Scale("Omega", BalanceBrandsEnum.OMEGA, 1), 42), Plu(Scale("Bizerba", BalanceBrandsEnum.BIZERBA, 12), 43) });

            Assert.True(Build(false, 0, out bool updateBalances));
            // Scale data was written, so updateBalances comes back true.
            Assert.True(updateBalances);
            var articles = Output("ArticoliDitron.txt").Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            // One article row for the barcode and one for each PLU, compared on their first 19
            // characters.
            Assert.Equal(new[] { "I!8001234567890   !", "I!2110042         !", "I!2120043         !" }, articles.Select(a => a.Substring(0, 19)).ToArray());
            // Every article row carries the price 12.5 as 000001250 and VAT 22 as 22.00.
            Assert.All(articles, a => Assert.Contains("!000001250!22.00!", a));
            // The offers file is expected to hold exactly this many rows starting with "D!".
            Assert.Equal(32767, Output("OfferteDitron.txt").Split('\n').Count(l => l.StartsWith("D!")));
            var omegaRow = Output("Manbil.txt").TrimEnd();
            // The scale file row is compared on its length and on its first 13 characters.
            Assert.Equal((663, "1042000022002"), (omegaRow.Length, omegaRow.Substring(0, 13)));
            var bizerbaRow = Output("Bizerba.txt");
            Assert.Equal((744, "0120430001250"), (bizerbaRow.Length, bizerbaRow.Substring(0, 13)));

            // Clearing the archive at the fixed time is expected to leave nothing new to send.
            Assert.True(Get<IDbCashBarrier>().ClearVariationsArchive(Now));
            Assert.True(Build(false, 0, out updateBalances));
            Assert.False(updateBalances);
            // The second build still creates both files, but leaves them empty.
            Assert.Equal("", Output("Manbil.txt") + Output("ArticoliDitron.txt"));
        }

        [StandInFact]
        public void BuildVariations_gives_each_ditron_article_its_own_promo_price()
        {
            Catalogue();
            StoreRegister("Ditron", 3, warehouseId);
            // Only this item is flagged as on promo and gets a price discount of 9.9 below.
            var onPromo = Item("100", 12.5, Barcode("8001234567890"), new PluModel[0], promo: true);
            Item("200", 3, Barcode("8000000000002"), new PluModel[0]);
            Get<IDbSellPromo>().AddOrUpdateSellPromo(new SellPromoModel((PromoType)Common.Enum.SellPromoType.SellPromoPriceDiscount)
            {
                SellPromoCode = "P1", Active = true, FromDatetime = Now, ToDatetime = Now.AddDays(7), ServerMaps = NoMaps,
                SellPromoDiscountModel = new[] { new SellPromoDiscountModel { ItemId = onPromo.ID, PriceDiscount = 9.9 } }, SellPromoTakeBuyModel = new SellPromoTakeBuyModel[0],
                SellPromoTriggerModel = new SellPromoTriggerModel[0], SellPromoExtraPointModel = new SellPromoExtraPointModel[0], SellPromoLastCallModel = new SellPromoLastCallModel[0],
            }, true);

            Assert.True(Build(false, 0, out _));
            var articles = Output("ArticoliDitron.txt").Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            // Fields 3 and 4 of each article row are joined with "!": the promo item shows a "* "
            // before its description and 9.9 as 000000990, while the other item keeps 3 as
            // 000000300.
            Assert.Equal(new[] { "* Ham!000000990", "Ham!000000300" }, articles.Select(a => string.Join("!", a.Split('!'), 3, 2)).ToArray());
        }

        [StandInFact]
        public void BuildVariations_sends_ditron_no_offer_of_an_inactive_take_buy_promo()
        {
            Catalogue();
            StoreRegister("Ditron", 3, warehouseId);
            var item = Item("100", 12.5, Barcode("8001234567890"), new PluModel[0], promo: true);
            // The take-3-buy-2 promo is saved inactive, which is expected to keep it out of the
            // offers file.
            Get<IDbSellPromo>().AddOrUpdateSellPromo(new SellPromoModel(PromoType.BuyPromo)
            {
                SellPromoCode = "P2", Description = "3x2", Active = false, FromDatetime = Now, ToDatetime = Now.AddDays(7), ServerMaps = NoMaps,
                SellPromoTakeBuyModel = new[] { new SellPromoTakeBuyModel { ItemId = item.ID, Take = 3, Buy = 2 } }, SellPromoDiscountModel = new SellPromoDiscountModel[0],
                SellPromoTriggerModel = new SellPromoTriggerModel[0], SellPromoExtraPointModel = new SellPromoExtraPointModel[0], SellPromoLastCallModel = new SellPromoLastCallModel[0],
            }, true);

            Assert.True(Build(false, 0, out _));
            Assert.DoesNotContain("I!", Output("OfferteDitron.txt"));
            // The article row is expected to carry "!00000!" for the promo item.
            Assert.Contains("!00000!", Output("ArticoliDitron.txt"));
        }

        [StandInFact]
        public void BuildVariations_writes_the_ditron_files_past_an_item_without_department()
        {
            Catalogue();
            StoreRegister("Ditron", 3, warehouseId);
            Item("100", 12.5, Barcode("8001234567890"), new PluModel[0]);
            // The second item has no department and no barcode; the build must still succeed and
            // write the first item's row.
            Item("200", 3, new BarcodeModel[0], new PluModel[0], noDepartment: true);
            Assert.True(Build(false, 0, out _));
            Assert.StartsWith("I!8001234567890 ", Output("ArticoliDitron.txt"));
        }

        private static object MariaDb(string sql, long id)
        {
            // Opens a new connection for each call, binds @id, and returns the first column of the
            // first row, or null when the statement returns no rows.
            using (var connection = new MySqlConnection(PoswareDb))
            using (var command = new MySqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@id", id);
                return command.ExecuteScalar();
            }
        }

        /// <summary>Builds with the PoswareMySql setting and gives the rows written to mantemp, which it then removes.</summary>
        private static string[] BuildPosware(bool sendRemote, int step)
        {
            // Records the highest mantemp id before the build, so only rows added afterwards are
            // read back and deleted.
            var before = Convert.ToInt64(MariaDb("SELECT COALESCE(MAX(id), 0) FROM cassamaster.mantemp WHERE id > @id", 0));
            ConfigHelper.Settings["PoswareMySql"] = PoswareDb;
            try
            {
                Assert.True(Build(sendRemote, step, out bool updateBalances));
                // The C# '\\n' reaches SQL as \n, so MySQL joins the rows with newline characters,
                // in id order.
                var rows = MariaDb("SELECT GROUP_CONCAT(CONCAT(tabella, '|', tipomessaggio, '|', buffer) ORDER BY id SEPARATOR '\\n') FROM cassamaster.mantemp WHERE id > @id", before);
                // GROUP_CONCAT gives NULL when no row was added, which does not come back as a
                // string, so the result is an empty array.
                return rows is string text ? text.Split('\n') : new string[0];
            }
            finally
            {
                // Runs even when the build assertion fails, so neither the setting nor the added
                // rows stay behind for other tests.
                ConfigHelper.Settings.TryRemove("PoswareMySql", out _);
                MariaDb("DELETE FROM cassamaster.mantemp WHERE id > @id", before);
            }
        }

        [StandInFact]
        public void BuildVariations_writes_posware_rows_of_unsent_items_into_mantemp()
        {
            Catalogue();
            // Register type 2 makes the build write to the MySQL mantemp table rather than to text
            // files.
            StoreRegister("Posware", 2, warehouseId);
            Item("200", 3.5, Barcode("8001234567890"), new PluModel[0], StandardHelper.Enum.SellType.Free);
            Assert.Equal(new[]
            {
                "articoli|C|8001234567890", "promozioni|C|8001234567890", "articoli|I|8001234567890;200;Ham;22.00;7;3.50;0;0;0", "articoliagg|C|200", "articoliagg|I|200;Ham;Ham;7",
            }, BuildPosware(true, 100));
        }

        [StandInFact]
        public void BuildVariations_first_posware_pass_sends_users_keeping_id_and_badge_of_till_operators()
        {
            Catalogue();
            StoreRegister("Posware", 2, warehouseId);
            var users = Get<IDbUser>();
            foreach (var name in new[] { "mario", "anna" })
            {
                users.AddOrUpdateUser(new UserModel { Username = name, Password = "pw", ServerMaps = NoMaps, UpdateBy = "t", UpdateDate = Now });
            }
            // Seeds an existing till operator for mario with id 9101, profile 3 and badge B123, so
            // the build has something to match.
            MariaDb("INSERT INTO cassamaster.operatori (id, operatore, psw, amministratore, profilo, barcode) VALUES (@id, 'mario', 'old', 0, 3, 'B123')", 9101);
            try
            {
                // step 0 is the first pass, which sends users: mario keeps 9101, profile 3 and
                // B123 while taking the library password, and anna gets 9102 with empty profile
                // and badge fields.
                Assert.Equal(new[] { "operatori|I|9101;mario;pw;1;3;B123", "operatori|I|9102;anna;pw;1;;" }, BuildPosware(false, 0));
            }
            finally
            {
                // Removes the seeded operator even if the assertion fails.
                MariaDb("DELETE FROM cassamaster.operatori WHERE id = @id", 9101);
            }
        }

        [StandInFact]
        public void Posware_sends_a_plu_under_its_scale_label_mask_code_and_skips_unusable_masks()
        {
            Catalogue();
            StoreRegister("Posware", 2, warehouseId);
            // Scale group 3 with a label mask that the build is expected to accept.
            var labels = Scale("Labels", BalanceBrandsEnum.OMEGA, 3, "21gPPPPWWWWWC");
            // Scale group 4 with a mask that the build is expected to skip, so PLU 43 produces no
            // rows.
            var broken = Scale("Broken", BalanceBrandsEnum.OMEGA, 4, "2PPPWWWWWWWWC");
            Item("200", 3.5, new BarcodeModel[0], new[] { Plu(labels, 42), Plu(broken, 43) }, StandardHelper.Enum.SellType.MultiPrice);
            // The only rows sent use the label-mask code for PLU 42 on group 3; the MultiPrice
            // item shows 1;1 where the Free item in the earlier test showed 0;0.
            Assert.Equal(new[]
            {
                "articoli|C|2130042000000", "promozioni|C|2130042000000", "articoli|I|2130042000000;200;Ham;22.00;7;3.50;1;1;0", "articoliagg|C|200", "articoliagg|I|200;Ham;Ham;7",
            }, BuildPosware(true, 100));
        }

        [StandInFact]
        public void BuildVariations_without_the_posware_setting_logs_it_and_returns_false()
        {
            Catalogue();
            StoreRegister("Posware", 2, warehouseId);
            Item("200", 3.5, Barcode("8001234567890"), new PluModel[0]);
            // Trace output is captured into a string so the missing-setting message can be
            // checked.
            var text = new StringWriter();
            var log = new System.Diagnostics.TextWriterTraceListener(text);
            System.Diagnostics.Trace.Listeners.Add(log);
            try
            {
                // No PoswareMySql setting is present, so a remote build with a type 2 register
                // returns false.
                Assert.False(Build(true, 100, out bool updateBalances));
            }
            finally
            {
                // The listener is removed in finally so it does not collect trace output from
                // other tests.
                System.Diagnostics.Trace.Listeners.Remove(log);
            }
            // Flushed before reading, so any buffered text reaches the StringWriter.
            log.Flush();
            Assert.Contains("manca la chiave PoswareMySql", text.ToString());
        }

        [StandInFact]
        public void Scale_rows_wider_than_their_fixed_layout_are_left_out()
        {
            Catalogue();
            // PLU 1000 on the first scale and 10000 on the second are too wide for their
            // fixed-width rows, so neither row is written.
            Item("100", 12.5, new BarcodeModel[0], new[] { Plu(Scale("Omega", BalanceBrandsEnum.OMEGA, 1), 1000), Plu(Scale("Bizerba", BalanceBrandsEnum.BIZERBA, 10), 10000) });
            Assert.True(Build(false, 0, out bool updateBalances));
            // No scale row was written, so updateBalances is false and both scale files are empty.
            Assert.False(updateBalances);
            Assert.Equal("", Output("Manbil.txt") + Output("Bizerba.txt"));
        }

        /// <summary>A cash sale as a till hands it over: ticket 1 and the line sold on it, confirmed through the library.</summary>
        private DocumentsModel CashSale(IDbDocuments documents, CeDiType ceDiType, string folder, BarcodeModel[] barcodes, PluModel[] plus = null)
        {
            // Sets the till type and output folder first; a null folder turns writing sales to a
            // file off.
            Config(ceDiType, folder);
            // Only the ID of the stored register is filled in on the model the sale lines refer
            // to.
            var till = new CashBarrierModel { ID = StoreRegister("Till", 2, warehouseId) };
            var item = Item("300", 2.5, barcodes, plus ?? new PluModel[0]);
            // The ticket line has ID 1 and the item line points to it through DocLineTicketId,
            // giving a ticket total of 5 for two units at 2.5.
            var sale = new DocumentsModel(DocumentType.CashSell)
            {
                Date = Now.Date, DocumentCode = "SELL-1", Warehouse = new WarehouseModel { ID = warehouseId }, Total = 5, TotalNoVat = 4.1, TotalRow = 1, TotalItems = 2,
                UpdateBy = "t", UpdateDate = Now, MeatControls = new List<MeatControlModel>(),
                DocLinesModel = new List<DocumentLinesModel>
                {
                    new DocumentLinesModel { ID = 1, DocLineType = DocumentLineType.Ticket, CashBarrier = till, CashBarrierId = till.ID, TicketNo = "12-1", TicketDateTime = Now, PaymentCash = 5, TotalLineVat = 5, TotalDiscount = 0.5, TotalItemTicket = 2, FidelityCard = "FC77", UpdateBy = "anna", CreationDate = Now, UpdateDate = Now },
                    new DocumentLinesModel { ID = 2, DocLineTicketId = 1, DocLineType = DocumentLineType.ItemLine, CashBarrier = till, ItemId = item.ID, ItemCode = "300", Description = "Ham", Quantity = 2, UnitPrice = 2.5, VatValue = 0.22, TotalLineVat = 5, TotalLineNoVat = 4.1 },
                },
            };
            return sale;
        }

        [StandInFact]
        public void Cash_sale_goes_to_the_ergon_file_and_batch_script_with_returns_negative_and_no_empty_tenders()
        {
            Catalogue();
            var folder = Path.Combine(Folder, "ergon");
            // A batch script that only exits with 0 is put where the Ergon hand-over looks for it,
            // so running it succeeds without side effects.
            Directory.CreateDirectory(Path.Combine(folder, "BATCH"));
            File.WriteAllText(Path.Combine(folder, "BATCH", "Invio_Ticket.bat"), "exit 0\n");
            var documents = Get<IDbDocuments>();
            var sale = CashSale(documents, CeDiType.Ergon, folder, Barcode("8001234567890"));

            // Confirming with true already writes VENDUTO.DAT with only the T and F rows.
            sale.ID = documents.ConfirmedDocument(sale, true).ID;
            // The F row is expected to carry the total 5 as +0000000500, the discount 0.5 as
            // +0000000050 and the item count 2 as +000002.
            Assert.Equal(new[] { "T020320260000000030012             ", "F020320260000000030012+0000000500+0000000050+000002" }, File.ReadAllLines(Path.Combine(folder, "VENDUTO.DAT")));
            // Sending the sale rewrites the file with T, V, P and F rows, and the T row now
            // carries the fidelity card.
            documents.SendSell(sale, false);
            Assert.Equal(new[]
            {
                "T020320261000000030012FC77         ",
                "V020320261000000030012" + "8001234567890" + "007" + "+00002000" + "+0000000500" + "22" + "Ham".PadRight(30),
                "P02032026100000003001201+0000000500",
                "F020320261000000030012+0000000500+0000000050+000002",
            }, File.ReadAllLines(Path.Combine(folder, "VENDUTO.DAT")));
            // Waits for both background hand-overs to be recorded, so none is still running when
            // the test goes on.
            Assert.Equal(new[] { "SendFileErgonHeader", "SendFileErgonHeader" }, HandedOver(2));
            Assert.True(documents.GetDocument(sale.ID, false).Sended);

            // Turns the payment into 3.25 on POS with no cash and marks the item line as a return,
            // then sends again.
            sale.DocLinesModel[0].PaymentCash = 0;
            sale.DocLinesModel[0].PaymentPos = 3.25;
            sale.DocLinesModel[1].DocLineType = DocumentLineType.RESO;
            documents.SendSell(sale, true);
            var file = File.ReadAllLines(Path.Combine(folder, "VENDUTO.DAT"));
            // The return makes the quantity and amount in the V row negative.
            Assert.EndsWith("007-00002000-0000000500", file[1].Substring(0, 58));
            // Only the POS tender row is written, as 02 with 0000000325; the zero cash amount gets
            // no P row.
            Assert.Equal(new[] { "P02032026100000003001202+0000000325" }, file.Where(l => l.StartsWith("P")).ToArray());
            // The third hand-over must be recorded before the test ends.
            Assert.Equal(3, HandedOver(3).Length);
        }

        [StandInFact]
        public void Cash_sale_goes_to_the_custom_ditron_file_under_the_item_barcode()
        {
            Catalogue();
            var folder = Path.Combine(Folder, "ditron");
            var documents = Get<IDbDocuments>();
            var sale = CashSale(documents, CeDiType.CustomDitron, folder, Barcode("8001234567890"));
            // Confirmed with false here, unlike the Ergon test.
            sale.ID = documents.ConfirmedDocument(sale, false).ID;

            documents.SendSell(sale, true);
            var file = File.ReadAllLines(Path.Combine(folder, "dcascii.000"));
            // The record codes found in characters 1 to 3 of each line, in the order the file is
            // expected to list them.
            Assert.Equal(new[] { "100", "000", "002", "001", "024", "014", "200" }, file.Select(l => l.Substring(1, 3)).ToArray());
            // The header row carries the operator "anna" twice, register fields 3 and 12, and the
            // fixed time split into two-digit parts.
            Assert.Contains("|            anna|            anna|               3|              12|02|03|26|10|00|00|", file[0]);
            Assert.StartsWith("|000|V|   8001234567890|Ham                 |       250.00|        2|22.00|", file[1]);
            Assert.StartsWith("|002|V|              20|Sconto su Totale    |011|", file[2]);
            // The cash tender row carries 5 as 500.00.
            Assert.Equal("|001|V|               1|CONTANTI            |       500.00|        1|        1.000|02|03|26|10|00|00|", file[3]);
            // The sixth row carries the fidelity card FC77.
            Assert.Equal("|014|V|            FC77|001|", file[5]);
            Assert.Equal(new[] { "SendFileErgonHeader" }, HandedOver(1));
            Assert.True(documents.GetDocument(sale.ID, false).Sended);
        }

        [StandInFact]
        public void Custom_ditron_sale_of_an_item_without_barcode_carries_2_group_plu()
        {
            Catalogue();
            var folder = Path.Combine(Folder, "ditron");
            var documents = Get<IDbDocuments>();
            // The item's only barcode is "300", and it also has PLU 42 on a group 5 scale.
            var sale = CashSale(documents, CeDiType.CustomDitron, folder, Barcode("300"), new[] { Plu(Scale("Deli", BalanceBrandsEnum.OMEGA, 5), 42) });
            sale.ID = documents.ConfirmedDocument(sale, false).ID;

            documents.SendSell(sale, true);
            // The sold line is expected to show 250042 in its code field.
            Assert.StartsWith("|000|V|          250042|Ham", File.ReadAllLines(Path.Combine(folder, "dcascii.000"))[1]);
            // Waits for the hand-over so it does not outlive the test.
            HandedOver(1);
        }

        [StandInFact]
        public void Tickets_of_a_register_on_a_day_are_listed_once_each()
        {
            Catalogue();
            var documents = Get<IDbDocuments>();
            var sale = CashSale(documents, CeDiType.Ergon, null, new BarcodeModel[0]);
            var till = sale.DocLinesModel[0].CashBarrier;
            // Stored as a register sale through AddOrUpdateDocument rather than confirmed.
            sale.DocumentType = DocumentType.SellCashBarrier;
            // The item line repeats ticket "12-1" from the ticket line, so that ticket appears on
            // two lines.
            sale.DocLinesModel[1].TicketNo = "12-1";
            sale.DocLinesModel.Add(new DocumentLinesModel { DocLineType = DocumentLineType.ItemLine, CashBarrier = till, ItemId = sale.DocLinesModel[1].ItemId, TicketNo = "13-1", Quantity = 1 });
            documents.AddOrUpdateDocument(sale, true);
            var manager = (global::DbManager.DbManager)documents;

            // documents is cast to the DbManager class to reach GetTicketsFromCashDatetime; at
            // 18:00 on the same day it lists "12-1" once and "13-1", sorted here because the order
            // is not fixed.
            Assert.Equal(new[] { "12-1", "13-1" }, manager.GetTicketsFromCashDatetime(Now.Date.AddHours(18), till.ID, null).OrderBy(o => o).ToArray());
            // A different register ID, a third argument of 5 and the following day each give an
            // empty list.
            Assert.Empty(manager.GetTicketsFromCashDatetime(Now, till.ID + 1, null));
            Assert.Empty(manager.GetTicketsFromCashDatetime(Now, till.ID, 5));
            Assert.Empty(manager.GetTicketsFromCashDatetime(Now.AddDays(1), till.ID, null));
        }

        /// <summary>
        /// One request object that serves both mobile calls, fixed to the sale day and the Sell
        /// statistic, with AggregationType left at its default.
        /// </summary>
        private sealed class MobileRequest : StandardHelper.Models.Services.Interfaces.IGetBaseWarehousesRequest, StandardHelper.Models.Services.Interfaces.IGetMobileStatiticsRequest
        {
            public DateTime FromDate { get; } = Now.Date;
            public DateTime ToDate { get; } = Now.Date;
            public MobileStatisticType MobileStatisticType { get; } = MobileStatisticType.Sell;
            public AggregationType AggregationType { get; }
        }

        [StandInFact]
        public void Mobile_statistics_and_base_warehouses_answer_with_the_licence_refusal()
        {
            Catalogue();
            var mobile = Get<IDbMobile>();
            // The licence refusal comes back as an UnauthorizedAccessException in Error, not as a
            // thrown exception, and no warehouse models are returned.
            var warehouses = mobile.GetBaseWarehouses(new MobileRequest());
            Assert.IsType<UnauthorizedAccessException>(warehouses.Error);
            Assert.Null(warehouses.BaseWarehousesModels);
            Assert.IsType<UnauthorizedAccessException>(mobile.GetMobileStatitics(new MobileRequest()).Error);
        }
    }
}
