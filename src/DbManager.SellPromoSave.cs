/*
 * Converts stored sell promotions to models and writes them back through one shared database
 * context. getSellPromoModel copies the header fields and, on request, maps each kind of child
 * line plus the per-slave server maps. getOrCreateSellPromo returns an existing promo that matches
 * on code and type, or inserts an inactive placeholder with one map row per slave.
 * addOrUpdateSellPromo upserts the header, then each line kind in a fixed order, then saves the
 * items' ToProcess column and the server maps. It finishes by reloading the promo by ID with its
 * lines.
 */
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security.Cryptography;
using Common;
using Common.GlobalProperties;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using Common.Enum;
using System.Web;
using DbManager.DbOperatons;
using static System.Linq.Expressions.Expression;
using DbManager.Interfaces;

namespace DbManager
{
    public partial class DbManager : 
        IDbRestaurantDevices,
        IDbInterface,
        IDbAccountingAccounts,
        IDbAccountingLeadgerEntry,
        IDbCashCategories,
        IDbCap,
        IDbEvents,
        IDbCoupons,
        IDbGroups,
        IDbItemVariant,
        IDbMobile,
        IDbPointFidelityLeadgerEntry,
        IDbPaymentLeadgerEntry,
        IDbItemValueLeadgerEntry,
        IDbItemLeadgerEntry,
        IDbBalances,
        IDbCashBarrier,
        IDbCustomers,
        IDbDocuments,
        IDbItemList,
        IDbNumerations,
        IDbItems,
        IDbItemsCategories,
        IDbRestaurantIngredients,
        IDbRestaurant,
        IDbLogin,
        IDbOrder,
        IDbPayment,
        IDbRates,
        IDbPaymentTypes,
        IDbSellPromo,
        IDbServerConfig,
        IDbAdvancedStatistics,
        IDbSuppliers,
        IDbUser,
        IDbDepartment,
        IDbPaymentMethods,
        IDbImportsBuffer,
        IDbServerSlave,
        IDbGiftCards,
        IDbScheduledExecution,
        IDbTicketsType,
        IDbVat,
        IDbLettureIa,
        IDbAvvisi,
        IDbViews,
        IDbNation,
        IDbWarehouse,
        IDbOnStartup,
        IDbPriceGroups
    {

        #region Sell Promo

        /// <summary>
        /// Builds a model from a SellPromo entity. Tick columns become DateTime values and a null
        /// OnlyFidelity becomes false. When withLine is false, the line arrays and ServerMaps are
        /// never assigned.
        /// </summary>
        SellPromoModel getSellPromoModel(DatabaseEntities db, SellPromo curr, bool withLine)
        {
            // The promo type is read first because the model constructor takes it as a PromoType
            // converted from the stored integer.
            var item = new SellPromoModel(curr.SellPromoType.ToEnum<PromoType>())
            {
                ID = curr.ID,
                ServerID = curr.ServerID,
                SellPromoCode = curr.SellPromoCode,
                Description = curr.Description,
                Active = curr.Active,
                Confirmed = curr.Confirmed,
                Expired = curr.Expired,
                FromDatetime = curr.FromDateTime.ToDateTime(),
                ToDatetime = curr.ToDateTime.ToDateTime(),
                FromAge = curr.FromAge,
                ToAge = curr.ToAge,
                Gender = curr.Gender.ToEnumOrNull<Genders>(),
                MinPoint = curr.MinPoint,
                OnlyFidelity = curr.OnlyFidelity.GetValueOrDefault(),
                ValidityPeriods = curr.ValidityPeriods,
                UpdateDate = curr.UpdateDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime()
            };
            // SupplierId is copied only for Secondum promos. For any other type the model keeps
            // its default supplier value.
            if (item.SellPromoType == PromoType.Secondum)
            {
                item.SupplierId = curr.SupplierId.GetValueOrDefault();
            }
            if (withLine)
            {
                // Every line list is built in full and then turned into an array. A promo with no
                // lines of a kind therefore gets an empty array for that kind, not null.
                var sellPromoDiscountModels = new List<SellPromoDiscountModel>();
                foreach (var discount in curr.SellPromoDiscount)
                {
                    // The discount mapper also receives the promo type, unlike the other line
                    // mappers.
                    sellPromoDiscountModels.Add(getSellPromoDiscountModels(db, discount, item.SellPromoType));
                }
                item.SellPromoDiscountModel = sellPromoDiscountModels.ToArray();
                var sellPromoTakeBuyModels = new List<SellPromoTakeBuyModel>();
                foreach (var takebuy in curr.SellPromoTakeBuy)
                {
                    sellPromoTakeBuyModels.Add(getSellPromoTakeBuyModels(db, takebuy));
                }
                item.SellPromoTakeBuyModel = sellPromoTakeBuyModels.ToArray();
                var sellPromoTriggerModels = new List<SellPromoTriggerModel>();
                foreach (var trigger in curr.SellPromoTrigger)
                {
                    sellPromoTriggerModels.Add(getSellPromoTriggerModels(db, trigger));
                }
                item.SellPromoTriggerModel = sellPromoTriggerModels.ToArray();
                var sellPromoExtraPointModels = new List<SellPromoExtraPointModel>();
                foreach (var extraPoint in curr.SellPromoExtraPoint)
                {
                    sellPromoExtraPointModels.Add(getSellPromoExtraPointModels(db, extraPoint));
                }
                item.SellPromoExtraPointModel = sellPromoExtraPointModels.ToArray();
                var sellPromoLastCallModels = new List<SellPromoLastCallModel>();
                foreach (var lastCall in curr.SellPromoLastCall)
                {
                    sellPromoLastCallModels.Add(getSellPromoLastCallModels(db, lastCall));
                }
                item.SellPromoLastCallModel = sellPromoLastCallModels.ToArray();
                // Server maps are filled only when the global server properties say this process
                // is the master. On a slave, ServerMaps stays unassigned even when withLine is
                // true.
                if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
                {
                    var serverMaps = new List<ServerMapModel>();
                    foreach (var serverMap in curr.SellPromoServerMap)
                    {
                        // EntityID is taken from the promo, and ServerID from the map row's slave
                        // ID.
                        serverMaps.Add(new ServerMapModel { ID = serverMap.ID, EntityID = curr.ID, ServerID = serverMap.ServerSlaveID });
                    }
                    item.ServerMaps = serverMaps.ToArray();
                }

            }
            return item;
        }


        /// <summary>
        /// Looks up or creates a promo, identified by both code and type.
        /// </summary>
        SellPromoModel getOrCreateSellPromo(DatabaseEntities db, long supplierId, string promoCode, string promoDescription, DateTime from, DateTime to, PromoType promoType, bool withLines, ServerConfigModel serverConfig, ServerSlave[] serverSlaves)
        {
            // The lookup is untracked. When a promo already exists it is returned unchanged, so
            // supplierId, description and dates passed in are ignored.
            var sellPromo = db.SellPromo.AsNoTracking().FirstOrDefault(t => t.SellPromoCode == promoCode && t.SellPromoType == (int)promoType);
            if (sellPromo != null) return getSellPromoModel(db, sellPromo, withLines);
            // New promos start inactive, unconfirmed and not expired, created and updated by
            // "System" at the current time. An empty description falls back to the code, so code
            // "P1" with description "" is stored with description "P1".
            sellPromo = new SellPromo
            {
                SupplierId = supplierId,
                SellPromoCode = promoCode,
                Active = false,
                Confirmed = false,
                Expired = false,
                Description = promoDescription.IsNullOrEmpties() ? promoCode : promoDescription,
                FromDateTime = from.Ticks,
                ToDateTime = to.Ticks,
                SellPromoType = promoType.ToInt(),
                CreatedBy = "System",
                CreationDate = DateTime.Now.Ticks,
                UpdateBy = "System",
                UpdateDate = DateTime.Now.Ticks,
            };
            // The insert comes first because the map rows built below read sellPromo.ID.
            db.SellPromo.SingleInsert(sellPromo);
            // Unlike getSellPromoModel, this check uses the serverConfig argument. On a master,
            // serverSlaves must be non-null; each slave gets one map row.
            if (serverConfig.ServerType == ServerType.Master)
            {
                var serverMap = new List<SellPromoServerMap>();
                foreach (var serverSlave in serverSlaves)
                {
                    serverMap.Add(new SellPromoServerMap { SellPromoID = sellPromo.ID, ServerSlaveID = serverSlave.ID });
                }
                db.SellPromoServerMap.BulkInsert(serverMap);
            }


            return getSellPromoModel(db, sellPromo, withLines);
        }



        /// <summary>
        /// Saves a promo and all of its lines. byServer decides whether Active and Expired come
        /// from the model.
        /// </summary>
        SellPromoModel addOrUpdateSellPromo(DatabaseEntities db, SellPromoModel sellPromoModel, bool byServer)
        {
            var items = new List<Items>();
            SellPromo sellPromo;
            // An ID of 0 means a new promo. Only then are CreatedBy and CreationDate taken from
            // the model, so an update never changes them.
            if (sellPromoModel.ID == 0)
            {
                sellPromo = new SellPromo
                {
                    CreatedBy = sellPromoModel.CreatedBy,
                    CreationDate = sellPromoModel.CreationDate.Ticks,
                };
                db.SellPromo.Add(sellPromo);
            }
            else
            {
                // The existing promo is loaded untracked, together with every line collection and
                // each line's Items. The item list gathered after the line helpers depends on
                // those includes.
                IQueryable<SellPromo> sellPromoQuery = db.SellPromo.AsNoTracking().Include(i => i.SellPromoDiscount).Include(i => i.SellPromoDiscount.Select(ii => ii.Items)).
                    Include(i => i.SellPromoExtraPoint).Include(i => i.SellPromoExtraPoint.Select(ii => ii.Items)).
                    Include(i => i.SellPromoTakeBuy).Include(i => i.SellPromoTakeBuy.Select(ii => ii.Items)).
                    Include(i => i.SellPromoTrigger).Include(i => i.SellPromoTrigger.Select(ii => ii.Items)).
                    Include(i => i.SellPromoLastCall).Include(i => i.SellPromoLastCall.Select(ii => ii.Items));
                // Secondum promos also load each line item's SuppliersReference, for discount,
                // extra point, take-buy and trigger lines but not last-call lines.
                if (sellPromoModel.SellPromoType == PromoType.Secondum)
                {
                    sellPromoQuery = sellPromoQuery.Include(i => i.SellPromoDiscount.Select(ii => ii.Items.SuppliersReference)).
                    Include(i => i.SellPromoExtraPoint.Select(ii => ii.Items.SuppliersReference)).
                    Include(i => i.SellPromoTakeBuy.Select(ii => ii.Items.SuppliersReference)).
                    Include(i => i.SellPromoTrigger.Select(ii => ii.Items.SuppliersReference));
                }

                // The ID must exist. If it does not, sellPromo is null and the first assignment
                // below throws.
                sellPromo = sellPromoQuery.FirstOrDefault(t => t.ID == sellPromoModel.ID);
            }


            sellPromo.SellPromoType = sellPromoModel.SellPromoType.ToInt();
            sellPromo.SellPromoCode = sellPromoModel.SellPromoCode;
            // FromDatetime and ToDatetime are required. Calling .Value on a null date throws
            // InvalidOperationException before anything is written.
            sellPromo.FromDateTime = sellPromoModel.FromDatetime.Value.Ticks;
            sellPromo.ToDateTime = sellPromoModel.ToDatetime.Value.Ticks;
            sellPromo.Description = sellPromoModel.Description;
            sellPromo.Confirmed = sellPromoModel.Confirmed;
            sellPromo.FromAge = sellPromoModel.FromAge;
            sellPromo.ToAge = sellPromoModel.ToAge;
            sellPromo.Gender = sellPromoModel.Gender.ToIntOrNull();
            sellPromo.MinPoint = sellPromoModel.MinPoint;
            sellPromo.OnlyFidelity = sellPromoModel.OnlyFidelity;
            sellPromo.ValidityPeriods = sellPromoModel.ValidityPeriods;
            if (sellPromoModel.SellPromoType == PromoType.Secondum)
            {
                sellPromo.SupplierId = sellPromoModel.SupplierId;
            }
            // When byServer is false, Active and Expired keep their stored values. A new promo
            // keeps the entity's defaults.
            if (byServer)
            {
                sellPromo.Active = sellPromoModel.Active;
                sellPromo.Expired = sellPromoModel.Expired;
            }
            sellPromo.UpdateBy = sellPromoModel.UpdateBy;
            // UpdateDate always takes the local clock, not the model's value, while UpdateBy comes
            // from the model.
            sellPromo.UpdateDate = DateTime.Now.Ticks;

            // The header is merged before the lines, so the line helpers receive a promo whose row
            // is already saved.
            db.SellPromo.SingleMerge(sellPromo);


            // Each line helper returns false on failure. The save then stops with an exception
            // named after that helper, and any later line kinds are not processed.
            if (!addOrUpdateSellPromoDiscount(db, sellPromo, sellPromoModel.SellPromoDiscountModel))
                throw new Exception("addOrUpdateSellPromoDiscount");

            if (!addOrUpdateSellPromoExtraPoint(db, sellPromo, sellPromoModel.SellPromoExtraPointModel))
                throw new Exception("addOrUpdateSellPromoExtraPoint");

            if (!addOrUpdateSellPromoTakeBuy(db, sellPromo, sellPromoModel.SellPromoTakeBuyModel))
                throw new Exception("addOrUpdateSellPromoTakeBuy");

            if (!addOrUpdateSellPromoTrigger(db, sellPromo, sellPromoModel.SellPromoTriggerModel))
                throw new Exception("addOrUpdateSellPromoTrigger");

            if (!addOrUpdateSellPromoLastCall(db, sellPromo, sellPromoModel.SellPromoLastCallModel))
                throw new Exception("addOrUpdateSellPromoLastCall");

            // Collects the Items linked to every line the promo holds once the helpers have run.
            items.AddRange(sellPromo.SellPromoDiscount.Select(s => s.Items));
            items.AddRange(sellPromo.SellPromoExtraPoint.Select(s => s.Items));
            items.AddRange(sellPromo.SellPromoTakeBuy.Select(s => s.Items));
            items.AddRange(sellPromo.SellPromoTrigger.Select(s => s.Items));
            items.AddRange(sellPromo.SellPromoLastCall.Select(s => s.Items));

            // Only the ToProcess column of those items is written. Whatever ToProcess values the
            // items carry at this point are saved, and their other columns are left as they are.
            db.Items.BulkUpdate(items, opt => opt.ColumnInputExpression = c => new { c.ToProcess });

            // The server maps are synced from the model, using the ID saved above. For a new promo
            // that is the ID assigned by the merge.
            AddOrUpdateServerMapSellPromo(db, sellPromoModel, sellPromo.ID);

            // Returns a fresh model reloaded by ID with lines, so the caller sees what was
            // actually stored.
            return getSellPromoModel(db, sellPromo.ID, true);
        }




        /// <summary>
        /// Makes this promo's server map rows match model.ServerMaps exactly. Each incoming map is
        /// reassigned to entityID.
        /// </summary>
        void AddOrUpdateServerMapSellPromo(DatabaseEntities db, SellPromoModel model, long entityID)
        {
            var data = (from s in model.ServerMaps select new SellPromoServerMap { ID = s.ID, SellPromoID = entityID, ServerSlaveID = s.ServerID }).ToArray();



            // A non-empty set is synchronized by primary key. Rows with a matching ID are updated,
            // new rows are inserted, and rows of this promo missing from the set are deleted. The
            // delete subset is keyed on SellPromoID, so map rows of other promos are never
            // touched.
            if (data.Length > 0)
            {
                db.SellPromoServerMap.BulkSynchronize(data, opt =>
                {
                    opt.ColumnPrimaryKeyExpression = k => k.ID;
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.SellPromoID;
                });
            }
            else
            {
                // An empty set runs no synchronize, so this promo's map rows are deleted directly
                // instead.
                db.SellPromoServerMap.Where(w => w.SellPromoID == entityID).DeleteFromQuery();
            }

        }








        #endregion

    }


}
