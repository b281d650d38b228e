/*
 * Reads and writes the single server configuration row, applies price-list import prices to item
 * price rows, and keeps promo last-call lines and postal-code supplier links in step with the
 * database. Apart from addOrUpdateServerConfig and the update/save pair, which go through the
 * change tracker and SaveChanges, every write here runs at once in the database through the
 * single-row, bulk and query operations of the Z.EntityFramework libraries.
 * processSinglePriceChange handles one price at a time, while processSingleCalculate marks all
 * items of an import row for resending in one statement. The three builders at the end each read
 * one whole table once and return an in-memory dictionary keyed by ID, so later lookups need no
 * further queries.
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

namespace DbManager
{
    public partial class DbManager
    {
        /// <summary>
        /// Number of price groups and suppliers covered by one licence unit: getRequiredLicense
        /// asks for one unit for every 64 of them, rounding up.
        /// </summary>
        private const int PriceGroupsx64 = 64;

        /// <summary>
        /// Number of this installation, setting "Documents:CompanyNumber". It is appended to the
        /// names of the per-company Veltatec upload settings and to the upload script path; null
        /// when the setting is missing, so the plain names are used.
        /// </summary>
        private string CompanyNumber
        {
            // The value is fetched through ConfigHelper on every get; nothing is cached in this
            // property.
            get { return ConfigHelper.GetValue("Documents", "CompanyNumber"); }
        }

        #region Server config

        /// <summary>
        /// The single ServerConfig row as a model; null when the table has no row.
        /// </summary>
        private ServerConfigModel getServerConfig(DatabaseEntities db)
        {
            // The row is read without tracking, so the returned model is detached from the
            // context; changes must go through addOrUpdateServerConfig. With no ordering, if the
            // table ever held several rows, the first one the database returns is used.
            return GetServerConfigModel(db.ServerConfig.AsNoTracking().FirstOrDefault());
        }

        /// <summary>
        /// Null for a null row.
        /// </summary>
        private ServerConfigModel GetServerConfigModel(ServerConfig serverConfig)
        {
            // Checked here so callers can pass a FirstOrDefault result straight in, as
            // getServerConfig does.
            if (serverConfig == null)
            {
                return null;
            }

            // Fields are copied one to one. A setting added to ServerConfig must be added both
            // here and in addOrUpdateServerConfig, or it is neither returned to callers nor saved.
            return new ServerConfigModel
            {
                ServerType = serverConfig.ServerType.ToEnum<ServerType>(),
                AutoGenerationImportDocument = serverConfig.AutoGenerationImportDocument,
                CeDiType = serverConfig.CeDiType.ToEnum<CeDiType>(),
                CeDiSupplierId = serverConfig.CeDiSupplierId,
                CeDiPriceGroupId = serverConfig.CeDiPriceGroupId,
                CeDiImportPlu = serverConfig.CeDiImportPlu,
                CeDiImportExternalBarcode = serverConfig.CeDiImportExternalBarcode,
                DefaultPriceGroup = serverConfig.DefaultPriceGroup,
                AddressHO = serverConfig.AddressHO,
                DefaultWarehouse = serverConfig.DefaultWarehouse,
                PriceGroupBO = serverConfig.PriceGroupBO,
                SellPriceGroup = serverConfig.SellPriceGroup,
                CeDiCode = serverConfig.CeDiCode,
                CustomersAccount = serverConfig.CustomersAccount,
                SuppliersAccount = serverConfig.SuppliersAccount,
                VatsAccount = serverConfig.VatsAccount,
                WarehousesAccount = serverConfig.WarehousesAccount,
                SellFileDirectory = serverConfig.SellFileDirectory,
                SellToFile = serverConfig.SellToFile,
                SendVariationRemoteCash = serverConfig.SendVariationRemoteCash,
                SelfOrderMaxDishesGlobal = serverConfig.SelfOrderMaxDishesGlobal,
                SelfOrderIntervalMinutesGlobal = serverConfig.SelfOrderIntervalMinutesGlobal,
                SelfOrderMaxPerItemPerCoverGlobal = serverConfig.SelfOrderMaxPerItemPerCoverGlobal,
                DefaultPaymentCash = serverConfig.DefaultPaymentCash,
                DefaultPaymentElectronic = serverConfig.DefaultPaymentElectronic,
                DefaultPaymentFidelity = serverConfig.DefaultPaymentFidelity,
                DefaultPaymentCredits = serverConfig.DefaultPaymentCredits,
                DefaultPaymentTicket = serverConfig.DefaultPaymentTicket,
                DefaultPaymentCoupon = serverConfig.DefaultPaymentCoupon,
                AutoConfirmCustInvoiceFromCashBarrier = serverConfig.AutoConfirmCustInvoiceFromCashBarrier,
                AutoGenerationXmlCustomerInvoiceDirectoryOut = serverConfig.AutoGenerationXmlCustomerInvoiceDirectoryOut,
                SocietyName = serverConfig.SocietyName,
                SocietyAddress = serverConfig.SocietyAddress,
                SocietyAddressNo = serverConfig.SocietyAddressNo,
                SocietyCity = serverConfig.SocietyCity,
                SocietyVatCode = serverConfig.SocietyVatCode,
                SocietyPostalCode = serverConfig.SocietyPostalCode,
                SocietyProvince = serverConfig.SocietyProvince,
                SocietyTel = serverConfig.SocietyTel,
                ValueForPoints = serverConfig.ValueForPoints,
                FidelityEnabled = serverConfig.FidelityEnabled,
                FidelityEngine = serverConfig.FidelityEngine,
                FidelityEndPoint = serverConfig.FidelityEndPoint,
                FidelitySocietyCode = serverConfig.FidelitySocietyCode,
                FidelityUsername = serverConfig.FidelityUsername,
                FidelityPassword = serverConfig.FidelityPassword,
                EnabledCoupon = serverConfig.EnabledCoupon,
                OnlyOneCouponForTicket = serverConfig.OnlyOneCouponForTicket,
                CouponLevel = serverConfig.CouponLevel,
                CouponValue = serverConfig.CouponValue,
                CouponLevelToUse = serverConfig.CouponLevelToUse,
                CouponValidityFrom = serverConfig.CouponValidityFrom,
                CouponValidityTo = serverConfig.CouponValidityTo,
                CouponEnabledFrom = serverConfig.CouponEnabledFrom,
                CouponEnabledTo = serverConfig.CouponEnabledTo,
                CouponAsDiscount = serverConfig.CouponAsDiscount,
                CouponAdditionalText = serverConfig.CouponAdditionalText,
                CouponPromoIn = serverConfig.CouponPromoIn,
                CouponBrandIn = serverConfig.CouponBrandIn,
                CouponDepartmentIn = serverConfig.CouponDepartmentIn,
                CouponPromoOut = serverConfig.CouponPromoOut,
                CouponBrandOut = serverConfig.CouponBrandOut,
                CouponDepartmentOut = serverConfig.CouponDepartmentOut
            };
        }

        /// <summary>
        /// Writes the model's settings into the single ServerConfig row, creating the row when the
        /// table is empty. Columns the model does not carry keep their stored values.
        /// </summary>
        private ServerConfigModel addOrUpdateServerConfig(DatabaseEntities db, ServerConfigModel serverConfigModel)
        {
            // Read with tracking, unlike getServerConfig, because the assignments below must
            // become an UPDATE when SaveChanges runs.
            var curr = db.ServerConfig.FirstOrDefault();
            if (curr == null)
            {
                // An empty table gets its first row here; Add makes SaveChanges insert it instead
                // of updating.
                curr = new ServerConfig();
                db.ServerConfig.Add(curr);
            }

            // Enum settings are stored as their int values; GetServerConfigModel turns them back
            // with ToEnum.
            curr.ServerType = (int)serverConfigModel.ServerType;
            curr.AutoGenerationImportDocument = serverConfigModel.AutoGenerationImportDocument;
            curr.CeDiType = (int)serverConfigModel.CeDiType;
            curr.CeDiSupplierId = serverConfigModel.CeDiSupplierId;
            curr.CeDiPriceGroupId = serverConfigModel.CeDiPriceGroupId;
            curr.CeDiImportPlu = serverConfigModel.CeDiImportPlu;
            curr.CeDiImportExternalBarcode = serverConfigModel.CeDiImportExternalBarcode;
            // This is the group that addOrUpdatePriceTable and processSinglePriceChange fall back
            // to. Saving null here makes addOrUpdatePriceTable return false and makes a price
            // change with no group name throw.
            curr.DefaultPriceGroup = serverConfigModel.DefaultPriceGroup;
            curr.AddressHO = serverConfigModel.AddressHO;
            curr.DefaultWarehouse = serverConfigModel.DefaultWarehouse;
            curr.PriceGroupBO = serverConfigModel.PriceGroupBO;
            curr.SellPriceGroup = serverConfigModel.SellPriceGroup;
            curr.CeDiCode = serverConfigModel.CeDiCode;
            curr.CustomersAccount = serverConfigModel.CustomersAccount;
            curr.SuppliersAccount = serverConfigModel.SuppliersAccount;
            curr.VatsAccount = serverConfigModel.VatsAccount;
            curr.WarehousesAccount = serverConfigModel.WarehousesAccount;
            curr.SellFileDirectory = serverConfigModel.SellFileDirectory;
            curr.SellToFile = serverConfigModel.SellToFile;
            curr.SendVariationRemoteCash = serverConfigModel.SendVariationRemoteCash;
            curr.SelfOrderMaxDishesGlobal = serverConfigModel.SelfOrderMaxDishesGlobal;
            curr.SelfOrderIntervalMinutesGlobal = serverConfigModel.SelfOrderIntervalMinutesGlobal;
            curr.SelfOrderMaxPerItemPerCoverGlobal = serverConfigModel.SelfOrderMaxPerItemPerCoverGlobal;
            curr.DefaultPaymentCash = serverConfigModel.DefaultPaymentCash;
            curr.DefaultPaymentElectronic = serverConfigModel.DefaultPaymentElectronic;
            curr.DefaultPaymentFidelity = serverConfigModel.DefaultPaymentFidelity;
            curr.DefaultPaymentCredits = serverConfigModel.DefaultPaymentCredits;
            curr.DefaultPaymentTicket = serverConfigModel.DefaultPaymentTicket;
            curr.DefaultPaymentCoupon = serverConfigModel.DefaultPaymentCoupon;
            curr.AutoConfirmCustInvoiceFromCashBarrier = serverConfigModel.AutoConfirmCustInvoiceFromCashBarrier;
            curr.AutoGenerationXmlCustomerInvoiceDirectoryOut = serverConfigModel.AutoGenerationXmlCustomerInvoiceDirectoryOut;
            curr.SocietyName = serverConfigModel.SocietyName;
            curr.SocietyAddress = serverConfigModel.SocietyAddress;
            curr.SocietyAddressNo = serverConfigModel.SocietyAddressNo;
            curr.SocietyCity = serverConfigModel.SocietyCity;
            curr.SocietyVatCode = serverConfigModel.SocietyVatCode;
            curr.SocietyPostalCode = serverConfigModel.SocietyPostalCode;
            curr.SocietyProvince = serverConfigModel.SocietyProvince;
            curr.SocietyTel = serverConfigModel.SocietyTel;
            curr.ValueForPoints = serverConfigModel.ValueForPoints;
            curr.FidelityEnabled = serverConfigModel.FidelityEnabled;
            curr.FidelityEngine = serverConfigModel.FidelityEngine;
            curr.FidelityEndPoint = serverConfigModel.FidelityEndPoint;
            curr.FidelitySocietyCode = serverConfigModel.FidelitySocietyCode;
            curr.FidelityUsername = serverConfigModel.FidelityUsername;
            curr.FidelityPassword = serverConfigModel.FidelityPassword;
            curr.EnabledCoupon = serverConfigModel.EnabledCoupon;
            curr.OnlyOneCouponForTicket = serverConfigModel.OnlyOneCouponForTicket;
            curr.CouponLevel = serverConfigModel.CouponLevel;
            curr.CouponValue = serverConfigModel.CouponValue;
            curr.CouponLevelToUse = serverConfigModel.CouponLevelToUse;
            curr.CouponValidityFrom = serverConfigModel.CouponValidityFrom;
            curr.CouponValidityTo = serverConfigModel.CouponValidityTo;
            curr.CouponEnabledFrom = serverConfigModel.CouponEnabledFrom;
            curr.CouponEnabledTo = serverConfigModel.CouponEnabledTo;
            curr.CouponAsDiscount = serverConfigModel.CouponAsDiscount;
            curr.CouponAdditionalText = serverConfigModel.CouponAdditionalText;
            curr.CouponPromoIn = serverConfigModel.CouponPromoIn;
            curr.CouponBrandIn = serverConfigModel.CouponBrandIn;
            curr.CouponDepartmentIn = serverConfigModel.CouponDepartmentIn;
            curr.CouponPromoOut = serverConfigModel.CouponPromoOut;
            curr.CouponBrandOut = serverConfigModel.CouponBrandOut;
            curr.CouponDepartmentOut = serverConfigModel.CouponDepartmentOut;

            // SaveChanges also writes any other change pending in the same context, such as an
            // import buffer row marked by update.
            db.SaveChanges();
            // The result is rebuilt from the saved entity, so it shows exactly what was stored
            // rather than echoing the input model.
            return GetServerConfigModel(curr);
        }

        /// <summary>
        /// Null when ServerConfig has no row or no default price group.
        /// </summary>
        private long? getDefaultPriceGroup(DatabaseEntities db)
        {
            return db.ServerConfig.AsNoTracking().Select(s => s.DefaultPriceGroup).FirstOrDefault();
        }

        #endregion

        #region Imports

        /// <summary>
        /// Applies one price of a price-list import to the item's row in the named price group
        /// (the default group when the change names none). A changed price gets a history entry,
        /// and an existing row that changes flags the item with PriceVariation. A blocked row keeps
        /// its price. An unknown item or price group throws, so the import row goes on error.
        /// </summary>
        private void processSinglePriceChange(DatabaseEntities db, PriceChangeModel priceChange)
        {
            // The cast to long? makes a missing item give null rather than 0, so the check below
            // can tell it apart. If several items share the code, the first one returned gets the
            // price.
            var itemId = db.Items.AsNoTracking().Where(w => w.ItemCode == priceChange.ItemCode).Select(s => (long?)s.ID).FirstOrDefault();
            if (itemId == null)
            {
                throw new Exception("Item with Code " + priceChange.ItemCode + " not exists.");
            }

            // A null or empty group name falls back to the default group. For example, PriceGroup
            // "" with a default group of 3 targets group 3; with no default set, the exception
            // below reads "Price group  not exists." with an empty name.
            long? priceGroupId = string.IsNullOrEmpty(priceChange.PriceGroup)
                ? getDefaultPriceGroup(db)
                : db.PriceGroups.AsNoTracking().Where(w => w.PriceGroup == priceChange.PriceGroup).Select(s => (long?)s.ID).FirstOrDefault();
            if (priceGroupId == null)
            {
                throw new Exception("Price group " + priceChange.PriceGroup + " not exists.");
            }

            // One tick value is shared by the history entry and the price row, so both carry the
            // same time.
            var timestamps = DateTime.Now.Ticks;
            // Read without tracking because SingleMerge below writes the row directly, outside
            // SaveChanges.
            var element = db.PriceTable.AsNoTracking().FirstOrDefault(w => w.ItemID == itemId.Value && w.PriceGroupID == priceGroupId.Value);
            var isNew = element == null;
            if (isNew)
            {
                // A new row takes its currency from the price group (0 when the group row has no
                // match) and is never treated as blocked.
                element = new PriceTable
                {
                    ItemID = itemId.Value,
                    PriceGroupID = priceGroupId.Value,
                    Currency = db.PriceGroups.Where(w => w.ID == priceGroupId.Value).Select(s => s.Currency).FirstOrDefault(),
                    CreatedBy = priceChange.UpdateBy,
                    CreationDate = timestamps
                };
            }
            else if (element.Blocked == true || element.Price == priceChange.Price)
            {
                // Leaving here means no history entry, no PriceVariation flag and no write at all:
                // a blocked row keeps its stored price, and an unchanged price causes no work.
                return;
            }

            // A new row always reaches this point, so its first price is logged even when that
            // price is 0.
            db.ItemPriceHistory.SingleInsert(new ItemPriceHistory
            {
                ItemId = itemId.Value,
                PriceGroupId = priceGroupId.Value,
                Price = priceChange.Price,
                ChangedBy = priceChange.UpdateBy,
                DateChanged = timestamps,
                UpdateDate = timestamps
            });
            // A first price for a group is not a variation; only a changed price on an existing
            // row flags the item.
            if (!isNew)
            {
                db.Items.Where(w => w.ID == itemId.Value).UpdateFromQuery(u => new Items { PriceVariation = true });
            }

            // Only the price and update stamps change; an existing row keeps its currency and
            // Blocked value.
            element.Price = priceChange.Price;
            element.UpdateBy = priceChange.UpdateBy;
            element.UpdateDate = timestamps;
            // Trasmitted is not touched here; processSingleCalculate marks the row's items for
            // resending afterwards in one update.
            db.PriceTable.SingleMerge(element);
        }

        /// <summary>
        /// Closes a price-list import row: every item named in it is stamped with one update time
        /// and marked as not transmitted, so the new prices are sent on, in one update for the
        /// whole row.
        /// </summary>
        private void processSingleCalculate(DatabaseEntities db, PriceChangeModel[] priceChanges)
        {
            // Null codes are dropped and duplicates collapsed; for example codes A, A and null
            // give just A.
            var itemCodes = priceChanges.Where(w => w.ItemCode != null).Select(s => s.ItemCode).Distinct().ToArray();
            // With no codes there is nothing to mark, so no query is sent.
            if (itemCodes.Length == 0)
            {
                return;
            }

            var timestamps = DateTime.Now.Ticks;
            // The Contains becomes one IN filter, so all matching items are updated in a single
            // statement. Codes with no matching item are simply skipped here, unlike
            // processSinglePriceChange, which throws for them.
            db.Items.Where(w => itemCodes.Contains(w.ItemCode)).UpdateFromQuery(u => new Items { Trasmitted = false, UpdateDate = timestamps });
        }

        /// <summary>
        /// Queues the operations for the slave servers. Only inserts: operations already queued
        /// for other rows or slaves stay.
        /// </summary>
        private void bulkSync(DatabaseEntities db, SyncroUpdate[] syncroUpdates)
        {
            // An empty array skips the bulk call entirely.
            if (syncroUpdates.Length > 0)
            {
                db.SyncroUpdate.BulkInsert(syncroUpdates);
            }
        }

        /// <summary>
        /// Marks the (possibly untracked) buffer row as modified, so the next save writes it.
        /// </summary>
        private void update(DatabaseEntities db, ImportsBuffer importsBuffer)
        {
            // Entry reports Detached for an object this context has not loaded or attached.
            var entry = db.Entry(importsBuffer);
            if (entry.State == EntityState.Detached)
            {
                // Attaching first puts the object in the ImportsBuffer set so its state can be
                // changed.
                db.ImportsBuffer.Attach(importsBuffer);
            }
            // Setting Modified marks every property as changed, so the save writes all columns of
            // the row, not only the ones that differ from the database.
            entry.State = EntityState.Modified;
        }

        /// <summary>
        /// Writes every change pending in the context, such as rows marked by update or
        /// ServerConfig edits.
        /// </summary>
        private void save(DatabaseEntities db)
        {
            db.SaveChanges();
        }

        #endregion

        #region Sell promo

        /// <summary>
        /// Same rules as the other promo line kinds: the models are the full set of last-call lines
        /// of the promo, matched to its loaded lines by ID; lines left out are deleted.
        /// </summary>
        private bool addOrUpdateSellPromoLastCall(DatabaseEntities db, SellPromo sellPromo, SellPromoLastCallModel[] models)
        {
            // Collects every line that must remain after the sync, both matched and new.
            var lastCalls = new List<SellPromoLastCall>();
            foreach (var s in models)
            {
                // A model whose ID matches no loaded line becomes a new line; the model's ID is
                // not copied onto it.
                var line = sellPromo.SellPromoLastCall.FirstOrDefault(t => t.ID == s.ID);
                if (line == null)
                {
                    // New lines take their creation stamp from the promo's update user and time,
                    // so they match the promo's save.
                    line = new SellPromoLastCall { CreatedBy = sellPromo.UpdateBy, CreationDate = sellPromo.UpdateDate, ID_SellPromo = sellPromo.ID };
                }
                line.ID_Item = s.ItemId;
                line.PriceDiscount = s.PriceDiscount;
                line.Pieces = s.Pieces;
                line.OnlyFidelity = s.OnlyFidelity;
                line.UpdateBy = sellPromo.UpdateBy;
                line.UpdateDate = sellPromo.UpdateDate;
                lastCalls.Add(line);
            }

            // An empty model set removes all last-call lines of the promo with one delete query.
            if (lastCalls.Count == 0)
            {
                db.SellPromoLastCall.Where(w => w.ID_SellPromo == sellPromo.ID).DeleteFromQuery();
            }
            else
            {
                // BulkSynchronize inserts new lines, updates matched ones and deletes lines that
                // are not in the list.
                db.SellPromoLastCall.BulkSynchronize(lastCalls, opt =>
                {
                    // Limits the delete step to rows whose ID_SellPromo matches a line in the
                    // list, so lines of other promos are left alone.
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.ID_SellPromo;
                });
            }

            return true;
        }

        #endregion

        #region Cap suppliers

        /// <summary>
        /// Removes every supplier link of the postal code, at once in the database.
        /// </summary>
        private void removeItemsSuppliersForCap(DatabaseEntities db, long capId)
        {
            db.CapSuppliers.Where(w => w.CapID == capId).DeleteFromQuery();
        }

        /// <summary>
        /// Links one supplier to the postal code, at once in the database.
        /// </summary>
        private void addItemsSuppliersForCap(DatabaseEntities db, long capId, long supplierId)
        {
            // Each call inserts one row; no existing link is looked up first.
            db.CapSuppliers.SingleInsert(new CapSuppliers { CapID = capId, SupplierID = supplierId });
        }

        #endregion

        #region Menu category trees

        /// <summary>
        /// Parent and AllowHalf of every menu category (category type Restaurant), by category ID.
        /// </summary>
        private Dictionary<long, MenuHalfNode> buildMenuHalfTree(DatabaseEntities db)
        {
            // The enum is cast to int outside the query so the filter compares the int column with
            // a plain constant.
            int menuType = (int)ServerType.Restaurant;
            // ToArray loads only the three projected columns; the dictionary is then built in
            // memory, one entry per category ID.
            return db.ItemsCategories.AsNoTracking()
                .Where(w => w.CategoryType == menuType)
                .Select(s => new { s.ID, s.MainCategory, s.AllowHalf })
                .ToArray()
                .ToDictionary(k => k.ID, v => new MenuHalfNode { Parent = v.MainCategory, AllowHalf = v.AllowHalf });
        }

        /// <summary>
        /// Parent and FormatGroupId of every menu category (category type Restaurant), by category
        /// ID.
        /// </summary>
        private Dictionary<long, MenuFormatNode> BuildMenuFormatTree(DatabaseEntities db)
        {
            // Same filter as buildMenuHalfTree; only the third column loaded differs.
            int menuType = (int)ServerType.Restaurant;
            return db.ItemsCategories.AsNoTracking()
                .Where(w => w.CategoryType == menuType)
                .Select(s => new { s.ID, s.MainCategory, s.FormatGroupId })
                .ToArray()
                .ToDictionary(k => k.ID, v => new MenuFormatNode { Parent = v.MainCategory, FormatGroupId = v.FormatGroupId });
        }

        /// <summary>
        /// Format prices of every item, read once per context for getItemFormatPrices.
        /// </summary>
        private Dictionary<long, Common.Model.RestaurantItemFormatPriceModel[]> buildFormatPricesByItem(DatabaseEntities db)
        {
            // Grouping runs in memory after ToArray. For example, rows (item 5, format 1, 2.5) and
            // (item 5, format 2, 3.0) give key 5 with two models, and an item with no format
            // prices has no entry at all.
            return db.RestaurantItemFormatPrices.AsNoTracking()
                .Select(s => new { s.ItemId, s.FormatId, s.Price })
                .ToArray()
                .GroupBy(g => g.ItemId)
                .ToDictionary(k => k.Key, v => v.Select(s => new Common.Model.RestaurantItemFormatPriceModel { FormatId = s.FormatId, Price = s.Price }).ToArray());
        }

        #endregion
    }
}
