/*
 * Turns Items entity rows into ItemModel objects and builds a paged item catalog. getItem first
 * narrows the entity's promo and price collections by the filter, then hands the entity to
 * populateItem, which copies the fields, works out derived flags and loads each optional section
 * that the filter asks for. On a master server, getItem also attaches the item's server maps.
 * resolveCanBeHalved supplies the halving flag by walking the menu category tree. getItemCatalog
 * pages through the GetItemCatalog results and folds the rows that share an item ID into one
 * catalog entry.
 */
using Common.Enum;
using Common.GlobalProperties;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using StandardHelper.Enum;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DbManager
{
    /// <summary>
    /// In questa classe gli vengono richieste operazioni sul DB
    /// </summary>
    public partial class DbManager :
        IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories,
        IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry,
        IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier,
        IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients,
        IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig,
        IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave,
        IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation,
        IDbWarehouse, IDbOnStartup, IDbPriceGroups

    {


        #region Private Methods
        /// <summary>
        /// Returns null for a null entity. filter is read at once, so this method needs a non-null
        /// filter, unlike populateItem. The promo and price narrowing below replaces the navigation
        /// collections on curr itself. Anything else holding this same entity object afterwards
        /// sees the trimmed arrays.
        /// </summary>
        private Common.Model.ItemModel getItem(DatabaseEntities db, Items curr, ItemsFilter filter)
        {
            if (curr == null) return null;
            Common.Model.ItemModel item = new Common.Model.ItemModel();
            // OnlyActivePromo has three states. True keeps promos whose SellPromo is Active, and
            // false keeps promos that are Confirmed and not Expired. Null leaves all five promo
            // collections untouched.
            if (filter.OnlyActivePromo.HasValue)
            {
                if (filter.OnlyActivePromo.Value)
                {
                    curr.SellPromoDiscount = curr.SellPromoDiscount.Where(ww => ww.SellPromo.Active).ToArray();
                    curr.SellPromoExtraPoint = curr.SellPromoExtraPoint.Where(ww => ww.SellPromo.Active).ToArray();
                    curr.SellPromoTakeBuy = curr.SellPromoTakeBuy.Where(ww => ww.SellPromo.Active).ToArray();
                    curr.SellPromoTrigger = curr.SellPromoTrigger.Where(ww => ww.SellPromo.Active).ToArray();
                    curr.SellPromoLastCall = curr.SellPromoLastCall.Where(ww => ww.SellPromo.Active).ToArray();
                }
                else
                {
                    curr.SellPromoDiscount = curr.SellPromoDiscount.Where(ww => ww.SellPromo.Confirmed && !ww.SellPromo.Expired).ToArray();
                    curr.SellPromoExtraPoint = curr.SellPromoExtraPoint.Where(ww => ww.SellPromo.Confirmed && !ww.SellPromo.Expired).ToArray();
                    curr.SellPromoTakeBuy = curr.SellPromoTakeBuy.Where(ww => ww.SellPromo.Confirmed && !ww.SellPromo.Expired).ToArray();
                    curr.SellPromoTrigger = curr.SellPromoTrigger.Where(ww => ww.SellPromo.Confirmed && !ww.SellPromo.Expired).ToArray();
                    curr.SellPromoLastCall = curr.SellPromoLastCall.Where(ww => ww.SellPromo.Confirmed && !ww.SellPromo.Expired).ToArray();
                }
            }

            // PromoTypes is converted to ints so it can be compared with the integer SellPromoType
            // column. This step runs after the active-state step, so both conditions apply
            // together. An empty PromoTypes array clears every promo collection.
            if (filter.PromoTypes != null)
            {
                var promoType = filter.PromoTypes.Cast<int>().ToArray();
                curr.SellPromoDiscount = curr.SellPromoDiscount.Where(ww => promoType.Contains(ww.SellPromo.SellPromoType)).ToArray();
                curr.SellPromoExtraPoint = curr.SellPromoExtraPoint.Where(ww => promoType.Contains(ww.SellPromo.SellPromoType)).ToArray();
                curr.SellPromoTakeBuy = curr.SellPromoTakeBuy.Where(ww => promoType.Contains(ww.SellPromo.SellPromoType)).ToArray();
                curr.SellPromoTrigger = curr.SellPromoTrigger.Where(ww => promoType.Contains(ww.SellPromo.SellPromoType)).ToArray();
                curr.SellPromoLastCall = curr.SellPromoLastCall.Where(ww => promoType.Contains(ww.SellPromo.SellPromoType)).ToArray();
            }

            // The price rows are narrowed to one price group only when pricing info is requested
            // and a PriceGroupID is given. Otherwise every price group stays in PriceTable.
            if (filter.WithPricingInfo)
            {
                if (filter.PriceGroupID != null) curr.PriceTable = curr.PriceTable.Where(ww => ww.PriceGroupID == filter.PriceGroupID).ToArray();
            }
            // The filtering must happen before this call, because populateItem builds the price
            // and promo models from the collections on curr.
            populateItem(item, db, curr, filter);
            // Server maps are filled only when this process runs as the master. On any other
            // server type, ServerMaps keeps whatever value ItemModel gives it by default.
            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
            {
                List<Common.Model.ServerMapModel> maps = new List<Common.Model.ServerMapModel>();
                foreach (var i in curr.ItemsServerMap)
                {
                    maps.Add(new Common.Model.ServerMapModel() { ID = i.ID, EntityID = curr.ID, ServerID = i.ServerSlaveID });
                }
                item.ServerMaps = maps.ToArray();
            }
            return item;
        }

        /// <summary>
        /// Resolve the potentially-null per-item flag into a definitive yes/no answer.
        /// When <see cref="Items.AllowHalf"/> is null, walk up the MenuCategories tree
        /// until a non-null AllowHalf is found (parent cascade). Depth-bounded as a
        /// defensive limit against corrupted data.
        /// </summary>
        private bool resolveCanBeHalved(DatabaseEntities db, Items curr)
        {
            if (curr.AllowHalf != null) return curr.AllowHalf.Value;
            if (curr.MenuCategory == null) return false;

            // The category tree is taken from _menuHalfTree, keyed by this db. buildMenuHalfTree
            // supplies it when none is stored yet, so repeated calls on the same context can reuse
            // one tree.
            var treeMap = _menuHalfTree.GetValue(db, _ => buildMenuHalfTree(db));
            long? currentCategory = curr.MenuCategory;
            int depth = 0;
            // The walk stops at a null or 0 parent, or after 20 steps. A longer
            // chain or a cycle therefore ends in false instead of looping.
            while (currentCategory != null && currentCategory.Value != 0 && depth++ < 20)
            {
                // Example: the item has AllowHalf null and MenuCategory 5. Node 5 has AllowHalf
                // null and Parent 3, and node 3 has AllowHalf true, so the result is true. A
                // category that is missing from the map ends the walk with false.
                if (!treeMap.TryGetValue(currentCategory.Value, out var node)) break;
                if (node.AllowHalf != null) return node.AllowHalf.Value;
                currentCategory = node.Parent;
            }
            return false;
        }

        /// <summary>
        /// Copies the entity into itemModel and fills derived fields. With a null filter, every
        /// optional section is loaded except the last-buy data, which needs a non-null filter with
        /// WithLastBuy set.
        /// </summary>
        private void populateItem(Common.Model.ItemModel itemModel, DatabaseEntities db, Items curr, ItemsFilter filter)
        {
            itemModel.ID = curr.ID;
            itemModel.ServerID = curr.ServerID;
            itemModel.ItemCode = curr.ItemCode;
            itemModel.Description = curr.Description;
            itemModel.ShortDescription = curr.ShortDescription;
            // With no VAT row attached, VatId, VatCode and VatValue keep their defaults.
            if (curr.VAT1 != null)
            {
                itemModel.VatId = curr.VAT1.ID;
                itemModel.VatCode = curr.VAT1.VatCode;
                itemModel.VatValue = curr.VAT1.VatValue;
            }
            if (curr.ItemsCategories != null)
            {
                itemModel.CategoryId = curr.ItemsCategories.ID;
                itemModel.CategoryNames = curr.ItemsCategories.Category;
                itemModel.CategoryAlias = curr.ItemsCategories.ImportAlias;
            }
            itemModel.Brand = curr.Brand;
            itemModel.Gender = curr.Sex.ToEnumOrNull<Genders>();
            itemModel.Height = curr.Height;
            itemModel.ItemsState = curr.State.ToEnum<ItemsState>();
            itemModel.BlockedUpdate = curr.BlockedUpdate;
            itemModel.ItemsType = curr.Type.ToEnum<ItemsType>();
            itemModel.Length = curr.Length;
            itemModel.Promo = curr.Promo;
            itemModel.MRP = curr.MRP;
            itemModel.PxC = curr.PxC;
            // A null CxS or SxP becomes 1.
            itemModel.CxS = curr.CxS ?? 1;
            itemModel.SxP = curr.SxP ?? 1;
            itemModel.SMax = curr.SMax;
            itemModel.SMin = curr.SMin;
            itemModel.Thickness = curr.Thickness;
            itemModel.Trasmitted = curr.Trasmitted;
            // Missing variations read as false.
            itemModel.PromoVariation = curr.PromoVariation ?? false;
            itemModel.PriceVariation = curr.PriceVariation ?? false;
            itemModel.UM = curr.UM.ToEnum<UMs>();
            itemModel.Volume = curr.Volume;
            itemModel.SellType = curr.SellType.ToEnum<SellType>();
            itemModel.Weight = curr.Weight;
            // The main item is loaded by its ID through another getItem overload, using a filter
            // built from three false flags. That filter is passed in place of the caller's filter.
            itemModel.MainItem = curr.MainItem == null ? null : getItem(db, curr.MainItem.Value, new ItemsFilter(false, false, false));
            itemModel.ToProcess = curr.ToProcess;
            itemModel.DepartmentId = curr.Department;
            itemModel.Department = curr?.Departments?.Department;
            itemModel.Ingredients1 = curr.Ingredients1;
            itemModel.Ingredients2 = curr.Ingredients2;
            itemModel.Ingredients3 = curr.Ingredients3;
            itemModel.Ingredients4 = curr.Ingredients4;
            itemModel.Ingredients5 = curr.Ingredients5;
            itemModel.Ingredients6 = curr.Ingredients6;
            itemModel.Ingredients7 = curr.Ingredients7;
            itemModel.Ingredients8 = curr.Ingredients8;
            itemModel.Ingredients9 = curr.Ingredients9;
            itemModel.Ingredients10 = curr.Ingredients10;
            itemModel.CategoryItem = curr.CategoryItem;
            itemModel.CaliberItem = curr.CaliberItem;
            itemModel.OriginItem = curr.OriginItem;
            itemModel.CashCategoryOrder = curr.CashCategoryOrder;
            itemModel.CashCategoryId = curr.CashCategory;
            itemModel.MenuCategoryId = curr.MenuCategory;
            itemModel.SelfOrderMaxPerCover = curr.SelfOrderMaxPerCover;
            itemModel.AllowHalf = curr.AllowHalf;
            // AllowHalf keeps the raw, possibly null, column value, while _CanBeHalved holds the
            // answer resolved through the menu category parents.
            itemModel._CanBeHalved = resolveCanBeHalved(db, curr);
            itemModel.FormatGroupId = curr.FormatGroupId;
            itemModel._FormatGroupId = resolveFormatGroup(db, curr);
            // _UsesFormats is true exactly when the resolved format group is non-null, whatever
            // the item's own FormatGroupId holds.
            itemModel._UsesFormats = itemModel._FormatGroupId != null;
            itemModel.FormatPrices = getItemFormatPrices(db, curr.ID);

            if (curr.MenuItemsCategories != null)
            {
                itemModel.MenuCategoryNames = curr.MenuItemsCategories.Category;
            }
            itemModel.ExpirationDays = curr.ExpirationDays;
            // An unset CostEnhancement falls back to the enum's default value, and a null
            // BalanceList below becomes 0.
            itemModel.CostEnhancement = curr.CostEnhancement.ToEnumOrNull<Common.Enum.CostEnhancement>().GetValueOrDefault();
            itemModel.CostEnhancementParam = curr.CostEnhancementParam;
            itemModel.BalanceList = curr.BalanceList ?? 0;
            itemModel.Variant1 = curr.Variant1;
            itemModel.Variant2 = curr.Variant2;
            itemModel.NumerationID = curr.NumerationID;

            itemModel.CreatedBy = curr.CreatedBy;
            itemModel.CreationDate = curr.CreationDate.ToDateTime();
            itemModel.UpdateDate = curr.UpdateDate.ToDateTime();
            itemModel.UpdateBy = curr.UpdateBy;
            // Each optional section is loaded only when its flag is set or the filter is null. A
            // section that is skipped keeps the model's default.
            if (filter == null || filter.WithBarcode) itemModel.Barcodes = getBarcodes(curr.Barcodes);
            if (filter == null || filter.WithPricingInfo) itemModel.PriceTable = getPricesTable(db, curr.PriceTable);
            if (filter == null || filter.WithPlu) itemModel.PluModels = gePlusModelFromPlu(db, curr.PLUTable);
            if (filter == null || filter.WithSuppRef) itemModel.SupplierReferences = getSupplierReferences(db, curr.SuppliersReference);
            if (filter == null || filter.WithItemCost) itemModel.ItemCost = getItemsCost(db, curr, curr.ItemsCost);
            if (filter == null || filter.WithItemStock) itemModel.ItemStocks = getItemStocks(db, curr, curr.ItemStocks);
            if (filter == null || filter.WithItemValueStock) itemModel.ItemValueStocks = getItemValueStocks(db, curr, curr.ItemValueStocks);
            if (filter == null || filter.WithLotAndExp) itemModel.ItemLotsAndExpiration = getItemLotsAndExp(db, curr, curr.ItemLotsAndExpirations);
            
            // BuyPromoModels and SellPromoDiscountModel both come from the same SellPromoDiscount
            // collection and are separated by the PromoType argument. WithSellPromo gates both the
            // discount and the last-call models. WithSellPromoSpecial gates the extra-point,
            // take-buy and trigger models.
            if (filter == null || filter.WithSuppRefPromo) itemModel.BuyPromoModels = getSellPromoDiscountModels(db, curr.SellPromoDiscount, PromoType.BuyPromo);
            if (filter == null || filter.WithSellPromo) itemModel.SellPromoDiscountModel = getSellPromoDiscountModels(db, curr.SellPromoDiscount, PromoType.Discount);
            if (filter == null || filter.WithSellPromoSpecial) itemModel.SellPromoExtraPointModel = getSellPromoExtraPointModels(db, curr.SellPromoExtraPoint);
            if (filter == null || filter.WithSellPromoSpecial) itemModel.SellPromoTakeBuyModel = getSellPromoTakeBuyModels(db, curr.SellPromoTakeBuy);
            if (filter == null || filter.WithSellPromoSpecial) itemModel.SellPromoTriggerModel = getSellPromoTriggerModels(db, curr.SellPromoTrigger);
            if (filter == null || filter.WithSellPromo) itemModel.SellPromoLastCallModel = getSellPromoLastCallModels(db, curr.SellPromoLastCall);

            if (filter == null || filter.WithBillOfMaterials) itemModel.BillOfMaterials = getBillOfMaterialsModels(db, curr.BillOfMaterials1);
            if (filter == null || filter.WithRestaurantIngredients) itemModel.RestaurantIngredients = getRestaurantItemIngredientModels(curr.RestaurantItemIngredients);

            // The image is read from ImagePath on the file system of this process. It is loaded
            // only when the path is non-empty and the file exists, and the whole file is held in
            // memory. Otherwise Image stays unset.
            if (filter == null || filter.WithImage)
            {
                if (!curr.ImagePath.IsNullOrEmpties())
                {
                    if(System.IO.File.Exists(curr.ImagePath))
                        itemModel.Image = System.IO.File.ReadAllBytes(curr.ImagePath);
                }
            }

            if (filter != null && filter.WithLastBuy)
            {
                setLastBuy(db, itemModel, curr.ID);
            }
        }

        /// <summary>
        /// Returns one page of catalog entries, and through totalItems the item count that the
        /// paging is measured against.
        /// </summary>
        private ItemCatalogModel[] getItemCatalog(DatabaseEntities db, int currentPage, int itemsPerPage, out int totalItems)
        {
            // A non-positive page size means 2000 rows per page.
            if (itemsPerPage <= 0) itemsPerPage = 2000;
            // A negative page index becomes 0, the first page.
            if (currentPage < 0) currentPage = 0;
            // The rows are materialized at once, so the grouping and counting below run in memory.
            // An item can appear on several rows, and the barcodes are folded together below.
            var allRows = db.GetItemCatalog(currentPage, itemsPerPage, null, null).ToArray();
            // totalItems comes from the first row's TotalItems, with null read as 0. When the page
            // is empty, for example a page index past the end, it falls back to a count of the
            // whole Items table. In that case an empty array is returned.
            totalItems = allRows.Length > 0
                ? (allRows[0].TotalItems ?? 0)
                : db.Items.AsNoTracking().Count();
            if (allRows.Length == 0) return Array.Empty<ItemCatalogModel>();

            var resultMap = new List<ItemCatalogModel>();
            // GroupBy keeps the order in which each ID first appears, so the entries follow the
            // row order of GetItemCatalog. The item fields are taken from the first row of each
            // group. The barcodes gather every row of the group that has a non-empty barcode, with
            // a null Multiplier read as 1. Example: two rows for item 7, one with barcode X and
            // Multiplier null and one with no barcode, give a single barcode X with Multiplier 1.
            foreach (var rows in allRows.GroupBy(g => g.ID))
            {
                var first = rows.First();
                resultMap.Add(new ItemCatalogModel
                {
                    ID = first.ID,
                    ItemCode = first.ItemCode,
                    Description = first.Description,
                    PxC = first.PxC,
                    UM = first.UM,
                    VatCode = first.VatCode,
                    VatValue = first.VatValue ?? 0,
                    Department = first.Department,
                    CategoryItem = first.CategoryItem,
                    Price = first.Price,
                    PriceGroup = first.PriceGroup,
                    PricePromo = first.PricePromo,
                    Stock = first.Stock,
                    LastBuyDate = first.LastBuyDate == null ? (DateTime?)null : first.LastBuyDate.Value.ToDateTime(),
                    LastBuyQuantity = first.LastBuyQuantity,
                    WarehouseName = first.WarehouseName,
                    Barcodes = rows
                        .Where(w => !string.IsNullOrEmpty(w.Barcode))
                        .Select(s => new ItemCatalogBarcodeModel
                        {
                            Barcode = s.Barcode,
                            Multiplier = s.Multiplier ?? 1
                        }).ToArray()
                });
            }
            // This holds one entry per distinct ID on the page. It can be shorter than
            // itemsPerPage when rows repeat an ID.
            return resultMap.ToArray();
        }
        #endregion
    }
}
