/*
 * Data-access contract for items and what hangs off them: prices, barcodes, PLU codes, supplier
 * references, lots and expirations, stock, catalogs and imports. Most reads come in pairs, an
 * array by filter plus an int count for the same filter, so callers can page. Writes and imports
 * report success as bool rather than returning the saved model.
 */
using Common.Enum;
using Common.Model;
using Common.Model.Filter;
using Common.Model.Internal;
using Common.Model.Report;
using Common.Service.ServiceModel.Items;
using System.Collections.Generic;

namespace DbManager.Interfaces
{
    public interface IDbItems : IDbInterface
    {
        bool DeletePromoFromItemCode(IEnumerable<string> itemCodes);
        bool BulkUpdateItems(long[] itemIds, ItemBulkUpdateModel itemsModel, string user);
        /// <summary>
        /// warehouseID is optional; withStock is passed through alongside the item id.
        /// </summary>
        ItemVariantStockModel[] GetItemVariantStocks(long itemId, bool withStock, long? warehouseID);
        ItemForExportDeviceModel[] GetItemForExportDevice();
        /// <summary>
        /// Returns nothing, so a caller gets no result count from this call.
        /// </summary>
        void ToVoidQuantityOnSalesNoStock(long[] itemToVoidStock);
        bool ProcessImport(ImportType importType);
        /// <summary>
        /// Two overloads: this one finds the item by numeric id, the next by a text that may be a
        /// code or a barcode; both take the price group to price against.
        /// </summary>
        Common.Model.ItemModel GetItemPrice(long id, long priceGroupId);
        Common.Model.ItemModel GetItemPrice(string searchCodeAndBarcode, long priceGroupId);
        Common.Model.ItemModel GetItemCodeOrBarcode(string searchCodeAndBarcode, Common.Model.Filter.ItemsFilter filter);
        Common.Model.ItemModel GetItemBarcode(string searchBarcode, Common.Model.Filter.ItemsFilter filter);
        bool DeleteOldImport();
        int GetItemsLotsAndExpCount(Common.Model.Filter.ItemLotsAndExpirationsFilter filter);
        Common.Model.ItemLotsAndExpirationModel[] GetItemsLotsAndExp(Common.Model.Filter.ItemLotsAndExpirationsFilter filter);
        /// <summary>
        /// Takes the whole array of lot/expiration models in one call and reports a single bool for
        /// all of them.
        /// </summary>
        bool UpdateLotAndExp(Common.Model.ItemLotsAndExpirationModel[] listToUpd);
        Common.Model.SupplierReferenceModel AddItemReference(Common.Model.SupplierReferenceModel suppReferenceModel);
        /// <summary>
        /// Takes a PLU model already parsed by StandardHelper and returns an array, so one PLU can
        /// yield several items.
        /// </summary>
        Common.Model.ItemModel[] GetItemPlu(StandardHelper.Helper.ParseCodePluModel parseCodePluModel, long priceGroup);
        string[] GetBrands(string contain);
        /// <summary>
        /// Returns bool, unlike AddItemReference, which returns the saved model.
        /// </summary>
        bool AddOrUpdateItem(ItemModel itemModel);
        /// <summary>
        /// The Import* methods each take one model per call, so a bulk import means one call per
        /// row.
        /// </summary>
        bool ImportItem(ItemModel itemModel);
        bool AddOrUpdatePriceTable(long itemId, double newPrice, string user);
        bool ImportBarcode(BarcodeImportModel barcodeImportModel);
        bool ImportSuppRef(SupplierReferenceModel supplierReferenceModel);
        bool ImportPrice(PriceImportModel priceImportModel);
        bool ImportPlu(PluImportModel pluImportModel);
        bool DeleteItem(ItemModel itemModel);
        bool DeleteItems(long[] itemIds);
        /// <summary>
        /// One overload takes an id plus a filter; the other takes only a filter, so the filter
        /// alone must pick the item.
        /// </summary>
        ItemModel GetItem(long id, ItemsFilter filter);
        ItemModel GetItem(ItemsFilter filter);
        ItemInfoModel GetItemInfo(long itemId);
        ItemModel[] GetItems(ItemsFilter itemsFilter);
        /// <summary>
        /// Paged read: the page number and page size select the slice, and the total is returned
        /// through the out parameter.
        /// </summary>
        ItemCatalogModel[] GetItemCatalog(int currentPage, int itemsPerPage, out int totalItems);
        /// <summary>
        /// Returns the catalog as raw bytes, with the item count reported through the out
        /// parameter.
        /// </summary>
        byte[] GetItemCatalogFile(out int itemCount);
        int GetCount(ItemsFilter filter);
        ItemsStockModel[] GetItemsStock(GetItemsStockRequest itemsStockRequest);
        /// <summary>
        /// Returns a ServerMsgModel rather than bool, so a check can carry a message back.
        /// </summary>
        ServerMsgModel CheckItem(Common.Model.ItemModel itemModel);
        Common.Model.SupplierReferenceModel[] GetSupplierRefernceModels(long suppId);
        Common.Model.ItemReferenceModel GetItemReference(long suppId, string reference);
        Common.Model.ItemReferenceModel GetItemReference(long referenceId);
        Common.Model.ItemReferenceModel[] GetItemsReferences(Common.Model.Filter.ItemsReferenceFilter itemsReferenceFilter);
        int GetItemRefCount(Common.Model.Filter.ItemsReferenceFilter itemsReferenceFilter);
        bool AddOrUpdateImportModel(Common.Model.Imports.ImportModel[] importModels);
        Common.Model.Imports.ImportModel[] GetImportModel(Common.Model.Filter.ImportModelFilter importModelFilter);
    }
}
