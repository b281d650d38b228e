/*
 * Builds the list of cash-register operators for Posware maintenance, and writes the two text
 * files that load offers and articles onto Ditron cash registers. buildVariationsToDitronCash
 * loads items with their barcodes, PLUs, department, VAT, filtered promotions and sell prices. It
 * turns each item's best promotion into an offer row and each of its barcodes or scale PLUs into
 * article rows, and both files are written only at the end. Every row is a "!"-separated string of
 * fixed-width fields, and the promo number in an offer row is repeated in its item's article rows,
 * which links the two. A failing barcode is logged and skipped, while any other failure is logged
 * and reported as false.
 */
using Common;
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using DbManager.DbOperatons;
using DbManager.Posware;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using Z.EntityFramework.Plus;
using SellPromoType = Common.Enum.SellPromoType;


namespace DbManager
{
    public partial class DbManager
    {
        /// <summary>
        /// Reads the register operators from Posware, matches them against the local users and
        /// returns the maintenance entries that result. If the registers cannot be read, both a
        /// warning and the exception are logged and an empty list is returned, so no users are
        /// sent.
        /// </summary>
        private List<Posware.PoswareManutenzione> manutenzioniPoswareOperatori(DatabaseEntities db)
        {
            List<PoswareOperatore> operatoriCasse;
            List<PoswareManutenzione> vuoto;
            try
            {
                operatoriCasse = Posware.PoswareMySql.Operatori();
            }
            catch (Exception ex)
            {
                Logger.Warning("Posware: operatori delle casse non letti (cassamaster.operatori), utenti non inviati.");
                Logger.Error(ex);
                vuoto = new List<PoswareManutenzione>();
                return vuoto;
            }

            // The first Select runs in SQL, and ToArray materializes it before the tuple is built,
            // because C# tuple literals cannot appear in expression trees. Users at PollPosAdmin
            // level or higher are flagged for Posware. Warnings from the matching are logged with
            // a "Posware: " prefix.
            return PoswareManutenzioni.Operatori(db.Users.AsNoTracking().Select(s => new { s.ID, s.Username, s.Password, s.UserLevel }).ToArray().Select(s => (s.ID, s.Username, s.Password, Posware: s.UserLevel >= (int)PollEnum.PollPosAdmin)), operatoriCasse, (avviso) => Logger.Warning($"Posware: {avviso}"));
        }

        #region Private
        /// <summary>
        /// With sync set, every item is exported; otherwise only items not yet transmitted or
        /// flagged as promo are exported. With tp set, an item's best price discount replaces its
        /// price in the article row and no offer row is written for it.
        /// </summary>
        private bool buildVariationsToDitronCash(DatabaseEntities db, ServerConfig serverConfig, bool sync, bool tp)
        {
            try
            {
                if (serverConfig == null) return false;
                List<string> outList = new List<string>();
                List<string> outList2 = new List<string>();

                // Offer numbers start at 1 and advance once for every item flagged Promo, even one
                // that gets no offer row, so the written numbers can have gaps.
                int promoInit = 1;
                // Only active scales are loaded; buildRowWeightItemDitron derives PLU barcodes
                // from this list.
                List<Balances> balances = db.Balances.Where(w => w.Active).ToList();

                // The included discounts are narrowed to active price-discount promos ordered by
                // PriceDiscount, and the price rows are narrowed to the configured sell price
                // group, so PriceTable.FirstOrDefault later returns that group's price.
                var q = db.Items.IncludeOptimized(i => i.Barcodes).IncludeOptimized(i => i.PLUTable).IncludeOptimized(i => i.Departments).IncludeOptimized(i => i.VAT1).IncludeOptimized(i => i.SellPromoDiscount.Where(w => w.SellPromo.Active && w.SellPromo.SellPromoType == (int)SellPromoType.SellPromoPriceDiscount ).OrderBy(o=>o.PriceDiscount)).IncludeOptimized(i => i.SellPromoDiscount.Select(s => s.SellPromo)).IncludeOptimized(i => i.PriceTable.Where(w => w.PriceGroupID == serverConfig.SellPriceGroup));
                // Fills the offers file with delete rows numbered 00000 through 32766, ahead of
                // the insert rows added below. The counter is passed by ref only to match the
                // signature, and the builder does not change it.
                for (int progDel = 0; progDel < 32767; progDel++)
                    outList2.Add(buildRowSellPromoDiscDitron(null, null, ref progDel));
                if (!sync)
                    q = q.Where(w => w.Trasmitted == false || w.Promo);
                // pesi stays empty here and is passed only to the normal-item builder.
                Items[] d = q.ToArray();
                List<Items> pesi = new List<Items>();
                double? priceTmp = null;
                foreach (Items item in d)
                {
                    // Both values are reset for every item, so a promo code or discounted price
                    // never carries over to the next item.
                    int currentItemPromoCode = 0;
                    priceTmp = null;
                    if (item.Promo)
                    {
                        if (currentItemPromoCode == 0 && item != null && item.SellPromoDiscount.Any())
                        {
                            // The lowest PriceDiscount wins. For example, with discounts of 1.99
                            // and 2.49, the offer or direct price uses 1.99.
                            SellPromoDiscount spdScontoOfferta = item?.SellPromoDiscount.OrderBy(o => o.PriceDiscount).FirstOrDefault();
                            if (spdScontoOfferta != null)
                            {
                                if (tp)
                                {
                                    // In tp mode no offer row is written and the promo code stays
                                    // 0, so the take/buy check below can still add an offer for
                                    // this item.
                                    priceTmp = spdScontoOfferta.PriceDiscount;
                                }
                                else
                                {
                                    // The offer takes the current promoInit as its number, and
                                    // that number goes into every article row of this item.
                                    outList2.Add(buildRowSellPromoDiscDitron(item, spdScontoOfferta, ref promoInit));
                                    currentItemPromoCode = promoInit;
                                }
                            }
                        }
                        // Runs only when no discount row was written for this item. Among the
                        // active take/buy offers, the one with the smallest Take is used.
                        if (currentItemPromoCode == 0 && item != null && item.SellPromoTakeBuy.Any())
                        {
                            SellPromoTakeBuy _spdMxN = item?.SellPromoTakeBuy.Where(w => w.SellPromo.Active).OrderBy(o => o.Take).FirstOrDefault();
                            if (_spdMxN != null)
                            {
                                outList2.Add(buildRowSellPromoMxNDitron(item, _spdMxN, ref promoInit));
                                currentItemPromoCode = promoInit;
                            }
                        }
                    }

                    List<string> currentItemString = new List<string>();
                    var articoliBarCode = item.Barcodes;
                    foreach (Barcodes bb in articoliBarCode)
                    {
                        try
                        {
                            // Weight-type barcodes go to the scale-row builder. Any other type
                            // produces one row through the normal-item builder.
                            if (bb.Type == (int)BarcodeType.WeightScale || bb.Type == (int)BarcodeType.WeightScaleCommon)
                            {
                                // Only weight barcodes of exactly seven characters produce rows;
                                // longer or shorter ones are silently skipped. If the builder
                                // returns null because there is no department or price, AddRange
                                // throws and the catch below logs the barcode.
                                if (bb.Barcode.Length == 7 || (bb.Barcode.Length == 7 && bb.Barcode.EndsWith("0")))
                                    currentItemString.AddRange(buildRowWeightItemDitron(bb, bb.Items, balances, currentItemPromoCode, priceTmp));
                            }
                            else currentItemString.Add(buildRowNormalItemDitron(bb, pesi, currentItemPromoCode, priceTmp));
                        }
                        catch (Exception ex)
                        {
                            // One bad barcode does not stop the export; the item's other barcodes
                            // and the remaining items are still processed.
                            Logger.Warning($"Barcode {bb.Barcode} not send.");
                            Logger.Error(ex);
                        }
                    }

                    // Adds the rows derived from the item's PLUs on active scales, after the rows
                    // for its own barcodes. An item without department or price adds none.
                    currentItemString.AddRange(buildRowWeightItemDitron(null, item, balances, currentItemPromoCode, priceTmp) ?? new List<string>());
                    if (currentItemString != null && currentItemString.Count > 0) outList.AddRange(currentItemString);
                    // This is the increment after a promo item, done whether or not an offer row
                    // was written for it.
                    if (item.Promo) promoInit++;
                }
                // The offers file is written first, with its delete rows followed by the insert
                // rows. Both files replace any earlier content in the current folder.
                File.WriteAllLines($@"{FolderHelper.Current.Path}\OfferteDitron.txt", outList2);
                File.WriteAllLines($@"{FolderHelper.Current.Path}\ArticoliDitron.txt", outList);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Builds one offer row for a price discount. With both item and spd null it builds a
        /// delete row: it starts with "D!", has an empty description and ID, uses "00" for every
        /// date part, a maximum quantity of 99999999 and a zero price. The progressive is only
        /// read, never changed.
        /// </summary>
        private string buildRowSellPromoDiscDitron(Items item, SellPromoDiscount spd, ref int progOff)
        {
            try
            {
                SellPromo sp = spd?.SellPromo;
                string rigaPromo = "I!";

                if (item == null && spd == null) rigaPromo = "D!";
                // The progressive is zero-padded to five digits. For example, 7 becomes "00007".
                rigaPromo += $"{progOff.ToString().PadLeft(5, '0')}!";

                rigaPromo += $"1!";//gruppo promo
                rigaPromo += $"{sp?.Description.Left(20)}!";//descrizione promo
                rigaPromo += $"00!"; // start hour
                rigaPromo += $"00!"; // star minute
                // The day, month and two-digit year of the start date fill separate fields, and
                // each falls back to "00" when there is no promo.
                rigaPromo += $"{(sp?.FromDateTime.ToDateTime().Day ?? 0).ToString().PadLeft(2, '0') ?? "00"}!"; // da 
                rigaPromo += $"{(sp?.FromDateTime.ToDateTime().Month ?? 0).ToString().PadLeft(2, '0') ?? "00"}!"; // da 
                rigaPromo += $"{(sp?.FromDateTime.ToDateTime().Year.ToString().Right(2) ?? "0").PadLeft(2, '0') ?? "00"}!"; // da 
                rigaPromo += $"59!"; // h
                rigaPromo += $"23!"; // m
                rigaPromo += $"{(sp?.ToDateTime.ToDateTime().Day??0).ToString().PadLeft(2, '0') ?? "00"}!"; // A
                rigaPromo += $"{(sp?.ToDateTime.ToDateTime().Month??0).ToString().PadLeft(2, '0') ?? "00"}!"; // A
                rigaPromo += $"{ (sp?.ToDateTime.ToDateTime().Year.ToString().Right(2) ?? "0").PadLeft(2, '0') ?? "00"}!"; //A
                rigaPromo += $"127!"; // Giornid Promo

                // With no discount, the maximum applicable quantity defaults to 99999999.
                rigaPromo += $"{spd?.MaxQuantity ?? 99999999}!"; // Qta Massima applicabile
                rigaPromo += $"0!";
                rigaPromo += $"00000!";
                rigaPromo += $"000000000!";
                rigaPromo += $"000000000!";
                rigaPromo += $"000000000!";
                rigaPromo += $"000000000!";
                rigaPromo += $"000000000!";
                rigaPromo += $"000000001!";
                rigaPromo += $"000000000!";
                rigaPromo += $"000000000!";
                rigaPromo += $"000000000!";
                rigaPromo += $"000000000!";
                // The promo type code 26 and the fixed 000000001 field above are what set this
                // discount row apart from the take/buy row, which uses 5 and carries the Take
                // value there.
                rigaPromo += "26!";
                rigaPromo += $"{sp?.ID}!";
                rigaPromo += "2!";
                // The discounted price is written in cents, padded to nine digits. For example,
                // 1.99 becomes 199, which is written as "000000199".
                rigaPromo += $"{Math.Round((spd?.PriceDiscount ?? 0) * 100, 0).ToInt().ToString().PadLeft(9, '0')}!";
                rigaPromo += "000000000!";
                rigaPromo += "000000000!";
                rigaPromo += "000000000!";
                rigaPromo += "2!";
                rigaPromo += "01!";
                rigaPromo += "0!";
                return rigaPromo;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }

        // Promozione MxN
        private string buildRowSellPromoMxNDitron(Items item, SellPromoTakeBuy spd, ref int progOff)
        {
            try
            {
                // Uses the same layout as the discount row, but nothing here is null-checked, so
                // spd and its SellPromo must be present. The row is always an insert row and
                // always has the maximum quantity 99999999.
                SellPromo sp = spd.SellPromo;
                string rigaPromo = "I!";
                rigaPromo += $"{progOff.ToString().PadLeft(5, '0')}!";
                rigaPromo += $"1!";//gruppo promo
                rigaPromo += $"{sp.Description.Left(20)}!";//descrizione promo
                rigaPromo += "00!"; // da 
                rigaPromo += "00!"; // da
                rigaPromo += $"{sp.FromDateTime.ToDateTime().Day.ToString().PadLeft(2, '0') ?? "00"}!"; // da 
                rigaPromo += $"{sp.FromDateTime.ToDateTime().Month.ToString().PadLeft(2, '0') ?? "00"}!"; // da 
                rigaPromo += $"{sp.FromDateTime.ToDateTime().Year.ToString().Right(2).PadLeft(2, '0') ?? "00"}!"; // da 
                rigaPromo += "59!"; // h
                rigaPromo += "23!"; // m
                rigaPromo += $"{sp.ToDateTime.ToDateTime().Day.ToString().PadLeft(2, '0') ?? "00"}!"; // A
                rigaPromo += $"{sp.ToDateTime.ToDateTime().Month.ToString().PadLeft(2, '0') ?? "00"}!"; // A
                rigaPromo += $"{ sp.ToDateTime.ToDateTime().Year.ToString().Right(2).PadLeft(2, '0') ?? "00"}!"; //A
                rigaPromo += "127!"; // Giornid Promo

                rigaPromo += $"{99999999}!"; // Qta Massima applicabile
                rigaPromo += "0!";
                rigaPromo += "00000!";
                rigaPromo += "000000000!";
                rigaPromo += "000000000!";
                rigaPromo += "000000000!";
                rigaPromo += "000000000!";
                rigaPromo += "000000000!";
                // Take takes the place of the fixed 000000001 field of the discount row. For
                // example, Take 3 is written as "000000003".
                rigaPromo += $"{spd.Take.ToString().PadLeft(9, '0')}!"; // TAKE
                rigaPromo += "000000000!";
                rigaPromo += "000000000!";
                rigaPromo += "000000000!";
                rigaPromo += "000000000!";
                rigaPromo += "5!";
                rigaPromo += $"{sp.ID}!";
                rigaPromo += "2!";
                // Buy takes the place of the discounted price in cents. For example, Buy 2 is
                // written as "000000002".
                rigaPromo += $"{spd.Buy.ToString().PadLeft(9, '0')}!"; // buy
                rigaPromo += "000000000!";
                rigaPromo += "000000000!";
                rigaPromo += "000000000!";
                rigaPromo += "2!";
                rigaPromo += "01!";
                rigaPromo += "0!";
                return rigaPromo;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds article rows for a weight barcode, or, when bb is null, for each of the item's
        /// PLUs on the given active scales. It returns null when the item has no department or no
        /// price row, and an empty list when no barcode results. promoCode links the row to an
        /// offer row, and priceTp, when given, overrides the listed price.
        /// </summary>
        private List<string> buildRowWeightItemDitron(Barcodes bb, Items item, List<Balances> balances, int promoCode, double? priceTp)
        {
            try
            {
                List<string> articoliString = new List<string>();
                if (item.Departments == null) return null;

                string barType = "3";
                List<string> barc = new List<string>();
                // For PLU rows, a PLU whose BalanceID matches none of the active scales adds no
                // barcode.
                if (bb == null)
                {
                    foreach (var plu in item.PLUTable)
                    {
                        Balances bal = balances.Where(w => w.ID == plu.BalanceID).FirstOrDefault();
                        if (bal?.Active == true)
                        {
                            barType = "6";
                            // The code is "21", then the scale group's Right(1), then the PLU's
                            // Right(3) padded to four digits. For example, group 2 and PLU 123
                            // give "2120123", seven characters like the barcodes accepted by the
                            // caller.
                            var balancesPrefix = "21" + bal.BalanceGroup.ToString().Right(1) + plu.PLU.ToString().Right(3).PadLeft(4, '0');
                            barc.Add(balancesPrefix);
                        }
                    }
                }
                else
                {
                    // A WeightScale barcode gets variability type 7, and any other weight barcode
                    // (WeightScaleCommon) gets 6. Only the first seven characters are sent.
                    if (bb.Type == (int)BarcodeType.WeightScale) barType = "7"; else barType = "6";
                    barc.Add(bb.Barcode.Left(7));
                }


                foreach (var ba in barc)
                {
                    PriceTable item_m = item.PriceTable.FirstOrDefault();
                    // A missing price discards every row built so far, because the same price row
                    // is used for every barcode of the item.
                    if (item_m == null) return null;

                    string primoCampoPesoOVariabilita = "3";
                    string gruppodiOfferta1Su5 = "3";
                    string gruppodiOfferta2Su15 = "2";
                    string gruppodiOfferta3Su30 = "1";
                    // A price from a tp discount is marked by prefixing "* " to the short
                    // description, and by writing 1 in the last field of the row.
                    string desImg = priceTp.HasValue ? "* " : "";
                    string unitaMisura = "KG";
                    double price = priceTp.HasValue ? priceTp.Value : item_m.Price;

                    // Generale
                    string rigaProdotto = "I!";

                    rigaProdotto += $"{ba.PadRight(16, ' ')}!";
                    rigaProdotto += $"1!";
                    rigaProdotto += $"{(desImg + item.Description).Left(20) }!"; // Descrizione
                    // The price is written in cents, padded to nine digits. For example, 12.5
                    // becomes "000001250".
                    rigaProdotto += $"{Math.Round(price * 100, 0).ToInt().ToString().PadLeft(9, '0') }!"; // prezzo
                    // VatValue is a fraction, so 0.22 is formatted as "22.00" and 0.04 as "04.00".
                    // A comma decimal separator from the current culture is replaced with a dot.
                    rigaProdotto += $"{(item.VAT1.VatValue * 100).ToString("0.00").PadLeft(4, '0').Replace(",", ".").PadLeft(5, '0')}!"; // IVA
                    rigaProdotto += $"999999999!"; // Costo
                    rigaProdotto += $"0!";
                    // The promo code is 0 when the item has no offer, which gives "00000".
                    rigaProdotto += $"{promoCode.ToString().PadLeft(5, '0') }!"; // Promo associata
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $" 0!";
                    rigaProdotto += $" 0!";
                    rigaProdotto += $"{primoCampoPesoOVariabilita}!"; // Primo campo Peso o Variabilità 3= Item 
                    rigaProdotto += $"2!";
                    rigaProdotto += $"{gruppodiOfferta1Su5}!"; // Gruppo di offerta 1Su5
                    rigaProdotto += $"{gruppodiOfferta2Su15}!"; // Gruppo di offerta 2Su15
                    rigaProdotto += $"{gruppodiOfferta3Su30}!"; // Gruppo di offerta 3Su30
                    rigaProdotto += $"1!";
                    rigaProdotto += $"1!";
                    rigaProdotto += $"{barType}!"; //variabilità da bilancia
                    rigaProdotto += "1!"; //MINPES = 1                                         
                    rigaProdotto += $"2!";
                    rigaProdotto += $"{"".PadLeft(16, ' ')}!";
                    rigaProdotto += $" 0!";
                    rigaProdotto += $"000000000!"; // Molto probabilmente sconto  Max
                    rigaProdotto += $"000000000!";//Sconto min
                    rigaProdotto += $"000000000!"; // Sconto che non sconto
                    rigaProdotto += $"000000000!";//Sconto max Abilitato
                    rigaProdotto += $"000000000!";//sconto min Abilitato
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"000!";
                    rigaProdotto += $"000!";
                    rigaProdotto += $"000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!";
                    rigaProdotto += $"00000!"; // con 0001 va significativo
                    // Sends 3 when the item's unit of measure is flagged as a scale weight, and 0
                    // otherwise.
                    rigaProdotto += $"{(item.UM.ToEnum<UMs>().GetUMsAttribute().IsBalanceWeight == true ? "3" : "0")}!";
                    rigaProdotto += $"1!"; // Divisore
                    rigaProdotto += $"{unitaMisura}!";
                    // The department ID is padded to four digits and the item code is right-padded
                    // to 13 characters. The long description is cut to 40 characters, while the
                    // short one above was cut to 20.
                    rigaProdotto += $"{(item.Departments.DepartmentId.ToString().PadLeft(4, '0'))}!"; // Reparto
                    rigaProdotto += $"{item.ItemCode.PadRight(13, ' ')}!";
                    rigaProdotto += $"{item.Description.Left(40)}!";
                    rigaProdotto += " !"; //LINGUA 1 A 15
                    rigaProdotto += " !";
                    rigaProdotto += " !";
                    rigaProdotto += " !";
                    rigaProdotto += " !";
                    rigaProdotto += " !";
                    rigaProdotto += " !";
                    rigaProdotto += " !";
                    rigaProdotto += " !";
                    rigaProdotto += " !";
                    rigaProdotto += " !";
                    rigaProdotto += " !";
                    rigaProdotto += " !";
                    rigaProdotto += $"{ (priceTp.HasValue ? "1" : "0")}!";
                    articoliString.Add(rigaProdotto);
                }
                return articoliString;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw ex;
            }
        }
        #endregion
    }
}
