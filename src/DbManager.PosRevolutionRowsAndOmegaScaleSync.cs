/*
 * Turns item data into outbound sync payloads for several targets. addItemToElettronicPrice builds
 * electronic price label entries and appends them to the shared _itemToSendToElectonicPrice list.
 * The buildInserOrUpdate* overloads pass item, PLU, barcode and sell promo fields to
 * Common.Helper.PosRevHelper builders and return their strings. buildVariationsToOmegaBalance
 * queries PLU rows, formats each as a fixed 663-character record, overwrites Manbil.txt with them
 * and then calls writeListTextOmega.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Helper.Extention;
using DbManager.DbOperatons;
using Z.EntityFramework.Plus;

namespace DbManager
{
    public partial class DbManager : Interfaces.IDbRestaurantDevices, Interfaces.IDbInterface, Interfaces.IDbAccountingAccounts, Interfaces.IDbAccountingLeadgerEntry, Interfaces.IDbCashCategories, Interfaces.IDbCap, Interfaces.IDbEvents, Interfaces.IDbCoupons, Interfaces.IDbGroups, Interfaces.IDbItemVariant, Interfaces.IDbMobile, Interfaces.IDbPointFidelityLeadgerEntry, Interfaces.IDbPaymentLeadgerEntry, Interfaces.IDbItemValueLeadgerEntry, Interfaces.IDbItemLeadgerEntry, Interfaces.IDbBalances, Interfaces.IDbCashBarrier, Interfaces.IDbCustomers, Interfaces.IDbDocuments, Interfaces.IDbItemList, Interfaces.IDbNumerations, Interfaces.IDbItems, Interfaces.IDbItemsCategories, Interfaces.IDbRestaurantIngredients, Interfaces.IDbRestaurant, Interfaces.IDbLogin, Interfaces.IDbOrder, Interfaces.IDbPayment, Interfaces.IDbRates, Interfaces.IDbPaymentTypes, Interfaces.IDbSellPromo, Interfaces.IDbServerConfig, Interfaces.IDbAdvancedStatistics, Interfaces.IDbSuppliers, Interfaces.IDbUser, Interfaces.IDbDepartment, Interfaces.IDbPaymentMethods, Interfaces.IDbImportsBuffer, Interfaces.IDbServerSlave, Interfaces.IDbGiftCards, Interfaces.IDbScheduledExecution, Interfaces.IDbTicketsType, Interfaces.IDbVat, Interfaces.IDbLettureIa, Interfaces.IDbAvvisi, Interfaces.IDbViews, Interfaces.IDbNation, Interfaces.IDbWarehouse, Interfaces.IDbOnStartup, Interfaces.IDbPriceGroups
    {


        #region Private Methods




        /// <summary>
        /// Produces at most one entry per call. Items with no price row in
        /// serverConfig.DefaultPriceGroup are skipped without logging. item.SellPromoTakeBuy and
        /// item.SellPromoTrigger are dereferenced directly, so those collections must be loaded and
        /// non-null.
        /// </summary>
        private void addItemToElettronicPrice(global::DbManager.DbOperatons.Items item, global::DbManager.DbOperatons.ServerConfig serverConfig)
        {
            if (item.PriceTable.Where(w => w.PriceGroupID == serverConfig.DefaultPriceGroup).Any())
            {
                // The quantity sent as ItemWeight stays 1 for units whose descriptor is neither
                // weight nor volume.
                Common.Enum.UMsDescriptorAttribute umType = Common.Enum.EnumHelper.GetUMsAttribute((Common.Enum.UMs)item.UM);
                double itemWeight = 1;
                if (umType.IsWeight)
                {
                    itemWeight = item.Weight;
                }
                else if (umType.IsVolume)
                {
                    // A volume unit with no positive Volume falls back to Weight, so it still gets
                    // a quantity.
                    if (item.Volume <= 0.0)
                    {
                        itemWeight = item.Weight;
                    }
                    else
                    {
                        itemWeight = item.Volume;
                    }
                }
                // Only the first promo of each kind is looked at, in whatever order the collection
                // yields.
                SellPromoDiscount sellPromoDisc = item.SellPromoDiscount?.FirstOrDefault();
                // The outer Any check guarantees a match here, so FirstOrDefault cannot return
                // null.
                double price = item.PriceTable.Where(w => w.PriceGroupID == serverConfig.DefaultPriceGroup).FirstOrDefault().Price;
                SellPromoTakeBuy sellPromoTakeBuy = item.SellPromoTakeBuy.FirstOrDefault();
                String promoType = null;
                double? totalPrice = null;
                StandardHelper.Models.Internal.ItemForElectronicPriceModel itemElPrice;
                // A take/buy promo wins over a trigger promo. For example, Take 3, Buy 2 and price
                // 1.50 give PromoType "3x2" and TotalPrice 3.00, the amount paid for the bundle.
                if (sellPromoTakeBuy != null)
                {
                    promoType = sellPromoTakeBuy == null ? "" : String.Format("{0}x{1}", sellPromoTakeBuy.Take, sellPromoTakeBuy.Buy);
                    totalPrice = Math.Round(price * sellPromoTakeBuy.Buy, 2);
                }
                else
                {
                    SellPromoTrigger sellPromoTrigger = item.SellPromoTrigger.FirstOrDefault();
                    // A trigger promo is shown only when the item triggers itself. For example,
                    // Quantity 2, price 1.00 and DiscountPrice 0.50 give "X3" and TotalPrice 2.50:
                    // two units at full price plus one at the discount price.
                    if (sellPromoTrigger != null && sellPromoTrigger.ID_Item == sellPromoTrigger.TriggerItemID)
                    {
                        promoType = string.Format("X{0}", sellPromoTrigger.Quantity + 1);
                        totalPrice = (sellPromoTrigger.Quantity * price) + sellPromoTrigger.DiscountPrice;
                    }
                }
                // Stock is always sent as 0. When there is no discount promo, DiscountUnitPrice is
                // 0, not null.
                itemElPrice = new StandardHelper.Models.Internal.ItemForElectronicPriceModel()
                {
                    ItemCode = item.ItemCode,
                    ItemWeight = itemWeight,
                    Description = item.Description,
                    Ean = item.Barcodes?.FirstOrDefault()?.Barcode,
                    ItemId = item.ID,
                    UM = item.UM.ToEnum<Common.Enum.UMs>().ToString(),
                    Stock = 0,
                    UnitPrice = price,
                    DiscountUnitPrice = sellPromoDisc?.PriceDiscount ?? 0,
                    Plu = item.PLUTable?.FirstOrDefault()?.PLU,
                    EanList = item.Barcodes.Select(s => { return s.Barcode; }).ToArray()?.ToStringable('|') ?? String.Empty,
                    FromPromoDisc = sellPromoDisc?.SellPromo?.FromDateTime.ToDateTime(),
                    ToPromoDisc = sellPromoDisc?.SellPromo?.ToDateTime.ToDateTime(),
                    PromoType = promoType,
                    TotalPrice = totalPrice
                };
                // Comparisons use enum names, so they depend on Common.Enum.UMs.ToString. Codes 10
                // and 8 become code 2, with the quantity divided by 1000 and 100. Code 5 becomes
                // code 4, divided by 1000. For example, 500 under code 10 becomes 0.5 under code
                // 2. At most one of these rewrites applies, because the results never match a
                // later check.
                if (itemElPrice.UM == ((Common.Enum.UMs)10).ToString())
                {
                    itemElPrice.UM = ((Common.Enum.UMs)2).ToString();
                    itemElPrice.ItemWeight = itemElPrice.ItemWeight / 1000;
                }
                if (itemElPrice.UM == ((Common.Enum.UMs)8).ToString())
                {
                    itemElPrice.UM = ((Common.Enum.UMs)2).ToString();
                    itemElPrice.ItemWeight = itemElPrice.ItemWeight / 100;
                }
                if (itemElPrice.UM == ((Common.Enum.UMs)5).ToString())
                {
                    itemElPrice.UM = ((Common.Enum.UMs)4).ToString();
                    itemElPrice.ItemWeight = itemElPrice.ItemWeight / 1000;
                }
                // When the department has ViewPriceHT set, the unit is forced to "HG" and every
                // price is divided by 10 and rounded to 2 decimals. For example, UnitPrice 12.34
                // becomes 1.23. A null TotalPrice comes out as 0, not null.
                if (item?.Departments?.ViewPriceHT == true)
                {
                    itemElPrice.UM = "HG";
                    itemElPrice.TotalPrice = Math.Round((itemElPrice.TotalPrice ?? 0) / 10, 2);
                    itemElPrice.DiscountUnitPrice = Math.Round((itemElPrice.DiscountUnitPrice ?? 0) / 10, 2);
                    itemElPrice.UnitPrice = Math.Round(itemElPrice.UnitPrice / 10, 2);
                }
                // A PLU of zero or below is sent as null. A null PLU stays null because the lifted
                // comparison is false.
                if (itemElPrice.Plu <= 0)
                {
                    itemElPrice.Plu = null;
                }
                // Entries accumulate across calls and are only collected here, never sent.
                _itemToSendToElectonicPrice.Add(itemElPrice);
            }
        }

        /// <summary>
        /// Percentage-discount promo. The item ID loses its first character, so ID 12345 becomes
        /// "2345". The percentage is (priceNoPromo - PriceDiscount) / priceNoPromo * 100, rounded
        /// to 2 decimals: priceNoPromo 10 and PriceDiscount 8 give "20". Take and buy are sent as
        /// 0.
        /// </summary>
        private String buildInserOrUpdateSellPromo(global::DbManager.DbOperatons.Items item, double priceNoPromo, global::DbManager.DbOperatons.SellPromoDiscount sellPromoDisc, String updateDatetime)
        {
            return Common.Helper.PosRevHelper.BuildSellPromo(item.ID.ToString().Substring(1),
                sellPromoDisc.SellPromo.FromDateTime.ToDateTime(),
                sellPromoDisc.SellPromo.ToDateTime.ToDateTime(),
                sellPromoDisc.SellPromo.ID.ToString(),
                priceNoPromo.ToString(),
                Math.Round((((sellPromoDisc?.PriceDiscount - priceNoPromo) * -1) ?? priceNoPromo) / priceNoPromo * 100, 2).ToString(),
                0,
                0, updateDatetime);
        }

        /// <summary>
        /// Take/buy promo. It uses the same ID trimming as the discount overload, sends the
        /// percentage as "0" and passes the Take and Buy counts through.
        /// </summary>
        private String buildInserOrUpdateSellPromo(global::DbManager.DbOperatons.Items item, global::DbManager.DbOperatons.SellPromoTakeBuy sellPromoTakeBuy, double price, String updateDatetime)
        {
            return Common.Helper.PosRevHelper.BuildSellPromo(item.ID.ToString().Substring(1),
                sellPromoTakeBuy.SellPromo.FromDateTime.ToDateTime(),
                sellPromoTakeBuy.SellPromo.ToDateTime.ToDateTime(),
                sellPromoTakeBuy.SellPromo.ID.ToString(),
                price.ToString(),
                "0",
                sellPromoTakeBuy.Take,
                sellPromoTakeBuy.Buy, updateDatetime);
        }

        /// <summary>
        /// Fallback defaults: CashCategoryOrder becomes 1, VAT 0, cash category "000" and price 0.
        /// The balance group and PLU come from the item's first PLU row and stay null when it has
        /// none.
        /// </summary>
        private String buildInserOrUpdateItem(global::DbManager.DbOperatons.Items item, global::DbManager.DbOperatons.PriceTable price, String updateDateTime)
        {
            PLUTable plu = item.PLUTable?.FirstOrDefault();
            Balances balance = plu?.Balances;
            // Without a short description, the first 40 characters of Description are used.
            String shortDescription = item.ShortDescription.IsNullOrEmpties() ? item.Description.Left(40) : item.ShortDescription;

            return Common.Helper.PosRevHelper.BuildItems(
                item.ID.ToString(),
                item.CashCategoryOrder ?? 1,
                shortDescription,
                item?.VAT1?.VatValue ?? 0,
                item?.CashCategory != null ? item.CashCategory.Value.ToString() : "000",
                item.State.ToEnum<Common.Enum.ItemsState>(),
                price?.Price ?? 0,
                item.SellType.ToEnum<StandardHelper.Enum.SellType>(),
                balance?.BalanceGroup,
                plu?.PLU,
                updateDateTime);
        }

        /// <summary>
        /// plu.Balances must be loaded, since BalanceGroup is read from it without a null check.
        /// </summary>
        private String buildInserOrUpdatePlu(global::DbManager.DbOperatons.Items item, global::DbManager.DbOperatons.PLUTable plu, String updateDateTime)
        {
            return Common.Helper.PosRevHelper.BuildInserOrUpdatePlu(item.ID.ToString(),
                plu.Balances.BalanceGroup,
                plu.PLU,
                updateDateTime);
        }

        /// <summary>
        /// The barcode's Multiplier is passed along with the code, so each barcode row can stand
        /// for a quantity.
        /// </summary>
        private string buildInserOrUpdateBarcode(DbOperatons.Items item, DbOperatons.Barcodes barcode, string updateDateTime)
        {
            return Common.Helper.PosRevHelper.BuildInserOrUpdateBarcode(item.ID.ToString(),
                barcode.Barcode,
                barcode.Multiplier,
                updateDateTime);
        }

        /// <summary>
        /// Returns false only when serverConfig is null or an error escapes the per-PLU loop.
        /// updateBalances is true only when at least one valid row was written. A failure on one
        /// PLU is logged, and the loop moves on to the next.
        /// </summary>
        private bool buildVariationsToOmegaBalance(DbOperatons.DatabaseEntities db, out bool updateBalances, DbOperatons.ServerConfig serverConfig, bool sync)
        {
            try
            {
                // The out parameter is set first, so every return path leaves it defined.
                updateBalances = false;
                if (serverConfig == null)
                {
                    return false;
                }

                List<string> omegaRow = new List<string>();

                // Selects PLU rows whose balance is active, not a slave, and has BalanceBrand 0,
                // for items with SellType 1. Only active quantity-type discount promos are loaded,
                // ordered by discount price.
                var queryPlu = db.PLUTable
                    .IncludeOptimized(i => i.Items)
                    .IncludeOptimized(i => i.Balances)
                    .IncludeOptimized(i => i.Items.VAT1)
                    .IncludeOptimized(i => i.Items.PriceTable)
                    .IncludeOptimized(i => i.Items.SellPromoDiscount.Where(w => w.SellPromo.Active && w.SellPromo.SellPromoType == DbOperatons.SellPromoType.Quantita).OrderBy(o => o.PriceDiscount))
                    .Where(w => w.Balances.Active && w.Balances.SlaveBalance != true && w.Balances.BalanceBrand == 0 && w.Items.SellType == 1);


                // An incremental run takes only items not yet transmitted. A sync run resends
                // every matching PLU. Trasmitted is not changed by this method.
                if (!sync)
                {
                    queryPlu = queryPlu.Where(w => w.Items.Trasmitted == false);
                }


                foreach (var plu in queryPlu.ToArray())
                {
                    try
                    {
                        // ServerType 2 prefers the PriceGroupBO price, then falls back to the
                        // default group. A PLU with neither price is skipped without any log
                        // entry.
                        PriceTable priceTable = null;
                        if (serverConfig.ServerType == 2)
                        {
                            priceTable = plu.Items.PriceTable.Where(w => w.PriceGroupID == serverConfig.PriceGroupBO).FirstOrDefault();
                        }
                        if (priceTable == null)
                        {
                            priceTable = plu.Items.PriceTable.Where(w => w.PriceGroupID == serverConfig.DefaultPriceGroup).FirstOrDefault();
                        }
                        string row = "";
                        int priceInt = 0;
                        if (priceTable != null)
                        {
                            // The lowest loaded discount price overrides the list price. The price
                            // is sent in cents: 12.34 becomes 1234, later padded to "001234".
                            if (plu.Items.SellPromoDiscount?.Any() == true)
                            {
                                priceInt = (plu.Items.SellPromoDiscount.OrderBy(o => o.PriceDiscount).FirstOrDefault().PriceDiscount * 100).ToInt();
                            }
                            else
                            {
                                priceInt = (priceTable.Price * 100).ToInt();
                            }
                            // From here the record is strictly positional. Padding only ever adds
                            // characters, so a PLU above 999, a two-digit VAT code or any longer
                            // value lengthens the row and makes it fail the 663 check below.
                            row += plu.Balances.BalanceGroup.ToString();
                            row += plu.PLU.ToString().PadLeft(3, '0');
                            row += "0000";
                            // VatValue times 100 as an integer, left-padded to two digits, so 4
                            // becomes "04".
                            row += ((plu.Items.VAT1.VatValue * 100).ToInt()).ToString().PadLeft(2, '0');
                            row += "00";
                            row += getPluTypeOmega(plu);
                            // Only the first character of Family is kept, and a null Family is
                            // sent as "0".
                            row += plu.Family.GetValueOrDefault().ToString().Left(1);
                            row += priceInt.ToString().PadLeft(6, '0');
                            row += "   0";
                            row += "~";
                            row += "0";
                            row += "    0";
                            row += "000";
                            row += "000";
                            row += "      ";
                            row += "1";
                            row += "01";
                            row += "00000";
                            row += "01";
                            row += "000000";
                            // Today's date as ddMMyy, followed by ExpirationDays zero-padded to
                            // six digits.
                            var oggi = DateTime.Now.Date.ToString("ddMMyy").PadLeft(6, ' ');
                            var scadenza = plu.Items.ExpirationDays.ToString().PadLeft(6, '0');
                            row += oggi;
                            row += scadenza;
                            row += "000000";
                            // The short description and any non-empty ingredient, caliber, origin
                            // and category texts are joined with character 29 as the separator.
                            // The labelled parts carry fixed prefixes.
                            var desProd = cleanInputOmega(plu.Items.ShortDescription);
                            if (!plu.Items.Ingredients1.IsNullOrEmpties())
                            {
                                desProd += "" + (char)29 + plu.Items.Ingredients1;
                            }
                            if (!plu.Items.Ingredients2.IsNullOrEmpties())
                            {
                                desProd += "" + (char)29 + plu.Items.Ingredients2;
                            }
                            if (!plu.Items.Ingredients3.IsNullOrEmpties())
                            {
                                desProd += "" + (char)29 + plu.Items.Ingredients3;
                            }
                            if (!plu.Items.Ingredients4.IsNullOrEmpties())
                            {
                                desProd += "" + (char)29 + plu.Items.Ingredients4;
                            }
                            if (!plu.Items.Ingredients5.IsNullOrEmpties())
                            {
                                desProd += "" + (char)29 + plu.Items.Ingredients5;
                            }
                            if (!plu.Items.Ingredients6.IsNullOrEmpties())
                            {
                                desProd += "" + (char)29 + plu.Items.Ingredients6;
                            }
                            if (!plu.Items.Ingredients7.IsNullOrEmpties())
                            {
                                desProd += "" + (char)29 + plu.Items.Ingredients7;
                            }
                            if (!plu.Items.Ingredients8.IsNullOrEmpties())
                            {
                                desProd += "" + (char)29 + plu.Items.Ingredients8;
                            }
                            if (!plu.Items.Ingredients9.IsNullOrEmpties())
                            {
                                desProd += "" + (char)29 + plu.Items.Ingredients9;
                            }
                            if (!plu.Items.Ingredients10.IsNullOrEmpties())
                            {
                                desProd += "" + (char)29 + plu.Items.Ingredients10;
                            }
                            if (!plu.Items.CaliberItem.IsNullOrEmpties())
                            {
                                desProd += "" + (char)29 + "CALIBRO: " + plu.Items.CaliberItem;
                            }

                            if (!plu.Items.OriginItem.IsNullOrEmpties())
                            {
                                desProd += "" + (char)29 + "ORIGINE: " + plu.Items.OriginItem;
                            }

                            if (!plu.Items.CategoryItem.IsNullOrEmpties())
                            {
                                desProd += "" + (char)29 + "CATEGORIA: " + plu.Items.CategoryItem;
                            }
                            // PadRight never truncates. Text longer than 510 characters therefore
                            // pushes the row past 663, and it is dropped with a warning.
                            row += desProd.PadRight(510, ' ');
                            // The second section repeats the balance group and the PLU, with a "0"
                            // between them, after a fixed literal prefix.
                            row += "|066500000001";
                            row += plu.Balances.BalanceGroup.ToString();
                            row += "0";
                            row += plu.PLU.ToString().PadLeft(3, '0');
                            row += "".PadRight(20, ' ');
                            row += "".PadRight(6, ' ');
                            row += "".PadRight(6, ' ');
                            row += "".PadRight(6, ' ');
                            row += "".PadRight(6, ' ');
                            // BalanceList is right-aligned in a six-character field. The other
                            // fields around it are blank or fixed.
                            row += plu.Items.BalanceList.ToString().PadLeft(6, ' ');
                            row += "".PadRight(6, ' ');
                            row += "00";
                            // The length check is the only validation of the assembled record.
                            // Rows of any other length are logged and left out of the file.
                            if (row.Length == 663)
                            {
                                omegaRow.Add(row);
                            }
                            else
                            {
                                Common.Helper.Logger.Warning("Omega row length not valid: " + row);
                            }
                        }
                    }
                    catch (Exception exep)
                    {
                        // The log names the balance and PLU so that a skipped record can be
                        // traced. The loop then continues.
                        Common.Helper.Logger.Warning(String.Format("Plu {0} {1} not send.", plu.Balances.Balance, plu.PLU));
                        Common.Helper.Logger.Error(exep);
                    }
                }
                if (omegaRow.Count > 0)
                {
                    updateBalances = true;
                }

                // The file is overwritten on every successful pass, even with no rows, which
                // leaves it empty. writeListTextOmega runs only after the write succeeds.
                System.IO.File.WriteAllLines(Common.Helper.FolderHelper.Current.Path + "\\Manbil.txt", omegaRow);
                writeListTextOmega(db);
                return true;
            }
            catch (Exception exep)
            {
                // The catch resets the flag, so a failed run never reports balances to update.
                updateBalances = false;
                Common.Helper.Logger.Error(exep);
                return false;
            }
        }
        #endregion
    }
}
