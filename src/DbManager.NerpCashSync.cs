/*
 * Copies catalogue and configuration data from the local database into each cash register
 * database, one page of items per call. The method projects source rows into the register's entity
 * types; the using aliases bind short names such as Items to DbCashManager so they don't clash
 * with the same-named DbOperatons source types. Then it writes them into every register in one
 * transaction per register. The start and step arguments pick the mode: the first item page plus
 * reference tables, later item pages, or a closing call with both at zero. Each row is stamped
 * with updateDatetime's ticks, which ties one run's calls together.
 */
using Common.ElettronicPrice;
using Common.Helper;
using Common.Helper.Extention;
using DbCashManager;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using StandardHelper.Models;
using StandardHelper.Models.Internal;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using Z.EntityFramework.Plus;
using Balances = DbCashManager.Balances;
using Barcodes = DbCashManager.Barcodes;
using CashCategories = DbCashManager.CashCategories;
using Customers = DbCashManager.Customers;
using Departments = DbCashManager.Departments;
using GroupLines = DbCashManager.GroupLines;
using Groups = DbCashManager.Groups;
using ImageBuffer = DbCashManager.ImageBuffer;
using Items = DbCashManager.Items;
using ItemVariant = DbCashManager.ItemVariant;
using ItemVariantLine = DbCashManager.ItemVariantLine;
using PLUTable = DbCashManager.PLUTable;
using PriceGroups = DbCashManager.PriceGroups;
using PriceTable = DbCashManager.PriceTable;
using SellPromo = DbCashManager.SellPromo;
using TicketsType = DbCashManager.TicketsType;
using Users = DbCashManager.Users;
using Common.Enum;
using SellPromoType = DbManager.DbOperatons.SellPromoType;

namespace DbManager
{
    public partial class DbManager : IDbInterface
    {
        /// <summary>
        /// Returns true when every register in sendToNerp accepted this call's data and false on
        /// the first failed transaction or on any exception. start and step page the items ordered
        /// by ID. start 0 with step above 0 also sends the reference tables. start and step both 0
        /// sends groups, settings and electronic prices, and when sync is true it deletes rows not
        /// stamped in this run. sync false limits items and groups to those still waiting for
        /// transmission. A positive listID also records every item of the page as a line of that
        /// item list.
        /// </summary>
        private bool buildVariationsToNerp(CashBarrier[] sendToNerp, DatabaseEntities db, int start, int step, ServerConfig serverConfig, bool sync, DateTime updateDatetime, long? listID)
        {
            // Any exception from reading, projecting or sending is caught at the end, logged, and
            // turned into false. Registers already committed earlier in the loop keep their
            // changes.
            try
            {
                // The collections start empty so that in modes that don't fill them, the bulk
                // calls below get an empty collection rather than null.
                DbCashManager.Users[] userToSend = new DbCashManager.Users[] { };
                PriceGroups[] priceGroupsToSend = new PriceGroups[] { };
                DbCashManager.VAT[] vatToSend = new DbCashManager.VAT[] { };
                CashCategories[] cashCategoriesToSend = new CashCategories[] { };
                Balances[] balancesToSend = new Balances[] { };
                Items[] itemsToSend = new Items[] { };
                SellPromo[] sellPromos = new SellPromo[] { };
                Customers[] customersToSend = new Customers[] { };
                Departments[] departmentToSend = new Departments[] { };
                Groups[] groupsToSend = new Groups[] { };
                GroupLines[] groupLinesToSend = new GroupLines[] { };
                ItemVariant[] variantsToSend = new ItemVariant[] { };
                ItemVariantLine[] variantLinesToSend = new ItemVariantLine[] { };
                TicketsType[] ticketsTypeToSend = new TicketsType[] { };
                List<PriceTable> pt = new List<PriceTable>();
                List<PLUTable> plus = new List<PLUTable>();
                List<DbCashManager.Barcodes> barcodes = new List<DbCashManager.Barcodes>();
                List<DbCashManager.SellPromoDiscount> discounts = new List<DbCashManager.SellPromoDiscount>();
                List<DbCashManager.SellPromoTakeBuy> takeBuyes = new List<DbCashManager.SellPromoTakeBuy>();
                List<DbCashManager.SellPromoExtraPoint> extraPoints = new List<DbCashManager.SellPromoExtraPoint>();
                List<DbCashManager.SellPromoTrigger> triggers = new List<DbCashManager.SellPromoTrigger>();
                List<DbCashManager.SellPromoLastCall> lastCalls = new List<DbCashManager.SellPromoLastCall>();
                // Keyed by bare file name. When two paths end in the same name, only the first
                // image read is kept, and both records point at that one name.
                Dictionary<string, ImageBuffer> imageBuffer = new Dictionary<string, ImageBuffer>();

                // One tick value stamps every row sent in this run. Deletes of the form UpdateDate
                // != ticks remove whatever an earlier run left behind.
                long updateTick = updateDatetime.Ticks;

                // Loads items with their barcodes, PLU rows and balances, VAT, prices and
                // department. The promo collections are filtered to active promos of type
                // ValueDiscount, which is the same filter used for the SellPromo rows sent below.
                // Discounts are ordered by PriceDiscount ascending, so each item's discounts enter
                // the list in that order.
                var t = db.Items
                    .IncludeOptimized(i => i.Barcodes)
                    .IncludeOptimized(i => i.PLUTable)
                    .IncludeOptimized(i => i.PLUTable.Select(s => s.Balances))
                    .IncludeOptimized(i => i.VAT1)
                    .IncludeOptimized(i => i.PriceTable)
                    .IncludeOptimized(i => i.Departments)
                    .IncludeOptimized(i => i.SellPromoDiscount.Where(w => w.SellPromo.Active && w.SellPromo.SellPromoType == (int)SellPromoType.ValueDiscount).OrderBy(o => o.PriceDiscount))
                    .IncludeOptimized(i => i.SellPromoDiscount.Select(s => s.SellPromo))
                    .IncludeOptimized(i => i.SellPromoTrigger.Where(w => w.SellPromo.Active && w.SellPromo.SellPromoType == (int)SellPromoType.ValueDiscount))
                    .IncludeOptimized(i => i.SellPromoTrigger.Select(s => s.SellPromo))
                    .IncludeOptimized(i => i.SellPromoExtraPoint.Where(w => w.SellPromo.Active && w.SellPromo.SellPromoType == (int)SellPromoType.ValueDiscount))
                    .IncludeOptimized(i => i.SellPromoExtraPoint.Select(s => s.SellPromo))
                    .IncludeOptimized(i => i.SellPromoTakeBuy.Where(w => w.SellPromo.Active && w.SellPromo.SellPromoType == (int)SellPromoType.ValueDiscount))
                    .IncludeOptimized(i => i.SellPromoTakeBuy.Select(s => s.SellPromo))
                    .IncludeOptimized(i => i.SellPromoLastCall.Where(w => w.SellPromo.Active && w.SellPromo.SellPromoType == (int)SellPromoType.ValueDiscount))
                    .IncludeOptimized(i => i.SellPromoLastCall.Select(s => s.SellPromo));
                // Outside a full sync, only items not yet transmitted and not in
                // TransmissionStopped state are read.
                if (!sync)
                    t = t.Where(w => w.Trasmitted == false && w.State != (int)ProductState.TransmissionStopped);

                // Ordering by ID keeps the pages stable between calls. With step 0, Take(0)
                // returns no items, so the closing call never carries item data. For example,
                // start 200 and step 100 reads items 201 to 300 in ID order.
                t = t.OrderBy(o => o.ID).Skip(start).Take(step);

                // ToArray runs the query once. The nested collections used by the loops below then
                // come from this loaded set.
                DbOperatons.Items[] items = t.ToArray();

                // Reference tables are read only on the first item page. Each row gets updateTick
                // so that the register can drop rows missing from this snapshot.
                if (start == 0 && step > 0)
                {
                    //SEND USERS
                    userToSend = db.Users.AsNoTracking().Select(s => new DbCashManager.Users()
                    {
                        ID = s.ID,
                        Cell = s.Cell,
                        Email = s.Email,
                        Info = s.Info,
                        Name = s.Name,
                        Password = s.Password,
                        Surname = s.Surname,
                        UpdateDate = updateTick,
                        UserLevel = s.UserLevel,
                        Username = s.Username,
                        CashPriviledges = s.CashPriviledges,
                        MaxIncrementOperator = s.MaxIncrementOperator,
                        MaxDiscountOperator = s.MaxDiscountOperator,
                    }).ToArray();

                    //SEND PRICEGROUPS
                    priceGroupsToSend = db.PriceGroups.AsNoTracking().Select(s => new PriceGroups()
                    {
                        ID = s.ID,
                        Blocked = s.Blocked,
                        CanDiscount = s.CanDiscount,
                        CanPromo = s.CanPromo,
                        Currency = s.Currency,
                        MaxDiscountPercent = s.MaxDiscountPercent,
                        CardDiscountPercent = s.CardDiscountPercent,
                        PriceGroup = s.PriceGroup,
                        UpdateDate = updateTick
                    }).ToArray();

                    //DEPARTMENTS
                    departmentToSend = db.Departments.AsNoTracking().Select(s => new DbCashManager.Departments()
                    {
                        ID = s.ID,
                        Department = s.Department,
                        DepartmentId = s.DepartmentId,
                        EnabledTicket = s.EnabledTicket == null ? false : s.EnabledTicket.Value,
                        EnabledTicketDiscount = s.EnabledTicketDiscount == null ? false : s.EnabledTicketDiscount.Value,
                        UpdateDate = updateTick
                    }).ToArray();

                    //VAT
                    vatToSend = db.VAT.AsNoTracking().Select(s => new DbCashManager.VAT()
                    {
                        ID = s.ID,
                        VatCode = s.VatCode,
                        VatValue = s.VatValue,
                        UpdateDate = updateTick
                    }).ToArray();

                    //CATEGORIE                    
                    cashCategoriesToSend = db.CashCategories.AsNoTracking().Select(s => new CashCategories()
                    {
                        ID = s.ID,
                        CashOrder = s.CashOrder,
                        Color = s.Color,
                        Name = s.Name,
                        VatID = s.VatID,
                        UpdateDate = updateTick,
                        ImagePath = s.ImagePath
                    }).ToArray();

                    //variants
                    variantsToSend = db.ItemVariant.AsNoTracking().Select(s => new DbCashManager.ItemVariant()
                    {
                        ID = s.ID,
                        Code = s.Code,
                        Description = s.Description,
                    }).ToArray();

                    // Variants and variant lines carry no UpdateDate. Stale rows are removed on
                    // the register through BulkSynchronize instead of a tick-based delete.
                    variantLinesToSend = db.ItemVariantLine.AsNoTracking().Select(s => new DbCashManager.ItemVariantLine()
                    {
                        ID = s.ID,
                        ItemVariantID = s.ItemVariantID,
                        VariantCode = s.VariantCode,
                        Description = s.Description,
                    }).ToArray();

                    // Only categories with a non-empty ImagePath are processed. Their images join
                    // the same buffer that the first page's item images use later.
                    foreach (DbCashManager.CashCategories cc in cashCategoriesToSend.Where(w => w.ImagePath != null && w.ImagePath.Length > 0))
                    {
                        // Each image has its own try, so a missing or unreadable file only logs an
                        // error. The category is still sent.
                        try
                        {
                            FileInfo imageFile = new FileInfo(cc.ImagePath);
                            // The record keeps only the file name, which is the key stored in
                            // ImageBuffer on the register. The path is shortened before reading,
                            // so the record keeps just the name even when the read below throws.
                            cc.ImagePath = imageFile.Name;
                            var imageBytes = File.ReadAllBytes(imageFile.FullName);
                            // The file bytes are passed through ImageHelper.ReduceImage with the
                            // arguments shown. The reduced bytes, not the original ones, go into
                            // the buffer.
                            var reducedImage = ImageHelper.ReduceImage(imageBytes, 0.75, 100 * 1024);
                            // Duplicate names are skipped, so the first image read under a name
                            // wins.
                            if (!imageBuffer.ContainsKey(imageFile.Name))
                                imageBuffer.Add(imageFile.Name, new ImageBuffer() { ImageName = imageFile.Name, ImageSource = reducedImage });
                        }
                        catch (Exception imageException)
                        {
                            // Logs the failed image and continues with the next category.
                            Logger.Error(imageException, 1000, "buildVariationsToNerp", "E:\\Nerp\\DbManager\\Common\\CashBarrier.cs", 1339);
                        }
                    }

                    //ticket Type
                    ticketsTypeToSend = db.TicketsType.AsNoTracking().Select(s => new DbCashManager.TicketsType()
                    {
                        ID = s.ID,
                        Code = s.Code,
                        ValueForTicket = s.ValueForTicket,
                        Description = s.Description
                    }).ToArray();

                    //BILANCI
                    balancesToSend = db.Balances.AsNoTracking().Select(s => new DbCashManager.Balances()
                    {
                        ID = s.ID,
                        Active = s.Active,
                        Balance = s.Balance,
                        BalanceBrand = s.BalanceBrand,
                        BalanceGroup = s.BalanceGroup,
                        IpBalance = s.IpBalance,
                        PluMax = s.PluMax,
                        PriceGroupId = s.PriceGroupId,
                        TypeOperation = s.TypeOperation,
                        Mask = s.Mask,
                        UpdateDate = updateTick,
                        MaskOnBag = s.MaskOnBag,
                        PathBag = s.PathBag,
                        SlaveBalance = s.SlaveBalance
                    }).ToArray();

                    //CUSTOMERS
                    customersToSend = db.Customers.AsNoTracking().Select(s => new Customers
                    {
                        ID = s.ID,
                        Cell = s.Cell,
                        Email = s.Email,
                        Address = s.Address,
                        AddressNo = s.AddressNo,
                        Customer = s.Customer,
                        Fax = s.Fax,
                        Country = s.Country,
                        City = s.City,
                        Bank = s.Bank,
                        CreatedBy = s.CreatedBy,
                        CreationDate = s.CreationDate,
                        FiscalCode = s.FiscalCode,
                        IBAN = s.IBAN,
                        PostalCode = s.PostalCode,
                        Province = s.Province,
                        SdiCode = s.SdiCode,
                        Tel = s.Tel,
                        VatNumber = s.VatNumber,
                        WebSite = s.WebSite,
                        PriceGroup = s.PriceGroup,
                        BirthDate = s.BirthDate,
                        Genders = s.Genders,
                        CodeToShow = s.CodeToShow,
                        CodeType = s.CodeType,
                        ExternalID = s.ExternalID,
                        UpdateDate = updateTick,
                        UpdateBy = s.UpdateBy,
                        Points = s.Points,
                    }).ToArray();

                    //PROMO's
                    sellPromos = db.SellPromo.AsNoTracking()
                        .Where(w => w.Active == true && w.SellPromoType == (int)SellPromoType.ValueDiscount)
                        .Select(s => new SellPromo
                        {
                            ID = s.ID,
                            Description = s.Description,
                            FromDateTime = s.FromDateTime,
                            SellPromoCode = s.SellPromoCode,
                            ToDateTime = s.ToDateTime,
                            FromAge = s.FromAge,
                            Gender = s.Gender,
                            MinPoint = s.MinPoint,
                            OnlyFidelity = s.OnlyFidelity,
                            ToAge = s.ToAge,
                            ValidityPeriods = s.ValidityPeriods,
                            UpdateDate = updateTick
                        }).ToArray();
                }

                // The closing call, with start and step both 0, builds only the item groups and
                // their lines. Every other call falls to the else branch and builds item data from
                // the loaded page.
                if (start == 0 && step == 0)
                {
                    // Only groups of type Items, and lines belonging to such groups, are read.
                    var tg = db.Groups.AsNoTracking().Where(w => w.GroupType == (int)Group.GroupType.Items);
                    var gl = db.GroupLines.AsNoTracking().Where(w => w.Groups.GroupType == (int)Group.GroupType.Items);

                    // Outside a full sync, only groups flagged ToSend, and the lines of those
                    // groups, are sent.
                    if (!sync)
                    {
                        tg = tg.Where(w => w.ToSend == true);
                        gl = gl.Where(w => w.Groups.ToSend == true);
                    }

                    // GroupType is written as the Items value. That matches the filter above.
                    groupsToSend = tg.Select(s => new Groups
                    {
                        ID = s.ID,
                        GroupCode = s.GroupCode,
                        GroupType = (int)Group.GroupType.Items,
                        GroupName = s.GroupName,
                        UpdateDate = updateTick
                    }).ToArray();

                    // The lines are stamped like the groups, so the sync delete in the closing
                    // call keeps them.
                    groupLinesToSend = gl.Select(s => new GroupLines
                    {
                        ID = s.ID,
                        GroupsID = s.GroupsID,
                        ItemID = s.ItemID,
                        UpdateDate = updateTick
                    }).ToArray();
                }
                else
                {
                    //ITEM
                    itemsToSend = items.Select(s => new Items()
                    {
                        ID = s.ID,
                        CashCategory = s.CashCategory,
                        CashCategoryOrder = s.CashCategoryOrder,
                        Description = s.Description.CleanForAscii(40),
                        ItemCode = s.ItemCode,
                        Promo = s.Promo,
                        SellType = s.SellType,
                        State = s.State,
                        Type = s.Type,
                        UM = s.UM,
                        VAT = s.VAT,
                        UpdateDate = updateTick,
                        DepartmentID = s.Department,
                        ImagePath = s.ImagePath,
                        Variant1 = s.Variant1,
                        Variant2 = s.Variant2
                    }).ToArray();

                    // Same image handling as for categories. On the first page the buffer already
                    // holds the category images, and a name shared with a category keeps the
                    // category's image.
                    foreach (Items il in itemsToSend.Where(w => w.ImagePath != null && w.ImagePath.Length > 0))
                    {
                        // A failing item image is logged and skipped. The item is still sent with
                        // its shortened ImagePath.
                        try
                        {
                            FileInfo imageFile = new FileInfo(il.ImagePath);
                            // The path is cut down to the file name before the read, as with the
                            // categories.
                            il.ImagePath = imageFile.Name;
                            var imageBytes = File.ReadAllBytes(imageFile.FullName);
                            var reducedImage = ImageHelper.ReduceImage(imageBytes, 0.75, 100 * 1024);
                            if (!imageBuffer.ContainsKey(imageFile.Name))
                                imageBuffer.Add(imageFile.Name, new ImageBuffer() { ImageName = imageFile.Name, ImageSource = reducedImage });
                        }
                        catch (Exception imageException)
                        {
                            // Logs and continues with the next item.
                            Logger.Error(imageException, 1000, "buildVariationsToNerp", "E:\\Nerp\\DbManager\\Common\\CashBarrier.cs", 1502);
                        }
                    }

                    // The item list is looked up only for a positive listID. When no row matches,
                    // iList stays null and no list lines are written.
                    DbOperatons.ItemList iList = null;
                    if (listID != null && listID.Value > 0)
                        iList = db.ItemList.AsNoTracking().Where(w => w.ID == listID).FirstOrDefault();

                    // Expands each loaded item into the register rows for prices, PLUs, barcodes
                    // and the five promo kinds, all stamped with updateTick.
                    foreach (DbOperatons.Items il in items)
                    {
                        //PRICE TABLE
                        if (il.SellType != (int)ItemSellType.NotSellable)
                            foreach (DbOperatons.PriceTable pl in il.PriceTable)
                            {
                                // Prices are sent only for sellable items. An item of type
                                // NotSellable reaches the register without price rows.
                                pt.Add(new PriceTable
                                {
                                    ID = pl.ID,
                                    Currency = pl.Currency,
                                    ItemID = pl.ItemID,
                                    Price = pl.Price,
                                    PriceGroupID = pl.PriceGroupID,
                                    UpdateDate = updateTick
                                });
                            }

                        //PLu                    
                        if (il.Type != (int)ItemType.BilanciaPos)
                            foreach (DbOperatons.PLUTable dp in il.PLUTable)
                            {
                                // Items of type BilanciaPos get no PLU rows. Every other item gets
                                // one PLU row per loaded PLU entry.
                                plus.Add(new PLUTable
                                {
                                    ID = dp.ID,
                                    ItemID = dp.ItemID,
                                    BalanceID = dp.BalanceID,
                                    PLU = dp.PLU,
                                    TypePLU = dp.TypePLU,
                                    VariablePrice = dp.VariablePrice,
                                    UpdateDate = updateTick
                                });
                            }
                        //BARCODE
                        foreach (DbOperatons.Barcodes bc in il.Barcodes)
                        {
                            // All of an item's barcodes are sent, including non-primary ones with
                            // their Multiplier and UM.
                            barcodes.Add(new DbCashManager.Barcodes
                            {
                                ID = bc.ID,
                                ItemId = bc.ItemId,
                                Barcode = bc.Barcode,
                                Multiplier = bc.Multiplier,
                                PrimaryBarcode = bc.PrimaryBarcode,
                                UM = bc.UM,
                                Type = bc.Type,
                                UpdateDate = updateTick
                            });
                        }

                        //PROMO SCONTO
                        foreach (DbOperatons.SellPromoDiscount sd in il.SellPromoDiscount)
                        {
                            // A null OnlyFidelity becomes false here and in the other promo
                            // projections.
                            discounts.Add(new DbCashManager.SellPromoDiscount
                            {
                                ID = sd.ID,
                                ID_Item = sd.ID_Item,
                                ID_SellPromo = sd.ID_SellPromo,
                                PriceDiscount = sd.PriceDiscount,
                                MaxQuantity = sd.MaxQuantity,
                                OnlyFidelity = sd.OnlyFidelity.GetValueOrDefault(),
                                UpdateDate = updateTick
                            });
                        }

                        //PROMO TAKE X BUY Y X PAY Z
                        foreach (DbOperatons.SellPromoTakeBuy sd in il.SellPromoTakeBuy)
                        {
                            // Take, Buy and OnlyOne are copied as they are. The register applies
                            // them.
                            takeBuyes.Add(new DbCashManager.SellPromoTakeBuy
                            {
                                ID = sd.ID,
                                ID_Item = sd.ID_Item,
                                ID_SellPromo = sd.ID_SellPromo,
                                Buy = sd.Buy,
                                OnlyOne = sd.OnlyOne,
                                Take = sd.Take,
                                OnlyFidelity = sd.OnlyFidelity.GetValueOrDefault(),
                                UpdateDate = updateTick
                            });
                        }

                        //SELL PROMO EXTRA PUNTI
                        foreach (DbOperatons.SellPromoExtraPoint sd in il.SellPromoExtraPoint)
                        {
                            // One row per extra-point promo line of the item.
                            extraPoints.Add(new DbCashManager.SellPromoExtraPoint
                            {
                                ID = sd.ID,
                                ID_Item = sd.ID_Item,
                                ID_SellPromo = sd.ID_SellPromo,
                                ExtraPoint = sd.ExtraPoint,
                                OnlyFidelity = sd.OnlyFidelity.GetValueOrDefault(),
                                UpdateDate = updateTick
                            });
                        }

                        //TRIGGER PROMO
                        foreach (DbOperatons.SellPromoTrigger sd in il.SellPromoTrigger)
                        {
                            // A trigger row is sent only when it carries a positive DiscountPrice
                            // or when the item triggers itself. For example, DiscountPrice 0 with
                            // TriggerItemID equal to ID_Item is sent, while DiscountPrice 0 with a
                            // different trigger item is dropped.
                            if (sd.DiscountPrice > 0 || sd.ID_Item == sd.TriggerItemID)
                                triggers.Add(new DbCashManager.SellPromoTrigger
                                {
                                    ID = sd.ID,
                                    ID_Item = sd.ID_Item,
                                    ID_SellPromo = sd.ID_SellPromo,
                                    DiscountPrice = sd.DiscountPrice,
                                    TriggerItemID = sd.TriggerItemID,
                                    Quantity = sd.Quantity,
                                    UpdateDate = updateTick,
                                    TriggerValue = sd.TriggerValue == null ? 0 : sd.TriggerValue,
                                    TriggerGroupID = sd.TriggerGroupID,
                                    OnlyFidelity = sd.OnlyFidelity.GetValueOrDefault(),
                                });
                        }

                        //LAST CALL
                        foreach (DbOperatons.SellPromoLastCall sd in il.SellPromoLastCall)
                        {
                            // The Code is computed by EanHelper.EanNumForLastCall from the row ID,
                            // so it stays the same across runs as long as the ID does.
                            lastCalls.Add(new DbCashManager.SellPromoLastCall
                            {
                                ID = sd.ID,
                                ID_Item = sd.ID_Item,
                                ID_SellPromo = sd.ID_SellPromo,
                                PriceDiscount = sd.PriceDiscount,
                                Pieces = sd.Pieces,
                                Code = Common.Helper.EanHelper.EanNumForLastCall(sd.ID),
                                OnlyFidelity = sd.OnlyFidelity.GetValueOrDefault(),
                                UpdateDate = updateTick
                            });
                        }

                        // Writes one list line per item straight into the local database with
                        // SingleInsert, before and regardless of the register transactions. It
                        // uses the first barcode, or an empty string when there is none.
                        if (iList != null && iList.ID > 0)
                            db.ItemListLine.SingleInsert(populateItemListLine(iList, il.ID, il.Barcodes?.FirstOrDefault()?.Barcode ?? "", il.Description));

                        // Passes every item of the page, with the server configuration, to
                        // addItemToElettronicPrice.
                        addItemToElettronicPrice(il, serverConfig);
                    }
                }

                // Registers are updated one after another. A failure stops the loop, so registers
                // later in the array get nothing from this call.
                foreach (CashBarrier barrier in sendToNerp)
                {
                    //INVIO DATI AL REGISTRATORE
                    using (NerpCashEntities dbCash = new NerpCashEntities(true, 360, barrier.Address, "NerpCash", ConfigHelper.GetValue("NerpCash", "User"), ConfigHelper.GetValue("NerpCash", "Password")))
                    {
                        // All writes for one register happen inside ExecuteTransaction, and its
                        // boolean result decides whether the loop continues. The context is opened
                        // on barrier.Address with the NerpCash user and password read from
                        // configuration.
                        bool isSuccess = dbCash.ExecuteTransaction(transaction =>
                        {
                            // On the first page, each reference table is merged and then cleared
                            // of rows whose UpdateDate is not this run's tick. The merge must come
                            // first, or the delete would also remove the rows just sent.
                            if (start == 0 && step > 0)
                            {
                                dbCash.Users.BulkMerge(userToSend);
                                // The delete compares against updateDatetime.Ticks, the same value
                                // as updateTick. For example, a user removed from the source still
                                // has an older tick on the register and is deleted here.
                                dbCash.Users.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();

                                // Departments, price groups, VAT, categories, balances, customers
                                // and promos follow the same merge-then-delete pattern.
                                dbCash.Departments.BulkMerge(departmentToSend);
                                dbCash.Departments.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();

                                dbCash.PriceGroups.BulkMerge(priceGroupsToSend);
                                dbCash.PriceGroups.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();

                                dbCash.VAT.BulkMerge(vatToSend);
                                dbCash.VAT.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();

                                // BulkSynchronize matches on ID, inserts and updates the sent
                                // rows, and deletes register rows whose ID is not among them. With
                                // an empty source table, every register row is removed.
                                dbCash.ItemVariant.BulkSynchronize(variantsToSend, opt =>
                                {
                                    // ID is the key used to match source rows with register rows.
                                    opt.ColumnPrimaryKeyExpression = k => k.ID;
                                    // The delete subset key is ID as well.
                                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.ID;
                                });

                                // Variant lines are synchronized the same way, after their
                                // variants.
                                dbCash.ItemVariantLine.BulkSynchronize(variantLinesToSend, opt =>
                                {
                                    opt.ColumnPrimaryKeyExpression = k => k.ID;
                                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.ID;
                                });

                                // Ticket types are synchronized the same way.
                                dbCash.TicketsType.BulkSynchronize(ticketsTypeToSend, opt =>
                                {
                                    opt.ColumnPrimaryKeyExpression = k => k.ID;
                                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.ID;
                                });

                                // Category rows now hold bare image file names, which match the
                                // ImageBuffer names inserted below.
                                dbCash.CashCategories.BulkMerge(cashCategoriesToSend);
                                dbCash.CashCategories.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();

                                dbCash.Balances.BulkMerge(balancesToSend);
                                dbCash.Balances.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();

                                // Customers are sent in full on every first page, stamped with
                                // this run's tick.
                                dbCash.Customers.BulkMerge(customersToSend);
                                dbCash.Customers.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();

                                // Only active ValueDiscount promos were read, so the delete here
                                // also removes promos that became inactive since the last run.
                                dbCash.SellPromo.BulkMerge(sellPromos);
                                dbCash.SellPromo.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();

                                // This is a plain insert. On the first page the buffer holds
                                // category images plus the images of that page's items.
                                dbCash.ImageBuffer.BulkInsert(imageBuffer.Values);
                            }

                            // The closing call writes settings and groups, and in a full sync it
                            // removes stale catalogue rows. Every other call writes the item page
                            // built above.
                            if (start == 0 && step == 0)
                            {
                                // Per-register values come from the barrier (name, code, ID) and
                                // the rest from serverConfig. Nullable flags become "1" or "0",
                                // null strings become empty, and ValueForPoints has its comma
                                // replaced by a dot, so 0,5 is stored as 0.5. Some keys read
                                // fields with other names: DefaultPaymentBO takes
                                // DefaultPaymentCredits, and BOPriceGroup takes PriceGroupBO.
                                DbCashManager.Settings[] settingsToSend = new DbCashManager.Settings[]
                                {
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CashDescription, SettingValue = barrier.CashName },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CashId, SettingValue = barrier.CashCode.ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CashNumber, SettingValue = barrier.ID.ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.DefaultPaymentCash, SettingValue = serverConfig.DefaultPaymentCash.ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.DefaultPaymentElectronic, SettingValue = serverConfig.DefaultPaymentElectronic.ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.DefaultPaymentFidelity, SettingValue = serverConfig.DefaultPaymentFidelity.ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.DefaultPaymentBO, SettingValue = serverConfig.DefaultPaymentCredits.ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.DefaultPaymentTicket, SettingValue = serverConfig.DefaultPaymentTicket.ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.DefaultPaymentCoupon, SettingValue = serverConfig.DefaultPaymentCoupon.ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.AutoConfirmCustInvoiceFromCashBarrier, SettingValue = serverConfig.AutoConfirmCustInvoiceFromCashBarrier.GetValueOrDefault() ? "1" : "0" },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.AutoGenerationXmlCustomerInvoiceDirectoryOut, SettingValue = serverConfig.AutoGenerationXmlCustomerInvoiceDirectoryOut },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.SocietyName, SettingValue = serverConfig.SocietyName },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.SocietyAddress, SettingValue = serverConfig.SocietyAddress },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.SocietyAddressNo, SettingValue = serverConfig.SocietyAddressNo },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.SocietyCity, SettingValue = serverConfig.SocietyCity },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.SocietyVatCode, SettingValue = serverConfig.SocietyVatCode },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.SocietyPostalCode, SettingValue = serverConfig.SocietyPostalCode },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.SocietyProvince, SettingValue = serverConfig.SocietyProvince },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.SocietyTel, SettingValue = serverConfig.SocietyTel },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.ValuePointForCustomer, SettingValue = serverConfig.ValueForPoints.ToString().Replace(",", ".") },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.DefaultPriceGroup, SettingValue = serverConfig.DefaultPriceGroup.ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.BOPriceGroup, SettingValue = serverConfig.PriceGroupBO.ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.FidelityAvailable, SettingValue = serverConfig.FidelityEnabled.GetValueOrDefault() ? "1" : "0" },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.FidelityEngine, SettingValue = serverConfig.FidelityEngine.ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.FidelityEndPoint, SettingValue = serverConfig.FidelityEndPoint ?? "" },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.FidelitySocietyCode, SettingValue = serverConfig.FidelitySocietyCode ?? "" },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.FidelityUsername, SettingValue = serverConfig.FidelityUsername ?? "" },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.FidelityPassword, SettingValue = serverConfig.FidelityPassword ?? "" },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.AllowCouponsUsers, SettingValue = serverConfig.EnabledCoupon.GetValueOrDefault() ? "1" : "0" },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.OnlyOneCouponForTicket, SettingValue = serverConfig.OnlyOneCouponForTicket.GetValueOrDefault() ? "1" : "0" },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CouponLevel, SettingValue = serverConfig.CouponLevel.GetValueOrDefault().ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CouponValue, SettingValue = serverConfig.CouponValue.GetValueOrDefault().ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CouponLevelToUse, SettingValue = serverConfig.CouponLevelToUse.GetValueOrDefault().ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CouponValidityFrom, SettingValue = serverConfig.CouponValidityFrom.GetValueOrDefault().ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CouponValidityTo, SettingValue = serverConfig.CouponValidityTo.GetValueOrDefault().ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CeDiType, SettingValue = serverConfig.CeDiType.ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CeDiCode, SettingValue = serverConfig.CeDiCode.ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CouponEnabledFrom, SettingValue = serverConfig.CouponEnabledFrom.GetValueOrDefault().ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CouponEnabledTo, SettingValue = serverConfig.CouponEnabledTo.GetValueOrDefault().ToString() },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CouponAsDiscount, SettingValue = serverConfig.CouponAsDiscount.GetValueOrDefault() ? "1" : "0" },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CouponAdditionalText, SettingValue = serverConfig.CouponAdditionalText?.ToString() ?? "" },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CouponPromoIn, SettingValue = serverConfig.CouponPromoIn.GetValueOrDefault() ? "1" : "0" },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CouponBrandIn, SettingValue = serverConfig.CouponBrandIn ?? "" },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CouponDepartmentIn, SettingValue = serverConfig.CouponDepartmentIn ?? "" },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CouponPromoOut, SettingValue = serverConfig.CouponPromoOut.GetValueOrDefault() ? "1" : "0" },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CouponBrandOut, SettingValue = serverConfig.CouponBrandOut ?? "" },
                                    new DbCashManager.Settings() { SettingKey = (int)SettingsType.CouponDepartmentOut, SettingValue = serverConfig.CouponDepartmentOut ?? "" },
                                };

                                // Settings are only merged, never cleared, so keys not listed here
                                // stay on the register unchanged.
                                dbCash.Settings.BulkMerge(settingsToSend);

                                // Groups and lines are merged in both sync modes. Their stale rows
                                // are removed only by the sync block below.
                                dbCash.Groups.BulkMerge(groupsToSend);
                                dbCash.GroupLines.BulkMerge(groupLinesToSend);

                                // The deletes here rely on every item page of this run having been
                                // merged before this call with the same updateDatetime. A row not
                                // yet stamped with this tick is removed.
                                if (start == 0)
                                {
                                    // Only a full sync deletes catalogue rows. An incremental run
                                    // sends just changed items, so older rows must stay.
                                    if (sync)
                                    {
                                        // Child tables are cleared before Items, and group lines
                                        // before groups, so dependent rows go before the rows they
                                        // refer to.
                                        dbCash.PriceTable.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();
                                        dbCash.PLUTable.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();
                                        dbCash.Barcodes.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();
                                        // Items not present in any page of this sync keep an older
                                        // tick and are removed here.
                                        dbCash.Items.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();
                                        // Promo rows of every kind not re-sent in this run are
                                        // removed, including those of items whose promos ended.
                                        dbCash.SellPromoDiscount.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();
                                        dbCash.SellPromoExtraPoint.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();
                                        dbCash.SellPromoTakeBuy.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();
                                        dbCash.SellPromoTrigger.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();
                                        dbCash.SellPromoLastCall.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();
                                        // Group lines not sent in this closing call are removed
                                        // before their groups.
                                        dbCash.GroupLines.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();
                                        // Groups not sent in this call, such as groups no longer
                                        // of type Items, are removed.
                                        dbCash.Groups.Where(w => w.UpdateDate != updateDatetime.Ticks).DeleteFromQuery();
                                    }
                                }
                            }
                            else
                            {
                                // These are the barcode values of the page's items, gathered
                                // before any write.
                                string[] barcodeList = barcodes.Select(s => s.Barcode).ToArray();

                                // Items are merged first, so the price, PLU, barcode and promo
                                // rows that follow refer to items already present.
                                dbCash.Items.BulkMerge(itemsToSend);
                                dbCash.PriceTable.BulkMerge(pt);
                                dbCash.PLUTable.BulkMerge(plus);
                                // Register rows with the same barcode value are deleted before the
                                // merge, whatever their ID. A barcode that moved to another item,
                                // or that now has a new row ID, then leaves no second row with the
                                // same value. An empty page skips the delete.
                                if (barcodeList.Any())
                                    dbCash.Barcodes.Where(w => barcodeList.Contains(w.Barcode)).DeleteFromQuery();
                                // The merge then inserts or updates the page's barcodes by their
                                // key.
                                dbCash.Barcodes.BulkMerge(barcodes);
                                dbCash.SellPromoDiscount.BulkMerge(discounts);
                                dbCash.SellPromoExtraPoint.BulkMerge(extraPoints);
                                dbCash.SellPromoTakeBuy.BulkMerge(takeBuyes);
                                // Only trigger rows that passed the DiscountPrice or self-trigger
                                // check are merged.
                                dbCash.SellPromoTrigger.BulkMerge(triggers);
                                // Last-call rows carry the Code computed from their ID.
                                dbCash.SellPromoLastCall.BulkMerge(lastCalls);
                                // Later pages insert the images of their own items.
                                if (start > 0)
                                    dbCash.ImageBuffer.BulkInsert(imageBuffer.Values);
                            }
                        });
                        
                        // A failed transaction on any register ends the call with false. Registers
                        // handled earlier in the loop keep their committed data.
                        if (!isSuccess)
                            return false;
                    }
                }

                // Electronic prices are sent once per run, in the closing call, and only after
                // every register transaction succeeded.
                if (start == 0 && step == 0)
                {
                    // Sends the class's _itemToSendToElectonicPrice collection using the model
                    // that GetServerConfigModel builds from serverConfig.
                    ElectronicPriceManager.Send(_itemToSendToElectonicPrice, GetServerConfigModel(serverConfig));
                }

                // Reached only when all registers accepted the data, or when sendToNerp is empty.
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including connection errors on a register, is logged here.
                Logger.Error(e, 1000, "buildVariationsToNerp", "E:\\Nerp\\DbManager\\Common\\CashBarrier.cs", 2014);
                // The caller only sees false and cannot tell which register or step failed.
                return false;
            }
        }
    }
}
