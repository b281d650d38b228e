/*
 * Turns VAT rows into VatModel objects and saves them back, and runs the item-listing stored
 * procedures. A VAT row is always paired with an accounting sub-account, and on a Master server
 * also with per-server mappings. Looking up a rate by value can create it through addOrUpdateVat,
 * which writes the account, then the VAT row, then the mappings, and finally reloads the result
 * through getVat by id. Item listings take the price group and warehouse from the filter or from
 * the ServerConfig defaults, can count first to fetch everything in one page, and getViewItem
 * tries id, item code and barcode in turn.
 */
using Common.Enum;
using Common.GlobalProperties;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using Common.Model.View;
using StandardHelper;
using StandardHelper.Enum;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Security.Policy;
using Common.Helper;
using System.Reflection.Emit;
using System.Linq.Expressions;
using Common;
using System.Data.Common;
using Z.EntityFramework.Plus;
using static System.Data.Entity.Infrastructure.Design.Executor;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbPaymentMethods, IDbImportsBuffer, IDbSellPromo,
        IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbCoupons, IDbDepartment, IDbEvents, IDbGroups,
        IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier,
        IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant,
        IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbServerSlave, IDbGiftCards, IDbScheduledExecution,
        IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbInterface, IDbPriceGroups
    {
        VatModel getVat(DatabaseEntities db, double value)
        {
            // Matching happens on the value rounded to two decimals, so 0.2199 matches a stored
            // 0.22.
            var valFloat = Math.Round(value, 2);
            var query = db.VAT.Where(u => u.VatValue == valFloat);
            // Server mappings are loaded only on Master, because the mapping overload reads
            // VatServerMap only there.
            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
                query = query.Include(i => i.VatServerMap);
            var result = query.AsNoTracking().FirstOrDefault();
            // Only Server and Master create a missing rate; any other server type gets null. The
            // new code comes from the unrounded value times 100 passed through ToInt, so 0.22
            // yields the code for 22.
            if ((GlobalServerProperty.Instance().ServerType == ServerType.Server || GlobalServerProperty.Instance().ServerType == ServerType.Master) && result == null)
                return addOrUpdateVat(db, new VatModel()
                {
                    VatCode = (value * 100).ToInt().ToString(),
                    VatValue = Math.Round(value, 2),
                    CreatedBy = "System",
                    CreationDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                    UpdateBy = "System",
                });
            // The row is untracked, so the returned model is detached from the context.
            return result == null ? null : getVat(db, result);
        }

        VatModel getVat(DatabaseEntities db, long id)
        {
            // An id of 0 stands for no VAT and returns null without querying.
            if (id == 0) return null;
            var query = db.VAT.Where(u => u.ID == id);
            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
                query = query.Include(i => i.VatServerMap);
            var result = query.AsNoTracking().FirstOrDefault();
            return result == null ? null : getVat(db, result);
        }
        /// <summary>
        /// Maps an entity to a model. VatValue is rounded to three decimals here, while writes
        /// round to two. Dates are stored as ticks and converted back with ToDateTime. ValueAccount
        /// falls back to 0 when the linked account is null.
        /// </summary>
        VatModel getVat(DatabaseEntities db, DbOperatons.VAT currVat)
        {
            VatModel model = new VatModel
            {
                ID = currVat.ID,
                ServerID = currVat.ServerID,
                VatCode = currVat.VatCode,
                AccountingAccountId = currVat.SubAccountingAccount,
                VatValue = Math.Round(currVat.VatValue, 3),
                ValueAccount = currVat.AccountingAccounts?.Value ?? 0,
                CreatedBy = currVat.CreatedBy,
                CreationDate = currVat.CreationDate.ToDateTime(),
                UpdateDate = currVat.UpdateDate.ToDateTime(),
                UpdateBy = currVat.UpdateBy
            };

            // Outside Master, ServerMaps keeps whatever default the model gives it.
            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
            {
                var vatServerMap = new List<ServerMapModel>();
                // Both getVat query overloads include VatServerMap on Master, so this collection
                // is loaded when it is enumerated.
                foreach (var item in currVat.VatServerMap)
                {
                    vatServerMap.Add(new ServerMapModel()
                    {
                        ID = item.ID,
                        EntityID = model.ID,
                        ServerID = item.ServerSlaveID,
                    });
                }
                model.ServerMaps = vatServerMap.ToArray();
            }

            return model;
        }

        /// <summary>
        /// Creates the rate when ID is 0 and updates it otherwise. Both paths then share the field
        /// copy, the merge, the mapping sync and the reload.
        /// </summary>
        VatModel addOrUpdateVat(DatabaseEntities db, VatModel vatModel)
        {
            DbOperatons.VAT vat;
            AccountingAccounts vatAccount = null;
            if (vatModel.ID == 0)
            {
                // The parent account is read from the first ServerConfig row. If no account with
                // that id exists, 0 is used as the parent instead of a dangling id.
                var mainId = db.ServerConfig.AsNoTracking().Select(s => s.VatsAccount).FirstOrDefault();
                var mainExists = db.AccountingAccounts.AsNoTracking().Any(t => t.ID == mainId);
                if (!mainExists)
                    mainId = 0;

                // The sub-account is named after the VAT code, and its short form keeps the first
                // 10 characters. Creation and update stamps both come from the model's UpdateDate
                // and UpdateBy.
                vatAccount = new AccountingAccounts
                {
                    AccountingAccount = vatModel.VatCode,
                    IsSubAccount = true,
                    Value = 0,
                    AccountingAccountShort = vatModel.VatCode.Left(10),
                    MainAccountID = mainId,
                    BySystem = true,
                    UpdateDate = vatModel.UpdateDate.Ticks,
                    UpdateBy = vatModel.UpdateBy,
                    CreationDate = vatModel.UpdateDate.Ticks,
                    CreatedBy = vatModel.UpdateBy,
                };
                // The account is inserted first because its ID is copied into SubAccountingAccount
                // on the new VAT row just below.
                db.AccountingAccounts.SingleInsert(vatAccount);

                vat = new DbOperatons.VAT()
                {
                    CreationDate = vatModel.UpdateDate.Ticks,
                    CreatedBy = vatModel.UpdateBy,
                    SubAccountingAccount = vatAccount.ID
                };
            }
            else
            {
                // On update, the VAT row must exist, or vat is null and the next line throws. Only
                // the account name is changed, so its value and parent are kept.
                vat = db.VAT.AsNoTracking().Where(u => u.ID == vatModel.ID).FirstOrDefault();
                vatAccount = db.AccountingAccounts.AsNoTracking().Where(w => w.ID == vat.SubAccountingAccount).FirstOrDefault();
                vatAccount.AccountingAccount = vatModel.VatCode;
                db.AccountingAccounts.SingleMerge(vatAccount);
            }

            // On update, CreationDate and CreatedBy keep their stored values, because only code,
            // value and update stamps are overwritten.
            vat.VatCode = vatModel.VatCode;
            vat.VatValue = Math.Round(vatModel.VatValue, 2);
            vat.UpdateDate = vatModel.UpdateDate.Ticks;
            vat.UpdateBy = vatModel.UpdateBy;
            // The merge inserts or updates by key, and vat.ID is then used to link the mappings.
            db.VAT.SingleMerge(vat);
            // The mappings are synced after the VAT row is written, so VatID refers to an existing
            // row.
            AddOrUpdateServerMapVat(db, vatModel, vat.ID);

            // Reloading returns the stored state, including the two-decimal rounding and, on
            // Master, the server maps.
            return getVat(db, vat.ID);
        }

        private void AddOrUpdateServerMapVat(DatabaseEntities db, VatModel vatModel, long entityID)
        {
            // ServerMaps must not be null, or Select throws. Each mapping keeps its own ID and is
            // bound to this VAT's id.
            var newValues = vatModel.ServerMaps.Select(s => new VatServerMap { ID = s.ID, VatID = entityID, ServerSlaveID = s.ServerID }).ToArray();
            // With an empty list BulkSynchronize has no VatID to scope its deletes, so that case
            // is handled by the explicit delete below.
            if (newValues.Any())
                db.VatServerMap.BulkSynchronize(newValues,
                    opt =>
                    {
                        // Rows are matched by ID: matching ones are updated, and ones with ID 0 or
                        // unknown IDs are inserted.
                        opt.ColumnPrimaryKeyExpression = k => k.ID;
                        // Deletion of rows that are absent from the list is limited to rows
                        // sharing the VatID of the synced values, so other VATs' mappings stay
                        // untouched.
                        opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.VatID;
                    });
            else
                db.VatServerMap.Where(w => w.VatID == entityID).DeleteFromQuery();
        }

        /// <summary>
        /// The ID must match an existing row, or vat is null and reading it throws. The sub-account
        /// is deleted before the VAT row, and true is returned whenever neither delete throws.
        /// </summary>
        bool deleteVat(DatabaseEntities db, VatModel vatModel)
        {
            var vat = db.VAT.AsNoTracking().Where(u => u.ID == vatModel.ID).FirstOrDefault();
            db.AccountingAccounts.Where(w => w.ID == vat.SubAccountingAccount).DeleteFromQuery();
            db.VAT.Where(w => w.ID == vat.ID).DeleteFromQuery();
            return true;
        }
        /// <summary>
        /// Defaults come from the first ServerConfig row. With no row, currServer is null and
        /// reading it throws.
        /// </summary>
        int getViewItemCount(DatabaseEntities db, ViewItemFilter filter)
        {
            var currServer = db.ServerConfig
                .Select(s => new
                {
                    DefaultPriceGroup = s.DefaultPriceGroup,
                    DefaultWarehouse = s.DefaultWarehouse
                })
                .FirstOrDefault();
            return getViewItemCount(db, filter, currServer.DefaultPriceGroup, currServer.DefaultWarehouse);
        }

        /// <summary>
        /// The filter's PriceGroupId and WarehouseId override the defaults. Empty text filters are
        /// passed as null instead of empty strings. The filter itself must not be null, because
        /// Description and SuppRef are read without a null check.
        /// </summary>
        int getViewItemCount(DatabaseEntities db, ViewItemFilter filter, long? defaultPriceGroup, long? defaultWarehouse)
        {
            var result = db.GetItemsCount(
                filter?.PriceGroupId != null ? filter.PriceGroupId.Value : defaultPriceGroup,
                filter?.WarehouseId != null ? filter.WarehouseId.Value : defaultWarehouse,
                filter?.ID, filter?.UM.ToIntOrNull(),
                filter?.ItemType.ToIntOrNull(), filter?.State.ToIntOrNull(), filter?.InPromo, filter?.MRP,
                filter?.Brand.IsNullOrEmpties() == true ? null : filter?.Brand,
                filter?.SellType.ToIntOrNull(),
                filter?.VatId, filter?.SupplierId, filter?.WithStock, filter?.Plu, filter?.Family,
                filter?.Balance, filter?.Trasmitted, filter?.SubCategory, filter?.Category, filter?.Department,
                filter?.CashCategory,
                filter?.Barcode.IsNullOrEmpties() == true ? null : filter?.Barcode,
                filter?.ItemCode.IsNullOrEmpties() == true ? null : filter?.ItemCode,
                filter.Description.IsNullOrEmpties() == true ? null : filter.Description,
                filter?.PriceVariation, filter?.PromoVariation,
                filter.SuppRef.IsNullOrEmpties() == true ? null : filter.SuppRef,
                filter?.MenuCategory, filter?.MenuSubCategory, filter?.WithMenuCategory).FirstOrDefault();
            // A null count from the procedure becomes 0.
            return result.GetValueOrDefault();
        }

        ViewItemModel[] getViewItems(DatabaseEntities db, ViewItemFilter filter)
        {
            try
            {
                var currServer = db.ServerConfig
                .Select(s => new
                {
                    DefaultPriceGroup = s.DefaultPriceGroup,
                    DefaultWarehouse = s.DefaultWarehouse
                })
                .FirstOrDefault();

                // currentPage holds a row offset, not a page number: page 2 with 50 items per page
                // gives offset 100.
                int currentPage = filter.CurrentPage * filter.ItemsPerPage,
                    itemsPerPage = filter.ItemsPerPage;
                // With All set or a page size of 0, the rows are counted first and then fetched as
                // one page starting at offset 0. If the count is 0, the empty array is returned
                // without calling GetItems.
                if (filter.All || filter.ItemsPerPage == 0)
                {
                    var count = getViewItemCount(db, filter, currServer.DefaultPriceGroup, currServer.DefaultWarehouse);
                    if (count == 0)
                        return [];
                    currentPage = 0;
                    itemsPerPage = count;
                }

                // GetItems takes the same filter arguments, in the same order, as GetItemsCount,
                // with offset and row count first.
                return db.GetItems(
                    currentPage,
                    itemsPerPage,
                    filter?.PriceGroupId != null ? filter.PriceGroupId.Value : currServer.DefaultPriceGroup,
                    filter?.WarehouseId != null ? filter.WarehouseId.Value : currServer.DefaultWarehouse,
                    filter?.ID, filter?.UM.ToIntOrNull(),
                    filter?.ItemType.ToIntOrNull(), filter?.State.ToIntOrNull(), filter?.InPromo, filter?.MRP,
                    filter?.Brand.IsNullOrEmpties() == true ? null : filter?.Brand,
                    filter?.SellType.ToIntOrNull(),
                    filter?.VatId, filter?.SupplierId, filter?.WithStock, filter?.Plu, filter?.Family,
                    filter?.Balance, filter?.Trasmitted, filter?.SubCategory, filter?.Category, filter?.Department,
                    filter?.CashCategory,
                    filter?.Barcode.IsNullOrEmpties() == true ? null : filter?.Barcode,
                    filter?.ItemCode.IsNullOrEmpties() == true ? null : filter?.ItemCode,
                    filter.Description.IsNullOrEmpties() == true ? null : filter.Description,
                    filter?.PriceVariation, filter?.PromoVariation,
                    filter.SuppRef.IsNullOrEmpties() == true ? null : filter.SuppRef,
                    filter?.MenuCategory, filter?.MenuSubCategory, filter?.WithMenuCategory)
                .Select(s => new ViewItemModel()
                {
                    ID = s.ID,
                    ItemCode = s.ItemCode,
                    Description = s.Description,
                    Brand = s.Brand,
                    UM = ((int)s.UM).ToEnum<UMs>(),
                    ItemType = s.Type.ToEnum<ItemsType>(),
                    State = s.State.ToEnum<ItemsState>(),
                    PromoSell = s.Promo,
                    MRP = s.MRP,
                    PxC = s.PxC,
                    SxP = s.SxP == null ? 1 : (decimal)s.SxP,
                    CxS = s.CxS == null ? 1 : (decimal)s.CxS,
                    SellType = ((int)s.SellType).ToEnum<SellType>(),
                    Price = s.Price,
                    PriceGroupId = s.PriceGroupID,
                    PriceTableId = s.PriceTableId,
                    DepartmentId = s.DepartmentID,
                    Department = s.Department,
                    VatCode = s.VatCode,
                    VatId = s.VatId,
                    VatValue = s.VatValue,
                    Quantity = s.Quantity,
                    WarehouseId = s.WarehouseId,
                    AvgCost = (decimal)s.AvgCost,
                    LastCost = (decimal)s.LastCost,
                    ListCost = (decimal)s.ListCost,
                    PricePromo = s.PriceDiscount.GetValueOrDefault(),
                    Category = s.Category,
                    CategoryID = s.CategoryID,
                    MenuCategory = s.MenuCategory,
                    MenuCategoryID = s.MenuCategoryID,
                    CediCost = (decimal)s.CediCost,
                    Variant1 = s.Variant1,
                    Variant2 = s.Variant2
                }).ToArray();
            }
            catch (Exception ss)
            {
                // Any failure is logged and returns an empty array, so callers see the same result
                // as when nothing matches.
                Logger.Error(ss);
                return new ViewItemModel[0];
            }
        }
        ViewItemModel getViewItem(DatabaseEntities db, long? itemId, string codeInt, string barcode, long? priceGroupId = null)
        {
            // With no id, code or barcode to search by, null is returned without querying.
            if (!itemId.HasValue && codeInt.IsNullOrEmpties() && barcode.IsNullOrEmpties())
                return null;

            ViewItemModel item = null;

            // The lookups run in priority order, id then item code then barcode, and each later
            // one runs only if the previous found nothing. Each takes the first row of a
            // one-criterion listing.
            if (itemId.HasValue)
            {
                item = getViewItems(db, new ViewItemFilter() { ID = itemId, PriceGroupId = priceGroupId }).FirstOrDefault();
            }
            if (item == null && !codeInt.IsNullOrEmpties())
            {
                item = getViewItems(db, new ViewItemFilter() { ItemCode = codeInt, PriceGroupId = priceGroupId }).FirstOrDefault();
            }
            if (item == null && !barcode.IsNullOrEmpties())
            {
                item = getViewItems(db, new ViewItemFilter() { Barcode = barcode, PriceGroupId = priceGroupId }).FirstOrDefault();
            }

            // If a price group was requested but the item has no price in it, the item is fetched
            // again by ID with the server's default group. That copy replaces the first only if it
            // has a price, so an item unpriced in group 5 but priced in the default group comes
            // back with the default price.
            if (priceGroupId.HasValue && item != null && !item.Price.HasValue)
            {
                var itemWithoutPrice = getViewItems(db, new ViewItemFilter() { ID = item.ID }).FirstOrDefault();
                if (itemWithoutPrice != null && itemWithoutPrice.Price.HasValue)
                    item = itemWithoutPrice;
            }

            return item;
        }

        /// <summary>
        /// The first procedure argument is always null here. The filter must not be null, and a
        /// null count becomes 0.
        /// </summary>
        int getViewItemReferenceCount(DatabaseEntities db, ViewItemReferenceFilter filter)
        {
            var result = db.GetItemsReferenceCount(null,
                filter.SupplierId,
                filter.Barcode.IsNullOrEmpties() == true ? null : filter.Barcode,
                filter.ItemCode.IsNullOrEmpties() == true ? null : filter.ItemCode,
                filter.Reference.IsNullOrEmpties() == true ? null : filter.Reference,
                filter.Description.IsNullOrEmpties() == true ? null : filter.Description,
                filter.Plu).FirstOrDefault();
            return result.GetValueOrDefault();
        }
    }
}
