/*
 * Saves catalogue items and their related rows through Entity Framework, using the
 * Z.EntityFramework.Plus single, bulk and query-based operations. addOrUpdateItem loads the stored
 * item with its related collections, copies the model onto it and merges the row. It then
 * optionally writes or deletes the image file, hands each related collection to its own helper,
 * optionally pushes shared fields to child items, and synchronises the server map. importItem
 * first resolves or creates the department and category and calls addOrUpdateItem only for item
 * codes not yet stored. importBarcode finds the item by code, infers the barcode type and saves
 * the barcode; both import methods log any exception and return false.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using Common.Enum;
using System.Linq;
using Common.Helper;
using Common.Helper.Extention;
using System.IO;
using Common.GlobalProperties;
using System.Linq.Expressions;
using System.Data.Entity.Infrastructure;
using Z.EntityFramework.Plus;

using Common.Model;
using DbManager.DbOperatons;
using DbManager.Interfaces;

namespace DbManager
{
    public partial class DbManager
    {
        /// <summary>
        /// Nothing here catches exceptions, so a failure propagates to the caller; on success the
        /// result is always true. onlyAddOrUpdate is passed on to most collection helpers,
        /// updateChilds enables updateChild, and updateImg enables the image file handling.
        /// </summary>
        private bool addOrUpdateItem(DatabaseEntities db, ItemModel itemModel, bool onlyAddOrUpdate, bool updateChilds, bool updateImg)
        {
            // The match is on ID or ItemCode, so a model with ID 0 but a known code updates that
            // row. No ordering is applied, so if the ID and the code match different rows, either
            // may be returned. The entity is detached, and the included collections travel with it
            // into the helpers below.
            Items item = db.Items.AsNoTracking()
                .Where(u => u.ID == itemModel.ID || u.ItemCode == itemModel.ItemCode)
              .Include(i => i.PriceTable)
              .Include(i => i.Barcodes)
              .Include(i => i.SuppliersReference)
              .Include(i => i.PLUTable)
              .Include(i => i.BillOfMaterials)
              .Include(i => i.ItemsCost)
              .FirstOrDefault();

            // Creation date and author are only set for a new entity; a loaded row keeps its
            // stored values because the detached entity already carries them.
            if (item == null)
            {
                item = new Items()
                {
                    CreationDate = itemModel.UpdateDate.Ticks,
                    CreatedBy = itemModel.UpdateBy
                };
            }
            else
            {
                // Only for an item already stored, and only when the incoming type is Service,
                // ToVoidQuantityOnSalesNoStock runs with the model before any field is
                // overwritten. It also runs before the menu category check, so it has already been
                // applied if that check throws.
                if (itemModel.ItemsType == ItemsType.Service)
                {
                    ToVoidQuantityOnSalesNoStock(db, itemModel);
                }
            }

            item.ItemCode = itemModel.ItemCode;
            item.Description = (itemModel.Description.CleanForAscii(40));
            // The short description goes through the same cleaning as the description and is then
            // cut with Left(25).
            item.ShortDescription = (((itemModel.ShortDescription.CleanForAscii(40)).Left(25)));
            item.Weight = itemModel.Weight;
            item.SellType = itemModel.SellType.ToInt();
            item.Volume = itemModel.Volume;
            item.VAT = itemModel.VatId;
            item.BlockedUpdate = itemModel.BlockedUpdate;
            // A menu category is accepted only if it exists with CategoryType equal to the
            // Restaurant server type. Otherwise the exception aborts the save before the merge, so
            // no item field is written.
            if (itemModel.MenuCategoryId != null)
            {
                int menuType = (int)ServerType.Restaurant;
                if (!db.ItemsCategories.AsNoTracking().Any(a => a.ID == itemModel.MenuCategoryId.Value && a.CategoryType == menuType))
                {
                    throw new Exception(string.Format("La categoria menu {0} non esiste o non appartiene all'albero ristorazione.", itemModel.MenuCategoryId.Value));
                }
            }
            item.Category = itemModel.CategoryId;
            item.MenuCategory = itemModel.MenuCategoryId;
            item.SelfOrderMaxPerCover = itemModel.SelfOrderMaxPerCover;
            item.AllowHalf = itemModel.AllowHalf;
            item.FormatGroupId = itemModel.FormatGroupId;
            item.Brand = itemModel.Brand;
            item.Height = itemModel.Height;
            item.Length = itemModel.Length;
            item.Promo = itemModel.Promo;
            item.MRP = itemModel.MRP;
            item.PxC = itemModel.PxC;
            item.CxS = itemModel.CxS;
            item.SxP = itemModel.SxP;
            item.Sex = itemModel.Gender.ToInt();
            item.SMax = itemModel.SMax;
            item.SMin = itemModel.SMin;
            item.State = itemModel.ItemsState.ToInt();
            item.Thickness = itemModel.Thickness;
            item.Trasmitted = itemModel.Trasmitted;
            item.Type = itemModel.ItemsType.ToInt();
            item.UM = itemModel.UM.ToInt();
            // Stays null when the model has no main item.
            item.MainItem = itemModel?.MainItem?.ID;
            item.Department = itemModel.DepartmentId;
            item.Ingredients1 = itemModel.Ingredients1;
            item.Ingredients2 = itemModel.Ingredients2;
            item.Ingredients3 = itemModel.Ingredients3;
            item.Ingredients4 = itemModel.Ingredients4;
            item.Ingredients5 = itemModel.Ingredients5;
            item.Ingredients6 = itemModel.Ingredients6;
            item.Ingredients7 = itemModel.Ingredients7;
            item.Ingredients8 = itemModel.Ingredients8;
            item.Ingredients9 = itemModel.Ingredients9;
            item.Ingredients10 = itemModel.Ingredients10;
            item.CategoryItem = itemModel.CategoryItem;
            item.CaliberItem = itemModel.CaliberItem;
            item.OriginItem = itemModel.OriginItem;
            item.CashCategory = itemModel.CashCategoryId;
            item.CashCategoryOrder = itemModel.CashCategoryOrder;
            // Dates are stored as tick counts, here and in the related tables.
            item.UpdateDate = itemModel.UpdateDate.Ticks;
            item.UpdateBy = itemModel.UpdateBy;

            // The path is cleared before the merge and written back only in the updateImg block,
            // so a save with updateImg false stores a null ImagePath.
            item.ImagePath = null;
            item.ExpirationDays = itemModel.ExpirationDays;
            // A cost enhancement that converts to null is stored as 0.
            item.CostEnhancement = itemModel.CostEnhancement.ToIntOrNull() ?? 0;
            item.CostEnhancementParam = itemModel.CostEnhancementParam;
            item.NumerationID = itemModel.NumerationID;
            item.BalanceList = itemModel.BalanceList;
            item.Variant1 = itemModel.Variant1;
            item.Variant2 = itemModel.Variant2;

            // The code below reads item.ID for the image file name, the related rows and the
            // server map, so this merge must come first.
            db.Items.SingleMerge(item);

            if (updateImg)
            {
                // For ID 42 the file is ItemsImageFolder followed by "\Item_42.jpg". An empty
                // image deletes that file, and File.Delete does not throw when the file is absent.
                string filename = Common.GlobalProperties.GlobalServerProperty.Instance().ItemsImageFolder + string.Format("\\Item_{0}.jpg", item.ID);
                if (itemModel.Image.IsNullOrEmpty())
                {
                    System.IO.File.Delete(filename);
                    item.ImagePath = null;
                }
                else
                {
                    System.IO.File.WriteAllBytes(filename, itemModel.Image);
                    item.ImagePath = filename;
                }

                // Only the ImagePath column is updated, because the merge above already stored
                // every other field.
                db.Items.Where(w => w.ID == item.ID).UpdateFromQuery(u => new Items()
                    {
                        ImagePath = item.ImagePath
                    });
            }
            // The related collections are saved in this order, each helper receiving the detached
            // item with its loaded collections. Format prices and costs are saved without the
            // onlyAddOrUpdate flag.
            addOrUpdateBarcodes(db, item, itemModel.Barcodes, onlyAddOrUpdate);
            addOrUpdateSupplierReferences(db, item, itemModel.SupplierReferences, onlyAddOrUpdate);
            addOrUpdatePriceTables(db, item, itemModel.PriceTable, onlyAddOrUpdate);
            addOrUpdateBillOfMaterials(db, item, itemModel.BillOfMaterials, onlyAddOrUpdate);
            addOrUpdateRestaurantItemIngredients(db, item, itemModel.RestaurantIngredients, onlyAddOrUpdate);
            saveItemFormatPrices(db, item.ID, itemModel.FormatPrices, itemModel.UpdateBy);
            addOrUpdateItemCosts(db, item, itemModel.ItemCost);
            addOrUpdatePluListByItem(db, item, itemModel, onlyAddOrUpdate);
            // updateChild reads the model's ID, not the merged item's, so for a new item whose
            // model ID is 0 it does nothing.
            if (updateChilds)
            {
                updateChild(db, itemModel);
            }

            // item is never null at this point, so its ID is always passed.
            AddOrUpdateServerMapItem(db, itemModel, item?.ID ?? -1);

            return true;
        }

        /// <summary>
        /// Map rows are built from the model's IDs. BulkSynchronize matches on the primary key and
        /// limits deletion to rows with the same ItemsID: rows of this item absent from the array
        /// are removed, while other items' rows are untouched.
        /// </summary>
        private void AddOrUpdateServerMapItem(DatabaseEntities db, ItemModel model, long entityID)
        {
            //  ITEMS
            var arrayMapItem = model.ServerMaps.Select(s => new ItemsServerMap
            {
                ID = s.ID,
                ItemsID = entityID,
                ServerSlaveID = s.ServerID
            }).ToArray();

            // An empty list is handled by the explicit delete, which removes every map row of the
            // item.
            if (arrayMapItem.Length > 0)
            {
                db.ItemsServerMap.BulkSynchronize(arrayMapItem, opt =>
                {
                    opt.ColumnPrimaryKeyExpression = k => k.ID;
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.ItemsID;
                });

            }
            else
            {
                db.ItemsServerMap.Where(w => w.ItemsID == entityID).DeleteFromQuery();
            }
        }

        /// <summary>
        /// Aggiornamento tabella dei Componenti collegati all'ID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="itemModel"></param>
        private void updateChild(DatabaseEntities db, ItemModel itemModel)
        {
            // Children are the items whose MainItem equals this ID, loaded with tracking. Only a
            // subset of fields is copied: codes, descriptions, Ingredients4 to Ingredients10 and
            // the menu category are left alone. Creation date and author are overwritten with the
            // model's values.
            if (itemModel.ID > 0)
            {
                var childs = db.Items.Where(t => t.MainItem == itemModel.ID).ToArray();
                if (childs != null && childs.Length > 0)
                {
                    foreach (var item in childs)
                    {
                        item.Weight = itemModel.Weight;
                        item.SellType = itemModel.SellType.ToInt();
                        item.Volume = itemModel.Volume;
                        item.VAT = itemModel.VatId;
                        item.BlockedUpdate = itemModel.BlockedUpdate;
                        item.Category = itemModel.CategoryId;
                        item.Brand = itemModel.Brand;
                        item.Height = itemModel.Height;
                        item.Length = itemModel.Length;
                        item.MRP = itemModel.MRP;
                        item.PxC = itemModel.PxC;
                        item.CxS = itemModel.CxS;
                        item.SxP = itemModel.SxP;
                        item.Sex = itemModel.Gender.ToInt();
                        item.SMax = itemModel.SMax;
                        item.SMin = itemModel.SMin;
                        item.State = itemModel.ItemsState.ToInt();
                        item.Thickness = itemModel.Thickness;
                        item.Trasmitted = itemModel.Trasmitted;
                        item.Type = itemModel.ItemsType.ToInt();
                        item.UM = itemModel.UM.ToInt();
                        item.Department = itemModel.DepartmentId;
                        item.BalanceList = itemModel.BalanceList;
                        item.Ingredients1 = itemModel.Ingredients1;
                        item.Ingredients2 = itemModel.Ingredients2;
                        item.Ingredients3 = itemModel.Ingredients3;
                        item.CaliberItem = itemModel.CaliberItem;
                        item.OriginItem = itemModel.OriginItem;
                        item.UpdateDate = itemModel.UpdateDate.Ticks;
                        item.UpdateBy = itemModel.UpdateBy;
                        item.CreationDate = itemModel.CreationDate.Ticks;
                        item.CreatedBy = itemModel.CreatedBy;
                        db.Items.SingleUpdate(item);
                        // Prices are matched per PriceGroupID. A group missing on the child gets a
                        // new row. Example: child 2.50 and parent 3.00 in group 1 gives a history
                        // row at 3.00, and the child's price becomes 3.00.
                        foreach (PriceTableModel priceParent in itemModel.PriceTable)
                        {
                            PriceTable price = item.PriceTable.Where(w => w.PriceGroupID == priceParent.PriceGroupID).FirstOrDefault();
                            if (price == null)
                            {
                                price = new PriceTable()
                                {
                                    ItemID = item.ID,
                                    PriceGroupID = priceParent.PriceGroupID,
                                    UpdateBy = priceParent.UpdateBy,
                                    UpdateDate = priceParent.UpdateDate.Ticks
                                };
                            }
                            // ID 0 means the row was just created here and has not been saved, so
                            // a new price is always recorded in the history.
                            if (price.ID == 0 || price.Price != priceParent.Price)
                            {
                                // The history row is timestamped with the current time, not the
                                // model's update date.
                                ItemPriceHistory ph = new ItemPriceHistory()
                                {
                                    ItemId = item.ID,
                                    ChangedBy = priceParent.UpdateBy,
                                    Price = priceParent.Price,
                                    PriceGroupId = priceParent.PriceGroupID,
                                    DateChanged = DateTime.Now.Ticks,
                                    UpdateDate = DateTime.Now.Ticks
                                };
                                db.ItemPriceHistory.SingleInsert(ph);

                            }
                            price.Currency = priceParent.Currency.ToInt();
                            price.Price = priceParent.Price;
                            price.UpdateBy = priceParent.UpdateBy;
                            price.UpdateDate = priceParent.UpdateDate.Ticks;
                            db.PriceTable.SingleMerge(price);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the Items row is deleted, directly in the database. The result is true even when no
        /// row matched.
        /// </summary>
        private bool deleteItem(DatabaseEntities db, long itemID)
        {
            db.Items.Where(u => u.ID == itemID).DeleteFromQuery();
            return true;
        }

        /// <summary>
        /// The model is changed in place: DepartmentId, CategoryId and Trasmitted are overwritten
        /// before the save.
        /// </summary>
        private bool importItem(DatabaseEntities db, ItemModel itemModel)
        {
            try
            {
                // The department is looked up by its DepartmentId column, not its ID. A missing
                // department with no number or no name makes the import fail with false.
                var dept = db.Departments.AsNoTracking().FirstOrDefault(f => (long)f.DepartmentId == itemModel.DepartmentId);
                if (dept == null)
                {
                    if (itemModel.DepartmentId == null || itemModel.Department.IsNullOrEmpties())
                    {
                        return false;
                    }


                    dept = new Departments() { DepartmentId = itemModel.DepartmentId.Value.ToInt(), Department = itemModel.Department };
                    // dept.ID is read right after the insert to link the new department to every
                    // server in the model's ServerMaps.
                    db.Departments.SingleInsert(dept);
                    if (itemModel.ServerMaps.Any())
                    {
                        List<DepartmentsServerMap> lsSMD = new List<DepartmentsServerMap>();
                        foreach (Common.Model.ServerMapModel map in itemModel.ServerMaps)
                        {
                            lsSMD.Add(new DepartmentsServerMap
                            {
                                DepartmentsID = dept.ID,
                                ServerSlaveID = map.ServerID
                            });
                        }
                        db.DepartmentsServerMap.BulkInsert(lsSMD);
                    }
                }

                // From here on DepartmentId holds the department row's ID rather than the number
                // it was matched on.
                itemModel.DepartmentId = dept.ID;

                // Categories are matched by ImportAlias. A new one uses the alias as both name and
                // import alias, and is created as a subcategory with MainCategory 0.
                var cat = db.ItemsCategories.AsNoTracking().FirstOrDefault(f => f.ImportAlias == itemModel.CategoryAlias);
                if (cat == null)
                {
                    cat = new ItemsCategories()
                    {
                        Category = itemModel.CategoryAlias,
                        CreatedBy = itemModel.CreatedBy,
                        CreationDate = itemModel.CreationDate.Ticks,
                        ImportAlias = itemModel.CategoryAlias,
                        Description = "",
                        IsSubCategory = true,
                        UpdateBy = itemModel.UpdateBy,
                        UpdateDate = itemModel.UpdateDate.Ticks,
                        MainCategory = 0
                    };
                    db.ItemsCategories.SingleInsert(cat);
                    if (itemModel.ServerMaps.Any())
                    {
                        List<ItemsCategoriesServerMap> lsSMCats = new List<ItemsCategoriesServerMap>();
                        foreach (ServerMapModel map in itemModel.ServerMaps)
                        {
                            lsSMCats.Add(new ItemsCategoriesServerMap
                            {
                                ItemCategoryID = cat.ID,
                                ServerSlaveID = map.ServerID
                            });
                        }
                        db.ItemsCategoriesServerMap.BulkInsert(lsSMCats);
                    }
                }

                itemModel.CategoryId = cat.ID;

                itemModel.Trasmitted = false;

                // An existing code returns true without touching the stored item, so an import
                // never updates existing items.
                if (db.Items.Where(w => w.ItemCode == itemModel.ItemCode).Count() > 0)
                {
                    return true;
                }

                // The item is saved without child propagation and without image handling.
                return addOrUpdateItem(db, itemModel, true, false, false);
            }
            catch (Exception ex)
            {
                // Any exception, including a failed menu category check, is logged with code 1000
                // and turned into false. Departments and categories inserted before the failure
                // are not removed here.
                Logger.Error(ex, 1000, "importItem");
                return false;
            }
        }

        private bool importBarcode(DatabaseEntities db, BarcodeImportModel barcodeImportModel)
        {
            try
            {
                // The item code is matched case-insensitively by lowering both sides.
                var selectedItem = db.Items.AsNoTracking().FirstOrDefault(t => t.ItemCode.ToLower() == barcodeImportModel.ItemCode.ToLower());
                if (selectedItem == null)
                {
                    return false;
                }

                barcodeImportModel.ItemID = selectedItem.ID;
                Items item = selectedItem;

                // Only imported barcodes get their unit and type inferred: the unit comes from the
                // item, and the type from the barcode length. Length 8 gives EAN8 and 13 gives
                // EAN13. Length 7 gives InternalCode only if the barcode starts with "2", so
                // "2001234" is internal and "1234567" is Undefined.
                if (barcodeImportModel._IsImport)
                {
                    barcodeImportModel.UM = item.UM.ToEnum<UMs>();
                    var barLen = barcodeImportModel.Barcode.Length;
                    if (barLen == 8)
                    {
                        barcodeImportModel.Type = BarcodeType.EAN8;
                    }
                    else if (barLen == 13)
                    {
                        barcodeImportModel.Type = BarcodeType.EAN13;
                    }
                    else if (barLen == 7 && barcodeImportModel.Barcode.StartsWith("2"))
                    {
                        barcodeImportModel.Type = BarcodeType.InternalCode;
                    }
                    else
                    {
                        barcodeImportModel.Type = BarcodeType.Undefined;
                    }
                }



                // The barcode is saved as a one-element array with onlyAddOrUpdate true.
                // Afterwards only the item's UpdateDate is set to the current time.
                addOrUpdateBarcodes(db, item, new BarcodeModel[] { barcodeImportModel }, true);
                db.Items.Where(w => w.ID == item.ID).UpdateFromQuery(u => new Items()
                {
                    UpdateDate = DateTime.Now.Ticks
                });

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, 1000, "importBarcode");
                return false;
            }
        }
    }
}
