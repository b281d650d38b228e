/*
 * Implements the item-list, numeration and item data interfaces on the partial DbManager class.
 * Each call opens its own DatabaseEntities context: false for calls that run inside
 * executeTransaction, true for the others. The real work is passed to private helpers on the same
 * context, such as takeValue, getItemList, addOrUpdateItem and getItemCatalog. Write methods wrap
 * their helper in executeTransaction with ReadCommitted isolation and return the lambda's result.
 * Most reads go through db.ReadWithNolock. GetItemList, GetChangedPrice, GenerateListFromFilter
 * and both GetItem overloads call their helper directly with no wrapper.
 */
using System;
using System.Data;
using Common;
using Common.Enum;
using Common.Helper;
using Common.Model;
using Common.Service.ServiceModel;
using Common.Service.ServiceModel.ItemLists;
using Common.Service.ServiceModel.ItemLists.Request;
using DbManager.Interfaces;
using DbManager.DbOperatons;
using Common.Model.Filter;
using DbManager;
using StandardHelper;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;

namespace DbManager
{
    public partial class DbManager : IDbItemList
    {
        /// <summary>
        /// Builds a new item list from item IDs. It takes a numeration code, works out the price
        /// groups, then adds a header with one line per distinct item in a ReadCommitted
        /// transaction. It saves and reloads the list as a model through getItemList.
        /// </summary>
        ItemListModel IDbItemList.GenerateItemList(long[] itemToList, string user, string documentNo)
        {
            using (var db = new DatabaseEntities(false))
            {
                // The INVENTORY_DOCUMENT code is taken on this context before executeTransaction
                // starts and before the price-group lookups. The third argument true is the
                // checkIfBusy flag of the three-argument takeValue overload.
                var code = takeValue(db, NumerationType.INVENTORY_DOCUMENT, true).GetNumerationCode();

                // The prices come from PriceGroupBO when it is set, else from DefaultPriceGroup. If
                // that is not configured, the first price group found is used in its place.
                var priceGroup = db.ServerConfig.AsNoTracking().Select(s => s.DefaultPriceGroup).FirstOrDefault();
                // PriceGroupBO may be null. When it is set, the line prices below are read from it
                // instead of from priceGroup, while both IDs are still stored on the header.
                var specificPriceGroup = db.ServerConfig.AsNoTracking().Select(s => s.PriceGroupBO).FirstOrDefault();

                if (priceGroup == null)
                {
                    // No OrderBy is applied, so the group used is whichever row the database
                    // returns first.
                    priceGroup = db.PriceGroups.AsNoTracking().Select(s => s.ID).FirstOrDefault();
                }

                if (priceGroup == null)
                {
                    throw new Exception("Error item list creations, configure price groups.");
                }

                // Header creation, line creation, SaveChanges and the reload all run inside one
                // transaction on the same context.
                return executeTransaction(db, trans =>
                {
                    // CreationDate and UpdateDate hold local DateTime.Now ticks, not UTC. A null
                    // documentNo or user is stored as an empty string, and OperatorID is fixed at
                    // -1.
                    var itemList = new ItemList()
                    {
                        ItemListCode = code,
                        Description = "",
                        CreationDate = DateTime.Now.Ticks,
                        DocumentNo = documentNo ?? "",
                        UpdateDate = DateTime.Now.Ticks,
                        ExportedTime = null,
                        OperatorID = -1,
                        PriceGroupID = priceGroup,
                        SpecificPriceGroupID = specificPriceGroup,
                        UpdateBy = user ?? "",
                    };

                    // The header is added to the context before any lines. Lines added to its
                    // ItemListValue collection are then saved with it by the single SaveChanges
                    // below.
                    db.ItemList.Add(itemList);

                    // Distinct removes repeated IDs, so the input [5, 5, 7] yields two lines, for
                    // items 5 and 7, in first-seen order.
                    foreach (var itemId in itemToList.Distinct())
                    {
                        try
                        {
                            // The two Where clauses act as one switch. With specificPriceGroup =
                            // 3, the first keeps only group 3 rows and the second passes
                            // everything. With specificPriceGroup null, the first passes
                            // everything and the second keeps only priceGroup rows. An unknown
                            // item ID, or an item with no matching price row, yields the default
                            // value of Price.
                            var itemPrice = db.Items.AsNoTracking()
                                .Where(v => itemId == v.ID)
                                .Select(v =>
                                    v.PriceTable
                                        .Where(k => specificPriceGroup == null || k.PriceGroups.ID == specificPriceGroup)
                                        .Where(k => specificPriceGroup != null || k.PriceGroups.ID == priceGroup)
                                        .Select(k => k.Price)
                                        .FirstOrDefault())
                                .FirstOrDefault();

                            // The line is still added when no price was found, carrying that
                            // default value in PriceDefaultGroup.
                            itemList.ItemListValue.Add(new ItemListLine()
                            {
                                ItemID = itemId,
                                PriceDefaultGroup = itemPrice
                            });
                        }
                        catch (Exception ex)
                        {
                            // An exception for one item is logged and the loop goes on. The list
                            // is then saved without that item instead of the whole transaction
                            // failing.
                            LOG.Error($"Errore durante il get dell articolo {itemId}", ex);
                        }
                    }

                    // Writes the header and all lines together, after which itemList.ID holds the
                    // stored key that the reload needs.
                    db.SaveChanges();
                    // Reloads through the same helper GetItemList uses, but with false as the last
                    // argument and still inside the transaction.
                    return getItemList(db, itemList.ID, false);
                }, IsolationLevel.ReadCommitted);
            }
        }

        ItemListModel[] IDbItemList.GetItemLists(ItemListFilter itemListFilter)
        {
            using (var db = new DatabaseEntities(true))
            {
                // Filtering and paging rules belong to getItemLists. This wrapper only supplies
                // the context and the ReadWithNolock call.
                return db.ReadWithNolock(trans =>
                {
                    return getItemLists(db, itemListFilter);
                });
            }
        }

        ItemListModel IDbItemList.GetItemList(long id)
        {
            using (var db = new DatabaseEntities(true))
            {
                // Unlike GetItemLists, this read is not wrapped in ReadWithNolock and passes true
                // as the helper's last argument.
                return getItemList(db, id, true);
            }
        }

        int IDbItemList.GetCount(ItemListFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans =>
                {
                    // Counts with the same filter type as GetItemLists, so the pair can be used
                    // for paged listing.
                    return getItemListsCount(db, filter);
                });
            }
        }

        ItemListLineModel[] IDbItemList.GetChangedPrice(GetItemListPriceChangedRequest request)
        {
            using (var db = new DatabaseEntities(true))
            {
                // Each request field is passed positionally. The argument order must match
                // getChangedPrice's parameters.
                return getChangedPrice(db, request.FromDate, request.ToDate, request.OnlyStocked, request.PriceGroupId, request.Weighted, request.ExcludedDep);
            }
        }

        long? IDbItemList.GenerateListFromFilter(GenerateListFromFilterRequest request)
        {
            // This context is opened with true and without executeTransaction, unlike
            // GenerateItemList. The nullable result comes straight from generateListFromFilter.
            using (var db = new DatabaseEntities(true))
            {
                return generateListFromFilter(db, request.Filter, request.Name, request.PriceGroupID, request.User);
            }
        }
    }
    public partial class DbManager : IDbNumerations
    {
        NumerationsModel IDbNumerations.AddOrUpdateNumeration(NumerationsModel itemPrefixModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return this.executeTransaction(db, transaction =>
                {
                    // One call covers both insert and update. Which one happens is decided inside
                    // addOrUpdateNumeration.
                    return addOrUpdateNumeration(db, itemPrefixModel);
                }, IsolationLevel.ReadCommitted);
            }
        }

        bool IDbNumerations.DeleteNumerations(NumerationsModel[] numerationsModels)
        {
            using (var db = new DatabaseEntities(false))
            {
                // All deletions share one executeTransaction call. An empty array does nothing and
                // returns true, while a null array throws inside the lambda.
                return this.executeTransaction(db, transaction =>
                {
                    foreach (var numeration in numerationsModels)
                    {
                        deleteNumeration(db, numeration);
                    }
                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }

        NumerationsModel[] IDbNumerations.GetNumerations(NumerationsFilter numerationsFilter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans =>
                {
                    // Filtering is done by getNumerations. This method only adds the context and
                    // the ReadWithNolock wrapper.
                    return getNumerations(db, numerationsFilter);
                });
            }
        }

        int IDbNumerations.GetCount(NumerationsFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans =>
                {
                    return getNumerationsCount(db, filter);
                });
            }
        }

        NumerationsModel IDbNumerations.TakeValue(NumerationType numerationType, string prefix, string suffix, bool checkIfBusy)
        {
            using (var db = new DatabaseEntities(false))
            {
                return this.executeTransaction(db, transaction =>
                {
                    // This overload passes a prefix and suffix through to takeValue. The overload
                    // below passes neither.
                    return takeValue(db, numerationType, prefix, suffix, checkIfBusy);
                }, IsolationLevel.ReadCommitted);
            }
        }

        NumerationsModel IDbNumerations.TakeValue(NumerationType numerationType, bool checkIfBusy)
        {
            using (var db = new DatabaseEntities(false))
            {
                return this.executeTransaction(db, transaction =>
                {
                    // GenerateItemList calls the same helper directly on its own context rather
                    // than through this method.
                    return takeValue(db, numerationType, checkIfBusy);
                }, IsolationLevel.ReadCommitted);
            }
        }

        NumerationsModel IDbNumerations.TakeValueDefault(NumerationType numerationType, bool checkIfBusy)
        {
            using (var db = new DatabaseEntities(false))
            {
                return this.executeTransaction(db, transaction =>
                {
                    // Uses takeValueDefault rather than takeValue. Both run in their own
                    // ReadCommitted transaction.
                    return takeValueDefault(db, numerationType, checkIfBusy);
                }, IsolationLevel.ReadCommitted);
            }
        }
    }
    public partial class DbManager : IDbItems
    {
        string[] IDbItems.GetBrands(string contain)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans =>
                {
                    // The contain text is passed unchanged to getBrands, which does any matching.
                    return getBrands(db, contain);
                });
            }
        }

        bool IDbItems.AddOrUpdateItem(ItemModel itemModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return this.executeTransaction(db, transaction =>
                {
                    // The three literal flags (false, true, true) are fixed for every call made
                    // through this interface method.
                    return addOrUpdateItem(db, itemModel, false, true, true);
                }, IsolationLevel.ReadCommitted);
            }
        }
        bool IDbItems.ImportItem(ItemModel itemModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return this.executeTransaction(db, transaction =>
                {
                    // Each import call commits in its own transaction, so one bad record does not
                    // undo earlier imported ones.
                    return importItem(db, itemModel);
                }, IsolationLevel.ReadCommitted);
            }
        }

        bool IDbItems.AddOrUpdatePriceTable(long itemId, double newPrice, string user)
        {
            using (var db = new DatabaseEntities(false))
            {
                return this.executeTransaction(db, transaction =>
                {
                    // newPrice and user go to addOrUpdatePriceTable, which decides which price
                    // rows are written.
                    return addOrUpdatePriceTable(db, itemId, newPrice, user);
                }, IsolationLevel.ReadCommitted);
            }
        }

        bool IDbItems.ImportBarcode(BarcodeImportModel barcodeImportModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return importBarcode(db, barcodeImportModel);
                }, IsolationLevel.ReadCommitted);
            }
        }

        bool IDbItems.ImportSuppRef(SupplierReferenceModel supplierReferenceModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return importSuppRef(db, supplierReferenceModel);
                }, IsolationLevel.ReadCommitted);
            }
        }

        bool IDbItems.ImportPrice(PriceImportModel priceImportModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return importItemPrice(db, priceImportModel);
                }, IsolationLevel.ReadCommitted);
            }
        }

        bool IDbItems.ImportPlu(PluImportModel pluImportModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return this.executeTransaction(db, transaction =>
                {
                    return importItemPlu(db, pluImportModel);
                }, IsolationLevel.ReadCommitted);
            }
        }

        bool IDbItems.DeleteItem(ItemModel itemModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return this.executeTransaction(db, transaction =>
                {
                    // Only the model's ID is used; the rest of itemModel is ignored.
                    return deleteItem(db, itemModel.ID);
                }, IsolationLevel.ReadCommitted);
            }
        }

        bool IDbItems.DeleteItems(long[] itemIds)
        {
            using (var db = new DatabaseEntities(false))
            {
                return this.executeTransaction(db, transaction =>
                {
                    // IDs are not de-duplicated, so a repeated ID reaches deleteItem again within
                    // the same transaction.
                    foreach (var itemId in itemIds)
                    {
                        deleteItem(db, itemId);
                    }
                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }

        ItemModel IDbItems.GetItem(long id, ItemsFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                // Reads without ReadWithNolock, like the filter-only overload below.
                return getItem(db, id, filter);
            }
        }

        ItemModel IDbItems.GetItem(ItemsFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return getItem(db, filter);
            }
        }

        ItemInfoModel IDbItems.GetItemInfo(long itemId)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans =>
                {
                    return getItemInfo(db, itemId);
                });
            }
        }


        ItemModel[] IDbItems.GetItems(ItemsFilter itemsFilter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans =>
                {
                    return getItems(db, itemsFilter);
                });
            }
        }

        ItemCatalogModel[] IDbItems.GetItemCatalog(int currentPage, int itemsPerPage, out int totalItems)
        {
            // A lambda cannot capture an out parameter, so the count is collected in this local
            // and copied to totalItems after the read.
            int total = 0;
            ItemCatalogModel[] result;
            using (var db = new DatabaseEntities(true))
            {
                result = db.ReadWithNolock(trans =>
                {
                    return getItemCatalog(db, currentPage, itemsPerPage, out total);
                });
            }
            totalItems = total;
            return result;
        }

        byte[] IDbItems.GetItemCatalogFile(out int itemCount)
        {
            ItemCatalogModel[] models;
            using (var db = new DatabaseEntities(true))
            {
                models = db.ReadWithNolock(trans =>
                {
                    int _;
                    // Page 0 with int.MaxValue items per page requests the whole catalog in one
                    // read. The total count is discarded.
                    return getItemCatalog(db, 0, int.MaxValue, out _);
                });
            }

            // A null result is turned into an exception whose message points to the server log.
            if (models == null)
            {
                throw new InvalidOperationException("Lettura dell'anagrafica non riuscita: vedere il log del server.");
            }

            // The count reported is the number of models actually read, not the total from
            // getItemCatalog.
            itemCount = models.Length;
            // The out value from Build is discarded; only the built bytes are returned.
            return ItemCatalogFile.Build(models, out _);
        }

        int IDbItems.GetCount(ItemsFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                // Counts with the same ItemsFilter type that GetItems takes, so callers can page
                // through GetItems.
                return db.ReadWithNolock(trans => getItemsCount(db, filter));
            }
        }
    }
}
