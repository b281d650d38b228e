/*
 * Reads, saves and deletes payment types and PLU rows through the given database context, turning
 * entities into models. Payment type reads filter and page through helper methods, then map each
 * entity, adding server maps only on a master server. A payment type save merges the entity,
 * synchronizes its server maps and reloads it by ID. PLU lists are built per balance, with the
 * price row chosen by server type and price groups. A PLU save for an item removes clashing codes
 * and synchronizes the item's rows.
 */
using Common.Enum;
using Common.GlobalProperties;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Z.EntityFramework.Plus;

namespace DbManager {
	public partial class DbManager : IDbRestaurantDevices, IDbAccountingAccounts, IDbAccountingLeadgerEntry,IDbCashCategories,IDbCap {
		private PaymentTypesModel[] getPaymentTypes(DatabaseEntities db, PaymentTypeFilter filter) {
			var funcWhere = getPaymentTypesFilter(db, filter);
			// The second value is used as an end position, not a count: start 20 and take 40 read
			// 20 rows.
			var (start, take) = getStartAndStopVirtualization(() => db.PaymentTypes.AsNoTracking().Count(funcWhere), filter);
			var takeValue = (take - start);

			var retValue = new List<PaymentTypesModel>();
			// Ordering by name keeps pages stable between calls, and PaymentMethods1 is included
			// because getPaymentType reads its PaymentMethod.
			foreach (var obj in db.PaymentTypes.AsNoTracking().Include(i => i.PaymentMethods1).Where(funcWhere).OrderBy(o => o.PaymentType).Skip(() => start).Take(() => takeValue).ToArray())
				retValue.Add(getPaymentType(db, obj));

			return retValue.ToArray();
		}
		private int getPaymentTypesCount(DatabaseEntities db, PaymentTypeFilter filter) {
			var funcWhere = getPaymentTypesFilter(db, filter);
			return db.PaymentTypes.AsNoTracking().Count(funcWhere);
		}

		/// <summary>
		/// Durations stored as ticks become TimeSpans, a null AutoClosed becomes false, and a
		/// missing UpdateDate becomes the current time.
		/// </summary>
		private PaymentTypesModel getPaymentType(DatabaseEntities db, PaymentTypes curr) {
			if (curr == null)
				return null;
			var retValue = new PaymentTypesModel() {
				ID = curr.ID,
				ServerID = curr.ServerID,
				PaymentType = curr.PaymentType,
				BeforeFirstRate = curr.BeforeFirstRate.ToTimeSpan(),
				BetweenRate = curr.BetweenRate.ToTimeSpan(),
				PaymentMethods = curr.PaymentMethods1.PaymentMethod,
				PaymentMethodsId = curr.PaymentMethods,
				RateTotal = curr.NumberRates,
				AutoClosed = curr.AutoClosed ?? false,
				EndMonth = curr.EndMonth,
				UpdateDate = curr.UpdateDate.ToDatetimeOrNull() ?? DateTime.Now,
			};

			// Server maps are copied only on a master server; elsewhere ServerMaps keeps the
			// model's default.
			if (GlobalServerProperty.Instance().ServerType == ServerType.Master) {
				var serverMaps = new List<ServerMapModel>();
				foreach (var map in curr.PaymentTypesServerMap) {
					serverMaps.Add(new ServerMapModel() {
						ID = map.ID,
						EntityID = curr.ID,
						ServerID = map.ServerSlaveID,
					});
				}

				retValue.ServerMaps = serverMaps.ToArray();
			}
			return retValue;
		}
		/// <summary>
		/// ID 0 means no stored row, so null is returned without a query.
		/// </summary>
		private PaymentTypesModel getPaymentType(DatabaseEntities db, long id) {
			if (id == 0)
				return null;
			var query = db.PaymentTypes.Where(u => u.ID == id);
			if (GlobalServerProperty.Instance().ServerType == ServerType.Master) {
				query = query.Include(i => i.PaymentTypesServerMap);
			}

			var curr = query.AsNoTracking().FirstOrDefault();
			return getPaymentType(db, curr);
		}
		/// <summary>
		/// ID 0 creates a new entity, any other ID loads the stored one; TimeSpans are stored as
		/// ticks, so one hour is saved as 36,000,000,000.
		/// </summary>
		private PaymentTypesModel addOrUpdatePaymentType(DatabaseEntities db, PaymentTypesModel currModel) {
			var curr = currModel.ID == 0 ? new PaymentTypes() : db.PaymentTypes.FirstOrDefault(u => u.ID == currModel.ID);

			curr.BeforeFirstRate = currModel.BeforeFirstRate.Ticks;
			curr.BetweenRate = currModel.BetweenRate.Ticks;
			curr.NumberRates = currModel.RateTotal;
			curr.PaymentMethods = currModel.PaymentMethodsId;
			curr.PaymentType = currModel.PaymentType;
			curr.EndMonth = currModel.EndMonth;
			curr.AutoClosed = currModel.AutoClosed;
			curr.UpdateDate = currModel.UpdateDate.ToLongOrNull() ?? DateTime.Now.Ticks;
			// The server map sync and the final reload both use curr.ID, so they must run after
			// this merge.
			db.PaymentTypes.SingleMerge(curr);

			AddOrUpdateServerMapPaymentType(db, currModel, curr.ID);

			return getPaymentType(db, curr.ID);
		}
		/// <summary>
		/// ServerMaps must be non-null, since it is projected before the length check.
		/// </summary>
		private void AddOrUpdateServerMapPaymentType(DatabaseEntities db, PaymentTypesModel model, long entityID) {
			var newServerMap = model.ServerMaps.Select(s => new PaymentTypesServerMap {
				ID = s.ID,
				PaymentTypesID = entityID,
				ServerSlaveID = s.ServerID,
			}).ToArray();

			if (newServerMap.Length > 0) {
				db.PaymentTypesServerMap.BulkSynchronize(newServerMap, opt => {
					opt.ColumnPrimaryKeyExpression = k => k.ID;
					// Limiting deletes to this PaymentTypesID means maps missing from the list are
					// removed only for this payment type; matching IDs are updated and new ones
					// inserted.
					opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.PaymentTypesID;
				});
			} else
				db.PaymentTypesServerMap.Where(w => w.PaymentTypesID == entityID).DeleteFromQuery();
		}
		/// <summary>
		/// Returns false and deletes nothing while any document uses the type; otherwise it returns
		/// true even if no row matched.
		/// </summary>
		private bool deletePaymentType(DatabaseEntities db, PaymentTypesModel currModel) {
			if (db.Documents.Any(a => a.PaymentType == currModel.ID))
				return false;
			db.PaymentTypes.Where(u => u.ID == currModel.ID).DeleteFromQuery();

			return true;
		}
		private PluModel[] gePlusModelFromPlu(DatabaseEntities db, ICollection<PLUTable> pluTables) {
			var retValue = new List<PluModel>();
			foreach (var plu in pluTables) {
				retValue.Add(getPlu(db, plu, null));
			}
			return retValue.ToArray();
		}

		/// <summary>
		/// plu.Items and plu.Balances must be loaded, and CreationDate and UpdateDate hold ticks.
		/// </summary>
		private PluModel getPlu(DatabaseEntities db, PLUTable plu, PriceTable priceTable) {
			var retValue = new PluModel() {
				ID = plu.ID,
				ServerID = plu.ServerID,

				ItemID = plu.Items.ID,

				BalanceID = plu.Balances.ID,
				Balance = getBalance(db, plu.Balances, false),
				PLU = plu.PLU,
				Family = plu.Family,
				PluType = plu.TypePLU.ToEnum<PluType>(),
				VariablePrice = plu.VariablePrice,
				CreatedBy = plu.CreatedBy,
				CreationDate = new DateTime(plu.CreationDate),
				UpdateBy = plu.UpdateBy,
				UpdateDate = new DateTime(plu.UpdateDate),
			};
			if (priceTable != null)
				retValue.PriceModel = getPriceTable(db, priceTable);
			return retValue;
		}
		private PluModel[] getPluList(DatabaseEntities db, long balanceId, long priceGroupId) {
			// Settings come from the first ServerConfig row; a priceGroupId of 0 is replaced by
			// the default group when one is set.
			var curr = db.ServerConfig.FirstOrDefault();
			var plus = new List<PluModel>();

			var defPriceGroup = curr.DefaultPriceGroup;
			var boPriceGroup = curr.PriceGroupBO;

			if (priceGroupId == 0 && defPriceGroup.HasValue)
				priceGroupId = defPriceGroup.Value;

			// On a back office server, each item's full price list is loaded and the back office
			// group is preferred: with group 3 set but no row for it, the default group's row is
			// used.
			if (curr.ServerType == (int)ServerType.BackOffice) {
				var fms = db.PLUTable
					.Where(w => w.BalanceID == balanceId)
					.IncludeOptimized(i => i.Items)
					.IncludeOptimized(i => i.Items.PLUTable)
					.IncludeOptimized(i => i.Items.PriceTable)
					.OrderBy(o => o.PLU)
					.ToArray();

				foreach (var plu in fms) {
					PriceTable priceTable = null;
					if (boPriceGroup.HasValue)
						priceTable = plu.Items.PriceTable.Where(w => w.PriceGroupID == boPriceGroup).FirstOrDefault();

					if (priceTable == null)
						priceTable = plu.Items.PriceTable.Where(w => w.PriceGroupID == defPriceGroup).FirstOrDefault();

					var retValuePlu = getPlu(db, plu, priceTable);
					retValuePlu.ItemDescription = plu.Items.Description;
					retValuePlu.ItemCode = plu.Items.ItemCode;
					retValuePlu.ItemUm = plu.Items.UM.ToEnum<UMs>();
					plus.Add(retValuePlu);
				}
			} else {
				// Other servers filter price rows to the requested group inside the include, so
				// the first loaded row is that group's price or null.
				foreach (var plu in db.PLUTable
					.Where(w => w.BalanceID == balanceId)
					.IncludeOptimized(i => i.Items)
					.IncludeOptimized(i => i.Items.PLUTable)
					.IncludeOptimized(i => i.Items.PriceTable.Where(w => w.PriceGroupID == priceGroupId))
					.OrderBy(o => o.PLU)
					.ToArray()
				) {
					var priceTable = plu.Items.PriceTable.FirstOrDefault();
					var retValuePlu = getPlu(db, plu, priceTable);
					retValuePlu.ItemDescription = plu.Items.Description;
					retValuePlu.ItemCode = plu.Items.ItemCode;
					retValuePlu.ItemUm = plu.Items.UM.ToEnum<UMs>();
					plus.Add(retValuePlu);
				}
			}
			return plus.ToArray();
		}

		private void addOrUpdatePluListByItem(DatabaseEntities db, Items items, ItemModel itemModel, bool onlyAddOrUpdate) {
			var newPLUTables = new List<PLUTable>();
			foreach (var item in itemModel.PluModels) {
				// Removing other items' rows with the same code and balance keeps each code and
				// balance pair tied to one item.
				if (db.PLUTable.Any(w => w.PLU == item.PLU && w.BalanceID == item.BalanceID && w.ItemID != item.ItemID))
					db.PLUTable.Where(w => w.PLU == item.PLU && w.BalanceID == item.BalanceID && w.ItemID != item.ItemID).DeleteFromQuery();

				// Incoming rows are matched by ID against the item's loaded PLUs; unmatched ones
				// become new rows stamped with the item's update user and date.
				var curr = items.PLUTable.Where(w => w.ID == item.ID).FirstOrDefault();
				if (curr == null)
					curr = new PLUTable() {
						ItemID = items.ID,
						CreatedBy = items.UpdateBy,
						CreationDate = items.UpdateDate,
					};
				curr.BalanceID = item.BalanceID;
				curr.UpdateBy = items.UpdateBy;
				curr.UpdateDate = items.UpdateDate;
				curr.PLU = item.PLU;
				curr.Family = item.Family;
				curr.TypePLU = item.PluType.ToInt();
				curr.VariablePrice = item.VariablePrice;
				newPLUTables.Add(curr);
			}


			if (newPLUTables.Count > 0) {
				// Synchronizing with the ItemID subset deletes only this item's rows that are
				// absent from the list.
				db.PLUTable.BulkSynchronize(newPLUTables, a => {
					a.ColumnSynchronizeDeleteKeySubsetExpression = c => c.ItemID;
				});
			} else if (!onlyAddOrUpdate) {
				db.PLUTable.Where(w => w.ItemID == items.ID).DeleteFromQuery();
			}
		}
	}
}
