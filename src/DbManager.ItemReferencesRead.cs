/*
 * Builds item-reference models for supplier references and counts references that match a search
 * filter. Lookups by supplier and reference text, or by reference ID, load the matching item
 * together with its barcodes and its prices for the default price group. They then pass it to
 * getItemRef(db, Items), which fills an ItemReferenceModel through populateItem and attaches the
 * supplier references. The default price group is read from ServerConfig, and the first
 * PriceGroups ID is used when none is configured. getItemsReferencesFilter composes the predicate
 * that getItemsReferencesCount applies to SuppliersReference.
 */
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Common.Model.Statistics;
using System.Data;
using StandardHelper;
using System.Linq;
using Common.Helper.Extention;
using Common.Enum;
using Entity = System.Data.Entity;
using Z.EntityFramework.Plus;
using System.Data.Entity.SqlServer;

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
        // Copies the date and quantity of the item's most recent Buy ledger entry onto the model,
        // ordering entries by EntryDate with the newest first.
        private void setLastBuy(DatabaseEntities db, ItemModel itemModel, long itemId)
        {
            // The enum is converted to int so that the query compares it against the stored
            // EntryType value.
            var buyType = EnumsExtend.ToInt(Common.Enum.EntryType.Buy);

            var qBuy = db.ItemLeadgerEntry.AsNoTracking()
                            .Where(w => w.ItemId == itemId && w.EntryType == buyType)
                            .OrderByDescending(o => o.EntryDate)
                            .Select(s => new { s.EntryDate, s.Quantity })
                            .FirstOrDefault();
            // An item that has never been bought keeps whatever LastBuyDate and LastBuyQuantity
            // the model already holds.
            if (qBuy == null)
                return;

            itemModel.LastBuyDate = qBuy.EntryDate.ToDateTime();
            itemModel.LastBuyQuantity = qBuy.Quantity;
        }

        // Runs the base population first and then sets SupplierReferences from the given
        // collection, so this collection decides the references the model shows.
        private void populateItem(ItemModel itemModel, DatabaseEntities db, Items curr, ICollection<SuppliersReference> suppliersReferences, Common.Model.Filter.ItemsFilter filter)
        {
            populateItem(itemModel, db, curr, filter);
            itemModel.SupplierReferences = getSupplierReferences(db, suppliersReferences);
        }

        private ItemReferenceModel getItemRef(DatabaseEntities db, long suppId, string reference)
        {
            // A null DefaultPriceGroup falls back to the first price group ID, which lets the
            // PriceTable include below still filter on one group.
            var defPriceGroup = db.ServerConfig.Select(s => s.DefaultPriceGroup).FirstOrDefault();
            if (!defPriceGroup.HasValue)
                defPriceGroup = db.PriceGroups.Select(s => s.ID).FirstOrDefault();

            // The item matches when this supplier has a reference equal to the text ignoring case
            // ("ab12" matches "AB12"), or when the item has any reference for this supplier and a
            // barcode equal to the text. Only this supplier's references are included.
            var curr = db.Items.IncludeOptimized(i => i.SuppliersReference.Where(w => w.Supplier == suppId))
                        .IncludeOptimized(i => i.Barcodes)
                        .IncludeOptimized(i => i.Departments)
                        .IncludeOptimized(i => i.PriceTable.Where(w => w.PriceGroupID == defPriceGroup))
                        .Where(w => w.SuppliersReference.Any(t => t.Supplier == suppId && t.Reference.ToLower() == reference.ToLower()) 
                        || (w.SuppliersReference.Any(t => t.Supplier == suppId) && w.Barcodes.Any(b => b.Barcode == reference)))
                        .FirstOrDefault();

            // Returns null when no item matches the supplier and text.
            if (curr == null || curr.SuppliersReference == null)
                return null;

            return getItemRef(db, curr);
        }

        private ItemReferenceModel getItemRef(DatabaseEntities db, long referenceId)
        {
            // Resolves the price group the same way as the supplier-and-text overload.
            var defPriceGroup = db.ServerConfig.Select(s => s.DefaultPriceGroup).FirstOrDefault();
            if (!defPriceGroup.HasValue)
                defPriceGroup = db.PriceGroups.Select(s => s.ID).FirstOrDefault();

            // An ID of zero returns null before the item query runs.
            if (referenceId == 0)
                return null;

            var suppRef = db.SuppliersReference.FirstOrDefault(t => t.ID == referenceId);
            // Only the requested reference is included in the item's SuppliersReference, so the
            // model is built around that single reference.
            var curr = db.Items.IncludeOptimized(i => i.SuppliersReference.Where(w => w.ID == referenceId))
                                    .IncludeOptimized(i => i.Barcodes)
                                    .IncludeOptimized(i => i.PriceTable.Where(w => w.PriceGroupID == defPriceGroup))
                                    .Where(w => w.SuppliersReference.Any(t => t.ID == referenceId))
                                    .FirstOrDefault();

            if (curr == null)
                return null;

            return getItemRef(db, curr);
        }

        private ItemReferenceModel getItemRef(DatabaseEntities db, Items item)
        {
            var model = new ItemReferenceModel();
            // A null item gives null, not an empty model.
            if (item == null)
                return null;

            // Turns on barcodes, supplier references and pricing so that populateItem fills those
            // parts of the reference model.
            var filter = new Common.Model.Filter.ItemsFilter(false, false, false)
            {
                WithBarcode = true,
                WithSuppRef = true,
                WithPricingInfo = true,
            };

            populateItem(model, db, item, item.SuppliersReference, filter);

            if (item != null && item.SuppliersReference.Any())
                model.SupplierReferences = getSupplierReferences(db, item.SuppliersReference);

            return model;
        }

        // Builds a model from one reference and its Items navigation, passing that reference alone
        // as the reference list. A null reference returns null.
        private ItemReferenceModel getItemRef(DatabaseEntities db, SuppliersReference suppRef, Common.Model.Filter.ItemsFilter filter)
        {
            var model = new ItemReferenceModel();
            if (suppRef == null)
                return null;

            populateItem(model, db, suppRef.Items, new[] { suppRef }, filter);
            return model;
        }


        // The result is ID > 0, optionally ANDed with the supplier, and then ANDed with an OR of
        // the text criteria that were given.
        private Expression<Func<SuppliersReference, bool>> getItemsReferencesFilter(DatabaseEntities db, Common.Model.Filter.ItemsReferenceFilter filter)
        {
            Expression<Func<SuppliersReference, bool>> pIR = null;
            pIR = l => l.ID > 0;

            if (filter.SupplierId.HasValue)
                pIR = pIR.Compose(l => l.Supplier == filter.SupplierId, Expression.AndAlso);


            Expression<Func<SuppliersReference, bool>> pRef = null;
            // pRef starts as ID < 0, which can never hold together with ID > 0, so it adds nothing
            // to the OR chain and only gives each text criterion something to attach to. Example:
            // ItemCode "A1" and Reference "R9" give ID > 0 AND (ID < 0 OR ItemCode contains "A1"
            // OR Reference == "R9").
            pRef = l => l.ID < 0;
            if (!filter.ItemCode.IsNullOrEmpties())
                pRef = pRef.Compose(l => l.Items.ItemCode.Contains(filter.ItemCode), Expression.OrElse);

            if (!filter.Description.IsNullOrEmpties())
                pRef = pRef.Compose(l => l.Items.Description.Contains(filter.Description), Expression.OrElse);

            if (!filter.Barcode.IsNullOrEmpties())
                pRef = pRef.Compose(l => l.Items.Barcodes.Any(a => a.Barcode == filter.Barcode), Expression.OrElse);

            if (!filter.Reference.IsNullOrEmpties())
                pRef = pRef.Compose(l => l.Reference == filter.Reference, Expression.OrElse);

            // The OR group is added only when at least one text criterion is set. Otherwise pRef
            // would be ID < 0 alone and would reject every row.
            if (!filter.ItemCode.IsNullOrEmpties() || !filter.Description.IsNullOrEmpties() || !filter.Barcode.IsNullOrEmpties() || !filter.Reference.IsNullOrEmpties())
                pIR = pIR.Compose(pRef, Expression.AndAlso);

            return pIR;
        }

        // Counts the references that match the composed predicate, without tracking.
        private int getItemsReferencesCount(DatabaseEntities db, Common.Model.Filter.ItemsReferenceFilter filter)
        {
            Expression<Func<SuppliersReference, bool>> pIR = getItemsReferencesFilter(db, filter);
            var qRef = db.SuppliersReference.AsNoTracking()
                .Count(pIR);

            return qRef;
        }
    }
}
