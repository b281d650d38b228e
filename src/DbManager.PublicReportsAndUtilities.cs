using Common;
using Common.Enum;
using Common.Helper;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using CashBarrier = DbManager.DbOperatons.CashBarrier;
using Items = DbManager.DbOperatons.Items;
using Warehouse = DbManager.DbOperatons.Warehouses;
using Z.EntityFramework.Plus;
using System.IO;
using Warehouses = DbManager.DbOperatons.Warehouses;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {

        public void sendFileVeltatec(DevicesConfigModel deviceConfiguration, DocumentsModel documentsConfirmed, bool sendFromClient)
        {
            EventModel model = null;
            using (var db = new DatabaseEntities(false, 180))
            {
                try
                {
                    string directory = deviceConfiguration.ErgoPath;
                    model = new EventModel()
                    {
                        HeaderKey = "SendFileVeltatecHeader",
                        HeaderParams = new string[] { documentsConfirmed.Date.ToString("d"), documentsConfirmed.DocumentCode },
                        BodyKey = "SendFileErgondBody",
                        BodyParams = new string[] { documentsConfirmed.Date.ToString("d"), documentsConfirmed.DocumentCode },
                        Priority = Priority.High,
                        Checked = false,
                        Timestamp = DateTime.Now
                    };

                    string pathToBatch = Path.Combine(directory, "BATCH", "Invio_Ticket.bat");
                    if (File.Exists(pathToBatch))
                    {
                        if(sendFromClient || SchedulerWindowsHelper.ScheduleAndStart("InvioVendutoVeltatec", pathToBatch)) {
                        }
						else {
							throw new InvalidOperationException("Error to send sell.");
						}
					}
                    else if (!sendFromClient)
                    {
                        throw new FileNotFoundException($"File '{pathToBatch}' for send sell not found");
					}
                    db.Documents.Where(w => w.ID == documentsConfirmed.ID).UpdateFromQuery(u => new Documents { Sended = true });
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    model = new EventModel()
                    {
                        HeaderKey = "SendErrorFileVeltatecHeader",
                        HeaderParams = new string[] { documentsConfirmed.Date.ToString("d"), documentsConfirmed.DocumentCode },
                        BodyKey = "SendErrorFileVeltatecBody",
                        BodyParams = new string[] { documentsConfirmed.Date.ToString("d"), documentsConfirmed.DocumentCode },
                        Priority = Priority.High,
                        Checked = false,
                        Timestamp = DateTime.Now
                    };
                }
				finally
                {
                    addOrUpdateEvent(db, model);
                }
            }
		}
		
        private CashBarrier GetLastCashBarrier(DatabaseEntities db, DocumentLinesModel t)
        {
            CashBarrier barrier = null;
            barrier = db.CashBarrier.FirstOrDefault(w => w.ID == t.CashBarrierId);

            if (barrier == null)
                barrier = db.CashBarrier.OrderByDescending(up => up.ID).FirstOrDefault();
            return barrier;
        }
        public Common.UndoStack addLineToDocument(int deviceCode, DocumentLinesModel t, bool isDocumentMerge, out long? docId)
        {
            Common.UndoStack undoStack = new Common.UndoStack();
            DatabaseEntities db = new DatabaseEntities(); ;

            if (db.Database.Connection.State == System.Data.ConnectionState.Closed) db.Database.Connection.Open();
            var transaction = db.Database.BeginTransaction();

            long? idHolder = null;
            try
            {
                var barrier = GetLastCashBarrier(db, t);

                if (barrier == null)
                {
                    throw new DBException("No barrier found for id = " + t.CashBarrierId);
                }

                //put HasLine to true on last cash barrier
                barrier.HasLines = 1;

                //add a sell doc if I have not any sell
                if (!isDocumentMerge)
                {
                    long lastDocId = 0;
                    lastDocId = addOrUpdateDocuments(db, new DocumentsModel()
                    {
                        DocumentCode = deviceCode + "." + barrier.BarrierCode,
                        DocumentNumber = barrier.Session,
                        CommercialDocNo = barrier.HeaderCode,
                        Source = t.Device,
                        Date = t.Registration,
                        RegistrationTime = t.Registration.TimeOfDay,
                        CashBarrierId = barrier.ID,
                        DocumentType = barrier.IsRt == 1 ? DocTypes.OPENSELL : DocTypes.MGCOPENSELL,
                        _warehouseId = barrier.Warehouse,
                        Subject = (barrier.CustomerId != null && barrier.CustomerId > 0) ? (long)barrier.CustomerId : 0
                    }, false).ID;
                    undoStack.Nuovo.Add(EntityType.DOCUMENT, idHolder, lastDocId);
                }
                addOrUpdateDocumentLines(db, t, barrier);
                if (t.DocLineType == DocumentLineType.CASHINOUT)
                {
                    var lastDocId = t.DocLineTicketId;
                    var last = db.Documents.FirstOrDefault(d => d.ID == lastDocId);
                    if (last != null)
                    {
                        addPaymentLeadgerEntry(db, new PaymentLeadgerEntry()
                        {
                            UpdBy = last.UpdateBy,
                            CreatedBy = last.CreatedBy,
                            UpdateDate = DateTime.Now,
                            CreationDate = DateTime.Now,
                            DocId = last.ID,
                            DocumentNumber = last.Code,
                            DocRef = last.Code,
                            DueDate = last.Date,
                            DocDate = last.Date,
                            Quote = "",
                            FromPos = "",
                            DocLineId = 0,
                            PaymentMethod = 1,
                            IsPayPlazDoc = 0,
                            Value = t.Quantity,
                            DocRefDate = last.Date,
                            IsReturn = 0
                        });
                    }
                }
                docId = idHolder;
                db.SaveChanges();
                transaction.Commit();
                return undoStack;
            }
            catch (Exception ex)
            {
                docId = null;
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                db.Dispose();
            }
        }
		public bool validateItem(ItemModel itemModel)
		{
			using (DatabaseEntities db = new DatabaseEntities())
			{
				ItemModel toCompare = getItem(db, itemModel.ID, new ItemsFilter(false, false, false));

				return itemModel.UpdateDate == toCompare.UpdateDate;
			}
		}
		public Dictionary<int, int> getDocumentTypeCount(DocumentsFilter filter)
		{
			Dictionary<int, int> res = new Dictionary<int, int>();

			using (DatabaseEntities db = new DatabaseEntities())
			{
				var expr = getDocumentsFilter(db, filter);

				var result = db.Documents.Where(expr)
					.GroupBy(s => new {s.Type })
					.Select(s => new
					{
						DocumentType = s.Key.Type ?? 0,
						Count = s.Count()
					}).ToArray();

                for (int i = 0; i < result.Length; i++)
                {
					var temp = result[i];
					res[temp.DocumentType] = temp.Count;
				}
			}

			return res;
		}
		#region linq 

		public List<ExportResultModel> getLastImports(ImportModelFilter filter, int userId, params int[] importStateInt)
		{
            Func<ImportsBuffer, bool> predState = (i) => { return importStateInt.Contains(i.ImportState); };
            Func<ImportsBuffer, bool> predUserId = (i) => { return i.FromUser == userId; };
			Func<ImportsBuffer, bool> predFilter = (i) => { return ((filter.ImportType == null || (long)filter.ImportType == i.ImportType ) && (filter.DateStart == null || Convert.ToDateTime(i.DateRegistration).Date >= filter.DateStart) && (filter.DateEnd == null || Convert.ToDateTime(i.DateRegistration).Date <= filter.DateEnd) && (filter.BarrierCode == null || filter.BarrierCode == i.BarrierCode)); };

			using (DatabaseEntities db = new DatabaseEntities())
			{
                return (filter.ImportState != null) ? 
                    db.ImportsBuffer.OrderByDescending(u => u.ID).Where(predFilter).Where(predState).AsEnumerable().GroupBy(g => new { g.ImportType, g.DocumentNumber }).Take(20).Select(s => (ExportResultModel)s.Last()).ToList() :
                    db.ImportsBuffer.OrderByDescending(u => u.ID).Where(predFilter).Where(predUserId).AsEnumerable().GroupBy(g => new { g.ImportType, g.DocumentNumber }).Take(20).Select(s => (ExportResultModel)s.Last()).ToList();
            }
        }

		public int getExportResultModelCount(Common.Model.Filter.ImportModelFilter filter, params int[] importStateInt)
		{
			Expression<Func<ImportsBuffer, bool>> expr = PredicateBuilderHelper.ToExpression(filter);

			using (DatabaseEntities db = new DatabaseEntities())
			{
				return db.ImportsBuffer.Where(expr).Where(w => importStateInt.Contains(w.ImportState)).GroupBy(s => new { s.ImportType, s.DocumentNumber }).Select(s => new { s.Key.ImportType, s.Key.DocumentNumber }).Count();
			}
		}
		#endregion
		public int getItemsMaxPriceCount(ItemsFilter filter)
		{
			using (DatabaseEntities db = new DatabaseEntities())
			{
				return getItemsMaxPriceCount(db, filter);
			}
		}

		public bool updateCapSuppliers(CapModel capModel)
		{
			using (DatabaseEntities db = new DatabaseEntities())
			{
				removeItemsSuppliersForCap(db, capModel.ID);
				foreach (var s in capModel.Suppliers)
				{
					addItemsSuppliersForCap(db, capModel.ID, s.ID);
				}
				return true;
			}
		}

		public long? getIdFromItemCode(long itemCode)
        {
            DatabaseEntities Entities = new DatabaseEntities();
            Items specificItem = Entities.Items.FirstOrDefault(w => w.ItemCode == itemCode.ToString());

            if (specificItem == null)
            {
                specificItem = Entities.Items.Where(w => w.Barcodes.Any(b => b.Barcode == itemCode.ToString())).FirstOrDefault();
            }

            return specificItem?.ID;
        }

        public bool updateLastCashBarrier(RestaurantModel restaurantModel, int barrierNo, int takeAway)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                var expr = PredicateHelper.True<CashBarrier>();
                expr = expr.And(w => w.ID == db.CashBarrier.Max(m => m.ID));
                db.CashBarrier.Where(expr).Update(u => new CashBarrier() { RestaurantState = barrierNo, Restaurant = restaurantModel.ID, TakeAway = takeAway });
            }
            return true;
        }

        public bool updateLastCashBarrier(RestaurantModel restaurantModel)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                var expr = PredicateHelper.True<CashBarrier>();
                expr = expr.And(w => w.ID == db.CashBarrier.Max(m => m.ID));
                db.CashBarrier.Where(expr).Update(u => new CashBarrier() { Restaurant = restaurantModel.ID });
            }
            return true;
        }

        public bool updateOpenedOperator(string opState)
        {

            using (DatabaseEntities db = new DatabaseEntities())
            {
                var expr = PredicateHelper.True<CashBarrier>();
                expr = expr.And(w => w.ID == db.CashBarrier.Max(m => m.ID));
                db.CashBarrier.Where(expr).Update(u => new CashBarrier() { Notes = opState });
            }
            return true;
        }

        public long? getLastRestaurantBarrier()
        {
            using (DatabaseEntities db = new DatabaseEntities())
                return db.CashBarrier.Max(w => w.ID);
        }

        public int getCoversFrequency(DocumentLinesFilter filter)
        {

            using (var db = new DatabaseEntities())
            {
                return getCoversFrequency(db, filter);
            }
        }

        public Dictionary<string, double> getItemsSold(DocumentLinesFilter filter, int deviceCode)
        {
            List<Expression<Func<vwVenduto, bool>>> list = new List<Expression<Func<vwVenduto, bool>>>();

            if (filter.DateStart != null)
                list.Add(w => w.Registration >= filter.DateStart);

            Dictionary<string, double> itemsSold = new Dictionary<string, double>();

            using (DatabaseEntities db = new DatabaseEntities())
            {
                var expr = PredicateHelper.True<vwVenduto>();
                foreach (var exp in list)
                    expr = expr.And(exp);

                var res = db.vwVenduto
                            .Where(expr)
                            .GroupBy(s => new { s.ItemCode, s.Description })
                            .Select(s => new { s.Key.ItemCode, s.Key.Description, Quantity = s.Sum(s1 => s1.Quantity) }).OrderBy(or => or.ItemCode);

                var itemCodes = res.Select(w => w.ItemCode);

                var itemsTranscode = (from Item in db.Items
                                      from Tr in Item.TrCodes
                                      where itemCodes.Contains(Item.ItemCode) && Tr.Device == deviceCode
                                      select new { Item.ItemCode, Code = Tr.Code, Description = Item.Description }).ToDictionary(x => x.ItemCode, x => x);

                foreach (var currRow in res)
                {
                    if (currRow != null && currRow.ItemCode != null && !Equals(currRow.ItemCode, 0.0) && !Equals(currRow.ItemCode, ""))
                    {
                        string key = currRow.ItemCode;

                        if (itemsTranscode.ContainsKey(currRow.ItemCode))
                        {
                            key = itemsTranscode[currRow.ItemCode].Code;
                        }

                        itemsSold.Add(key, (double)currRow.Quantity);
                    }
                }
            }

            return itemsSold;
        }

        private DatabaseEntities _transactionDb;

        public bool BeginTransaction()
        {
            var db = _transactionDb = new DatabaseEntities();
            var trans = db.Database.BeginTransaction();
            return true;
        }

        public bool CommitTransaction()
        {
            var db = _transactionDb;
            var trans = db?.Database.CurrentTransaction;
            if (trans == null)
                return false;

            trans.Commit();
            db.Dispose();
            _transactionDb = null;

            return true;
        }

        public bool RollbackTransaction()
        {
            var db = _transactionDb;
            var trans = db?.Database.CurrentTransaction;
            if (trans == null)
                return false;
            trans.Rollback();
            db.Dispose();
            _transactionDb = null;

            return true;
        }

        public bool clearOldCodeNoFound(DevicesConfigModel devices)
        {
            bool isSuccess = true;
            try
            {
                //Create a connection to the database
                using (DatabaseEntities db = new DatabaseEntities())
                {
                    CleanOldCodeNotFoundDays time = CleanOldCodeNotFoundDaysHelper.getLastTime();
                    int deviceCode = (devices != null) ? Int32.Parse(devices.DeviceCode) : 0;
                    CleanOldCodeNotFoundDays thisTime = new CleanOldCodeNotFoundDays();
#if DEMO
                    int days = 1;
#else
                    int days = 30;

#endif
                    DateTime today = DateTime.Now;

                    today = today.AddDays(-days);
					Expression<Func<TrCode, bool>> expr = w => (w.Device == deviceCode || w.Device == null) && w.Registration <= today;
					
					var ids = db.TrCode.Where(expr).ToArray();

					db.TrCode.RemoveRange(ids);

                    if (time == null)
                    {
                        thisTime.ID = 0;
                        thisTime.Days = 1;
                        thisTime.LastExecution = DateTime.Now;
                        db.CleanOldCodeNotFoundDays.Add(thisTime);
                    }
                    else
                    {
                        thisTime.ID = time.ID;
                        thisTime.Days = 1;
                        thisTime.LastExecution = DateTime.Now;
                        db.CleanOldCodeNotFoundDays.AddOrUpdate(thisTime);
                    }
                    db.SaveChanges();
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("-DBMANAGER- Errore durante cancellazione TrCodesNotFound: " + e.Message);

                isSuccess = false;
            }
            return isSuccess;
        }

        public bool clearOldItemRegisStock(DevicesConfigModel devices)
        {
            bool isSuccess = true;
            try
            {
                //Create a connection to the database
                using (DatabaseEntities db = new DatabaseEntities())
                {
                    CleanOldCodeNotFoundDays time = CleanOldCodeNotFoundDaysHelper.getLastTime();
                    CleanOldCodeNotFoundDays thisTime = new CleanOldCodeNotFoundDays();
#if DEMO
                    int days = 1;
#else
                    int days = 7;

#endif
                    DateTime today = DateTime.Now;

                    today = today.AddDays(-days);
                    Expression<Func<ItemLeadgerEntry, bool>> expr = w => w.EntryDate <= today.Ticks && w.EntryType < 0;
                    

                    var items = db.ItemLeadgerEntry.Where(expr).ToArray();

                    db.ItemLeadgerEntry.RemoveRange(items);

                    if (time == null)
                    {
                        thisTime.ID = 0;
                        thisTime.Days = 1;
                        thisTime.LastExecution = DateTime.Now;
                        db.CleanOldCodeNotFoundDays.Add(thisTime);
                    }
                    else
                    {
                        thisTime.ID = time.ID;
                        thisTime.Days = 1;
                        thisTime.LastExecution = DateTime.Now;
                        db.CleanOldCodeNotFoundDays.AddOrUpdate(thisTime);
                    }
                    db.SaveChanges();
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("-DBMANAGER- Errore durante cancellazione TrCodesNotFound: " + e.Message);

                isSuccess = false;
            }
            return isSuccess;
        }

        public string getRequiredLicense()
        {
            DatabaseEntities Entities = new DatabaseEntities();

            if (Entities.Database.Connection.State == System.Data.ConnectionState.Closed)
                Entities.Database.Connection.Open();

            int RequiredLicense = 0;
            string SECL = "SELECT IFNULL(SUM(Count), 0) FROM ";
            string GroupCount = "PricesGroup", SupplierCount = "Suppliers";
            SqlCommand command;

            command = new SqlCommand(SECL + GroupCount, (SqlConnection)Entities.Database.Connection);
            double res = Convert.ToDouble(command.ExecuteScalar());
            Console.WriteLine("[->] Required " + res + SimpleLocalizationHelper.getValue(GroupCount));
            RequiredLicense += (int)res;

            command = new SqlCommand(SECL + SupplierCount, (SqlConnection)Entities.Database.Connection);
            res = Convert.ToDouble(command.ExecuteScalar());
            Console.WriteLine("[->] Required " + res + SimpleLocalizationHelper.getValue(SupplierCount));
            RequiredLicense += (int)res;
            int div = RequiredLicense / PriceGroupsx64;
            if (RequiredLicense % PriceGroupsx64 > 0) div += 1;
            ProductKeyCoder.Chiavi1Number Keys1 = new ProductKeyCoder.Chiavi1Number("SD", div);
            Entities.Database.Connection.Close();
            return Keys1.getAllKeys();
        }

        public int getItemsStock(ItemsStockFilter filter, Dictionary<long, Dictionary<long, double>> itemKeyStock, Dictionary<long, List<ItemStocksModel>> itemStatus)
        {
            var db = new DatabaseEntities();

            db.Database.CommandTimeout = 180;

            Func<double?, double> toD = (d) => d > 0 ? (double)d.Value : 0;

            var warehouseID = filter.Warehouse.ID;
            ItemStocks[] itemsStock = { };

            if (filter.Promo != 2)
            {
                var expr = PredicateHelper.True<ItemStocks>();

                expr = expr.And(w => Math.Floor(Math.Abs(w.Quantity)) != 0);
                expr = expr.And(t => t.WarehouseId == warehouseID);
                expr = expr.And(w => !Equals(w.Items.ItemCode, "0.0") && !Equals(w.Items.ItemCode, ""));

                expr = filter.Promo == 0 ? expr.And(w => w.Items.Promo == false) : expr;
                expr = filter.Promo == 1 ? expr.And(w => w.Items.Promo == true) : expr;

                itemsStock = db.ItemStocks.Include(aa => aa.Items).Include(i => i.ItemVariant).Include(i => i.Items.TrCodes).AsNoTracking().Where(expr)
                .OrderBy(or => or.Items.ItemCode).ToArray();
            }
            long[] itemIds = itemsStock.Select(w => w.ItemId).ToArray();

            if (filter.Promo == 0 || filter.Promo == -1)
            {
                var db_expr = PredicateHelper.True<Items>();

                db_expr = db_expr.And(w => w.Promo == false);
                db_expr = !itemIds.Any() ? db_expr : db_expr.And(w => !itemIds.Contains(w.ID));


                db_expr = filter.Supplier != null ? db_expr.And(w => w.SuppliersReference.Any(a => a.Supplier == filter.Supplier.ID)) : db_expr;
                db_expr = filter.Department != null ? db_expr.And(w => w.Department == filter.Department.ID) : db_expr;
                db_expr = filter.ItemCategory != null ? db_expr.And(w => w.Category == filter.ItemCategory.ID) : db_expr;

                var items = db.Items.Include(i => i.TrCodes).AsNoTracking().Where(db_expr).OrderBy(or => or.ItemCode).ToArray();

                var itemsList = items.ToList();
                itemsList.AddRange(itemsStock.Where(w => w.Items.ItemsQuantityType == Common.Enum.ItemsQuantityType.LOADED && w.Items != null).Select(s => s.Items));

                var itemsDict = itemsList.GroupBy(it => it.ID).ToDictionary(g => g.Key, g => g.First());
                for (var i = 0; i < itemIds.Length; i++)
                {
                    var it = itemsDict[itemIds[i]];
                    if (it != null)
                    {
                        var itemStockVariant = itemsStock[i];
                        var itemStockVariantItem = itemStockVariant.Items;
                        itemStockVariant.Items = itemStockVariantItem;
                    }
                }
            }

            int j = 0;

            foreach (var itemsStockVariant in itemsStock)
            {
                itemsStockVariant.WarehouseId = warehouseID;
                db.DetachAll();

                if (itemKeyStock.ContainsKey(itemsStockVariant.ItemId))
                {
                    if (itemsStockVariant.Variant1 != null)
                    {
                        if (itemKeyStock[itemsStockVariant.ItemId].ContainsKey((long)itemsStockVariant.Variant1))
                        {
                            itemKeyStock[itemsStockVariant.ItemId][(long)itemsStockVariant.Variant1] += toD(itemsStockVariant.Quantity);
                        }
                        else
                        {
                            itemKeyStock[itemsStockVariant.ItemId][(long)itemsStockVariant.Variant1] = toD(itemsStockVariant.Quantity);
                        }
                    }
                    else
                    {
                        if (!itemKeyStock.ContainsKey(itemsStockVariant.ItemId))
                        {
                            itemKeyStock[itemsStockVariant.ItemId] = new Dictionary<long, double>();
                        }
                        itemKeyStock[itemsStockVariant.ItemId][0] = toD(itemsStockVariant.Quantity);
                    }
                }
                else
                {
                    if (itemsStockVariant.Variant1 != null)
                    {
                        if(!itemKeyStock.ContainsKey(itemsStockVariant.ItemId))
                        {
                            itemKeyStock[itemsStockVariant.ItemId] = new Dictionary<long, double>();
                        }
                        itemKeyStock[itemsStockVariant.ItemId][(long)itemsStockVariant.Variant1] = toD(itemsStockVariant.Quantity);
                    }
                    else
                    {
                        itemKeyStock.Add(itemsStockVariant.ItemId, new Dictionary<long, double>());
                        itemKeyStock[itemsStockVariant.ItemId][0] = toD(itemsStockVariant.Quantity);
                    }
                }

                if (filter.Promo != 2)
                {
                    if (!itemStatus.ContainsKey(itemsStockVariant.ItemId))
                    {
                        List<ItemStocksModel> itemStockList = new List<ItemStocksModel>();
                        itemStockList.Add((ItemStocksModel)itemsStockVariant);
                        itemStatus.Add(itemsStockVariant.ItemId, itemStockList);
                    }
                    else
                    {
                        itemStatus[itemsStockVariant.ItemId].Add((ItemStocksModel)itemsStockVariant);
                    }
                }

                j++;
            }

            return j;
        }

        public List<ReportItemWithCategoryModel> getSoldItemReport(SoldReportFilter filter, int deviceID)
        {
			List<ReportItemWithCategoryModel> res = new List<ReportItemWithCategoryModel>();

			using (var db = new DatabaseEntities())
			{
				var expr = PredicateHelper.True<vwItemWithCategory>();

                if (!filter.WithoutBarrier)
                {
                    expr = expr.And(w => w.Registration >= filter.DateStart && w.Registration <= filter.DateEnd && (w.Time.Value >= filter.HourStart && w.Time.Value <= filter.HourEnd));
                    expr = filter.Device != null ? expr.And(w => w.Device == filter.Device.DeviceCode) : expr;
                    expr = filter.Barrier != null ? expr.And(w => w.CashBarrier == filter.Barrier.ID) : expr;
                }
                else
                {
                    expr = expr.And(w => w.DateMovement >= filter.DateStart && w.DateMovement <= filter.DateEnd);
                }

				expr = filter.ItemCategory != null && filter.ItemCategory.ID != -2 ? expr.And(w => w.Categories == filter.ItemCategory.ID) : expr;
				expr = filter.Department != null ? expr.And(w => w.ItemDepartment == filter.Department.ID) : expr;
				expr = filter.Supplier != null ? expr.And(w => w.Supplier == filter.Supplier.ID) : expr;
				expr = filter.Items != null ? expr.And(w => w.ItemId == filter.Items.ID) : expr;
				expr = filter.PaymentMethod != null ? expr.And(w => w.PaymentMethod == filter.PaymentMethod.ID.ToString()) : expr;
				expr = filter.Category != null ? expr.And(w => w.ItemVid == filter.Category.ID) : expr;

				var query = db.vwItemWithCategory
							.Where(expr)
							.GroupBy(s => new { s.IsReturn, s.Description, s.ItemId, s.ItemCode, s.Department, s.Categories, s.VatNat, s.PaymentMethod, s.VatCode, s.Price, s.ItemVid, s.ItemVName, s.ItemVCode })
							.Select(s => new ReportItemWithCategoryModel()
							{
								IsReturn = s.Key.IsReturn,
								Description = s.Key.Description,
								ItemId = s.Key.ItemId,
								ItemCode = s.Key.ItemCode,
								Department = s.Key.Department,
								Categories = s.Key.Categories,
								VatNat = s.Key.VatNat,
								PaymentMethod = s.Key.PaymentMethod,
								VatCode = s.Key.VatCode,
								Price = s.Key.Price,
								ItemVid = s.Key.ItemVid,
								ItemVName = s.Key.ItemVName,
                                ItemVCode = s.Key.ItemVCode,
                                AssetValue = s.Sum(s1 => s1.CostAmount),
								Total = s.Sum(s1 => s1.TotalAmount),
								VatAmountTotal = s.Sum(s1 => s1.VatAmount),
								Quantity = s.Sum(s1 => s1.Quantity),
                                DisplayOrder = s.Max(s1 => s1.RestaurantMenuCategoryDisplayOrder),
                            })
							.OrderBy(or => or.ItemCode);

               
				res = query.ToList();

                var itemCodes = res.Select(or => or.ItemCode).ToList();
                var itemIds = res.Select(w => w.ItemId).ToList();
                var itemVIds = res.Select(w => w.ItemVid).ToList();

                var trCodesModel = (from Item in db.Items
                                    from Tr in Item.TrCodes
                                    where itemCodes.Contains(Item.ItemCode) && (Tr.Device == deviceID || Tr.Device == null)
                                    select new { Item.ItemCode, Code = Tr.Code, Description = Item.Description });

                var both = trCodesModel.ToList();
                both.AddRange(itemCodes.Select(i => new { ItemCode = i, Code = i, Description  = "" }).ToList());

                var currTranscn = both.Distinct().GroupBy(x => x.ItemCode).ToDictionary(x => x.Key, x => x.First());

                var reduced = (from Item in db.Items
                               where itemIds.Contains(Item.ID) && Item.ItemsQuantityType == Common.Enum.ItemsQuantityType.LOADED
                               select new ItemStockSmall() { Description = Item.Description, ItemCode = Item.ItemCode, Id = Item.ID, Quantity = Item.ItemStocks.Sum(s => (double?)s.Quantity), VatVal = (double)Item.VAT1.VatValue } ).Distinct().ToDictionary(x => x.Id, x => x);
                double totalQtdSold = 0, totalPrice = 0;
                foreach (var curr in res)
                {
                    if (currTranscn.ContainsKey(curr.ItemCode))
                        curr.TranscodeItemCode = currTranscn[curr.ItemCode].Code;

                    if (reduced.ContainsKey(curr.ItemId))
                    {
                        curr.ItemRemaning = reduced[curr.ItemId].Quantity != null ? (double)reduced[curr.ItemId].Quantity : 0;
                        curr.VatValue = reduced[curr.ItemId].VatVal;

                        totalQtdSold += curr.Quantity;
                        totalPrice += curr.Total;

                        if (curr.ItemRemaning > 0)
                        {
                            curr.PercentageOfSale = Applicator.RoundTruncate((curr.Quantity / (curr.ItemRemaning + curr.Quantity)) * 100, 1);
                        }
                        else
                        {
                            curr.PercentageOfSale = 100;
                        }
                    }
                }

                Func<ReportItemWithCategoryModel, bool> itemFilter = (item) =>
                {
                    if (filter.PercFilter > 0)
                    {
                        switch (filter.PercentageOperator)
                        {
                            case 0:
                                if (item.PercentageOfSale >= filter.PercFilter) return true;
                                break;
                            case 1:
                                if (item.PercentageOfSale < filter.PercFilter) return true;
                                break;
                            case 2:
                                if (item.PercentageOfSale <= filter.PercFilter) return true;
                                break;
                            case 3:
                                if (item.PercentageOfSale > filter.PercFilter) return true;
                                break;
                            case 4:
                                if (item.PercentageOfSale == filter.PercFilter) return true;
                                break;
                            default:
                                return true;
                        }
                    } else
                    {
                        return true;
                    }

                    return false;
                };

                List<ReportItemWithCategoryModel> items;
                if (filter.PercFilter > 0)
                {
                    items = res.Where(itemFilter).ToList();
                    foreach (var item in items)
                    {
                        item.PercOfTotalSold = Applicator.RoundHalfAwayFromZero(((item.Quantity / totalQtdSold) * 100), 1);
                        item.Incassato = Applicator.RoundHalfAwayFromZero(((item.Total * item.PercOfTotalSold) / 100), 2);
                    }

                    if (filter.BestSellerType != BestSeller.NONE)
                    {
                        switch (filter.BestSellerType)
                        {
                            case BestSeller.QTA:
                                items = items.OrderByDescending(x => x.PercOfTotalSold).ToList();
                                break;

                            case BestSeller.INCASSATO:
                                items = items.OrderByDescending(x => x.Incassato).ToList();
                                break;
                        }    
                    }
                    else
                    {
                        items = items.OrderByDescending(x => x.DisplayOrder).ToList();
                    }
                }
                else
                {
                    items = res.Where(itemFilter).ToList();
                    if (filter.BestSellerType != BestSeller.NONE)
                    {
                        foreach (var item in items)
                        {
                            item.PercOfTotalSold = Applicator.RoundHalfAwayFromZero(((item.Quantity / totalQtdSold) * 100), 1);
                            item.Incassato = Applicator.RoundHalfAwayFromZero(((item.Total * item.PercOfTotalSold) / 100), 2);
                        }
                        switch (filter.BestSellerType)
                        {
                            case BestSeller.QTA:
                                items = items.OrderByDescending(x => x.Quantity).ToList();
#if QDEBUG
                                int my_k = 1;
                                foreach (var item in items)
                                {
                                    item.PercOfTotalSold = Applicator.RoundHalfAwayFromZero(((item.Quantity / totalQtdSold) * 100), 1);
                                    item.Incassato = Applicator.RoundHalfAwayFromZero(((item.Total * item.PercOfTotalSold) / 100), 2);
                                    System.Diagnostics.Debug.WriteLine(my_k + " ItCode: " + item.ItemCode + " - Qta: " + item.Quantity + " - VatValue: " + item.VatValue + " - PercOfTotalSold: " + item.PercOfTotalSold + " - Total: " + item.Total + " - Total: " + item.Incassato);
                                    my_k++;
                                }
#endif
                                break;

                            case BestSeller.INCASSATO:
                                items = items.OrderByDescending(x => x.Incassato).ToList();
                                break;
                        }    
                    }
                    else
                    {
                        if (filter.OrderType == OrderType.DOCUMENTS)
                        {
                            items = items.OrderByDescending(x => x.DisplayOrder).ToList();
                            foreach (var item in items)
                            {
                                item.PercOfTotalSold = Applicator.RoundHalfAwayFromZero(((item.Quantity / totalQtdSold) * 100), 1);
                                item.Incassato = Applicator.RoundHalfAwayFromZero(((item.Total * item.PercOfTotalSold) / 100), 2);
                            }
                        }
                        else
                        {
                            items = items.OrderByDescending(x => x.VatValue).ToList();
                            foreach (var item in items)
                            {
                                item.PercOfTotalSold = Applicator.RoundHalfAwayFromZero(((item.Quantity / totalQtdSold) * 100), 1);
                                item.Incassato = Applicator.RoundHalfAwayFromZero(((item.Total * item.PercOfTotalSold) / 100), 2);
                            }
                            items = items.OrderBy(x => x.Categories).ToList();
                        }
                    }
#if QDEBUG
                    foreach (var item in items)
                    {
                        System.Diagnostics.Debug.WriteLine("A PercOfTotalSold: " + item.PercOfTotalSold + " - Incassato: " + item.Incassato);
                    }
#endif
                }

				res = items.ToList();

				if (filter.ItemVariant != null && filter.ItemVariant.ID > 0)
				{
                    res = filter.IsAnyVariant ? res.Where(w => Equals(w.ItemVid, filter.ItemVariant.ID)).ToList() : res.Where(w => Equals(w.ItemVName + "." + w.ItemVCode, filter.ItemVariant.ItemCode)).ToList();
                }
            }

            return res;
        }

        public List<MovimentoModel> getItemMovementReport(MovimentoFilter filter, int deviceID, ItemStockSmall[] revelantItems, bool excludeZeroAndNegativeSales)
        {
            List<MovimentoModel> res = new List<MovimentoModel>();

            using (var db = new DatabaseEntities())
            {
                Expression<Func<vwMovimento, bool>> expr = filter.ToExpression();
               
                var query = db.vwMovimento
                            .Where(expr)
                            .GroupBy(s => new { s.MOVID, s.Data, s.IDDOC, s.REASON, s.DOCUMENT, s.RIFERIMENTO, s.ItemCode, s.ItemID, s.Description, s.CostCenter, s.ASSET, s.VALORE, s.RIMANENZA, s.DISPONIBILITA, s.QTA, s.Registration, s.Updated, s.VatCode, s.Price, s.VatNat, s.OnBarrierTotal })
                            .Select(s => new MovimentoModel()
                            {
                                MOVID = s.Key.MOVID,
                                Data = s.Key.Data,
                                IDDOC = s.Key.IDDOC,
                                REASON = s.Key.REASON,
                                DOCUMENT = s.Key.DOCUMENT,
                                RIFERIMENTO = s.Key.RIFERIMENTO,
                                ItemCode = s.Key.ItemCode,
                                ItemID = s.Key.ItemID,

                                Description = s.Key.Description,

                                CostCenter = s.Key.CostCenter,
                                ASSET = s.Key.ASSET,

                                VALORE = s.Key.VALORE,
                                RIMANENZA = s.Key.RIMANENZA,
                                DISPONIBILITA = s.Key.DISPONIBILITA,

                                QTA = s.Key.QTA,

                                Registration = s.Key.Registration,
                                Updated = s.Key.Updated,

                                VatCode = s.Key.VatCode,
                                Price = s.Key.Price,
                                VatNat = s.Key.VatNat,

                                OnBarrierTotal = s.Key.OnBarrierTotal,
                            })
                            .OrderBy(or => or.ItemCode);

                res = query.ToList();
                
                var itemCodes = res.Select(or => or.ItemCode);

                var trCodesModel = (from Item in db.Items
                                     from Tr in Item.TrCodes
                                     where itemCodes.Contains(Item.ItemCode) && (Tr.Device == deviceID || Tr.Device == null)
                                     select new { Item.ItemCode, Code = Tr.Code, Description = Item.Description });

                var both = trCodesModel.ToList();

                both.AddRange(itemCodes.Select(i => new { ItemCode = i, Code = i, Description = "" }).ToList());

                var currTranscn = both.Distinct().GroupBy(x => x.ItemCode).ToDictionary(x => x.Key, x => x.First());

                var reduced = revelantItems.Distinct().ToDictionary(x => x.Id, x => x);

                foreach (var curr in res)
                {
                    if (currTranscn.ContainsKey(curr.ItemCode))
                        curr.TranscodeItemCode = currTranscn[curr.ItemCode].Code;

                    if (reduced.ContainsKey(curr.ItemID))
                    {
                        curr.ItemRemaning = reduced[curr.ItemID].Quantity != null ? (double) reduced[curr.ItemID].Quantity : 0;
                        curr.VatValue = reduced[curr.ItemID].VatVal;
                    }

                    if (!excludeZeroAndNegativeSales)
                    {
                        if (curr.OnBarrierTotal != null && reduced.ContainsKey((long)curr.OnBarrierTotal) && currTranscn.ContainsKey(reduced[(long)curr.OnBarrierTotal].ItemCode))
                            curr.OnBarrierTotalTranscodeItemCode = currTranscn[reduced[(long)curr.OnBarrierTotal].ItemCode].Code;

                        if (curr.OnBarrierTotal != null && reduced.ContainsKey((long)curr.OnBarrierTotal))
                        {
                            curr.OnBarrierTotalRemaining = reduced[(long)curr.OnBarrierTotal].Quantity != null ? (double)reduced[(long)curr.OnBarrierTotal].Quantity : 0;
                            curr.VatValueForOntTotalRemaining = reduced[(long)curr.OnBarrierTotal].VatVal;
                        } else
                        {
                            curr.OnBarrierTotalRemaining = curr.ItemRemaning;
                            curr.VatValueForOntTotalRemaining = curr.VatValue;
                        }

#if QDEBUG
                        if (curr.OnBarrierTotalRemaining != curr.ItemRemaning)
                        {
                            System.Diagnostics.Debug.WriteLine(curr.ItemCode + " - " + curr.ItemRemaning + " - " + curr.OnBarrierTotal + " - " + curr.OnBarrierTotalRemaining);
                        }

                        if (curr.VatValueForOntTotalRemaining != curr.VatValue)
                        {
                            System.Diagnostics.Debug.WriteLine("IVA: " + curr.ItemCode + " - " + curr.VatValue + " - " + curr.OnBarrierTotal + " - " + curr.VatValueForOntTotalRemaining);
                        }
#endif

                        curr.Ixki = Applicator.RoundHalfAwayFromZero(((curr.VALORE / (double)curr.QTA) * curr.OnBarrierTotalRemaining), 2);
                    } else
                    {
                        curr.Ixki = Applicator.RoundHalfAwayFromZero(((curr.VALORE / (double)curr.QTA) * curr.ItemRemaning), 2);
                    }

                    if (curr.ItemRemaning > 0)
                    {
                        curr.PercentageOfSale = Applicator.RoundHalfAwayFromZero((curr.QTA / (curr.ItemRemaning + curr.QTA)) * 100, 1);
                    }
                    else
                    {
                        curr.PercentageOfSale = 100;
                    }

                    if (!excludeZeroAndNegativeSales && curr.CorrispettivoRef != "" && curr.OnBarrierTotal != null && curr.OnBarrierTotalRemaining != 0)
                    {
                        var grp = res.Where(w => w.ItemID == curr.ItemID).ToList();
                        curr.PerGrpOfTotalSold = Math.Round((curr.QTA / grp.Sum(w => w.QTA)) * 100, 1);
                        curr.IxkiTotalGroup = Applicator.RoundHalfAwayFromZero(((curr.VALORE / (double)curr.QTA) * (double)grp.Sum(w => w.QTA)), 2);
                        curr.IxkiGrp = Applicator.RoundHalfAwayFromZero((curr.IxkiTotalGroup * curr.PerGrpOfTotalSold) / 100, 2); ;
                    }
                }

                res = res.OrderBy(or => or.Data).ToList();

                if (filter.ItemVariant != null && filter.ItemVariant.ID > 0)
                {
                    res = res.Where(w => Equals(w.ItemVaritantCode, filter.ItemVariant.ItemCode)).ToList();
                }

            }
				
			return res;
		}

        public bool refreshBalanceUnionView(string dbName)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                string sqlScript = @"" +
                    " ALTER VIEW [dbo].[vwBilancioUnion] " +
                    " AS ";
                
                var tblBalances = db.Balances.ToArray();

                for (var i=0; i<tblBalances.Length; i++)
                {
                    var curr = tblBalances[i];
                    
                    if (i > 0)
                    {
                        sqlScript += " UNION ";
                    }

                    sqlScript += @" " +
                        "SELECT  CAST(" + i + " AS VARCHAR(MAX)) Balance_group, '" + curr.Code?.Replace("'", "''") + "' + ' '  + vw.Description AS Description, vw.ItemCode, vw.ItemName, vw.Quantity, vw.Price, vw.TotalValue, vw.VatValue, vw.Vat, vw.BalanceValue, vw.StartDate, vw.EndDate"
                        + "  FROM [nerp].[dbo].[vwBilanci" + curr.Code?.Replace("]", "]]") + "] vw"
                        + "  ";
                }

                db.Database.ExecuteSqlCommand(sqlScript);
            }

            return true;
        }

        public bool refreshBurden(string dbNerp)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                string sqlScript = @"" +
                    "TRUNCATE TABLE [nerp].dbo.RestaurantRecipeIncote" +
                    "";

                db.Database.ExecuteSqlCommand(sqlScript);

                string sqlScriptFull = @" " +
" " +
" USE [" + dbNerp?.Replace("]", "]]") + @"];
 
WITH R  
     AS (SELECT  RestaurantIngredient, item_qty.Recipe, 
                 item_qty.ItemId, 
                 items.Categories, 
                 items.TimeCooking items_time_cooking, 
                 rest_ing.[Quantity] AS recipe_check, 
                 isnull(items.RestaurantWeight, 0) items_restaurant_weight, 
                 cat.RestaurantRecipe id_for_category, 
                 item_qty.Quantity total_item_qty, 
                 rest_ing.TimeCooking ing_time_cooking, 
                 DetailedBundles detailedBundles 
         FROM   dbo.RestaurantIngredients item_qty 
                INNER JOIN dbo.Items items 
                        ON items.ID = item_qty.ItemId 
                INNER JOIN dbo.ItemsCategories cat 
                        ON items.Categories = cat.id 
                LEFT JOIN dbo.RestaurantIngredients rest_ing 
                       ON ( rest_ing.Recipe = item_qty.ItemId ) 
         WHERE  RestaurantIngredient != 0 
                AND RestaurantIngredient != item_qty.ItemId),
R2
     AS (
	 SELECT
	 ICR.Recipe
	 --,ICR.ItemId
	 ,SUM(ICR.total_item_qty * CASE WHEN ICR.detailedBundles = 0 THEN I.AverageCost ELSE I.priceType0 END) as incote FROM R ICR
	 CROSS APPLY (SELECT AverageCost, 
                             PriceTable.Price   priceType0 
                      FROM   [Nerp]..Items 
                             LEFT OUTER JOIN [Nerp]..PriceTable 
                                          ON ( ( PriceTable.ItemID = ( Items.ID ) 
                                                 AND ( PriceTable.PriceGroupID = 0 ) ) ) 
                      WHERE  ( Items.ID = ICR.ItemId ) and PriceTable.Price > 0) I
    GROUP BY Recipe
) 
INSERT INTO [nerp].dbo.RestaurantRecipeIncote
select * from R2
OPTION(MAXRECURSION 2000);
 

			  
			    ";

                db.Database.ExecuteSqlCommand(sqlScriptFull);
            }

            return true;
        }

        public bool refreshBalanceView(Common.Model.BalanceModel balanceModel)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                string qta = @" " +
                    " alter VIEW [dbo].[vwBilanci" + balanceModel.Code?.Replace("]", "]]") + @"] " +
                    " AS " +

                    @" SELECT   
			        '" + balanceModel.Description?.Replace("'", "''") + @"' AS Description
					,'" + balanceModel.Code?.Replace("'", "''") + @"' AS Code
					, Items.ItemCode AS ItemCode
                    , Items.ID AS ItemID
					, Items.Description AS ItemName
					, dbo.ItemStocks.Quantity AS Quantity
					, Items.Cost AS Price
					, CAST(ItemStocks.Quantity as float) * Items.Cost AS TotalValue
					, VatValue AS VatValue
					, Items.Vat AS Vat
					, (SELECT ISNULL(SUM([Value]), 0)
						FROM [dbo].[ItemValuesLedgerEntry]
							  WHERE
							  ItemValuesLedgerEntry.ItemId = Items.ID AND
							  (ItemValuesLedgerEntry.ItemVariantId IS NULL OR ItemValuesLedgerEntry.ItemVariantId = 0)) AS BalanceValue

				    , (SELECT STARTDATE FROM BALANCES WHERE ID = " + balanceModel.ID.ToString() + @") AS StartDate

				    , (SELECT ENDDATE FROM BALANCES WHERE ID = " + balanceModel.ID.ToString() + @") AS EndDate
	                FROM
		            [dbo].[ItemStocks]  WITH (NOLOCK)
	                INNER JOIN [dbo].[Items]  WITH (NOLOCK)  ON [dbo].[ItemStocks].ItemId = [dbo].[Items].ID
	                WHERE
				    WarehouseId = " + balanceModel.Warehouse.ToString() + " AND (ItemStocks.ItemVariantId IS NULL OR ItemStocks.ItemVariantId = 0)" +
			        " AND " +
			        "(Items.UpdateDate >= (SELECT STARTDATE FROM BALANCES WHERE ID = " + balanceModel.ID.ToString() + @")
		            AND
		             Items.UpdateDate <= (SELECT ENDDATE FROM BALANCES WHERE ID = " + balanceModel.ID.ToString() + @")) " +
                     "UNION ALL " +
                     @" SELECT   
			        '" + balanceModel.Description?.Replace("'", "''") + @"' AS Description
					,'" + balanceModel.Code?.Replace("'", "''") + @"' AS Code
					, ItemVariant.ItemCode AS ItemCode
                    , ItemVariant.ItemId AS ItemID
					, ItemVariant.Description AS ItemName
					, dbo.ItemStocks.Quantity AS Quantity
					, ItemVariant.Price AS Price
					, CAST(ItemStocks.Quantity as float) * ItemVariant.Price AS TotalValue
					, VatValue AS VatValue
					, ItemVariant.Vat_id AS Vat
					, (SELECT ISNULL(SUM([Value]), 0)
						FROM [dbo].[ItemValuesLedgerEntry]
							  WHERE
							  ItemValuesLedgerEntry.ItemId = ItemVariant.ItemId AND 
                              (ItemValuesLedgerEntry.ItemVariantId = ItemVariant.ID)) AS BalanceValue
				    , (SELECT STARTDATE FROM BALANCES WHERE ID = " + balanceModel.ID.ToString() + @") AS StartDate

				    , (SELECT ENDDATE FROM BALANCES WHERE ID = " + balanceModel.ID.ToString() + @") AS EndDate
	                FROM
		            [dbo].[ItemStocks]  WITH (NOLOCK)
	                INNER JOIN [dbo].[ItemVariant]  WITH (NOLOCK)  ON [dbo].[ItemStocks].ItemId = [dbo].[ItemVariant].ItemId
	                WHERE
				    WarehouseId = " + balanceModel.Warehouse.ToString() + " AND ItemStocks.ItemVariantId = ItemVariant.ID" +
                   " AND " +
                   "(ItemVariant.UpdateDate >= (SELECT STARTDATE FROM BALANCES WHERE ID = " + balanceModel.ID.ToString() + @")
		            AND
		             ItemVariant.UpdateDate <= (SELECT ENDDATE FROM BALANCES WHERE ID = " + balanceModel.ID.ToString() + @"))";


                db.Database.ExecuteSqlCommand(qta);
                return true;
            }
        }

        public DateTime? getDateOnServer()
        {
            using (var db = new DatabaseEntities())
            {
                return DateTime.Now;
            }
        }

        public List<Common.Model.Report.ItemsStockModel> getItemsStockGroupByWarehouse(ItemsStockFilter filter)
        {
            List<Common.Model.Report.ItemsStockModel> res = new List<Common.Model.Report.ItemsStockModel>();


            using (var db = new DatabaseEntities())
            {
                Warehouses[] warehouses = null;
                if (filter != null && filter.Warehouse != null)
                {
                    warehouses = db.Warehouses.Where(w => w.WarehouseType == 3 && w.ID == filter.Warehouse.ID).ToArray();
                } else
                {
                    warehouses = db.Warehouses.Where(w => w.WarehouseType == 3).ToArray();
                }
                
                foreach (var warehouse in warehouses)
                {
                    var expr = PredicateHelper.True<ItemStocks>();

                    if (filter != null)
                        expr = filter.Promo == 0 ? expr.And(w => w.Items.Promo == false) : expr;
                    if (filter != null)
                        expr = filter.Promo == 1 ? expr.And(w => w.Items.Promo == true) : expr;

                    expr = expr.And(t => t.WarehouseId == warehouse.ID);

                    var query = warehouse.ItemStock.Where(expr.Compile()).GroupBy(s => new { s.Items.Description, s.Items.ItemCode, s.Items.ID, s.Quantity, s.Items.VAT1.VatValue })
                        .Select(s => new
                        {
                            s.Key.ID,
                            s.Key.ItemCode,
                            s.Key.Description,
                            s.Key.Quantity,
                            s.Key.VatValue,
                        }).OrderBy(or => or.ItemCode);

                    res.AddRange(query.Select(s => new Common.Model.Report.ItemsStockModel()
                    {
                        ItemID = s.ID,
                        ItemCode = s.ItemCode,
                        Description = s.Description,
                        Stock = Math.Round(s.Quantity, 2),
                        Warehouse = warehouse.Warehouse,
                        WarehouseID = warehouse.ID,
                        VatVal = Math.Round((double)s.VatValue, 2),
                    }).ToList());

                }

            }

            return res;
        }

        public double getRecipeBasicCost(string itemCodeRecipe)
        {

            using (var db = new DatabaseEntities())
            {
                return db.getRecipeBasicCost(itemCodeRecipe).FirstOrDefault().Value;
            }
        }

        public double getRecipeActualCost(string itemCodeRecipe)
        {

            using (var db = new DatabaseEntities())
            {
                return db.getRecipeActualCost(itemCodeRecipe).FirstOrDefault().Value;
            }
        }

        public double getItemSubLevelRecipeCostForSingleItem(string ItemCodeRecipe, string ItemCode)
        {

            using (var db = new DatabaseEntities())
            {
                return db.getItemSubLevelRecipeCostForSingleItem(ItemCodeRecipe, ItemCode).FirstOrDefault().Value;
            }
        }

        public double getItemSubLevelRecipeCost(string ItemCodeRecipe)
        {

            using (var db = new DatabaseEntities())
            {
                return db.getItemSubLevelRecipeCost(ItemCodeRecipe).FirstOrDefault().Value;
            }
        }
    }
}
