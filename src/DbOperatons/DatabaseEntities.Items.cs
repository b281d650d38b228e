/*
 * Builds a paged item list and its total count from one shared filter query, then adds price,
 * stock, cost, category, department, VAT, promo and supplier-cost data to each row of the page.
 * FilterItems composes an IQueryable of Items from the non-null arguments; GetItems orders and
 * pages it, and GetItemsCount counts it, so both agree on which items match. After the page is
 * loaded, each lookup is fetched once for all of the page's item ids, turned into a dictionary and
 * joined in memory. PricesOf, StocksOf and RunningPromoPrices are shared with the
 * supplier-reference list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DbManager.DbOperatons
{
    public partial class DatabaseEntities
    {
        /// <summary>
        /// One page of the item list (ordered by item code, starting at row startRow) with the price of the
        /// price group, the stock and costs of the warehouse, the department, VAT, categories and the best
        /// running sell-promo price. Every filter left null is not applied; text filters match a part of the
        /// text; priceVariation and promoVariation are 1 for true and 0 for false.
        /// </summary>
        public IEnumerable<GetItems_Result> GetItems(int startRow, int rowCount, long? priceGroupId, long? warehouseId,
            long? itemId, int? um, int? itemType, int? state, bool? inPromo, decimal? mrp, string brand, int? sellType,
            long? vatId, long? supplierId, bool? withStock, string plu, int? family, long? balance, bool? trasmitted,
            long? subCategory, long? category, long? department, long? cashCategory, string barcode, string itemCode,
            string description, int? priceVariation, int? promoVariation, string suppRef, long? menuCategory,
            long? menuSubCategory, bool? withMenuCategory)
        {
            // ThenBy on ID makes the order total, so items with equal codes keep a fixed place and
            // Skip/Take pages neither repeat nor drop one. Example: startRow 50 and rowCount 25
            // give rows 51 to 75 of the sorted list.
            Items[] items = this.FilterItems(priceGroupId, warehouseId, itemId, um, itemType, state, inPromo, mrp, brand,
                    sellType, vatId, supplierId, withStock, plu, family, balance, trasmitted, subCategory, category,
                    department, cashCategory, barcode, itemCode, description, priceVariation, promoVariation, suppRef,
                    menuCategory, menuSubCategory, withMenuCategory)
                .OrderBy(o => o.ItemCode)
                .ThenBy(o => o.ID)
                .Skip(startRow)
                .Take(rowCount)
                .ToArray();
            // An empty page returns at once, so no lookup query is sent with empty id lists.
            if (items.Length == 0)
            {
                return new GetItems_Result[0];
            }

            List<long> itemIds = items.Select(s => s.ID).ToList();
            // Category and menu category ids share one list because both resolve against
            // ItemsCategories; Distinct keeps the IN list short when many items share a category.
            List<long> categoryIds = items.Where(w => w.Category.HasValue).Select(s => s.Category.Value)
                .Concat(items.Where(w => w.MenuCategory.HasValue).Select(s => s.MenuCategory.Value)).Distinct().ToList();
            List<long> departmentIds = items.Where(w => w.Department.HasValue).Select(s => s.Department.Value).Distinct().ToList();
            List<long> vatIds = items.Select(s => s.VAT).Distinct().ToList();

            // Each lookup below is one query filtered by the page's ids, so a page costs a fixed
            // number of round trips rather than one per item.
            Dictionary<long, PriceTable> prices = PricesOf(itemIds, priceGroupId);
            Dictionary<long, double> stocks = StocksOf(itemIds, warehouseId);
            // ToArray moves the grouping into memory; First keeps one cost row per item when
            // several match the warehouse, since ToDictionary would throw on a repeated key.
            Dictionary<long, ItemsCost> costs = this.ItemsCost.AsNoTracking()
                .Where(w => itemIds.Contains(w.ItemId) && w.WarehouseId == warehouseId)
                .ToArray()
                .GroupBy(g => g.ItemId)
                .ToDictionary(k => k.Key, v => v.First());
            // Keyed by ID, so the item's category and its menu category are both looked up in this
            // one dictionary.
            Dictionary<long, ItemsCategories> categories = this.ItemsCategories.AsNoTracking()
                .Where(w => categoryIds.Contains(w.ID))
                .ToDictionary(k => k.ID);
            Dictionary<long, Departments> departments = this.Departments.AsNoTracking()
                .Where(w => departmentIds.Contains(w.ID))
                .ToDictionary(k => k.ID);
            Dictionary<long, VAT> vats = this.VAT.AsNoTracking()
                .Where(w => vatIds.Contains(w.ID))
                .ToDictionary(k => k.ID);
            // Holds only items with a running promotion; a missing key means no promotion, which
            // TryGetValue reports as hasPromo below.
            Dictionary<long, double> promoPrices = this.RunningPromoPrices(itemIds);
            // With no config row, or no supplier set in it, ceDiSupplierId is null, no reference
            // matches it, ceDiCosts stays empty and every CediCost is 0.
            long? ceDiSupplierId = this.ServerConfig.AsNoTracking().Select(s => s.CeDiSupplierId).FirstOrDefault();
            // The configured supplier's LastPrice for the item becomes CediCost; First picks one
            // when the item has several references to that supplier.
            Dictionary<long, double> ceDiCosts = this.SuppliersReference.AsNoTracking()
                .Where(w => itemIds.Contains(w.Item) && w.Supplier == ceDiSupplierId)
                .ToArray()
                .GroupBy(g => g.Item)
                .ToDictionary(k => k.Key, v => v.First().LastPrice);

            var result = new List<GetItems_Result>();
            foreach (Items item in items)
            {
                // On a miss, TryGetValue leaves the out value at its default: null for entity
                // types and 0 for numbers. A missing row therefore shows as no price, zero stock
                // or zero cost instead of throwing.
                PriceTable price;
                prices.TryGetValue(item.ID, out price);
                double stock;
                stocks.TryGetValue(item.ID, out stock);
                ItemsCost cost;
                costs.TryGetValue(item.ID, out cost);
                ItemsCategories itemCategory = null;
                // Optional keys are looked up only when set; an id that points to a row that no
                // longer exists also leaves the name null.
                if (item.Category.HasValue)
                {
                    categories.TryGetValue(item.Category.Value, out itemCategory);
                }
                ItemsCategories itemMenuCategory = null;
                if (item.MenuCategory.HasValue)
                {
                    categories.TryGetValue(item.MenuCategory.Value, out itemMenuCategory);
                }
                Departments itemDepartment = null;
                if (item.Department.HasValue)
                {
                    departments.TryGetValue(item.Department.Value, out itemDepartment);
                }
                VAT itemVat;
                vats.TryGetValue(item.VAT, out itemVat);
                double promoPrice;
                // hasPromo tells an item with no running promotion apart from one whose promotion
                // price is 0.
                bool hasPromo = promoPrices.TryGetValue(item.ID, out promoPrice);
                double ceDiCost;
                ceDiCosts.TryGetValue(item.ID, out ceDiCost);

                // Without a price row, Price is null, PriceGroupID falls back to the requested
                // group (0 if none) and PriceTableId is 0. Example: priceGroupId 3 with no row for
                // the item gives Price null, PriceGroupID 3, PriceTableId 0.
                result.Add(new GetItems_Result
                {
                    ID = item.ID,
                    ItemCode = item.ItemCode,
                    Description = item.Description,
                    Brand = item.Brand,
                    UM = item.UM,
                    Type = item.Type,
                    State = item.State,
                    Promo = item.Promo,
                    MRP = item.MRP,
                    PxC = item.PxC,
                    SxP = item.SxP,
                    CxS = item.CxS,
                    SellType = item.SellType,
                    Price = price == null ? (decimal?)null : (decimal)price.Price,
                    PriceGroupID = price == null ? priceGroupId.GetValueOrDefault() : price.PriceGroupID,
                    PriceTableId = price == null ? 0 : price.ID,
                    DepartmentID = item.Department.GetValueOrDefault(),
                    Department = itemDepartment == null ? null : itemDepartment.Department,
                    VatId = item.VAT,
                    VatCode = itemVat == null ? null : itemVat.VatCode,
                    VatValue = itemVat == null ? 0 : (decimal)itemVat.VatValue,
                    Quantity = (decimal)stock,
                    WarehouseId = warehouseId.GetValueOrDefault(),
                    AvgCost = cost == null ? 0 : cost.AvgCost,
                    LastCost = cost == null ? 0 : cost.LastCost,
                    ListCost = cost == null ? 0 : cost.ListCost.GetValueOrDefault(),
                    PriceDiscount = hasPromo ? (decimal)promoPrice : (decimal?)null,
                    CategoryID = item.Category.GetValueOrDefault(),
                    Category = itemCategory == null ? null : itemCategory.Category,
                    MenuCategoryID = item.MenuCategory.GetValueOrDefault(),
                    MenuCategory = itemMenuCategory == null ? null : itemMenuCategory.Category,
                    CediCost = ceDiCost,
                    Variant1 = item.Variant1,
                    Variant2 = item.Variant2
                });
            }
            return result;
        }

        /// <summary>
        /// Number of items that GetItems returns over all pages for the same filters, as a single value.
        /// </summary>
        public IEnumerable<int?> GetItemsCount(long? priceGroupId, long? warehouseId,
            long? itemId, int? um, int? itemType, int? state, bool? inPromo, decimal? mrp, string brand, int? sellType,
            long? vatId, long? supplierId, bool? withStock, string plu, int? family, long? balance, bool? trasmitted,
            long? subCategory, long? category, long? department, long? cashCategory, string barcode, string itemCode,
            string description, int? priceVariation, int? promoVariation, string suppRef, long? menuCategory,
            long? menuSubCategory, bool? withMenuCategory)
        {
            // The same filter chain without ordering or paging, so the count equals the rows
            // GetItems returns across all pages for the same arguments. It is wrapped in a
            // one-element sequence and is never empty.
            int count = this.FilterItems(priceGroupId, warehouseId, itemId, um, itemType, state, inPromo, mrp, brand,
                    sellType, vatId, supplierId, withStock, plu, family, balance, trasmitted, subCategory, category,
                    department, cashCategory, barcode, itemCode, description, priceVariation, promoVariation, suppRef,
                    menuCategory, menuSubCategory, withMenuCategory)
                .Count();
            return new int?[] { count };
        }

        /// <summary>
        /// Each non-null filter adds one Where, so all given filters combine with AND. Empty
        /// strings count as no filter, and Contains is translated to a substring match in SQL.
        /// Nothing runs until the caller enumerates or counts the query.
        /// </summary>
        private IQueryable<Items> FilterItems(long? priceGroupId, long? warehouseId,
            long? itemId, int? um, int? itemType, int? state, bool? inPromo, decimal? mrp, string brand, int? sellType,
            long? vatId, long? supplierId, bool? withStock, string plu, int? family, long? balance, bool? trasmitted,
            long? subCategory, long? category, long? department, long? cashCategory, string barcode, string itemCode,
            string description, int? priceVariation, int? promoVariation, string suppRef, long? menuCategory,
            long? menuSubCategory, bool? withMenuCategory)
        {
            IQueryable<Items> query = this.Items.AsNoTracking();
            if (itemId.HasValue)
            {
                query = query.Where(w => w.ID == itemId.Value);
            }
            if (um.HasValue)
            {
                query = query.Where(w => w.UM == um.Value);
            }
            if (itemType.HasValue)
            {
                query = query.Where(w => w.Type == itemType.Value);
            }
            if (state.HasValue)
            {
                query = query.Where(w => w.State == state.Value);
            }
            if (inPromo.HasValue)
            {
                query = query.Where(w => w.Promo == inPromo.Value);
            }
            if (mrp.HasValue)
            {
                query = query.Where(w => w.MRP == mrp.Value);
            }
            if (!string.IsNullOrEmpty(brand))
            {
                query = query.Where(w => w.Brand.Contains(brand));
            }
            if (sellType.HasValue)
            {
                query = query.Where(w => w.SellType == sellType.Value);
            }
            // VAT and supplier ids of 0 or less mean no filter, unlike the other id filters, where
            // any value given applies.
            if (vatId.HasValue && vatId.Value > 0)
            {
                query = query.Where(w => w.VAT == vatId.Value);
            }
            if (supplierId.HasValue && supplierId.Value > 0)
            {
                query = query.Where(w => this.SuppliersReference.Any(a => a.Item == w.ID && a.Supplier == supplierId.Value));
            }
            // Only true filters; false and null keep items with and without stock. The sum is cast
            // to double? so an item with no stock rows sums to null, which is not greater than 0,
            // and the item is dropped.
            if (withStock == true)
            {
                query = query.Where(w => this.ItemStocks.Where(s => s.ItemId == w.ID && s.WarehouseId == warehouseId).Sum(s => (double?)s.Quantity) > 0);
            }
            // A plu that does not parse as a whole number applies no PLU filter rather than
            // failing.
            int pluNumber;
            if (!string.IsNullOrEmpty(plu) && int.TryParse(plu, out pluNumber))
            {
                query = query.Where(w => this.PLUTable.Any(a => a.ItemID == w.ID && a.PLU == pluNumber));
            }
            if (family.HasValue)
            {
                query = query.Where(w => this.PLUTable.Any(a => a.ItemID == w.ID && a.Family == family.Value));
            }
            if (balance.HasValue)
            {
                query = query.Where(w => this.PLUTable.Any(a => a.ItemID == w.ID && a.BalanceID == balance.Value));
            }
            if (trasmitted.HasValue)
            {
                query = query.Where(w => w.Trasmitted == trasmitted.Value);
            }
            // subCategory matches the item's own category exactly. category below also accepts
            // items whose category has it as MainCategory, so one level of subcategories is
            // included. When both are given, both must hold.
            if (subCategory.HasValue)
            {
                query = query.Where(w => w.Category == subCategory.Value);
            }
            if (category.HasValue)
            {
                query = query.Where(w => w.Category == category.Value
                    || this.ItemsCategories.Any(a => a.ID == w.Category && a.MainCategory == category.Value));
            }
            if (department.HasValue)
            {
                query = query.Where(w => w.Department == department.Value);
            }
            if (cashCategory.HasValue)
            {
                query = query.Where(w => w.CashCategory == cashCategory.Value);
            }
            if (!string.IsNullOrEmpty(barcode))
            {
                query = query.Where(w => this.Barcodes.Any(a => a.ItemId == w.ID && a.Barcode == barcode));
            }
            if (!string.IsNullOrEmpty(itemCode))
            {
                query = query.Where(w => w.ItemCode.Contains(itemCode));
            }
            if (!string.IsNullOrEmpty(description))
            {
                query = query.Where(w => w.Description.Contains(description));
            }
            // A null flag on the item counts as false. Example: priceVariation 0 keeps items with
            // false or null, and any nonzero value keeps only items with true.
            if (priceVariation.HasValue)
            {
                bool flag = priceVariation.Value != 0;
                query = query.Where(w => (w.PriceVariation ?? false) == flag);
            }
            if (promoVariation.HasValue)
            {
                bool flag = promoVariation.Value != 0;
                query = query.Where(w => (w.PromoVariation ?? false) == flag);
            }
            if (!string.IsNullOrEmpty(suppRef))
            {
                query = query.Where(w => this.SuppliersReference.Any(a => a.Item == w.ID && a.Reference == suppRef));
            }
            // The menu filters mirror the category pair above: menuSubCategory matches exactly,
            // and menuCategory also accepts direct children through MainCategory.
            if (menuSubCategory.HasValue)
            {
                query = query.Where(w => w.MenuCategory == menuSubCategory.Value);
            }
            if (menuCategory.HasValue)
            {
                query = query.Where(w => w.MenuCategory == menuCategory.Value
                    || this.ItemsCategories.Any(a => a.ID == w.MenuCategory && a.MainCategory == menuCategory.Value));
            }
            // Only true filters; false does not select items without a menu category.
            if (withMenuCategory == true)
            {
                query = query.Where(w => w.MenuCategory != null);
            }
            return query;
        }

        /// <summary>
        /// Lowest discounted price per item among the sell promotions that are active, confirmed, not
        /// expired and running now.
        /// </summary>
        private Dictionary<long, double> RunningPromoPrices(List<long> itemIds)
        {
            // Promotion bounds are compared as ticks of the local clock, so the period columns
            // hold tick counts, and both bounds are inclusive.
            long now = DateTime.Now.Ticks;
            // Only the item id and price are read, then grouped in memory; Min keeps the lowest
            // price when overlapping promotions cover the same item. Example: running promotions
            // at 2.50 and 1.99 give 1.99.
            return this.SellPromoDiscount.AsNoTracking()
                .Where(w => itemIds.Contains(w.ID_Item)
                    && w.SellPromo.Active && w.SellPromo.Confirmed && !w.SellPromo.Expired
                    && w.SellPromo.FromDateTime <= now && w.SellPromo.ToDateTime >= now)
                .Select(s => new { s.ID_Item, s.PriceDiscount })
                .ToArray()
                .GroupBy(g => g.ID_Item)
                .ToDictionary(k => k.Key, v => v.Min(m => m.PriceDiscount));
        }

        /// <summary>
        /// The first price row of each item in the price group.
        /// </summary>
        private Dictionary<long, PriceTable> PricesOf(List<long> itemIds, long? priceGroupId)
        {
            // Grouping in memory and taking First leaves one price row per item when the group
            // holds several for it, so the dictionary never sees a repeated key.
            return this.PriceTable.AsNoTracking()
                .Where(w => itemIds.Contains(w.ItemID) && w.PriceGroupID == priceGroupId)
                .ToArray()
                .GroupBy(g => g.ItemID)
                .ToDictionary(k => k.Key, v => v.First());
        }

        /// <summary>
        /// The stock of each item in the warehouse, summed over its stock rows.
        /// </summary>
        private Dictionary<long, double> StocksOf(List<long> itemIds, long? warehouseId)
        {
            // An item's stock rows in the warehouse are added together; items without rows are
            // absent, and callers read them as 0.
            return this.ItemStocks.AsNoTracking()
                .Where(w => itemIds.Contains(w.ItemId) && w.WarehouseId == warehouseId)
                .ToArray()
                .GroupBy(g => g.ItemId)
                .ToDictionary(k => k.Key, v => v.Sum(s => s.Quantity));
        }
    }
}
