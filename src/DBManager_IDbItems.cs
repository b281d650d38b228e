/*
 * Implements the item-related database operations of the IDbItems interface on the partial
 * DbManager class, each opening its own DatabaseEntities context. Promotion cleanup and bulk item
 * edits use Z.EntityFramework.Plus batch Delete, Update and UpdateFromQuery calls, which run
 * set-based statements in the database without loading entities. GetItemVariantStocks builds a
 * flat grid of variant combinations, optionally crossed with warehouses and their stock
 * quantities. GetItemForExportDevice maps stored-procedure rows, using the server configuration's
 * default price group and warehouse. Both BulkUpdateItems (when switching items to Variant) and
 * ToVoidQuantityOnSalesNoStock first narrow the item IDs to items with nonzero stock rows, then
 * call the ToVoidQuantityOnSalesNoStock overload that takes an open context.
 */
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Z.EntityFramework.Plus;

namespace DbManager
{
    /******************* IDbItems ****************************/
    /*********************************************************/
    partial class DbManager
    {
        bool Interfaces.IDbItems.DeletePromoFromItemCode(IEnumerable<string> itemCodes)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                // The IDs and parent promo IDs are read before deleting, because the parent IDs
                // are needed afterwards to stamp UpdateDate and the rows will be gone by then.
                // Only rows whose parent promo is not expired are selected.
                var sellPromoDiscountToDel = db
                    .SellPromoDiscount
                    .Where(w => w.SellPromo.Expired == false && itemCodes.Contains(w.Items.ItemCode))
                    .Select(s => new { s.ID, s.ID_SellPromo })
                    .ToArray();
                var sellPromoTakeBuyToDel = db
                    .SellPromoTakeBuy
                    .Where(w => w.SellPromo.Expired == false && itemCodes.Contains(w.Items.ItemCode))
                    .Select(s => new { s.ID, s.ID_SellPromo })
                    .ToArray();
                long[] sellPromoDiscountIDToDel = sellPromoDiscountToDel.Select(s => s.ID).ToArray();
                // Delete issues a batch DELETE for the collected IDs; an empty ID array matches no
                // rows.
                db.SellPromoDiscount.Where(w => sellPromoDiscountIDToDel.Contains(w.ID)).Delete();
                long[] sellPromoTakeBuyIDToDel = sellPromoTakeBuyToDel.Select(s => s.ID).ToArray();
                db.SellPromoTakeBuy.Where(w => sellPromoTakeBuyIDToDel.Contains(w.ID)).Delete();
                // Parent IDs from both tables are concatenated, so a promo with both discount and
                // take-buy rows appears twice (for example {7, 7}); Contains in the update treats
                // it as one match.
                long[] sellToUpdate = sellPromoDiscountToDel.Select(s => s.ID_SellPromo).Distinct().Concat(sellPromoTakeBuyToDel.Select(s => s.ID_SellPromo).Distinct()).ToArray();
                long now = DateTime.Now.Ticks;
                // Each affected promo gets the same tick value as UpdateDate. The method returns
                // true without reporting how many rows changed.
                db.SellPromo.Where(w => sellToUpdate.Contains(w.ID)).Update(u => new SellPromo()
                {
                    UpdateDate = now
                });
                return true;
            }
        }

        bool Interfaces.IDbItems.BulkUpdateItems(long[] itemIds, ItemBulkUpdateModel itemsModel, string user)
        {
            // Read once so every updated row receives the same UpdateDate.
            long tick = DateTime.Now.Ticks;
            using (var db = new DatabaseEntities(false, 180))
            {
                // Runs a single UPDATE over all selected items: each model field that is null or
                // has no value falls back to the row's current column (u.X), so only supplied
                // fields change. Trasmitted is always reset to false and UpdateBy/UpdateDate are
                // always stamped.
                db.Items.Where(w => itemIds.Contains(w.ID)).UpdateFromQuery(u => new Items()
                {
                    BlockedUpdate = itemsModel.BlockedUpdate.HasValue ? itemsModel.BlockedUpdate.Value : u.BlockedUpdate,
                    Brand = itemsModel.Brand != null ? itemsModel.Brand : u.Brand,
                    CaliberItem = itemsModel.CaliberItem != null ? itemsModel.CaliberItem : u.CaliberItem,
                    CashCategory = itemsModel.CashCategoryId.HasValue ? itemsModel.CashCategoryId : u.CashCategory,
                    CashCategoryOrder = itemsModel.CashCategoryOrder.HasValue ? itemsModel.CashCategoryOrder : u.CashCategoryOrder,
                    Category = itemsModel.CategoryId.HasValue ? itemsModel.CategoryId : u.Category,
                    Department = itemsModel.DepartmentId.HasValue ? itemsModel.DepartmentId : u.Department,
                    ExpirationDays = itemsModel.ExpirationDays.HasValue ? itemsModel.ExpirationDays : u.ExpirationDays,
                    Height = itemsModel.Height.HasValue ? itemsModel.Height.Value : u.Height,
                    Ingredients1 = itemsModel.Ingredients1 != null ? itemsModel.Ingredients1 : u.Ingredients1,
                    Ingredients2 = itemsModel.Ingredients2 != null ? itemsModel.Ingredients2 : u.Ingredients2,
                    Ingredients3 = itemsModel.Ingredients3 != null ? itemsModel.Ingredients3 : u.Ingredients3,
                    MainItem = (itemsModel.MainItem.ID > 0 && u.ID != itemsModel.MainItem.ID) ? (long?)itemsModel.MainItem.ID : u.MainItem,
                    Length = itemsModel.Length.HasValue ? itemsModel.Length.Value : u.Length,
                    MRP = itemsModel.MRP.HasValue ? itemsModel.MRP.Value : u.MRP,
                    OriginItem = itemsModel.OriginItem != null ? itemsModel.OriginItem : u.OriginItem,
                    PxC = itemsModel.PxC.HasValue ? itemsModel.PxC.Value : u.PxC,
                    SellType = itemsModel.SellType.HasValue ? (int)itemsModel.SellType.Value : u.SellType,
                    Sex = itemsModel.Gender.HasValue ? (int?)itemsModel.Gender.Value : u.Sex,
                    SMax = itemsModel.SMax.HasValue ? itemsModel.SMax.Value : u.SMax,
                    SMin = itemsModel.SMin.HasValue ? itemsModel.SMin.Value : u.SMin,
                    State = itemsModel.ItemsState.HasValue ? (int)itemsModel.ItemsState.Value : u.State,
                    Thickness = itemsModel.Thickness.HasValue ? itemsModel.Thickness.Value : u.Thickness,
                    Type = itemsModel.ItemsType.HasValue ? (int)itemsModel.ItemsType.Value : u.Type,
                    Trasmitted = false,
                    UM = itemsModel.UM.HasValue ? (int)itemsModel.UM.Value : u.UM,
                    VAT = itemsModel.VatId.HasValue ? itemsModel.VatId.Value : u.VAT,
                    Volume = itemsModel.Volume.HasValue ? itemsModel.Volume.Value : u.Volume,
                    Weight = itemsModel.Weight.HasValue ? itemsModel.Weight.Value : u.Weight,
                    UpdateBy = user,
                    UpdateDate = tick,
                });
                if (itemsModel.ItemsType.HasValue)
                {
                    if (itemsModel.ItemsType.Value == ItemsType.Variant)
                    {
                        // The stock check runs on a background task with its own context, because
                        // the outer context is disposed once this method returns. The method
                        // returns true without waiting, and exceptions inside the task are only
                        // logged.
                        Task.Run(() =>
                        {
                            try
                            {
                                long[] itemIdsToCheck = itemIds;
                                using (var dbQ = new DatabaseEntities(false, 180))
                                {
                                    // Keeps only items that have at least one stock row with
                                    // nonzero quantity; a zero-stock item is dropped from the
                                    // array.
                                    itemIdsToCheck = dbQ.ItemStocks
                                        .Where(w => itemIdsToCheck.Contains(w.ItemId) && w.Quantity != 0)
                                        .Select(s => s.ItemId)
                                        .ToArray();
                                    ToVoidQuantityOnSalesNoStock(dbQ, itemIdsToCheck);
                                }
                            }
                            catch (Exception exc)
                            {
                                Logger.Error(exc);
                            }
                        });
                    }
                }
                return true;
            }
        }

        ItemVariantStockModel[] Interfaces.IDbItems.GetItemVariantStocks(long itemId, bool withStock, long? warehouseID)
        {
            List<ItemVariantStockModel> retList = new List<ItemVariantStockModel>();

            // With withStock false, stocks and warehouses stay null and are only read in the
            // withStock branches.
            using (var db = new DatabaseEntities(false, 180))
            {
                ItemStocks[] stocks = null;
                Warehouses[] warehouses = null;
                if (withStock)
                {
                    // A null warehouseID means no warehouse filter, so stocks and warehouses cover
                    // every warehouse; otherwise both are narrowed to that single warehouse.
                    stocks = db.ItemStocks.Where(w => w.ItemId == itemId && (warehouseID.HasValue == false || w.WarehouseId == warehouseID.Value)).ToArray();
                    warehouses = db.Warehouses.Where(w => warehouseID.HasValue == false || w.ID == warehouseID.Value).ToArray();
                }

                // Only items with Variant1 set are found; a missing item or one without Variant1
                // yields an empty array.
                Items item = db.Items
                    .Where(w => w.ID == itemId && w.Variant1.HasValue)
                    .Include(i => i.ItemVariant)
                    .Include(i => i.ItemVariant.ItemVariantLine)
                    .Include(i => i.ItemVariant1)
                    .Include(i => i.ItemVariant1.ItemVariantLine)
                    .FirstOrDefault();
                if (item == null)
                {
                    return retList.ToArray();
                }
                // Rows are the cross product of the variant lines. With 3 lines in the first
                // variant, 2 in the second and 4 warehouses, withStock gives 3 × 2 × 4 = 24 rows;
                // without it, 6 rows.
                foreach (var varLine in item.ItemVariant.ItemVariantLine)
                {
                    if (item.Variant2.HasValue)
                    {
                        foreach (var varLine2 in item.ItemVariant1.ItemVariantLine)
                        {
                            if (withStock)
                            {
                                foreach (var w in warehouses)
                                {
                                    ItemVariantStockModel m = new ItemVariantStockModel()
                                    {
                                        ItemID = item.ID,
                                        ItemDescription = item.Description,
                                        ItemVariant1ID = varLine.ItemVariantID,
                                        ItemVariantLine1ID = varLine.ID,
                                        VariantDescription1 = varLine.Description,
                                        VariantCode1 = varLine.VariantCode,
                                        ItemVariant2ID = varLine2.ItemVariantID,
                                        ItemVariantLine2ID = varLine2.ID,
                                        VariantDescription2 = varLine2.Description,
                                        VariantCode2 = varLine2.VariantCode,
                                        Warehouse = w.Warehouse,
                                        WarehouseId = w.ID,
                                        Quantity = stocks.Where(
                                            w2 => w2.WarehouseId == w.ID &&
                                                  w2.Variant1 == varLine.ID &&
                                                  w2.Variant2 == varLine2.ID
                                                )
                                                .Select(s => s.Quantity)
                                                .FirstOrDefault(),
                                    };
                                    retList.Add(m);
                                }
                            }
                            else
                            {
                                ItemVariantStockModel m = new ItemVariantStockModel()
                                {
                                    ItemID = item.ID,
                                    ItemDescription = item.Description,
                                    ItemVariant1ID = varLine.ItemVariantID,
                                    ItemVariantLine1ID = varLine.ID,
                                    VariantDescription1 = varLine.Description,
                                    VariantCode1 = varLine.VariantCode,
                                    ItemVariant2ID = varLine2.ItemVariantID,
                                    ItemVariantLine2ID = varLine2.ID,
                                    VariantDescription2 = varLine2.Description,
                                    VariantCode2 = varLine2.VariantCode,
                                };
                                retList.Add(m);
                            }
                        }
                    }
                    else
                    {
                        if (withStock)
                        {
                            foreach (var w in warehouses)
                            {
                                ItemVariantStockModel m = new ItemVariantStockModel()
                                {
                                    ItemID = item.ID,
                                    ItemDescription = item.Description,
                                    ItemVariant1ID = varLine.ItemVariantID,
                                    ItemVariantLine1ID = varLine.ID,
                                    VariantDescription1 = varLine.Description,
                                    VariantCode1 = varLine.VariantCode,
                                    Warehouse = w.Warehouse,
                                    WarehouseId = w.ID,
                                    Quantity = stocks.Where(
                                        w2 => w2.WarehouseId == w.ID &&
                                            w2.Variant1 == varLine.ID
                                        )
                                        .Select(s => s.Quantity)
                                        .FirstOrDefault(),
                                };
                                retList.Add(m);
                            }
                        }
                        else
                        {
                            ItemVariantStockModel m = new ItemVariantStockModel()
                            {
                                ItemID = item.ID,
                                ItemDescription = item.Description,
                                ItemVariant1ID = varLine.ItemVariantID,
                                ItemVariantLine1ID = varLine.ID,
                                VariantDescription1 = varLine.Description,
                                VariantCode1 = varLine.VariantCode,
                            };
                            retList.Add(m);
                        }
                    }
                }

            }
            return retList.ToArray();
        }
        
        ItemForExportDeviceModel[] Interfaces.IDbItems.GetItemForExportDevice()
        {
            List<ItemForExportDeviceModel> ret = new List<ItemForExportDeviceModel>();
            using (var db = new DatabaseEntities(false, 180))
            {
                // The first ServerConfig row supplies the default price group and warehouse passed
                // to GenerateItemsForDevice.
                var so = db.ServerConfig.FirstOrDefault();
                var genList = db.GenerateItemsForDevice(so.DefaultPriceGroup, so.DefaultWarehouse);
                foreach (var m in genList)
                {
                    ItemForExportDeviceModel it = new ItemForExportDeviceModel()
                    {
                        ItemCode = m.ItemCode,
                        Description = m.ShortDescription,
                        Price = m.Price ?? 0,
                        UM = m.UM.ToEnum<UMs>(),
                        Barcode = m.Barcode,
                        Quantity = m.Quantity ?? 0
                    };
                    ret.Add(it);
                }
            }
            return ret.ToArray();
        }

        void Interfaces.IDbItems.ToVoidQuantityOnSalesNoStock(long[] itemToVoidStock)
        {
            using (var db = new DatabaseEntities(false, 180))
            {
                // Narrows the input to items that have a stock row with nonzero quantity; the
                // reassigned array, possibly empty, goes to the overload that uses the same open
                // context.
                itemToVoidStock = db.ItemStocks
                    .Where(w => itemToVoidStock.Contains(w.ItemId) && w.Quantity != 0)
                    .Select(s => s.ItemId).ToArray();
                this.ToVoidQuantityOnSalesNoStock(db, itemToVoidStock);
            }
        }
    }
}
