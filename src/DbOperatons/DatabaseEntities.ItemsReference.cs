/*
 * Lists supplier references page by page, each joined to its item and filled out with price,
 * stock, supplier name, department, VAT and the running sell promotion. FilterItemsReference
 * builds the reference query from the given filters. GetItemsReference joins it to Items, orders
 * and pages it, and loads each lookup once for the page. GetItemsReferenceCount counts the same
 * join, so paging and total agree. Price, stock and promo values come from the helpers shared with
 * the item list, so both lists report the same figures for an item.
 */
using System.Collections.Generic;
using System.Linq;

namespace DbManager.DbOperatons
{
    public partial class DatabaseEntities
    {
        /// <summary>
        /// One page (ordered by item code, starting at row startRow) of supplier references with their item,
        /// the price of the price group, the stock of the warehouse, the supplier's purchase prices and the
        /// running sell promotion. Every filter left null is not applied; text filters match a part of the
        /// text; plu is the PLU number of the item.
        /// </summary>
        public IEnumerable<GetItemsReference_Result> GetItemsReference(int startRow, int rowCount, long? warehouseId, long? priceGroupId,
            long? itemId, long? supplierId, string barcode, string itemCode, string reference, string description, string plu)
        {
            // The inner join drops references whose item row does not exist. Ordering by reference
            // ID after item code keeps pages stable when one item has several supplier references.
            var rows = this.FilterItemsReference(itemId, supplierId, barcode, itemCode, reference, description, plu)
                .Join(this.Items, r => r.Item, i => i.ID, (r, i) => new { Reference = r, Item = i })
                .OrderBy(o => o.Item.ItemCode)
                .ThenBy(o => o.Reference.ID)
                .Skip(startRow)
                .Take(rowCount)
                .ToArray();
            if (rows.Length == 0)
            {
                return new GetItemsReference_Result[0];
            }

            // Distinct matters here because one item can appear on several rows, once per supplier
            // reference.
            List<long> itemIds = rows.Select(s => s.Item.ID).Distinct().ToList();
            List<long> supplierIds = rows.Select(s => s.Reference.Supplier).Distinct().ToList();
            List<long> departmentIds = rows.Where(w => w.Item.Department.HasValue).Select(s => s.Item.Department.Value).Distinct().ToList();
            List<long> vatIds = rows.Select(s => s.Item.VAT).Distinct().ToList();

            Dictionary<long, PriceTable> prices = PricesOf(itemIds, priceGroupId);
            Dictionary<long, double> stocks = StocksOf(itemIds, warehouseId);
            // Only the supplier's Society text is kept, as its display name; a reference to a
            // supplier with no row gets a null Supplier.
            Dictionary<long, string> suppliers = this.Suppliers.AsNoTracking()
                .Where(w => supplierIds.Contains(w.ID))
                .ToDictionary(k => k.ID, v => v.Society);
            Dictionary<long, string> departments = this.Departments.AsNoTracking()
                .Where(w => departmentIds.Contains(w.ID))
                .ToDictionary(k => k.ID, v => v.Department);
            Dictionary<long, VAT> vats = this.VAT.AsNoTracking()
                .Where(w => vatIds.Contains(w.ID))
                .ToDictionary(k => k.ID);
            Dictionary<long, double> promoPrices = this.RunningPromoPrices(itemIds);

            var result = new List<GetItemsReference_Result>();
            foreach (var row in rows)
            {
                Items item = row.Item;
                SuppliersReference supplierReference = row.Reference;
                PriceTable price;
                prices.TryGetValue(item.ID, out price);
                double stock;
                stocks.TryGetValue(item.ID, out stock);
                string supplier;
                suppliers.TryGetValue(supplierReference.Supplier, out supplier);
                string department = null;
                if (item.Department.HasValue)
                {
                    departments.TryGetValue(item.Department.Value, out department);
                }
                VAT itemVat;
                vats.TryGetValue(item.VAT, out itemVat);
                double promoPrice;
                // inPromoSell is the sell-side promotion from the promotion tables and is
                // independent of the buy-side InPromo flag stored on the reference.
                bool inPromoSell = promoPrices.TryGetValue(item.ID, out promoPrice);

                // ID is the reference's own id, and the item's id goes in ItemId. PricePromoBuy is
                // filled only while the reference is flagged InPromo and is null otherwise, even
                // if a price is stored.
                result.Add(new GetItemsReference_Result
                {
                    ID = supplierReference.ID,
                    ItemId = item.ID,
                    ItemCode = item.ItemCode,
                    Description = item.Description,
                    UM = item.UM,
                    ItemType = item.Type,
                    State = item.State,
                    MRP = item.MRP,
                    PxC = item.PxC,
                    CxS = item.CxS,
                    SxP = item.SxP,
                    SMax = item.SMax,
                    SMin = item.SMin,
                    SellType = item.SellType,
                    Price = price == null ? (decimal?)null : (decimal)price.Price,
                    PriceGroupID = price == null ? priceGroupId.GetValueOrDefault() : price.PriceGroupID,
                    PriceTableID = price == null ? 0 : price.ID,
                    Department = department,
                    VatID = item.VAT,
                    VatCode = itemVat == null ? null : itemVat.VatCode,
                    VatValue = itemVat == null ? 0 : (decimal)itemVat.VatValue,
                    Quantity = (decimal)stock,
                    Reference = supplierReference.Reference,
                    SupplierID = supplierReference.Supplier,
                    Supplier = supplier,
                    AvgPrice = (decimal)supplierReference.AvgPrice,
                    LastPrice = (decimal)supplierReference.LastPrice,
                    ListPrice = (decimal)supplierReference.ListPrice,
                    InPromoBuy = supplierReference.InPromo,
                    PricePromoBuy = supplierReference.InPromo ? (decimal)supplierReference.PricePromo : (decimal?)null,
                    InPromoSell = inPromoSell,
                    SellPricePromo = inPromoSell ? (decimal)promoPrice : (decimal?)null,
                    Variant1 = item.Variant1,
                    Variant2 = item.Variant2
                });
            }
            return result;
        }

        /// <summary>
        /// Number of rows that GetItemsReference returns over all pages for the same filters, as a single value.
        /// </summary>
        public IEnumerable<int?> GetItemsReferenceCount(long? itemId, long? supplierId, string barcode, string itemCode,
            string reference, string description, string plu)
        {
            // Projects back to the reference after the join, so Count runs in the database over
            // exactly the rows GetItemsReference pages.
            int count = this.FilterItemsReference(itemId, supplierId, barcode, itemCode, reference, description, plu)
                .Join(this.Items, r => r.Item, i => i.ID, (r, i) => r)
                .Count();
            return new int?[] { count };
        }

        /// <summary>
        /// Conditions on item fields are written as Any subqueries on Items because the filter runs
        /// on references before the join. All given filters combine with AND, and empty strings
        /// count as no filter.
        /// </summary>
        private IQueryable<SuppliersReference> FilterItemsReference(long? itemId, long? supplierId, string barcode, string itemCode,
            string reference, string description, string plu)
        {
            IQueryable<SuppliersReference> query = this.SuppliersReference.AsNoTracking();
            if (itemId.HasValue)
            {
                query = query.Where(w => w.Item == itemId.Value);
            }
            // A supplierId of 0 or less means all suppliers.
            if (supplierId.HasValue && supplierId.Value > 0)
            {
                query = query.Where(w => w.Supplier == supplierId.Value);
            }
            if (!string.IsNullOrEmpty(barcode))
            {
                query = query.Where(w => this.Barcodes.Any(a => a.ItemId == w.Item && a.Barcode == barcode));
            }
            if (!string.IsNullOrEmpty(itemCode))
            {
                query = query.Where(w => this.Items.Any(a => a.ID == w.Item && a.ItemCode.Contains(itemCode)));
            }
            if (!string.IsNullOrEmpty(reference))
            {
                query = query.Where(w => w.Reference.Contains(reference));
            }
            if (!string.IsNullOrEmpty(description))
            {
                query = query.Where(w => this.Items.Any(a => a.ID == w.Item && a.Description.Contains(description)));
            }
            int pluNumber;
            // A plu that is not a whole number is ignored rather than rejected.
            if (!string.IsNullOrEmpty(plu) && int.TryParse(plu, out pluNumber))
            {
                query = query.Where(w => this.PLUTable.Any(a => a.ItemID == w.Item && a.PLU == pluNumber));
            }
            return query;
        }
    }
}
