/*
 * Builds two read-only item listings with no-tracking queries. GetItemCatalog takes one page of
 * items, loads each related table in a single query filtered by that page's item IDs, and joins
 * the results in memory through dictionaries and a lookup. GenerateItemsForDevice loads every
 * barcode with its item plus one price group's prices and one warehouse's stocks. Both expand
 * items to one row per barcode.
 */
using System.Collections.Generic;
using System.Linq;

namespace DbManager.DbOperatons
{
    public partial class DatabaseEntities
    {
        /// <summary>
        /// Page currentPage (0-based, itemsPerPage items ordered by item code) of the item catalogue: one row
        /// per barcode of each item, or a single row without barcode for an item that has none. Null price
        /// group and warehouse mean the defaults of ServerConfig. Every row carries the total number of items.
        /// </summary>
        public IEnumerable<GetItemCatalog_Result> GetItemCatalog(int currentPage, int itemsPerPage, long? priceGroupId, long? warehouseId)
        {
            // Only the first ServerConfig row is read; with none, null arguments stay null.
            var config = this.ServerConfig.AsNoTracking().Select(s => new { s.DefaultPriceGroup, s.DefaultWarehouse }).FirstOrDefault();
            if (!priceGroupId.HasValue && config != null)
            {
                priceGroupId = config.DefaultPriceGroup;
            }
            if (!warehouseId.HasValue && config != null)
            {
                warehouseId = config.DefaultWarehouse;
            }

            // Counts all items, not the page; the same figure goes into every row.
            int totalItems = this.Items.Count();
            // Ordering by ItemCode and then ID fixes the order even when codes repeat, so pages do
            // not overlap; page 2 with 50 per page skips 100 items and returns items 101 to 150.
            Items[] items = this.Items.AsNoTracking()
                .OrderBy(o => o.ItemCode)
                .ThenBy(o => o.ID)
                .Skip(currentPage * itemsPerPage)
                .Take(itemsPerPage)
                .ToArray();
            // A page past the end or itemsPerPage 0 gives no items, and the empty result comes
            // back before any other query runs.
            if (items.Length == 0)
            {
                return new GetItemCatalog_Result[0];
            }

            List<long> itemIds = items.Select(s => s.ID).ToList();
            List<long> departmentIds = items.Where(w => w.Department.HasValue).Select(s => s.Department.Value).Distinct().ToList();
            List<long> vatIds = items.Select(s => s.VAT).Distinct().ToList();
            // Sorted by ID before grouping, so each item's rows follow barcode ID order; the
            // lookup yields an empty sequence for an item with none.
            ILookup<long, Barcodes> barcodes = this.Barcodes.AsNoTracking()
                .Where(w => itemIds.Contains(w.ItemId))
                .OrderBy(o => o.ID)
                .ToArray()
                .ToLookup(k => k.ItemId);
            Dictionary<long, double> prices = PricesOf(itemIds, priceGroupId).ToDictionary(k => k.Key, v => v.Value.Price);
            Dictionary<long, double> stocks = StocksOf(itemIds, warehouseId);
            // Only purchases in this warehouse with a supplier and positive Quantity count; per
            // item the latest EntryDate wins and ties go to the higher ID, so of entries dated 5
            // with IDs 10 and 12 and one dated 3, entry 12 is kept.
            var lastBuys = this.ItemLeadgerEntry.AsNoTracking()
                .Where(w => itemIds.Contains(w.ItemId) && w.WarehouseId == warehouseId && w.SupplierId != null && w.Quantity > 0)
                .Select(s => new { s.ItemId, s.EntryDate, s.Quantity, s.ID })
                .ToArray()
                .GroupBy(g => g.ItemId)
                .ToDictionary(k => k.Key, v => v.OrderByDescending(o => o.EntryDate).ThenByDescending(o => o.ID).First());
            Dictionary<long, string> departments = this.Departments.AsNoTracking()
                .Where(w => departmentIds.Contains(w.ID))
                .ToDictionary(k => k.ID, v => v.Department);
            Dictionary<long, VAT> vats = this.VAT.AsNoTracking()
                .Where(w => vatIds.Contains(w.ID))
                .ToDictionary(k => k.ID);
            Dictionary<long, double> promoPrices = this.RunningPromoPrices(itemIds);
            // A null ID or one matching no row gives a null name in every row.
            string priceGroupName = this.PriceGroups.AsNoTracking().Where(w => w.ID == priceGroupId).Select(s => s.PriceGroup).FirstOrDefault();
            string warehouseName = this.Warehouses.AsNoTracking().Where(w => w.ID == warehouseId).Select(s => s.Warehouse).FirstOrDefault();

            var result = new List<GetItemCatalog_Result>();
            foreach (Items item in items)
            {
                double price;
                // A missing price leaves 0, so Price is 0, while missing stock and promo prices
                // become null through the has flags.
                prices.TryGetValue(item.ID, out price);
                double stock;
                bool hasStock = stocks.TryGetValue(item.ID, out stock);
                double promoPrice;
                bool hasPromo = promoPrices.TryGetValue(item.ID, out promoPrice);
                string department = null;
                if (item.Department.HasValue)
                {
                    departments.TryGetValue(item.Department.Value, out department);
                }
                VAT itemVat;
                vats.TryGetValue(item.VAT, out itemVat);
                var lastBuy = lastBuys.ContainsKey(item.ID) ? lastBuys[item.ID] : null;

                Barcodes[] itemBarcodes = barcodes[item.ID].ToArray();
                // A single null element lets an item without barcodes still give one row with null
                // Barcode and Multiplier; three barcodes give three rows, so a page may hold more
                // rows than itemsPerPage.
                IEnumerable<Barcodes> barcodeRows = itemBarcodes.Length > 0 ? itemBarcodes : new Barcodes[] { null };
                foreach (Barcodes barcode in barcodeRows)
                {
                    // An UM value with no UMs member is written as its digits; the
                    // double-to-decimal casts throw OverflowException for NaN or out-of-range
                    // values.
                    result.Add(new GetItemCatalog_Result
                    {
                        ID = item.ID,
                        ItemCode = item.ItemCode,
                        Description = item.Description,
                        PxC = item.PxC,
                        UM = ((global::Common.Enum.UMs)item.UM).ToString(),
                        VatCode = itemVat == null ? null : itemVat.VatCode,
                        VatValue = itemVat == null ? (decimal?)null : (decimal)itemVat.VatValue,
                        Department = department,
                        CategoryItem = item.CategoryItem,
                        Price = (decimal)price,
                        PriceGroup = priceGroupName,
                        PricePromo = hasPromo ? (decimal)promoPrice : (decimal?)null,
                        Stock = hasStock ? (decimal)stock : (decimal?)null,
                        LastBuyDate = lastBuy == null ? (long?)null : lastBuy.EntryDate,
                        LastBuyQuantity = lastBuy == null ? 0 : (decimal)lastBuy.Quantity,
                        WarehouseName = warehouseName,
                        Barcode = barcode == null ? null : barcode.Barcode,
                        Multiplier = barcode == null ? (decimal?)null : (decimal)barcode.Multiplier,
                        TotalItems = totalItems
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// One row per barcode of every item, with the price of the price group and the stock of the
        /// warehouse, for the export to external devices.
        /// </summary>
        public IEnumerable<GenerateItemsForDevice_Result> GenerateItemsForDevice(long? priceGroupId, long? warehouseId)
        {
            // The inner join drops items without barcodes and barcodes with no matching item;
            // nothing is paged, so the whole barcode set is loaded.
            var rows = this.Barcodes.AsNoTracking()
                .Join(this.Items, b => b.ItemId, i => i.ID, (b, i) => new { b.Barcode, b.ItemId, i.ItemCode, i.ShortDescription, i.UM })
                .OrderBy(o => o.ItemCode)
                .ThenBy(o => o.Barcode)
                .ToArray();
            // Unlike GetItemCatalog, null arguments get no ServerConfig default; with several
            // price rows for one item, the first returned is used.
            Dictionary<long, double> prices = this.PriceTable.AsNoTracking()
                .Where(w => w.PriceGroupID == priceGroupId)
                .ToArray()
                .GroupBy(g => g.ItemID)
                .ToDictionary(k => k.Key, v => v.First().Price);
            // Stock is the sum of the item's ItemStocks rows in the warehouse: 4 and 6 give 10.
            Dictionary<long, double> stocks = this.ItemStocks.AsNoTracking()
                .Where(w => w.WarehouseId == warehouseId)
                .ToArray()
                .GroupBy(g => g.ItemId)
                .ToDictionary(k => k.Key, v => v.Sum(s => s.Quantity));

            var result = new List<GenerateItemsForDevice_Result>();
            foreach (var row in rows)
            {
                double price;
                // Items missing from either map get a null Price or Quantity rather than zero.
                bool hasPrice = prices.TryGetValue(row.ItemId, out price);
                double stock;
                bool hasStock = stocks.TryGetValue(row.ItemId, out stock);
                result.Add(new GenerateItemsForDevice_Result
                {
                    ItemCode = row.ItemCode,
                    ShortDescription = row.ShortDescription,
                    UM = row.UM,
                    Barcode = row.Barcode,
                    Price = hasPrice ? (decimal)price : (decimal?)null,
                    Quantity = hasStock ? (decimal)stock : (decimal?)null
                });
            }
            return result;
        }
    }
}
