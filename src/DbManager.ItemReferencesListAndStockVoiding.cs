/*
 * Reads supplier references with their items from the Entity Framework context, and zeroes item
 * stock by posting stock balance documents. getItemsReferences takes the filter built by
 * getItemsReferencesFilter and uses it both to count rows for the paging window and to select the
 * page. Each With flag on the filter adds a related collection to the query, and every resulting
 * row is mapped by getItemRef. ToVoidQuantityOnSalesNoStock groups nonzero stock rows by warehouse
 * and saves one confirmed document per warehouse through addOrUpdateDocuments. The single-item
 * overload passes through to the array version.
 */
using Common;
using Common.Enum;
using Common.Helper;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using StandardHelper;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Diagnostics;
using System.Linq;
using Z.EntityFramework.Plus;
using static Common.Helper.Extention.EnumExtender;
using static Common.Helper.Extention.IntExtender;
using static Common.Helper.Extention.StringExtender;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices,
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
        /// <summary>
        /// Returns one ordered page of references as models, with only the related data the
        /// filter's flags ask for, so a maintainer adding a flag must add both an include here and
        /// its use in getItemRef.
        /// </summary>
        private ItemReferenceModel[] getItemsReferences(
            DatabaseEntities db,
            ItemsReferenceFilter filter)
        {
            // The default warehouse and default price group from this row narrow the stock and
            // price includes below.
            ServerConfig sc = db.ServerConfig.AsNoTracking().FirstOrDefault();
            var whereSr = getItemsReferencesFilter(db, filter);

            // The same predicate is counted and queried, so the window matches the rows selected.
            // Item1 is the start and Item2 the stop: for 50 and 100 the page skips 50 rows and
            // takes 50.
            var virtualization = getStartAndStopVirtualization(
                countRows: () => db.SuppliersReference.AsNoTracking().Count(whereSr),
                filter: filter);

            var list = new List<ItemReferenceModel>();
            // These includes are loaded on every call, so getItemRef can read the item's
            // department, category and VAT whatever flags are set.
            var refs = db.SuppliersReference
                .Include(i => i.Items)
                .Include(i => i.Items.Departments)
                .Include(i => i.Items.ItemsCategories)
                .Include(i => i.Items.VAT1);

            // IncludeOptimized from Z.EntityFramework.Plus loads a filtered navigation in its own
            // query; here only the first barcode of each item is brought in.
            if (filter.WithBarcode)
            {
                refs = refs
                    .IncludeOptimized(i => i.Items.Barcodes
                        .FirstOrDefault())
                    ;
            }
            if (filter.WithLotAndExp)
            {
                refs = refs
                    .IncludeOptimized(i => i.Items.ItemLotsAndExpirations);
            }
            if (filter.WithItemStock)
            {
                // Only stock rows of the default warehouse are loaded, together with both variant
                // navigations of those rows.
                refs = refs
                    .IncludeOptimized(i => i.Items.ItemStocks
                        .Where(w => w.WarehouseId == sc.DefaultWarehouse))

                    .IncludeOptimized(i => i.Items.ItemStocks
                    .Select(ss => ss.ItemVariant))

                    .IncludeOptimized(i => i.Items.ItemStocks
                    .Select(ss => ss.ItemVariant1))
                    ;
            }
            if (filter.WithPlu)
            {
                refs = refs
                    .IncludeOptimized(i => i.Items.PLUTable)
                    .IncludeOptimized(i => i.Items.PLUTable
                        .Select(ii => ii.Balances))
                    ;
            }
            if (filter.WithItemCost)
            {
                refs = refs
                    .IncludeOptimized(i => i.Items.ItemsCost)
                    ;
            }
            // Both this flag and WithSellPromo fill SellPromoDiscount: this one keeps active
            // promotional promos of filter.SupplierId, the other keeps active normal promos from
            // any supplier.
            if (filter.WithSuppRefPromo)
            {
                refs = refs
                    .IncludeOptimized(i => i.Items.SellPromoDiscount
                        .Where(w => w.SellPromo.Active &&
                        w.SellPromo.SellPromoType == (int)SellPromoTypes.Promotional &&
                        w.SellPromo.SupplierId == filter.SupplierId)
                    );
            }
            if (filter.WithPricingInfo)
            {
                refs = refs
                    .IncludeOptimized(i => i.Items.PriceTable
                        .Where(w => w.PriceGroupID == sc.DefaultPriceGroup)
                    );
            }
            if (filter.WithBillOfMaterials)
            {
                refs = refs
                    .IncludeOptimized(i => i.Items.BillOfMaterials1)
                    ;
            }
            if (filter.WithSellPromo)
            {
                refs = refs
                    .IncludeOptimized(i => i.Items.SellPromoDiscount
                        .Where(w => w.SellPromo.Active &&
                        w.SellPromo.SellPromoType == (int)SellPromoTypes.Normal)
                    );
            }
            // Extra point, take-buy and trigger promos are all limited to active promos of the
            // normal type.
            if (filter.WithSellPromoSpecial)
            {
                refs = refs
                    .IncludeOptimized(i => i.Items.SellPromoExtraPoint
                        .Where(w => w.SellPromo.Active &&
                        w.SellPromo.SellPromoType == (int)SellPromoTypes.Normal)
                    )
                    .IncludeOptimized(i => i.Items.SellPromoTakeBuy
                        .Where(w => w.SellPromo.Active &&
                        w.SellPromo.SellPromoType == (int)SellPromoTypes.Normal)
                    )
                    .IncludeOptimized(i => i.Items.SellPromoTrigger
                        .Where(w => w.SellPromo.Active &&
                        w.SellPromo.SellPromoType == (int)SellPromoTypes.Normal)
                    )
                    ;
            }

            // LINQ to Entities needs an OrderBy before Skip, and ordering by description keeps
            // successive pages consistent.
            var sr = refs.Where(whereSr)
                .OrderBy(o => o.Items.Description)
                .Skip(virtualization.Item1)
                .Take(virtualization.Item2 - virtualization.Item1);

            // The generated SQL goes only to debug output and does not change the result.
            var s_query = sr.GetObjectQuery().ToTraceString();
            Debug.WriteLine(s_query);

            // ToArray runs the query once; each row is then mapped with the same context and
            // filter, so the mapping sees what was included above.
            foreach (var r in sr.ToArray())
            {
                list.Add(getItemRef(db, r, filter));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Brings every nonzero stock row of the given items to zero by writing one confirmed stock
        /// balance document per warehouse that holds such rows.
        /// </summary>
        public void ToVoidQuantityOnSalesNoStock(
            DatabaseEntities db,
            long[] itemIds)
        {
            // Rows with zero quantity are dropped, so an empty id array, or items with no stock,
            // writes no document at all.
            var itemStocksVariantsToBeClose = db.ItemStocks.AsNoTracking().Where(
                W => itemIds.Contains(W.ItemId) &&
                W.Quantity != 0).ToArray();

            var warehouseIDs = itemStocksVariantsToBeClose.Select(s => s.WarehouseId).Distinct();

            // One timestamp is shared by every document and line written in this call.
            var now = DateTime.Now;

            foreach (var warehouseID in warehouseIDs)
            {
                // A new numeration value is taken for each warehouse, so each document gets its
                // own code.
                var num = takeValue(
                    db, NumerationType.DocStock, true);

                // TotalRow starts at zero and is raised once for each line added below.
                var doc = new DocumentsModel(DocumentType.StockBalance)
                {
                    Confirmed = true,
                    Date = now,
                    CreatedBy = "System",
                    CreationDate = now,
                    UpdateBy = "System",
                    UpdateDate = now,
                    DocumentCode = num.GetNumerationCode(),
                    Info = "For change ItemType",
                    NumerationID = num.ID,
                    TotalRow = 0,
                    _warehouseId = warehouseID
                };
                // Each stock row of this warehouse becomes one line that carries its two variant
                // values.
                foreach (var itemStockVariant in itemStocksVariantsToBeClose.Where(W => W.WarehouseId == warehouseID))
                {
                    // The item's description, code, department, unit and VAT rate are copied onto
                    // the line.
                    var i = db.Items.Include(p => p.VAT1).Where(w => w.ID ==
                        itemStockVariant.ItemId).FirstOrDefault();

                    doc.TotalRow++;
                    // The sign only chooses the line type and the quantity is always positive: 5
                    // in stock gives an unloading line of 5, and -3 gives a loading line of 3.
                    doc.DocLinesModel.Add(new DocumentLinesModel()
                    {
                        Description = i.Description,
                        Quantity = Math.Abs(itemStockVariant.Quantity),
                        DocLineType = itemStockVariant.Quantity > 0 ?
                            DocumentLineType.Pallet_unloading : DocumentLineType.Pallet_loading,
                        ItemCode = i.ItemCode,
                        ItemId = i.ID,
                        ItemDepartmentId = i.Department,
                        UM = i.UM.ToEnum<UMs>(),
                        VatValue = i.VAT1.VatValue,
                        CreatedBy = "System",
                        CreationDate = now,
                        UpdateBy = "System",
                        UpdateDate = now,
                        Variant1 = itemStockVariant.Variant1,
                        Variant2 = itemStockVariant.Variant2
                    });
                }
                // addOrUpdateDocuments runs no edit rules, and its updated-time check always passes
                // for a new document. A null result throws and stops the warehouses not yet
                // processed.
                if (addOrUpdateDocuments(db, doc, true) == null)
                {
                    throw new Exception("Error on creation auto balance stock");
                }
            }
        }

        /// <summary>
        /// Voids the stock of a single item by passing its ID to the array version.
        /// </summary>
        public void ToVoidQuantityOnSalesNoStock(
            DatabaseEntities db,
            ItemModel itemModel)
        {
            ToVoidQuantityOnSalesNoStock(db, new long[] { itemModel.ID });
        }
    }
}
