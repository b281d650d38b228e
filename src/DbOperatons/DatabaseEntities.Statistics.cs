/*
 * Builds sales statistics for cash-barrier sales, totalled per item, supplier, department, cash
 * barrier, VAT rate or document date. Every public report first calls ReadSaleLines, which runs
 * one untracked query over the item lines of cash-barrier sale documents, filtered by date and
 * warehouse, and brings a narrow SaleLine projection into memory. Each report then loads the
 * items, departments, suppliers, rates or documents it needs into dictionaries and applies its own
 * ID filter, grouping, sums and ordering with LINQ to Objects. Comma-separated ID lists go through
 * ParseIdList, where an empty result means no filter, and StatisticDepartments only regroups the
 * rows of StatisticDepartmentsExtended.
 */
using System.Collections.Generic;
using System.Linq;

namespace DbManager.DbOperatons
{
    public partial class DatabaseEntities
    {
        /// <summary>
        /// A sold item line of a cash-barrier sale document, as read by the statistics.
        /// </summary>
        private class SaleLine
        {
            public long LineId { get; set; }
            public long DocumentId { get; set; }
            /// <summary>
            /// The date of the sale document rather than of the line; the mobile report groups on
            /// this exact value.
            /// </summary>
            public long Date { get; set; }
            /// <summary>
            /// Taken from the document header, while CashId and ItemId come from the line itself.
            /// </summary>
            public long? WarehouseId { get; set; }
            public long? CashId { get; set; }
            public long? ItemId { get; set; }
            public double Quantity { get; set; }
            public double TotalLine { get; set; }
            public double TotalLineNoVat { get; set; }
            public double TotalCost { get; set; }
            public double TotalDiscount { get; set; }
        }

        /// <summary>
        /// Sold item lines of confirmed and unconfirmed cash-barrier sales whose document date lies between
        /// fromTick and toTick (an open end when null) and whose warehouse is in the comma-separated list
        /// (every warehouse when the list is empty).
        /// </summary>
        private List<SaleLine> ReadSaleLines(long? fromTick, long? toTick, string warehouses)
        {
            // LineType is an int column, so the enum values are turned into int locals that the
            // query captures and compares directly.
            int itemLine = (int)global::Common.Enum.DocumentLineType.Item;
            int sellCash = (int)global::Common.Enum.DocumentType.SellCashBarrier;
            // An empty list here turns off the warehouse filter below.
            List<long> warehouseIds = ParseIdList(warehouses);
            // AsNoTracking keeps these read-only rows out of the change tracker; the filters are
            // added one by one and all run in the database when ToList executes.
            IQueryable<DocumentLines> query = this.DocumentLines.AsNoTracking()
                .Where(w => w.LineType == itemLine && w.Documents.Type == sellCash);
            if (fromTick.HasValue)
            {
                // Bounds are inclusive: with fromTick 100 and toTick 200, documents dated exactly
                // 100 or 200 are kept. The nullable is only unwrapped inside the branch where it
                // has a value.
                query = query.Where(w => w.Documents.Date >= fromTick.Value);
            }
            if (toTick.HasValue)
            {
                query = query.Where(w => w.Documents.Date <= toTick.Value);
            }
            // Whenever a warehouse list is given, documents without a warehouse are dropped,
            // because they can match no ID.
            if (warehouseIds.Count > 0)
            {
                // Contains on the local list is translated into an IN list in the SQL.
                query = query.Where(w => w.Documents.WarehouseId.HasValue && warehouseIds.Contains(w.Documents.WarehouseId.Value));
            }
            // Projecting inside the query fetches only these columns instead of whole
            // DocumentLines and Documents entities. The result is materialized so that callers can
            // enumerate it several times.
            return query.Select(s => new SaleLine
                {
                    LineId = s.ID,
                    DocumentId = s.DocumentId,
                    Date = s.Documents.Date,
                    WarehouseId = s.Documents.WarehouseId,
                    CashId = s.CashId,
                    ItemId = s.ItemId,
                    Quantity = s.Quantity,
                    TotalLine = s.TotalLine,
                    TotalLineNoVat = s.TotalLineNoVat,
                    TotalCost = s.TotalCost,
                    TotalDiscount = s.TotalDiscount
                })
                .ToList();
        }

        /// <summary>
        /// The IDs of a comma-separated list; blanks and non-numbers are skipped.
        /// </summary>
        private static List<long> ParseIdList(string ids)
        {
            // Null, empty or blank input gives an empty list, which every caller reads as no
            // filter.
            if (string.IsNullOrWhiteSpace(ids))
            {
                return new List<long>();
            }
            var result = new List<long>();
            // Example: " 1, 2,x,,3" gives 1, 2 and 3. Duplicates are kept, and a list of only
            // non-numbers such as "a,b" comes out empty, so it also selects everything.
            foreach (string part in ids.Split(','))
            {
                long id;
                if (long.TryParse(part.Trim(), out id))
                {
                    result.Add(id);
                }
            }
            return result;
        }

        /// <summary>
        /// Loads the items with the given IDs into a dictionary keyed by ID. The IDs are made
        /// distinct first to keep the query's IN list short, and IDs with no item row are simply
        /// absent from the result.
        /// </summary>
        private Dictionary<long, Items> ReadItems(IEnumerable<long> itemIds)
        {
            List<long> ids = itemIds.Distinct().ToList();
            return this.Items.AsNoTracking().Where(w => ids.Contains(w.ID)).ToDictionary(k => k.ID);
        }

        /// <summary>
        /// Sales totals per item; itemIds is a comma-separated list of items (every item when empty).
        /// </summary>
        public IEnumerable<StatisticItems_Result> StatisticItems(long? fromTick, long? toTick, string itemIds, string warehouses)
        {
            // The item filter is applied in memory after all sale lines of the period and
            // warehouses have been read, and lines without an item are dropped.
            List<long> wanted = ParseIdList(itemIds);
            List<SaleLine> lines = this.ReadSaleLines(fromTick, toTick, warehouses)
                .Where(w => w.ItemId.HasValue && (wanted.Count == 0 || wanted.Contains(w.ItemId.Value)))
                .ToList();
            Dictionary<long, Items> items = this.ReadItems(lines.Select(s => s.ItemId.Value));
            // Each group sums one item's lines. The ordering uses the default string comparer, so
            // rows without an item code come first.
            return lines.GroupBy(g => g.ItemId.Value)
                .Select(s =>
                {
                    Items item;
                    // A sold item missing from Items still gets a row, with a null code and
                    // description and UM 0.
                    items.TryGetValue(s.Key, out item);
                    return new StatisticItems_Result
                    {
                        ItemId = s.Key,
                        ItemCode = item == null ? null : item.ItemCode,
                        Description = item == null ? null : item.Description,
                        UM = item == null ? 0 : item.UM,
                        Quantity = s.Sum(x => x.Quantity),
                        TotalSell = s.Sum(x => x.TotalLine),
                        TotalSellNoVat = s.Sum(x => x.TotalLineNoVat),
                        TotalCost = s.Sum(x => x.TotalCost),
                        TotalDiscount = s.Sum(x => x.TotalDiscount)
                    };
                })
                .OrderBy(o => o.ItemCode)
                .ToList();
        }

        /// <summary>
        /// Sales totals per supplier and item: every sold item counts for each supplier it has a
        /// reference of. A null or zero supplierId takes every supplier.
        /// </summary>
        public IEnumerable<StatisticSuppliersExtended_Result> StatisticSuppliersExtended(long? fromTick, long? toTick, long? supplierId, string warehouses)
        {
            // Only lines with an item can be matched to supplier references.
            List<SaleLine> lines = this.ReadSaleLines(fromTick, toTick, warehouses).Where(w => w.ItemId.HasValue).ToList();
            List<long> itemIds = lines.Select(s => s.ItemId.Value).Distinct().ToList();
            Dictionary<long, Items> items = this.ReadItems(itemIds);
            // References are read only for items sold in the period; an item with no reference
            // yields no row, so its sales do not appear in this report.
            IQueryable<SuppliersReference> references = this.SuppliersReference.AsNoTracking().Where(w => itemIds.Contains(w.Item));
            if (supplierId.HasValue && supplierId.Value > 0)
            {
                // A supplierId of 0 or less is treated like null and keeps every supplier.
                references = references.Where(w => w.Supplier == supplierId.Value);
            }
            // Distinct on (Item, Supplier) stops duplicate reference rows of the same pair from
            // counting the sales twice. An item with two suppliers still appears once per
            // supplier: 3 units of item 7 referenced by suppliers 10 and 12 give two rows of
            // Quantity 3, so summing this report over suppliers can exceed the real sales.
            var itemSuppliers = references.Select(s => new { s.Item, s.Supplier }).Distinct().ToArray();
            List<long> supplierIds = itemSuppliers.Select(s => s.Supplier).Distinct().ToList();
            Dictionary<long, string> societies = this.Suppliers.AsNoTracking()
                .Where(w => supplierIds.Contains(w.ID))
                .ToDictionary(k => k.ID, v => v.Society);

            var result = new List<StatisticSuppliersExtended_Result>();
            // Each pair rescans all sale lines, so the work grows with the number of pairs times
            // the number of lines.
            foreach (var pair in itemSuppliers)
            {
                SaleLine[] itemLines = lines.Where(w => w.ItemId.Value == pair.Item).ToArray();
                Items item;
                items.TryGetValue(pair.Item, out item);
                string society;
                // A supplier missing from Suppliers leaves Society null, and such rows sort first.
                societies.TryGetValue(pair.Supplier, out society);
                result.Add(new StatisticSuppliersExtended_Result
                {
                    SupplierID = pair.Supplier,
                    Society = society,
                    ItemID = pair.Item,
                    ItemCode = item == null ? null : item.ItemCode,
                    Description = item == null ? null : item.Description,
                    UM = item == null ? 0 : item.UM,
                    Quantity = itemLines.Sum(x => x.Quantity),
                    TotalSell = itemLines.Sum(x => x.TotalLine),
                    TotalSellNoVat = itemLines.Sum(x => x.TotalLineNoVat),
                    TotalCost = itemLines.Sum(x => x.TotalCost),
                    TotalDiscount = itemLines.Sum(x => x.TotalDiscount)
                });
            }
            return result.OrderBy(o => o.Society).ThenBy(o => o.ItemCode).ToList();
        }

        /// <summary>
        /// Sales totals per department and item; departments is a comma-separated list (every department
        /// when empty). CounterQ is the number of sold lines.
        /// </summary>
        public IEnumerable<StatisticDepartmentsExtended_Result> StatisticDepartmentsExtended(long? fromTick, long? toTick, string departments, string warehouses)
        {
            // These are Departments.ID values, compared with the department taken from each sold
            // item rather than with anything stored on the lines.
            List<long> wanted = ParseIdList(departments);
            List<SaleLine> lines = this.ReadSaleLines(fromTick, toTick, warehouses).Where(w => w.ItemId.HasValue).ToList();
            Dictionary<long, Items> items = this.ReadItems(lines.Select(s => s.ItemId.Value));
            // The whole Departments table is read into an ID-to-name lookup.
            Dictionary<long, string> names = this.Departments.AsNoTracking().ToDictionary(k => k.ID, v => v.Department);

            return lines
                .Select(s =>
                {
                    Items item;
                    items.TryGetValue(s.ItemId.Value, out item);
                    // A missing item, or an item without a department, maps to department 0.
                    // Listing 0 in departments therefore selects those lines, and unless a
                    // Departments row has ID 0 their Department is null.
                    return new { Line = s, Item = item, DepartmentId = item == null ? 0 : item.Department.GetValueOrDefault() };
                })
                .Where(w => wanted.Count == 0 || wanted.Contains(w.DepartmentId))
                .GroupBy(g => new { g.DepartmentId, ItemId = g.Line.ItemId.Value })
                .Select(s =>
                {
                    Items item = s.First().Item;
                    string department;
                    names.TryGetValue(s.Key.DepartmentId, out department);
                    // CounterQ counts lines, not units: three lines of 2 units each give CounterQ
                    // 3 and Quantity 6.
                    return new StatisticDepartmentsExtended_Result
                    {
                        DepartmentID = s.Key.DepartmentId,
                        Department = department,
                        ItemID = s.Key.ItemId,
                        ItemCode = item == null ? null : item.ItemCode,
                        Description = item == null ? null : item.Description,
                        UM = item == null ? 0 : item.UM,
                        CounterQ = s.Count(),
                        Quantity = s.Sum(x => x.Line.Quantity),
                        TotalSell = s.Sum(x => x.Line.TotalLine),
                        TotalSellNoVat = s.Sum(x => x.Line.TotalLineNoVat),
                        TotalCost = s.Sum(x => x.Line.TotalCost),
                        TotalDiscount = s.Sum(x => x.Line.TotalDiscount)
                    };
                })
                .OrderBy(o => o.Department)
                .ThenBy(o => o.ItemCode)
                .ToList();
        }

        /// <summary>
        /// Sales totals per department; departments is a comma-separated list (every department when empty).
        /// </summary>
        public IEnumerable<StatisticDepartments_Result> StatisticDepartments(long? fromTick, long? toTick, string departments, string warehouses)
        {
            // Runs the extended report and regroups its rows by department, so the filters and the
            // department-0 rule are the same. Every row of a group carries the same Department
            // name, so the first one is taken. Quantity and CounterQ are not carried into this
            // summary.
            return this.StatisticDepartmentsExtended(fromTick, toTick, departments, warehouses)
                .GroupBy(g => g.DepartmentID)
                .Select(s => new StatisticDepartments_Result
                {
                    DepartmentID = s.Key,
                    Department = s.First().Department,
                    TotalSell = s.Sum(x => x.TotalSell),
                    TotalSellNoVat = s.Sum(x => x.TotalSellNoVat),
                    TotalCost = s.Sum(x => x.TotalCost),
                    TotalDiscount = s.Sum(x => x.TotalDiscount)
                })
                .OrderBy(o => o.Department)
                .ToList();
        }

        /// <summary>
        /// Sales and payment totals per cash barrier; cashes is a comma-separated list (every cash barrier
        /// when empty). The payments of a sale document count for the cash barrier of its lines.
        /// </summary>
        public IEnumerable<StatisticCash_Result> StatisticCash(long? fromTick, long? toTick, string cashes, string warehouses)
        {
            // Only lines with a cash barrier are kept, and the cashes filter is compared with the
            // line's CashId.
            List<long> wanted = ParseIdList(cashes);
            List<SaleLine> lines = this.ReadSaleLines(fromTick, toTick, warehouses)
                .Where(w => w.CashId.HasValue && (wanted.Count == 0 || wanted.Contains(w.CashId.Value)))
                .ToList();
            // Payment amounts are read from the document header, so the sale documents behind the
            // kept lines are loaded once as whole entities.
            List<long> documentIds = lines.Select(s => s.DocumentId).Distinct().ToList();
            Dictionary<long, Documents> documents = this.Documents.AsNoTracking()
                .Where(w => documentIds.Contains(w.ID))
                .ToDictionary(k => k.ID);
            Dictionary<long, string> cashNames = this.CashBarrier.AsNoTracking().ToDictionary(k => k.ID, v => v.CashName);

            return lines.GroupBy(g => g.CashId.Value)
                .Select(s =>
                {
                    // Distinct makes each document count once per cash barrier, however many lines
                    // it has there. A document whose lines sit on two cash barriers adds its full
                    // payments to both: a document paid 50 in cash with lines on cash 1 and cash 2
                    // adds 50 to PaymentCash of each.
                    Documents[] cashDocuments = s.Select(x => x.DocumentId).Distinct()
                        .Where(id => documents.ContainsKey(id))
                        .Select(id => documents[id])
                        .ToArray();
                    string cashName;
                    // An unknown cash ID leaves CashName null, and such rows sort first.
                    cashNames.TryGetValue(s.Key, out cashName);
                    return new StatisticCash_Result
                    {
                        CashID = s.Key,
                        CashName = cashName,
                        PaymentCash = cashDocuments.Sum(x => x.PaymentCash.GetValueOrDefault()),
                        PaymentPos = cashDocuments.Sum(x => x.PaymentPos.GetValueOrDefault()),
                        PaymentTicket = cashDocuments.Sum(x => x.PaymentTicket.GetValueOrDefault()),
                        PaymentFidelity = cashDocuments.Sum(x => x.PaymentFidelity.GetValueOrDefault()),
                        PaymentBankCheck = cashDocuments.Sum(x => x.PaymentBankCheck.GetValueOrDefault()),
                        Credits = cashDocuments.Sum(x => x.Credits.GetValueOrDefault()),
                        TotalTicketInvoice = cashDocuments.Sum(x => x.TotalTicketInvoice.GetValueOrDefault()),
                        TotalSell = s.Sum(x => x.TotalLine),
                        TotalSellNoVat = s.Sum(x => x.TotalLineNoVat),
                        TotalCost = s.Sum(x => x.TotalCost),
                        TotalDiscount = s.Sum(x => x.TotalDiscount)
                    };
                })
                .OrderBy(o => o.CashName)
                .ToList();
        }

        /// <summary>
        /// Sales totals per VAT rate of the sold items; vats is a comma-separated list (every rate when empty).
        /// </summary>
        public IEnumerable<StatisticVat_Result> StatisticVat(long? fromTick, long? toTick, string vats, string warehouses)
        {
            // vats holds VAT rate IDs, matched against each item's VAT rather than against rate
            // values or codes.
            List<long> wanted = ParseIdList(vats);
            List<SaleLine> lines = this.ReadSaleLines(fromTick, toTick, warehouses).Where(w => w.ItemId.HasValue).ToList();
            Dictionary<long, Items> items = this.ReadItems(lines.Select(s => s.ItemId.Value));
            Dictionary<long, VAT> rates = this.VAT.AsNoTracking().ToDictionary(k => k.ID);

            // Unlike the other reports, this one drops lines whose item is not found, because
            // their rate is unknown. The vats filter is applied to the group keys after grouping.
            return lines
                .Where(w => items.ContainsKey(w.ItemId.Value))
                .GroupBy(g => items[g.ItemId.Value].VAT)
                .Where(w => wanted.Count == 0 || wanted.Contains(w.Key))
                .Select(s =>
                {
                    VAT rate;
                    // A rate ID missing from VAT gives a null VatCode and VatValue, and such rows
                    // sort first.
                    rates.TryGetValue(s.Key, out rate);
                    return new StatisticVat_Result
                    {
                        VatID = s.Key,
                        VatCode = rate == null ? null : rate.VatCode,
                        VatValue = rate == null ? (double?)null : rate.VatValue,
                        TotalSell = s.Sum(x => x.TotalLine),
                        TotalSellNoVat = s.Sum(x => x.TotalLineNoVat),
                        TotalCost = s.Sum(x => x.TotalCost),
                        TotalDiscount = s.Sum(x => x.TotalDiscount)
                    };
                })
                .OrderBy(o => o.VatCode)
                .ToList();
        }

        /// <summary>
        /// Cash-barrier sales per day, warehouse and department between fromTick and toTick; a warehouseId
        /// restricts them to that warehouse. Tick is the document date.
        /// </summary>
        public IEnumerable<MobileStatisticSellCashDepartment_Result> MobileStatisticSellCashDepartment(long? warehouseId, long fromTick, long toTick)
        {
            // The single warehouseId is turned into a one-ID list so that ReadSaleLines can filter
            // on it, and null gives no warehouse filter. Both ticks are required here, unlike in
            // the other reports.
            List<SaleLine> lines = this.ReadSaleLines(fromTick, toTick, warehouseId.HasValue ? warehouseId.Value.ToString() : null)
                .Where(w => w.ItemId.HasValue)
                .ToList();
            Dictionary<long, Items> items = this.ReadItems(lines.Select(s => s.ItemId.Value));
            // Departments and Warehouses are read whole into ID-to-name lookups.
            Dictionary<long, string> departments = this.Departments.AsNoTracking().ToDictionary(k => k.ID, v => v.Department);
            Dictionary<long, string> warehouses = this.Warehouses.AsNoTracking().ToDictionary(k => k.ID, v => v.Warehouse);

            // Rows are keyed by the exact document Date value, the warehouse, and the item's
            // department, which is 0 when the item is missing or has no department. Two documents
            // whose Date values differ therefore form separate rows.
            return lines
                .GroupBy(g => new
                {
                    g.Date,
                    g.WarehouseId,
                    DepartmentId = items.ContainsKey(g.ItemId.Value) ? items[g.ItemId.Value].Department.GetValueOrDefault() : 0
                })
                .Select(s =>
                {
                    string department;
                    departments.TryGetValue(s.Key.DepartmentId, out department);
                    // Lines of documents without a warehouse form their own group, with a null
                    // warehouse name.
                    string warehouse = null;
                    if (s.Key.WarehouseId.HasValue)
                    {
                        warehouses.TryGetValue(s.Key.WarehouseId.Value, out warehouse);
                    }
                    // Total sums TotalLine only. Rows are ordered by Tick alone, so rows with
                    // equal ticks keep their grouping order.
                    return new MobileStatisticSellCashDepartment_Result
                    {
                        ID = s.Key.DepartmentId,
                        Department = department,
                        Tick = s.Key.Date,
                        WarehouseId = s.Key.WarehouseId,
                        Warehouse = warehouse,
                        Total = s.Sum(x => x.TotalLine)
                    };
                })
                .OrderBy(o => o.Tick)
                .ToList();
        }
    }
}
