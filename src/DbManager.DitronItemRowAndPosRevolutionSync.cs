/*
 * Turns item data into catalogue payloads for point-of-sale registers. buildRowNormalItemDitron
 * formats one barcode as a single '!'-separated text record. As a side effect it adds free-sale
 * items that have PLU entries to the caller's list. buildVariationsToPosRevolution loads a page of
 * items with their barcodes, PLUs, VAT, prices and active discount promos, builds query text
 * through PosRevHelper and sends it to the address in serverConfig.SendVariationRemoteCash. The
 * first page also sends a header, the VAT table and the cash categories. A call with start and
 * step both 0 instead sends the update string with its flag false and, in sync mode, the delete
 * statements.
 */
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using StandardHelper;
using StandardHelper.Enum;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using Z.EntityFramework.Plus;
using static Common.Enum.EnumHelper;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts,
        IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant,
        IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances,
        IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories,
        IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes,
        IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment,
        IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat,
        IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        /// <summary>
        /// Returns null when the item has no department or no price row. priceTp, when given,
        /// replaces the list price, puts "* " before the short description and sets the last field
        /// to "1". promoCode is zero-padded to five digits.
        /// </summary>
        private string buildRowNormalItemDitron(Barcodes b, List<Items> forPlu, int promoCode, double? priceTp)
        {
            try
            {
                // The department id is a field of the record, so an item without a department
                // produces no row.
                if (b.Items.Departments == null)
                {
                    return null;
                }

                // The ID check keeps each free-sale item in forPlu once, even when several of its
                // barcodes pass through here.
                if (b.Items.SellType == (int)SellType.Free &&
                    b.Items.PLUTable.Any() && forPlu.Any(a => a.ID == b.Items.ID) == false)
                {
                    forPlu.Add(b.Items);
                }

                // Only the first price row is read.
                var price = b.Items.PriceTable.FirstOrDefault();
                if (price == null) return null;

                // These defaults match the default branch below; PrintOption is never changed.
                string StockOption = "2";
                string Prevalence = "3";
                string SaleAuxAmmaccettato = "2";
                string PrintOption = "1";
                string priceTmp = priceTp == null ? "" : "* ";

                // Only MultiPrice and ForbidenSales differ from the defaults: both set StockOption
                // to "3", and ForbidenSales also sets SaleAuxAmmaccettato to "1".
                switch (b.Items.SellType.ToEnum<SellType>())
                {
                    case SellType.Free:
                        StockOption = "2";
                        Prevalence = "3";
                        SaleAuxAmmaccettato = "2";
                        break;
                    case SellType.MultiPrice:
                        StockOption = "3";
                        Prevalence = "3";
                        SaleAuxAmmaccettato = "2";
                        break;
                    case SellType.ForbidenSales:
                        StockOption = "3";
                        Prevalence = "3";
                        SaleAuxAmmaccettato = "1";
                        break;
                    case SellType.Paused:
                        StockOption = "2";
                        Prevalence = "3";
                        SaleAuxAmmaccettato = "2";
                        break;
                    default:
                        StockOption = "2";
                        Prevalence = "3";
                        SaleAuxAmmaccettato = "2";
                        break;
                }

                // The unit code comes from the barcode's UM, while the balance-weight field
                // further down uses the item's UM. Unmatched values fall to "PZ", so the initial
                // "PEZ." never reaches the row.
                string UnidiMisura = "PEZ.";
                switch (b.UM.ToEnum<UMs>())
                {
                    case UMs.Pezzi:
                        UnidiMisura = "PZ";
                        break;
                    case UMs.Bottiglia:
                        UnidiMisura = "BT";
                        break;
                    case UMs.Litro:
                        UnidiMisura = "LT";
                        break;
                    case UMs.NUMERO:
                        UnidiMisura = "BT";
                        break;
                    case UMs.Kilogrammo:
                        UnidiMisura = "KG";
                        break;
                    case UMs.grammo:
                        UnidiMisura = "GR";
                        break;
                    case UMs.Confezione:
                        UnidiMisura = "CT";
                        break;
                    case UMs.Bicchiere:
                        UnidiMisura = "BL";
                        break;
                    case UMs.centilitro:
                        UnidiMisura = "CL";
                        break;
                    case UMs.Etto:
                        UnidiMisura = "ES";
                        break;
                    case UMs.Millilitro:
                        UnidiMisura = "ML";
                        break;
                    default:
                        UnidiMisura = "PZ";
                        break;
                }


                // Example: price 2.50 with Multiplier 6 gives 15.00, which becomes 1500 cents and
                // is written as "000001500".
                var prc = (priceTp == null ? price.Price : priceTp.Value)*b.Multiplier;
                // Field order: barcode padded to 16, short description cut to 20, price in cents
                // padded to 9, VAT value times 100 with two decimals and any comma turned into a
                // dot, promo code, then fixed fields. Near the end come the sale options, "3" when
                // the item's UM is a balance weight, the unit code, the department id padded to 4,
                // the item code padded to 13, the description cut to 40 and the temporary-price
                // flag.
                var stringRow =
"I!" + $"{b.Barcode.PadRight(16, ' ')}" + "!" + "1!" +
$"{(priceTmp + b.Items.Description).Left(20)}" + "!" +
$"{EnumsExtend.ToInt(Math.Round((prc * 100), 0)).ToString().PadLeft(9, '0')}" + "!" +
$"{(b.Items.VAT1.VatValue * 100).ToString("0.00").PadLeft(4, '0').Replace(",", ".")}" + "!" +
"999999999" + "!" +
"0" + "!" +
$"{promoCode.ToString().PadLeft(5, '0')}" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
" 0" + "!" +
" 0" + "!" +
$"{StockOption}" + "!" +
"2" + "!" +
$"{Prevalence}" + "!" +
$"{SaleAuxAmmaccettato}" + "!" +
$"{PrintOption}" + "!" +
"1" + "!" +
"1" + "!" +
"3" + "!" +
"1" + "!" +
"2" + "!" +
$"{"".PadLeft(16, ' ')}" + "!" +
$" 0" + "!" +
"000000000" + "!" +
"000000000" + "!" +
"000000000" + "!" +
"000000000" + "!" +
"000000000" + "!" +
"00000" + "!" +
"000" + "!" +
"000" + "!" +
"000" + "!" +
"00000" + "!" +
"00000" + "!" +
"00000" + "!" +
$"{(b.Items.UM.ToEnum<UMs>().GetUMsAttribute().IsBalanceWeight ? "3" : "0")}" + "!" +
"1" + "!" +
$"{UnidiMisura}" + "!" +
$"{b.Items.Departments.DepartmentId.ToString().PadLeft(4, '0')}" + "!" +
$"{b.Items.ItemCode.PadRight(13, ' ')}" + "!" +
$"{(b.Items.Description).Left(40)}" + "!" +
" !" +
" !" +
" !" +
" !" +
" !" +
" !" +
" !" +
" !" +
" !" +
" !" +
" !" +
" !" +
" !" +
$"{(priceTp==null ? "0" : "1")}" + "!";

                return stringRow;
            } catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns true when every send succeeds or there is nothing to send. Returns false when no
        /// remote address is configured or any send fails.
        /// </summary>
        private bool buildVariationsToPosRevolution(DatabaseEntities db, int start, int step, ServerConfig serverConfig, bool sync, String updateDatetime)
        {
            // The filtered includes load only prices of the configured sell price group and only
            // active promos of type prmSconto. Discount promos are ordered by PriceDiscount.
            var items = db.Items.IncludeOptimized(i=>i.Barcodes)
                .IncludeOptimized(i=>i.PLUTable)
                .IncludeOptimized(i=>i.PLUTable.Select(s=>s.Balances))
                .IncludeOptimized(i=>i.VAT1)
                .IncludeOptimized(i=>i.PriceTable.Where(w=>w.PriceGroupID==serverConfig.SellPriceGroup))
                .IncludeOptimized(i=>i.SellPromoDiscount.Where(w=>w.SellPromo.Active && w.SellPromo.SellPromoType==(int)SellPromoTypes.prmSconto).OrderBy(o=>o.PriceDiscount))
                .IncludeOptimized(i=>i.SellPromoDiscount.Select(s=>s.SellPromo))
                .IncludeOptimized(i=>i.SellPromoTakeBuy.Where(w=>w.SellPromo.Active && w.SellPromo.SellPromoType == (int)SellPromoTypes.prmSconto))
                .IncludeOptimized(i=>i.SellPromoTakeBuy.Select(s=>s.SellPromo));

            // Outside a full sync, only items not yet marked as transmitted are paged.
            if (sync == false)
            {
                items = items.Where(w => w.Trasmitted == false);
            }

            // Ordering by ID keeps the pages stable across calls; for example, start 200 with step
            // 100 yields the 201st to 300th items.
            items = items.OrderBy(o => o.ID).Skip(start).Take(step);

            // The page is materialised here; the loop below works on this array.
            var itms = items.ToArray();

            string revQuery = "";


            // Without a target address nothing is sent.
            if (serverConfig.SendVariationRemoteCash.IsNullOrEmpties())
                return false;


            // Only the first page sends the preamble: the update string with its flag true, then
            // the VAT table, then all cash categories in one query. The fixed "000" Servizi
            // category goes first, followed by every database category.
            if (start == 0)
            {
                revQuery = PosRevHelper.BuildUpdateString(sync, updateDatetime, true);
                if (!PosRevHelper.SendQuery(revQuery, serverConfig.SendVariationRemoteCash))
                    return false;

                if (!PosRevHelper.SendQuery(PosRevHelper.BuildVatTable(updateDatetime), serverConfig.SendVariationRemoteCash))
                    return false;

                revQuery = "";
                var cashcats = db.CashCategories.ToArray();
                revQuery+=PosRevHelper.BuildCashCategoryTable("000", "999", "Servizi", true, "16777215","005", updateDatetime);
                foreach (var cs in cashcats)
                {
                    revQuery+=PosRevHelper.BuildCashCategoryTable(cs.ID.ToString(), cs.CashOrder.ToString(), cs.Name, true, cs.Color, cs.VatID.ToString(), updateDatetime);
                }
                if (!PosRevHelper.SendQuery(revQuery, serverConfig.SendVariationRemoteCash))
                    return false;
            }


            // With step 0, Take(0) returns no items, so this call only sends the update string
            // with false after the preamble above. In sync mode it then deletes barcodes, PLUs,
            // prices, items, cash categories and VAT rows for updateDatetime, one send each,
            // stopping at the first failure.
            if (start == 0 && step == 0)
            {
                revQuery = PosRevHelper.BuildUpdateString(sync, updateDatetime, false);
                if (!PosRevHelper.SendQuery(revQuery, serverConfig.SendVariationRemoteCash))
                    return false;

                if (start == 0)
                {
                    if (sync)
                    {
                        Logger.Info("Start Delete");

                        revQuery = PosRevHelper.DeleteBarcode(updateDatetime);
                        if (!PosRevHelper.SendQuery(revQuery, serverConfig.SendVariationRemoteCash))
                            return false;

                        revQuery = PosRevHelper.DeletePlu(updateDatetime);
                        if (!PosRevHelper.SendQuery(revQuery, serverConfig.SendVariationRemoteCash))
                            return false;

                        revQuery = PosRevHelper.DeletePrice(updateDatetime);
                        if (!PosRevHelper.SendQuery(revQuery, serverConfig.SendVariationRemoteCash))
                            return false;

                        revQuery = PosRevHelper.DeleteItems(updateDatetime);
                        if (!PosRevHelper.SendQuery(revQuery, serverConfig.SendVariationRemoteCash))
                            return false;

                        revQuery = PosRevHelper.DeleteCashCategoryTable(updateDatetime);
                        if (!PosRevHelper.SendQuery(revQuery, serverConfig.SendVariationRemoteCash))
                            return false;

                        revQuery = PosRevHelper.DeleteVatTable(updateDatetime);
                        if (!PosRevHelper.SendQuery(revQuery, serverConfig.SendVariationRemoteCash))
                            return false;

                        Logger.Info("Stop Delete");
                    }
                }
            }
            else
            {
                // Every other page appends one insert-or-update per item. An item without a price
                // row is skipped whole, including its barcodes and PLUs.
                for (int i = 0; i < itms.Length; i++)
                {
                    var cItms = itms[i];
                    var prcInsert = cItms.PriceTable.FirstOrDefault();
                    if (prcInsert == null) continue;

                    revQuery += buildInserOrUpdateItem(cItms, prcInsert, updateDatetime);

                    // Promo deletion is called directly with the item ID minus its first
                    // character. Its result is not checked, and it does not go into revQuery.
                    PosRevHelper.DeletePromoByItem(cItms.ID.ToString().Substring(1));
                    // Promos are appended only when the item's Promo flag is set. Discount promos
                    // use the overload that takes the price before the promo; take-buy promos use
                    // the one that takes the promo first.
                    if (cItms.Promo)
                    {
                        foreach (var pp in cItms.SellPromoDiscount)
                        {
                            revQuery += buildInserOrUpdateSellPromo(cItms, prcInsert.Price, pp, updateDatetime);
                        }

                        foreach (var pp in cItms.SellPromoTakeBuy)
                        {
                            revQuery += buildInserOrUpdateSellPromo(cItms, pp, prcInsert.Price, updateDatetime);
                        }
                    }

                    // Barcodes and then PLUs are appended after the item and its promos.
                    foreach (var b in cItms.Barcodes)
                    {
                        revQuery += buildInserOrUpdateBarcode(cItms, b, updateDatetime);
                    }

                    foreach (var p in cItms.PLUTable)
                    {
                        revQuery += buildInserOrUpdatePlu(cItms, p, updateDatetime);
                    }

                }
            }

            // The page's accumulated text goes out in a single send. An empty text, for example
            // when every item on the page lacked a price, skips sending and still returns true.
            if (!revQuery.IsNullOrEmpties() && !PosRevHelper.SendQuery(revQuery, serverConfig.SendVariationRemoteCash))
                return false;

            return true;
        }
    }
}
