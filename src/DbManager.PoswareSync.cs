/*
 * Turns items, scale PLUs, promotions, cash-category containers and operators into Posware
 * maintenance rows and writes them through PoswareMySql for today's date.
 * buildVariationsToPoswareCash is the entry point and is called once per batch: step 0 is the
 * first pass, and any other step pages through items by ID. manutenzioniPosware picks the active
 * scales and the items for the batch, and manutenzioniPoswareArticolo expands each item into
 * delete and insert rows for every code it is sold under. The weighted-barcode set, the scale
 * dictionary and today's date are built once per batch and shared by every item in it.
 */
using Common.Helper;
using Common.Helper.Extention;
using DbManager.DbOperatons;
using DbManager.Posware;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Z.EntityFramework.Plus;
using Common.Enum;
using SellPromoType = DbManager.DbOperatons.SellPromoType;

namespace DbManager
{
    public partial class DbManager
    {
        /// <summary>
        /// Returns true only after the rows were written. With step 0 the call also adds the
        /// containers and operators, so callers must make exactly one step 0 call to send them once
        /// per run.
        /// </summary>
        private bool buildVariationsToPoswareCash(DatabaseEntities db,ServerConfig serverConfig, bool sync, int start, int step)
        {
            try
            {
                if (serverConfig == null)
                {
                    return false;
                }
                if (!PoswareMySql.Configurato)
                {
                    Logger.Error("Posware: manca la chiave PoswareMySql in NerpServer.exe.config, variazioni non inviate.");
                    return false;
                }
                var manutenzioni = manutenzioniPosware(db, serverConfig, sync, DateTime.Today, start, step);
                // The PLU-only pass from manutenzioniPosware comes in this same step 0 call, ahead
                // of the containers and operators.
                if (step == 0)
                {
                    // contenitori delle categorie cassa e operatori: una volta sola, al primo giro.
                    manutenzioni.AddRange(manutenzioniPoswareContenitori(db, serverConfig));
                    manutenzioni.AddRange(manutenzioniPoswareOperatori(db));
                }
                // Every row of the batch goes out in one write. If building or writing throws, the
                // catch below reports false and the batch is not sent.
                PoswareMySql.ScriviManutenzioni(manutenzioni, DateTime.Today);
                if (step == 0)
                {
                    Logger.Info(string.Format("Posware: {0} righe scritte in mantemp, etichette dei PLU, contenitori delle categorie cassa e operatori ({1}).",
                        manutenzioni.Count, sync ? "sincronizzazione" : "variazioni"));
                }
                else
                {
                    // Logs the 1-based range of the page: start 0 and step 500 print "da 1 a 500".
                    Logger.VerboseInfo(string.Format("Posware: {0} righe scritte in mantemp, articoli da {1} a {2} ({3}).",
                        manutenzioni.Count, start + 1, start + step, sync ? "sincronizzazione" : "variazioni"));
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        // Le righe PoswareManutenzione per il giro (start, step) degli articoli.
        private List<PoswareManutenzione> manutenzioniPosware(DatabaseEntities db, ServerConfig serverConfig, bool sync, DateTime oggi, int start, int step)
        {
            // Rows are appended in item order, and each item's rows keep the order built in
            // manutenzioniPoswareArticolo.
            var manutenzioni = new List<PoswareManutenzione>();
            // bilance attive con una maschera etichette usabile.
            var bilance = new Dictionary<long, Balances>();
            // Scales whose label mask PoswareManutenzioni.MascheraPlu rejects are left out of the
            // dictionary. Their PLUs are then skipped, both by the query filter and by the lookup
            // per item.
            foreach (var balance in db.Balances.AsNoTracking().Where(w => w.Active).ToArray())
            {
                string mascheraEtichette = mascheraEtichettePosware(balance);
                if (PoswareManutenzioni.MascheraPlu(mascheraEtichette, out string errore))
                {
                    bilance[balance.ID] = balance;
                }
                else if (step == 0)
                {
                    // Warns only on step 0, so a bad mask is reported once per run and not once
                    // per page.
                    Logger.Warning("Posware: maschera '" + mascheraEtichette + "' della bilancia " + balance.Balance + " non usabile (" + errore + "), etichette dei suoi PLU non inviate.");
                }
            }
            var idBilance = bilance.Keys.ToArray(); // si scaricano solo i PLU delle bilance Posware
            bool sincronizza = step == 0;
            // On step 0 the PLU pass runs only for variations, and only when at least one usable
            // scale exists. Otherwise step 0 contributes no item rows.
            if (sincronizza && (sync || idBilance.Length == 0))
            {
                return manutenzioni;
            }

            // barcode a peso (tipo 4 e tipo 5)
            var barcodePeso = new HashSet<string>(db.Barcodes.AsNoTracking().Where(w => w.Type == 4 || w.Type == 5).Select(s => s.Barcode).ToArray());
            // codici interni gia' usati come barcode: il codice interno non va mai sopra a un barcode di un altro articolo.
            var interniOccupati = sincronizza ? null : codiciInterniOccupati(db);

            // articoli del giro con barcode, PLU, reparto, IVA, prezzo di vendita e promozioni
            IQueryable<Items> puntoQuery = db.Items
                .IncludeOptimized(i => i.Barcodes)
                .IncludeOptimized(i => i.PLUTable.Where(w => idBilance.Contains(w.BalanceID)))
                .IncludeOptimized(i => i.Departments)
                .IncludeOptimized(i => i.VAT1)
                .IncludeOptimized(i => i.PriceTable.Where(w => w.PriceGroupID == serverConfig.SellPriceGroup))
                // sconti in valore e prendi e paghi
                .IncludeOptimized(i => i.SellPromoDiscount.Where(w => w.SellPromo.Active && w.SellPromo.SellPromoType == (long)SellPromoType.Promotions))
                .IncludeOptimized(i => i.SellPromoDiscount.Select(s => s.SellPromo))
                .IncludeOptimized(i => i.SellPromoTakeBuy.Where(w => w.SellPromo.Active && w.SellPromo.SellPromoType == (long)SellPromoType.Promotions))
                .IncludeOptimized(i => i.SellPromoTakeBuy.Select(s => s.SellPromo));
            if (sincronizza)
            {
                // gli articoli gia' trasmessi con almeno un PLU delle bilance Posware
                puntoQuery = puntoQuery.Where(w => w.Trasmitted == true && w.PLUTable.Any(p => idBilance.Contains(p.BalanceID)));
            }
            else
            {
                if (!sync)
                {
                    // Variations send only items not yet transmitted. A full sync (sync true)
                    // pages through every item.
                    puntoQuery = puntoQuery.Where(w => w.Trasmitted == false);
                }
                // Ordering by ID keeps Skip and Take stable across calls: start 1000 and step 500
                // read items 1001 to 1500 of the ordered set.
                puntoQuery = puntoQuery.OrderBy(o => o.ID).Skip(start).Take(step);
            }
            foreach (var item in puntoQuery.ToArray())
            {
                try
                {
                    // A failure on one item is logged and skipped, and the rest of the batch is
                    // still written.
                    manutenzioni.AddRange(manutenzioniPoswareArticolo(item, oggi, bilance, barcodePeso, sincronizza, interniOccupati));
                }
                catch (Exception ex)
                {
                    Logger.Warning("Posware: articolo " + item.ItemCode + " non inviato.");
                    Logger.Error(ex);
                }
            }
            return manutenzioni;
        }

        private static string mascheraEtichettePosware(Balances b)
        {
            // The prepacked flag picks the mask for labels on bags or the plain mask; the choice
            // is made inside MascheraEtichette.
            return PoswareManutenzioni.MascheraEtichette(b.TypeOperation == (int)BalanceType.Prepacked, b.Mask, b.MaskOnBag);
        }

        // Le manutenzioni Posware di un articolo: cancellazione e, se attivo, articolo, sconti in valore e prendi e paghi
        // per ogni barcode, codice interno e PLU, piu' l'articolo aggiuntivo.
        private List<PoswareManutenzione> manutenzioniPoswareArticolo(Items item, DateTime oggi,
            Dictionary<long, Balances> bilance, HashSet<string> barcodePeso, bool soloPlu, HashSet<string> interniOccupati)
        {
            var manutenzioni = new List<PoswareManutenzione>();
            // Items in state 1 still get their delete rows below, so they are removed from the
            // till and not left stale.
            bool attivo = item.State != 1; // disabilitati su Posware
            var prezzoPolio = item.PriceTable.FirstOrDefault();
            // An active item with no department, VAT or sell price produces no rows at all, not
            // even deletes.
            if (attivo && (item.Departments == null || item.VAT1 == null || prezzoPolio == null))
            {
                return manutenzioni;
            }
            bool aPeso = item.SellType == (int)ItemSellType.Quantity;

            // i codici da mandare, con pezzi, modalita' di peso e se vengono da un'etichetta
            var ean = new List<(string Codice, int Pezzi, PoswarePeso Peso, bool Etichetta)>();
            if (!soloPlu) // in sincronizzazione si mandano solo i PLU
            {
                foreach (var barcode in item.Barcodes)
                {
                    // Barcodes for quantity and for weight-and-price are passed to Ean with the
                    // flag set. Each gets its own weighing mode: Prezzo for price labels, Peso for
                    // quantity codes or items sold by weight, Normale otherwise.
                    bool quantita = barcode.Type == (long)BarcodeRestType.BarcodeQuantity;
                    bool etichetta = barcode.Type == (long)BarcodeRestType.WeightedAndPrice;
                    string codice = PoswareManutenzioni.Ean(barcode.Barcode, etichetta || quantita);
                    if (!PoswareManutenzioni.CodiceUsabile(codice))
                    {
                        // An empty code is skipped silently. Only a non-empty code that fails
                        // CodiceUsabile is logged.
                        if (codice.Length > 0)
                        {
                            Logger.Warning(string.Format("Posware: barcode '{0}' dell'articolo {1} non inviato (oltre {2} caratteri o con ; o |).",
                                barcode.Barcode, item.ItemCode, 20));
                        }
                        continue;
                    }
                    // A multiplier above 1 becomes a pack count that scales price and discounts
                    // later. Any other multiplier counts as one piece.
                    ean.Add((codice, barcode.Multiplier > 1 ? (int)barcode.Multiplier : 1,
                        etichetta ? PoswarePeso.Prezzo : (quantita || aPeso ? PoswarePeso.Peso : PoswarePeso.Normale), false));
                }
                // Passing ean.Count means the internal code is used only when no usable barcode
                // was added.
                string interno = codiceInternoPosware(item.ItemCode, item.CashCategory, ean.Count > 0, interniOccupati);
                if (interno != null)
                {
                    ean.Add((interno, 1, aPeso ? PoswarePeso.Peso : PoswarePeso.Normale, false));
                }
            }
            // i PLU delle bilance Posware, codificati con la maschera etichette della loro bilancia
            foreach (var ptPlu in item.PLUTable)
            {
                // PLUs of scales that are inactive or have an unusable mask are dropped here.
                if (!bilance.TryGetValue(ptPlu.BalanceID, out Balances bilancia))
                {
                    continue;
                }
                string mascheraEtichette = mascheraEtichettePosware(bilancia);
                string codice = PoswareManutenzioni.CodicePlu(mascheraEtichette, bilancia.BalanceGroup, ptPlu.PLU, out bool plu5);
                if (codice == null)
                {
                    Logger.Warning(string.Format("Posware: PLU {0} della bilancia {1} (articolo {2}) non sta nella maschera '{3}', etichetta non inviata.",
                        ptPlu.PLU, bilancia.Balance, item.ItemCode, mascheraEtichette));
                    continue;
                }
                // A PLU code whose first 7 or 6 characters already exist as a weighted barcode is
                // covered by that barcode. A code already in the list is skipped, so each code is
                // sent once.
                if (barcodePeso.Contains(codice.Substring(0, 7)) ||
                    barcodePeso.Contains(codice.Substring(0, 6)) ||
                    ean.Any(a => a.Codice == codice))
                {
                    continue; // il barcode a peso lo manda gia'; lo stesso codice ci e' gia'
                }
                // A PLU marked plu5 carries a price, so it gets Prezzo. Any other PLU carries a
                // weight and gets Peso. Both are flagged as labels.
                ean.Add((codice, 1, plu5 ? PoswarePeso.Prezzo : PoswarePeso.Peso, true));
            }

            foreach (var (codicePosware, pezzi, peso, etichetta) in ean)
            {
                // Each code is first cleared of its article and promotions, so a resend replaces
                // the old data and an inactive item leaves nothing behind.
                manutenzioni.Add(PoswareManutenzioni.CancellaArticolo(codicePosware));
                manutenzioni.Add(PoswareManutenzioni.CancellaPromozioni(codicePosware));
                if (!attivo)
                {
                    continue;
                }
                // The suffix shows the pack size, and the description is cut to leave room for it.
                // With 6 pieces the suffix " x6" takes 3 characters, leaving 37 for the text.
                string suffisso = pezzi > 1 ? string.Format(" x{0}", pezzi) : "";
                // For a pack, the price is the unit price times the pieces: 1.50 times 6 gives
                // 9.00. Labels get the best discounted price of the day instead.
                manutenzioni.Add(PoswareManutenzioni.Articolo(new PoswareArticolo
                {
                    Codice = item.ItemCode,
                    Ean = codicePosware,
                    Descrizione = PoswareManutenzioni.Testo(item.Description, 40 - suffisso.Length) + suffisso,
                    Iva = item.VAT1.VatValue,
                    Reparto = item.Departments.DepartmentId,
                    Prezzo = etichetta ? prezzoEtichettaPosware(item, prezzoPolio.Price, oggi) : prezzoPolio.Price * pezzi,
                    AlKg = aPeso || peso == PoswarePeso.Peso, // articolo a peso vero (o barcode a peso quantita)
                    Peso = peso,
                    PrezzoRichiesto = item.SellType == (int)ItemSellType.QuantityAskPrice
                }));
                // niente sconti per le etichette e i barcode a prezzo
                if (!etichetta && peso != PoswarePeso.Prezzo)
                {
                    // sconti in valore sul prezzo di vendita
                    foreach (var discount in item.SellPromoDiscount)
                    {
                        // A promotion that ended before today is skipped. One that has not started
                        // yet is still sent with its own dates.
                        if (discount.SellPromo == null || discount.SellPromo.ToDateTime.ToDateTime().Date < oggi)
                        {
                            continue; // scaduto
                        }
                        // Only a whole per-cashier limit of at least 1 is kept, rounded down: 2.7
                        // gives 2. Smaller or missing limits give 0.
                        int maxPerCassiere = discount.MaxQuantity.HasValue && discount.MaxQuantity.Value >= 1
                            ? (int)Math.Floor(discount.MaxQuantity.Value) : 0;
                        // The discount and the full price are both scaled by the pack count, so a
                        // pack is discounted as a whole. TaglioPrezzo may return null, and a null
                        // produces no row.
                        var taglio = PoswareManutenzioni.TaglioPrezzo(codicePosware, discount.SellPromo.ID,
                            discount.SellPromo.FromDateTime.ToDateTime(), discount.SellPromo.ToDateTime.ToDateTime(),
                            discount.SellPromo.OnlyFidelity == true || discount.OnlyFidelity == true,
                            discount.PriceDiscount * pezzi, prezzoPolio.Price * pezzi, peso == PoswarePeso.Peso, maxPerCassiere);
                        if (taglio != null)
                        {
                            manutenzioni.Add(taglio);
                        }
                    }
                    // prendi e paghi
                    if (peso == PoswarePeso.Normale && pezzi <= 1) // solo codici non a peso e di un pezzo solo
                    {
                        foreach (var promTakeBuy in item.SellPromoTakeBuy)
                        {
                            // Uses the same expiry rule as the value discounts above.
                            if (promTakeBuy.SellPromo == null || promTakeBuy.SellPromo.ToDateTime.ToDateTime().Date < oggi)
                            {
                                continue;
                            }
                            var paghi = PoswareManutenzioni.PrendiPaghi(codicePosware, promTakeBuy.SellPromo.ID,
                                promTakeBuy.SellPromo.FromDateTime.ToDateTime(), promTakeBuy.SellPromo.ToDateTime.ToDateTime(),
                                promTakeBuy.SellPromo.OnlyFidelity == true || promTakeBuy.OnlyFidelity == true,
                                promTakeBuy.Take, promTakeBuy.Buy, promTakeBuy.OnlyOne == true);
                            if (paghi != null)
                            {
                                manutenzioni.Add(paghi);
                            }
                        }
                    }
                }
            }
            // The additional article row is sent only when at least one code produced rows. It is
            // never sent on the PLU-only pass.
            if (manutenzioni.Count > 0 && !soloPlu)
            {
                // The additional article is deleted and then re-added, mirroring the per-code
                // rows, so an inactive item ends up without one.
                manutenzioni.Add(PoswareManutenzioni.CancellaArticoloAggiuntivo(item.ItemCode));
                if (attivo)
                {
                    manutenzioni.Add(PoswareManutenzioni.ArticoloAggiuntivo(new PoswareArticolo
                    {
                        Codice = item.ItemCode, Descrizione = item.Description, DescrizioneBreve = item.ShortDescription, Reparto = item.Departments.DepartmentId
                    }));
                }
            }
            return manutenzioni;
        }

        // Il prezzo dell'etichetta: il prezzo scontato minore tra gli sconti in valore in vigore oggi,
        // senza sconto resta il prezzo di vendita.
        private static double prezzoEtichettaPosware(Items item, double prezzoPieno, DateTime oggi)
        {
            // Here PriceDiscount is treated as the discounted price itself, and only promotions
            // valid today count, with both end dates included. Negative values are ignored.
            var prezzi = item.SellPromoDiscount
                .Where(d => d.SellPromo != null && d.PriceDiscount >= 0 &&
                    d.SellPromo.FromDateTime.ToDateTime().Date <= oggi && d.SellPromo.ToDateTime.ToDateTime().Date >= oggi)
                .Select(d => (double)d.PriceDiscount).ToArray();
            // With discounts of 2.49 and 2.19 in force the label shows 2.19. With none in force it
            // shows the full price.
            return prezzi.Length > 0 ? prezzi.Min() : prezzoPieno;
        }

        // Codice interno per gli articoli con categoria cassa e senza barcode, se non e' il barcode di un altro articolo.
        private static string codiceInternoPosware(string itemCode, long? cashCategory, bool haBarcode, HashSet<string> interniOccupati)
        {
            // Returns null unless the item has a cash category, no usable barcode and a non-blank
            // code.
            if (cashCategory == null || haBarcode || string.IsNullOrWhiteSpace(itemCode))
            {
                return null;
            }
            // The set is only null on the PLU-only pass, and this method is never reached there.
            if (interniOccupati.Contains(itemCode))
            {
                Logger.Warning("Posware: il codice interno " + itemCode + " e' il barcode di un altro articolo, articolo della categoria cassa non inviato col codice interno.");
                return null;
            }
            string codice = PoswareManutenzioni.CodiceInterno(itemCode);
            // A code that fails CodiceUsabile is dropped without a warning.
            return PoswareManutenzioni.CodiceUsabile(codice) ? codice : null;
        }
    }
}
