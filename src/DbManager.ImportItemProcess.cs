/*
 * Turns one ImportsBuffer row into an item record, then attaches its price, supplier references
 * and scale PLU. The item is loaded by its code, with barcodes, supplier references and price
 * rows, or built new. Non-empty buffer fields are copied onto it, and its department, cash
 * category, VAT and category are resolved or created before the item is merged. Later steps read
 * the IDs filled in by earlier merges (department, cash category, item, scale), so the order of
 * the merges matters. The method returns true on success and false when no department can be
 * resolved or when an exception is logged.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using StandardHelper.Enum;

namespace DbManager
{
    public  partial class DbManager : IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons,
        IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers,
        IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant
        , IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave,IDbRestaurantDevices,IDbGiftCards,IDbScheduledExecution,
                     IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation,IDbWarehouse,IDbOnStartup,IDbPriceGroups
    {

        #region ImportsBuffer

        /// <summary>
        /// Returns false without writing the item when no department can be found or created. It
        /// also returns false on any exception; merges made before the exception stay in place.
        /// </summary>
        private bool processImportItem(DatabaseEntities db, ImportsBuffer importsBuffer, ServerConfigModel serverConfig, ServerSlave[] serverSlaves)
        {


            try
            {
                // The item is matched on ItemCode equal to the buffer's Reference. The included
                // PriceTable and SuppliersReference collections are searched later to find the
                // existing price row and supplier references, so they must stay in this query.
                var  item       = db.Items.AsNoTracking().Include(i => i.Barcodes).Include(i => i.SuppliersReference).Include(i => i.SuppliersReference.Select(ii => ii.Suppliers)).Include(i => i.PriceTable.Select(ii=>ii.PriceGroups)).Where(w=>w.ItemCode == importsBuffer.Reference).FirstOrDefault();

                // Set only for a newly built item. It later decides whether server map rows are
                // created for the slaves.
                var imports      = false;
                if (item == null)
                {
                    imports = true;
                    // A null buffer department is looked up as department number 0. A null
                    // ItemState falls back to Buy.
                    item    = new Items
                    {
                        ItemCode       = importsBuffer.Reference,
                        CreatedBy     = "CeDi",
                        CreationDate  = DateTime.Now.Ticks,
                        Department    = db.Departments.FirstOrDefault(f => f.DepartmentId == (importsBuffer.Department ?? 0))?.ID,
                        State         = importsBuffer.ItemState ?? ItemsState.Buy.ToInt(),
                        SellType      = SellType.Pz.ToInt(),
                        Type      = ItemsType.Part.ToInt(), 
                    };
                }
                item.Description      = importsBuffer.Description;
                // An empty short description falls back to the full description.
                item.ShortDescription = importsBuffer.DescriptionShort.IsNullOrEmpties() ? importsBuffer.Description : importsBuffer.DescriptionShort;
                // Ingredients 2 and 3 are copied only when Ingredients1 is non-empty, and then
                // they are copied even if they are empty.
                if (!importsBuffer.Ingredients1.IsNullOrEmpties())
                {
                    item.Ingredients1 = importsBuffer.Ingredients1;
                    item.Ingredients2 = importsBuffer.Ingredients2;
                    item.Ingredients3 = importsBuffer.Ingredients3;
                }

                if (!importsBuffer.CaliberItem.IsNullOrEmpties())
                {
                    item.CaliberItem = importsBuffer.CaliberItem;
                }
                if (!importsBuffer.OriginItem.IsNullOrEmpties())
                {
                    item.OriginItem = importsBuffer.OriginItem;
                }
                if (!importsBuffer.CategoryItem.IsNullOrEmpties())
                {
                    item.CategoryItem = importsBuffer.CategoryItem;
                }
                if (importsBuffer.ItemState != null)
                {
                    item.State = (int)importsBuffer.ItemState;

                }
                // A null VatValue forces State to 1 and overrides the ItemState set just above.
                // For example, ItemState 3 with VatValue null gives State 1.
                item.State = importsBuffer.VatValue != null ? item.State : 1;
                if (importsBuffer.Weight != null)
                {
                    item.Weight = (double)importsBuffer.Weight;
                }
                if (importsBuffer.Volume != null)
                {
                    item.Volume = (double)importsBuffer.Volume;
                }
                if (importsBuffer.Thickness != null)
                {
                    item.Thickness = (double)importsBuffer.Thickness;
                }
                if (importsBuffer.Length != null)
                {
                    item.Length = (double)importsBuffer.Length;
                }
                if (!importsBuffer.Brand.IsNullOrEmpties())
                {
                    item.Brand = importsBuffer.Brand;

                }
                // An item never leaves this step with a null Brand.
                if(item.Brand == null)
                {
                    item.Brand = "";
                }
                // A null UM becomes 0. UM 4 sets SellType to 1, but a non-null ItemSellType
                // further down overrides that.
                item.UM = importsBuffer.UM ?? 0;
                if (item.UM == 4)
                {
                    item.SellType = 1;
                }
                // A null PxC defaults to 1.
                item.PxC = importsBuffer.PxC??1;

                // A null VatValue is looked up as rate 0. The ID of getVat's result is
                // dereferenced directly.
                item.VAT        = getVat(db, importsBuffer.VatValue??0).ID;
                item.UpdateDate = DateTime.Now.Ticks;
                item.UpdateBy   = "CeDi";


                // The category is assigned only when the item has none, so buffer category values
                // never change an existing item's category.
                if (item.Category == null)
                {
                    item.Category = getItemCategory(db, importsBuffer.MainCategory, importsBuffer.Category).ID;
                }

                // Department resolution runs only when the buffer names a department and the item
                // still has none. For example, department 5 with no match creates a department
                // named "5" with DepartmentId 5, both ticket flags enabled.
                if (importsBuffer.Department != null)
                {
                    if (item.Department == null)
                    {
                        var department = db.Departments.Where(f => f.DepartmentId == (importsBuffer.Department??0)).Select(s => s.ID).FirstOrDefault();

                        if (department != null)
                        {
                            item.Department = department;
                        }
                        else
                        {
                            Departments setDepartment = new Departments
                            {
                                Department           = importsBuffer.Department.GetValueOrDefault().ToString(),
                                DepartmentId         = importsBuffer.Department.GetValueOrDefault(),
                                EnabledTicketDiscount = true,
                                EnabledTicket        = true
                            };
                            db.Departments.SingleMerge(setDepartment);
                            // The new department's ID is read back after the merge and assigned to
                            // the item.
                            item.Department = setDepartment.ID;
                        }

                    }
                }
                // This is reached when the buffer has no department and the item has none either.
                if (item.Department == null)
                {
                    return false;
                }




                // These explicit buffer values override the defaults and the UM 4 rule above.
                if (importsBuffer.ItemSellType != null)
                {

                    item.SellType = importsBuffer.ItemSellType.ToInt();
                }

                if (importsBuffer.ItemType != null)
                {

                    item.Type = importsBuffer.ItemType.ToInt();
                }

                if (!importsBuffer.CashCategory.IsNullOrEmpties())
                {
                    // Cash categories are matched by name, ignoring case. If no match is found,
                    // one is created with a random color from the extended color list and VAT rate
                    // 0.22.
                    var idCashCategory = db.CashCategories.Where(f => f.Name.ToLower() == importsBuffer.CashCategory.ToLower()).Select(s => s.ID).FirstOrDefault();
                    if (idCashCategory != null)
                    {
                        item.CashCategory = idCashCategory;
                    }
                    else
                    {
                        var color         = ColorHelper.ColorsListExtend?[new Random().Next(0,ColorHelper.ColorsListExtend.Count)]?.Name;

                        CashCategories breakdown = new CashCategories
                        {
                            Name        = importsBuffer.CashCategory,
                            VatID       = getVat(db, 0.22).ID,
                            UpdateDate  = item.UpdateDate,
                            Color       = color
                        };

                        db.CashCategories.SingleMerge(breakdown);
                        item.CashCategory = breakdown.ID;
                    }
                }

                if (importsBuffer.CashCategoryOrder != null)
                {

                    item.CashCategoryOrder = (int)importsBuffer.CashCategoryOrder;
                }



                // Every import clears the transmitted flag, including imports of existing items.
                item.Trasmitted = false;

                // Everything below uses the ID filled in by this merge.
                db.Items.SingleMerge(item);

                if (imports)
                {
                    // One ItemsServerMap row per slave is bulk-inserted, only for new items on a
                    // master server.
                    if (serverConfig.ServerType == ServerType.Master)
                    {
                        List<ItemsServerMap> tasks = new List<ItemsServerMap>();
                        foreach (var slave in serverSlaves)
                        {
                            tasks.Add(new ItemsServerMap { ItemsID = item.ID, ServerSlaveID = slave.ID });
                        }
                        db.ItemsServerMap.BulkInsert(tasks);

                    }
                }




                if (importsBuffer.Price != null)
                {
                    // The existing price row is the one whose price group Reference equals the
                    // buffer's ListCost. A new row goes to the configured price group, and its
                    // Value throws if that group is unset, which the catch turns into false.
                    var priceTable = item.PriceTable.FirstOrDefault(f => f.PriceGroups.Reference == importsBuffer.ListCost);
                    var unchanged  = false;
                    if (priceTable == null)
                    {
                        priceTable =    new PriceTable
                        {
                            ItemID         = item.ID,
                            PriceGroupID   = serverConfig.CeDiPriceGroupId.Value,
                            Currency       = Currencies.Eur.ToInt(),
                            CreatedBy      = "CeDi",
                            CreationDate   = item.UpdateDate,
                        };

                    }
                    else
                    {
                        // A row counts as unchanged only when it is already saved and both Price
                        // and RecommendedPrice equal the buffer price. For example, stored 10 and
                        // 12 against buffer 10 is rewritten.
                        unchanged = priceTable.ID != 0 && priceTable.Price == importsBuffer.Price.Value && priceTable.RecommendedPrice == importsBuffer.Price;

                    }
                    if (!unchanged)
                    {
                        PriceTableModel setPrice = getPriceTable(db, priceTable);
                        // A blocked price keeps its Price, but RecommendedPrice is still
                        // overwritten with the buffer price.
                        if (setPrice.Blocked == false)
                        {
                            if (importsBuffer.Price != null)
                            {
                                setPrice.Price = (double)importsBuffer.Price;
                            }

                        }

                        setPrice.RecommendedPrice = (double)importsBuffer.Price;
                        
                        setPrice.UpdateBy = "CeDi";
                        setPrice.UpdateDate = DateTime.Now;
                        // The single model is handed to addOrUpdatePriceTables together with the
                        // item.
                        addOrUpdatePriceTables(db, item, new PriceTableModel[] { setPrice }, true);
                    }


                }

                // Looks for this item's reference for the configured supplier. A new one is built
                // only if no reference with the same code and supplier exists anywhere. If such a
                // reference belongs to another item, nothing is written here.
                SuppliersReference suppliersReference = item.SuppliersReference.FirstOrDefault(f => f.Supplier == serverConfig.CeDiSupplierId);
                if (suppliersReference == null)
                {

                    if (!db.SuppliersReference.Any(s => s.Reference == importsBuffer.Reference && s.Supplier == serverConfig.CeDiSupplierId))
                    {
                        suppliersReference = new SuppliersReference
                        {
                            Item = item.ID,
                            Supplier = serverConfig.CeDiSupplierId.Value,
                            CreatedBy = "CeDi",
                            CreatedDate = item.UpdateDate
                        };
                    }

                }
                if (suppliersReference != null)
                {
                    // A null ListCost is stored as 0.
                    suppliersReference.ListPrice  = importsBuffer.ListCost??0;


                    suppliersReference.Reference = importsBuffer.Reference;
                    suppliersReference.UpdateBy = "CeDi";
                    suppliersReference.UpdateDate = item.UpdateDate;
                    db.SuppliersReference.SingleMerge(suppliersReference);
                }

                // For RifattAndPrice imports, a second reference is kept for the supplier that
                // getSupplier resolves from the buffer's supplier name and code. The configured
                // supplier ID is passed along with them.
                if (importsBuffer.ImportType == ImportType.RifattAndPrice.ToInt())
                {

                    var supplierModel = getSupplier(db, importsBuffer.RifattSuppName, true, importsBuffer.RifattSuppCode, (long)serverConfig.CeDiSupplierId);
                    suppliersReference = item.SuppliersReference.FirstOrDefault(f =>  f.Supplier == supplierModel.ID);
                    bool canCreate = true;
                    if (suppliersReference == null)
                    {

                       // Here the reference code is compared ignoring case, unlike the first
                       // supplier check.
                       canCreate = !db.SuppliersReference.Any(s => s.Reference.ToLower() == importsBuffer.RifattReference.ToLower() && s.Supplier == supplierModel.ID);
                    }
                    // Both operands are bool, so the single & gives the same result as &&.
                    if (suppliersReference == null &canCreate)
                    {
                        suppliersReference = new SuppliersReference
                        {
                            Supplier    = supplierModel.ID,
                            CreatedBy = "CeDi",
                            CreatedDate = DateTime.Now.Ticks,
                            Item  = item.ID


                        };
                    }
                    if (suppliersReference != null)
                    {
                        suppliersReference.ListPrice = importsBuffer.ListCost ?? 0;


                        suppliersReference.Reference = importsBuffer.RifattReference;
                        suppliersReference.UpdateBy = "CeDi";
                        suppliersReference.UpdateDate = DateTime.Now.Ticks;
                        db.SuppliersReference.SingleMerge(suppliersReference);

                    }

                }

                // A scale PLU is written only when the buffer has both a balance group and a PLU,
                // and the server has a default price group.
                if (importsBuffer.Balance != null)
                {
                    if (importsBuffer.PLU != null)
                    {
                        if (serverConfig.DefaultPriceGroup != null)
                        {
                            // Scales whose SlaveBalance is true or null are matched first, then a
                            // scale created below by an earlier import.
                            var balance = db.Balances.AsNoTracking().Where(w => w.BalanceGroup == importsBuffer.Balance.Value && w.SlaveBalance != false).FirstOrDefault()
                                ?? db.Balances.AsNoTracking().Where(w => w.BalanceGroup == importsBuffer.Balance.Value && w.SlaveBalance == false && w.CreatedBy == "System").FirstOrDefault();
                            if (balance == null)
                            {
                                // A missing scale is created inactive, as a non-slave with
                                // CreatedBy "System". This lets the second query above find it on
                                // later imports, with PLU limit 9999 and the loopback address.
                                balance = new Balances
                                {
                                    Balance = importsBuffer.Balance.ToString(),
                                    BalanceBrand = BalanceBrand.Cbres.ToInt(),
                                    BalanceGroup = importsBuffer.Balance.Value,
                                    CreatedBy = "System",
                                    CreationDate = item.UpdateDate,
                                    UpdateDate   = item.UpdateDate,
                                    UpdateBy     = "System",
                                    IpBalance    = "127.0.0.1",
                                    PluMax       = 9999,
                                    PriceGroupId = (long)serverConfig.DefaultPriceGroup,
                                    State        = State.Active.ToInt(),
                                    TypeOperation = TypeOperation.Cashless.ToInt(),
                                    SlaveBalance = false,
                                    Active       = false,
                                };
                                // The later PLU lookup and insert use this scale's ID, so the
                                // merge must come first.
                                db.Balances.SingleMerge(balance);
                            }

                            // PLUs are matched by number within the chosen scale.
                            var plu = db.PLUTable.AsNoTracking().Where(w => w.PLU == importsBuffer.PLU.Value && w.BalanceID == balance.ID).FirstOrDefault();
                            if (plu == null)
                            {
                                // The PLU type is converted to PluType, and an unconvertible value
                                // becomes the enum default. A null variable-price flag becomes
                                // false.
                                plu = new PLUTable
                                {

                                    BalanceID    = balance.ID,
                                    CreatedBy    = "System",
                                    CreationDate = item.UpdateDate,
                                    UpdateDate   = item.UpdateDate,
                                    UpdateBy     = "System",

                                    PLU = importsBuffer.PLU.Value,

                                    TypePLU       = importsBuffer.PLUType.ToEnumOrNull<PluType>().GetValueOrDefault().ToInt(),
                                    VariablePrice = importsBuffer.VariablePricePLU.GetValueOrDefault(),

                                };

                            }
                            // An existing PLU is reassigned to this item, so a PLU number used by
                            // another item on the same scale moves here.
                            plu.ItemID = item.ID;
                            db.PLUTable.SingleMerge(plu);
                        }
                    }
                }

                return true;

            }
            catch (Exception ex)
            {
                // The error is logged and false returned. The catch does not undo merges already
                // made in this call.
                Logger.Error(ex);
                return false;
            }
        }

        #endregion
    }
    }
