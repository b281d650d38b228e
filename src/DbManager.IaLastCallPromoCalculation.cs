/*
 * Builds a promotion proposal for one warehouse. It has two kinds: a "scadenza" Last Call on lots
 * that expire soon, and a "civetta" discount on the items that appear on the most receipts. The
 * result is then turned into an unconfirmed discount SellPromoModel. Problems go into the shared
 * TabellaIa: each lookup sets t.Errore and the caller stops as soon as it is non-null, while
 * t.Note collects remarks for the user. Item prices come from promoIa-style rounding to .09
 * endings. Days are handled as integer day numbers (giornoIa/dataGiornoIa), and supplier delivery
 * days as a Monday-first bitmask.
 */
using Common.Service.ServiceModel.LettureIa;
using DbManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using Common.Enum;

namespace DbManager
{
    public partial class DbManager :
        IDbRestaurantDevices,
        IDbInterface,
        IDbAccountingLeadgerEntry,
        IDbAccountingAccounts,
        IDbCashCategories,
        IDbCap,
        IDbEvents,
        IDbCoupons,
        IDbGroups,
        IDbItemVariant,
        IDbMobile,
        IDbPointFidelityLeadgerEntry,
        IDbPaymentLeadgerEntry,
        IDbItemValueLeadgerEntry,
        IDbItemLeadgerEntry,
        IDbBalances,
        IDbCashBarrier,
        IDbCustomers,
        IDbDocuments,
        IDbItemList,
        IDbNumerations,
        IDbItems,
        IDbItemsCategories,
        IDbRestaurantIngredients,
        IDbRestaurant,
        IDbLogin,
        IDbOrder,
        IDbPayment,
        IDbRates,
        IDbPaymentTypes,
        IDbSellPromo,
        IDbServerConfig,
        IDbAdvancedStatistics,
        IDbSuppliers,
        IDbUser,
        IDbDepartment,
        IDbPaymentMethods,
        IDbImportsBuffer,
        IDbServerSlave,
        IDbGiftCards,
        IDbScheduledExecution,
        IDbTicketsType,
        IDbVat,
        IDbLettureIa,
        IDbAvvisi,
        IDbViews,
        IDbNation,
        IDbWarehouse,
        IDbOnStartup,
        IDbPriceGroups
    {
        #region Lettura Last Call / Civetta

        /// <summary>
        /// Returns null whenever t.Errore is set, by any lookup here or by periodoIa. Otherwise
        /// both branches share one SELECT template and differ only in the extra columns and join
        /// spliced into it.
        /// </summary>
        static CalcoloPromozioneIa calcoloPromozioneIa(SqlConnection cn, ParametriAnalisiIa p, DateTime oggi, TabellaIa t)
        {
            // Only "scadenza" and "civetta" are accepted; any other choice leaves an error in t
            // and stops here.
            var tipo = sceltaIa(p.Tipo, "", "tipo", t, "scadenza", "civetta");
            if (t.Errore != null) return null;
            var note = new List<string>();
            var filtri = new List<string>();
            // A null result means no filter of that kind was requested, so no SQL condition is
            // added for it. Each later lookup runs only while no earlier one has failed.
            var idFornitori = vociIa(cn, "Suppliers", "Society", "Fornitori", p.Fornitori, t, note);
            var idReparti = t.Errore == null ? vociIa(cn, "Departments", "Department", "Reparti", p.Reparti, t, note) : null;
            var idCategorie = t.Errore == null ? vociIa(cn, "ItemsCategories", "Category", "Categorie", p.Categorie, t, note) : null;
            var idArticoli = t.Errore == null ? articoliFiltroIa(cn, p.Articoli, t, note) : null;
            // Excluded item names go to their own list so they can be shown as "esclusi ..."
            // instead of being mixed into the other notes.
            List<string> nomiEsclusi = new List<string>();
            var idEsclusi = t.Errore == null ? articoliFiltroIa(cn, p.Escludi, t, nomiEsclusi) : null;
            // Runs last so that a filter error is reported before the warehouse is resolved. mag
            // feeds every @mag parameter below.
            var mag = t.Errore == null ? magazzinoIa(cn, p, t, note) : 0L;
            if (t.Errore != null) return null;
            // The IDs are numbers read back by the helpers, so they are joined straight into IN
            // lists.
            if (idFornitori != null) filtri.Add("I.ID IN (SELECT R.Item FROM dbo.SuppliersReference R WITH(NOLOCK) WHERE R.Supplier IN (" + string.Join(",", idFornitori) + "))");
            if (idReparti != null) filtri.Add("I.Department IN (" + string.Join(",", idReparti) + ")");
            if (idCategorie != null) filtri.Add("I.Category IN (" + string.Join(",", idCategorie) + ")");
            if (idArticoli != null) filtri.Add("I.ID IN (" + string.Join(",", idArticoli) + ")");
            if (idEsclusi != null) filtri.Add("I.ID NOT IN (" + string.Join(",", idEsclusi) + ")");
            // Starts with "; " so it can be appended directly to either description.
            var configurazione = (note.Count > 0 ? "; " + string.Join("; ", note) : "") +
                                 (nomiEsclusi.Count > 0 ? "; esclusi " + string.Join(", ", nomiEsclusi) : "");
            // Fixed columns 0–11 are ID, code, description, department, VAT, price, last/avg/list
            // cost, stock in @mag, creation date and UM. Extra columns from {0} start at index 12.
            // The price comes from the configured sell (or default) price group, else the lowest
            // price group ID. The cost prefers the row for @mag, then the lowest warehouse ID.
            var sel = "SET NOCOUNT ON; " +
                      "SELECT I.ID, RTRIM(I.ItemCode), I.Description, Dep.Department, V.VatValue, PT.Price, " +
                      "IC.LastCost, IC.AvgCost, IC.ListCost, " +
                      "(SELECT SUM(ST.Quantity) FROM dbo.ItemStocks ST WITH(NOLOCK) WHERE ST.ItemId = I.ID AND ST.WarehouseId = @mag), " +
                      "I.CreationDate, I.UM{0} " +
                      "FROM dbo.Items I WITH(NOLOCK) " +
                      "JOIN dbo.VAT V WITH(NOLOCK) ON V.ID = I.VAT " +
                      "LEFT JOIN dbo.Departments Dep WITH(NOLOCK) ON Dep.ID = I.Department " +
                      "OUTER APPLY (SELECT TOP 1 X.Price FROM dbo.PriceTable X WITH(NOLOCK) WHERE X.ItemID = I.ID " +
                      " AND X.PriceGroupID = ISNULL((SELECT TOP 1 ISNULL(SellPriceGroup, DefaultPriceGroup) FROM dbo.ServerConfig WITH(NOLOCK)), " +
                      "  (SELECT TOP 1 ID FROM dbo.PriceGroups WITH(NOLOCK) ORDER BY ID))) PT " +
                      "OUTER APPLY (SELECT TOP 1 C.LastCost, C.AvgCost, C.ListCost FROM dbo.ItemsCost C WITH(NOLOCK) WHERE C.ItemId = I.ID " +
                      " ORDER BY CASE WHEN C.WarehouseId = @mag THEN 0 ELSE 1 END, C.WarehouseId) IC " +
                      "{1}" +
                      string.Format("WHERE I.State <> {0} AND I.Type IN ({1}, {2}, {3})",
                                    (int)ItemState.Deleted, (int)ItemType.Generic, (int)ItemType.Variant, (int)ItemType.Standard) +
                      string.Concat(filtri.Select(s => " AND " + s));
            // Fills the {0}/{1} placeholders of the template.
            string sql(string campi, string extra) => string.Format(sel, campi, extra);
            var c = new CalcoloPromozioneIa { Tipo = tipo };
            var giornoOggi = giornoIa(oggi);

            if (tipo == "scadenza")
            {
                // Clamped to 0–60 days, defaulting to 7.
                var giorni = Math.Max(0, Math.Min(60, p.Giorni.GetValueOrDefault(7)));
                const string campiScad = ", L.Scadenza, L.Pezzi, L.Lotti ";
                // The aggregate without GROUP BY always yields one row. HAVING COUNT(*) > 0 drops
                // it when the item has no matching lots, so CROSS APPLY keeps only items with
                // open, non-empty lots. The range is today up to the end of day today+giorni.
                const string extraScad = "CROSS APPLY (SELECT MIN(X.Expiration) AS Scadenza, SUM(X.QuantityRemains) AS Pezzi, COUNT(*) AS Lotti " +
                                         "FROM dbo.ItemLotsAndExpirations X WITH(NOLOCK) WHERE X.ItemId = I.ID AND X.WarehouseId = @mag " +
                                         "AND ISNULL(X.Closed, 0) = 0 AND X.QuantityRemains > 0 AND X.Expiration >= @oggi AND X.Expiration < @fino " +
                                         "HAVING COUNT(*) > 0) L ";
                // Dates are stored as BigInt ticks, so the bounds are passed as ticks of midnight.
                var pz = leggiIa(cn, sql(campiScad, extraScad), new SqlParameter("@mag", SqlDbType.BigInt) { Value = mag },
                                                                new SqlParameter("@oggi", SqlDbType.BigInt) { Value = oggi.Date.Ticks },
                                                                new SqlParameter("@fino", SqlDbType.BigInt) { Value = oggi.Date.AddDays(giorni + 1).Ticks });
                int aPeso = 0, privi = 0;
                foreach (var v in pz)
                {
                    // UM at column 11 decides the case: items sold by balance weight are counted
                    // in aPeso and skipped, because Pezzi counts whole pieces.
                    if (Common.Enum.EnumHelper.GetUMsAttribute((Common.Enum.UMs)Convert.ToInt32(v[11])).IsBalanceWeight) { aPeso++; continue; }
                    var r = rigaPromozioneIa(v);
                    r.Scadenza = dataTicksIa(v[12]);
                    r.GiorniScadenza = r.Scadenza.HasValue ? (r.Scadenza.Value.Date - oggi.Date).Days : 0;
                    // The 0.0001 tolerance keeps a sum like 2.99999 from flooring to 2.
                    r.Pezzi = (int)Math.Floor(numeroIa(v[13]) + 0.0001);
                    r.Lotti = Convert.ToInt32(v[14]).ToString(_numeriIa);
                    if (r.Pezzi <= 0) continue;
                    // A requested discount is clamped to 1–90. Otherwise it follows days to
                    // expiry: 0–1 gives 50%, 2–3 gives 30%, and later gives 20%.
                    r.Sconto = p.Sconto.HasValue ? Math.Max(1, Math.Min(90, p.Sconto.Value))
                                                 : r.GiorniScadenza <= 1 ? 50 : r.GiorniScadenza <= 3 ? 30 : 20;
                    // Minimum 0.01 only keeps the price positive. Items with no sell price, or
                    // whose rounded price would not be below the list price, count as privi.
                    var prezzoPromo = (r.Prezzo > 0 ? prezzoPromoIa(r.Prezzo, r.Sconto, 0.01) : (double?)null);
                    if (prezzoPromo == null) { privi++; continue; }
                    r.PrezzoPromo = prezzoPromo.Value;
                    // The stored discount is the real one after rounding. For example, 3.50 at 20%
                    // becomes 2.79, stored as 20.3.
                    r.Sconto = Math.Round((1 - r.PrezzoPromo / r.Prezzo) * 100, 1);
                    c.Righe.Add(r);
                }
                c.Righe = c.Righe.OrderBy(o => o.Scadenza).ThenBy(o => o.Descrizione).ToList();
                c.Dal = oggi.Date;
                // Al is the latest expiry, or today when there are no rows. It is pushed to at
                // least one day after Dal.
                c.Al = c.Righe.Select(s => s.Scadenza ?? oggi.Date).DefaultIfEmpty(oggi.Date).Max().Date;
                if (c.Al <= c.Dal) c.Al = c.Dal.AddDays(1);
                c.Descrizione = string.Format("Last Call sui lotti che scadono entro {0} giorni (entro il {1:dd/MM/yyyy}), dal {2:dd/MM/yyyy} al {3:dd/MM/yyyy}",
                                              giorni, oggi.Date.AddDays(giorni), c.Dal, c.Al) + configurazione;
                if (aPeso > 0) t.Note.Add(string.Format("{0} articoli a peso con lotti in scadenza esclusi: la Last Call e' a pezzi.", aPeso));
                if (privi > 0) t.Note.Add(string.Format("{0} articoli esclusi perche' senza prezzo di vendita.", privi));
                t.Note.Add("Esclusi i lotti gia' scaduti (non si vendono) e quelli senza scadenza.");
                return c;
            }

            DateTime da, a;
            // With no period given, the default is the seven days starting tomorrow.
            if (string.IsNullOrWhiteSpace(p.Dal) && string.IsNullOrWhiteSpace(p.Al)) { da = oggi.Date.AddDays(1); a = da.AddDays(6); }
            else if (!periodoIa(p, t, out da, out a)) return null;
            if (a <= da) a = da.AddDays(1);
            // Every user parameter is clamped: count 1..MaxArticoliCivettaIa, discount 1–90,
            // margin -50..100 percent.
            var quanti = Math.Max(1, Math.Min(MaxArticoliCivettaIa, p.Quanti.GetValueOrDefault(ArticoliCivettaIa)));
            var sconto = Math.Max(1, Math.Min(90, p.Sconto.GetValueOrDefault(ScontoCivettaIa)));
            var margine = Math.Max(-50, Math.Min(100, p.MargineMinimo.GetValueOrDefault(0)));
            // Settimane usate per misurare le vendite storiche con e senza promo.
            var settimane = Math.Max(2, Math.Min(26, p.SettimaneStorico.GetValueOrDefault(8)));
            // Day number of the start of the history window.
            var rifStorico = giornoOggi - settimane * 7;
            // Keeps items with AutomaticDiscount document lines in @mag within the history window.
            // It drops items already in a confirmed Discount promo overlapping dal..al. @al is the
            // last tick of day a, so a promo that starts on day a still counts as overlapping.
            var qStorico = " AND I.ID IN (SELECT DISTINCT DL.ItemId FROM dbo.DocumentLines DL WITH(NOLOCK) " +
                           "JOIN dbo.Documents D WITH(NOLOCK) ON D.ID = DL.DocumentId " +
                           string.Format("WHERE DL.LineType = {0} AND D.WarehouseId = @mag AND D.Date >= @inizio AND D.Date < @oggi) ",
                                         (int)DocumentLineType.AutomaticDiscount) +
                           "AND NOT EXISTS (SELECT 1 FROM dbo.SellPromoDiscount D WITH(NOLOCK) JOIN dbo.SellPromo X WITH(NOLOCK) ON X.ID = D.ID_SellPromo " +
                           string.Format("WHERE D.ID_Item = I.ID AND X.SellPromoType = {0} AND X.Confirmed = 1 ",
                                         (int)Common.Enum.PromoType.Discount) +
                           "AND X.FromDateTime <= @al AND X.ToDateTime >= @dal)";
            // Uses the base template with no extra columns; qStorico begins with " AND" so it
            // continues the WHERE.
            var righe = leggiIa(cn, sql("", "") + qStorico, new SqlParameter("@mag", SqlDbType.BigInt) { Value = mag },
                                                            new SqlParameter("@inizio", SqlDbType.BigInt) { Value = dataGiornoIa(rifStorico).Ticks },
                                                            new SqlParameter("@oggi", SqlDbType.BigInt) { Value = oggi.Date.Ticks },
                                                            new SqlParameter("@dal", SqlDbType.BigInt) { Value = da.Date.Ticks },
                                                            new SqlParameter("@al", SqlDbType.BigInt) { Value = a.Date.AddDays(1).Ticks - 1 });
            // Fails instead of truncating when more than MaxArticoliPropostaIa rows come back.
            if (righe.Count > MaxArticoliPropostaIa) { t.Errore = string.Format("Troppi articoli ({0}): restringere per reparto, categoria o fornitore.", righe.Count); return null; }
            var candidati = righe.Select(rigaPromozioneIa).ToList();
            // Articoli dei filtri per le vendite e le promozioni storiche.
            const string qArticoli = "SELECT I.ID FROM dbo.Items I WITH(NOLOCK) WHERE I.State <> {0}";
            // The same filters as the main query, minus the type restriction, as a subquery of IDs
            // for the sales and promo history helpers.
            var idArticolo = string.Format(qArticoli, (int)ItemState.Deleted) + string.Concat(filtri.Select(s => " AND " + s));
            var gf = primoGiornoVenditeIa(cn, mag);
            var vendite = venditeArticoliIa(cn, idArticolo, mag, giornoOggi, rifStorico);
            var promoStorico = promozioniVenditaIa(cn, idArticolo, giornoOggi - MaxGiorniAvvisi, giornoOggi);
            int scartatiDati = 0, scartatiGiacenza = 0, scartatiMargine = 0;
            foreach (var r in candidati)
            {
                VenditeArticoloIa v;
                // Items without receipts in the history are skipped silently and are not counted
                // among the discarded.
                if (!vendite.TryGetValue(r.ItemId, out v) || v.Scontrini <= 0) continue;
                if (r.Costo <= 0 || r.Prezzo <= 0) { scartatiDati++; continue; }
                if (r.Giacenza <= 0) { scartatiGiacenza++; continue; }
                // Floor price is cost plus VAT, with VAT used as a fraction, then scaled by the
                // margin. Cost 1.00, VAT 0.22 and margin 10 give 1.342. A negative margin allows
                // selling below cost.
                var buyPrice = r.Costo * (1 + r.Iva) * (1 + margine / 100d);
                var prezzoPromo = prezzoPromoIa(r.Prezzo, sconto, buyPrice);
                if (prezzoPromo == null) { scartatiMargine++; continue; }
                r.PrezzoPromo = prezzoPromo.Value;
                r.Sconto = Math.Round((1 - r.PrezzoPromo / r.Prezzo) * 100, 1);
                // Discards items whose floor leaves too small a discount: at least 5%, or half the
                // requested one. A 20% request needs at least 10%.
                if (r.Sconto < Math.Max(5, sconto / 2.0)) { scartatiMargine++; continue; }
                r.Scontrini = v.Scontrini;
                List<int[]> promoArticolo;
                promoStorico.TryGetValue(r.ItemId, out promoArticolo);
                // History starts at the later of the window start and the first sales day in the
                // warehouse, so a recent start does not dilute the daily rate.
                var dalStorico = Math.Max(rifStorico, gf.GetValueOrDefault(rifStorico));
                var giorniStorici = Math.Max(0, giornoOggi - dalStorico);
                var giorniNoPromo = giorniStorici - giorniInPromoIa(promoArticolo, dalStorico, giornoOggi);
                // With at least seven days outside promotions, the rate uses only those days.
                // Otherwise it spreads v.Settimane over all history days, with a minimum of 1.
                r.Venduto = giorniNoPromo >= 7 ? Math.Max(0, v.SettimaneSenzaPromo / giorniNoPromo)
                                               : Math.Max(0, v.Settimane / Math.Max(1, giornoOggi - dalStorico));
                // A measured past promotion effect is attached only when effettoPromoIa finds one.
                var effetto = effettoPromoIa(r.ItemId, 0, vendite, promoStorico, giornoOggi, gf);
                if (effetto != null) { r.Effetto = effetto.Value; r.EffettoStorico = true; }
                c.Righe.Add(r);
            }
            // Items on the most receipts come first, with daily value (rate × price) breaking
            // ties, then the list is cut to quanti.
            c.Righe = c.Righe.OrderByDescending(o => o.Scontrini).ThenByDescending(o => o.Venduto * o.Prezzo).Take(quanti).ToList();
            c.Dal = da.Date;
            c.Al = a.Date;
            c.Descrizione = string.Format("Promozione civetta dal {0:dd/MM/yyyy} al {1:dd/MM/yyyy}: i {2} articoli in piu' scontrini nelle ultime {3} settimane, sconto {4}%",
                                          c.Dal, c.Al, quanti, settimane, sconto) +
                            (margine == 0 ? ", mai sotto costo" : margine > 0 ? string.Format(", margine minimo {0}% sul costo", margine) : string.Format(", fino al {0}% sotto costo", -margine)) +
                            configurazione;
            if (scartatiDati + scartatiGiacenza + scartatiMargine > 0)
                t.Note.Add(string.Format("Scartati: {0} senza costo o prezzo, {1} senza giacenza, {2} senza margine per lo sconto.",
                                         scartatiDati, scartatiGiacenza, scartatiMargine));
            if (margine < 0) t.Note.Add(string.Format("Prezzi fino al {0}% sotto il costo (ultimo costo IVA inclusa), come chiesto.", -margine));
            return c;
        }

        /// <summary>
        /// Maps fixed columns 0–9 of the shared SELECT. Columns 10 onward are left to the caller.
        /// </summary>
        static RigaPromozioneIa rigaPromozioneIa(object[] v)
        {
            return new RigaPromozioneIa
            {
                ItemId = Convert.ToInt64(v[0]),
                Codice = testoCellaIa(v[1]),
                Descrizione = testoCellaIa(v[2]),
                Reparto = testoCellaIa(v[3]),
                Iva = numeroIa(v[4]),
                Prezzo = numeroIa(v[5]),
                CostoUltimo = numeroIa(v[6]),
                CostoMedio = numeroIa(v[7]),
                CostoListino = numeroIa(v[8]),
                Giacenza = numeroIa(v[9])
            };
        }

        /// <summary>
        /// The promotion is created unconfirmed over c.Dal–c.Al. Last Call rows also carry Pieces,
        /// while civetta rows are plain discount lines.
        /// </summary>
        static Common.Model.SellPromoModel promozioneDaCalcoloIa(CalcoloPromozioneIa c)
        {
            var p = new Common.Model.SellPromoModel(Common.Enum.PromoType.Discount)
            {
                Description = (c.Tipo == "scadenza" ? "Last Call scadenze " : "Civetta ") + string.Format("{0:dd/MM}-{1:dd/MM}", c.Dal, c.Al),
                FromDatetime = c.Dal,
                ToDatetime = c.Al,
                Confirmed = false,
                CreationDate = DateTime.Now,
                UpdateDate = DateTime.Now
            };
            if (c.Tipo == "scadenza")
                p.SellPromoLastCallModel = c.Righe.Select(r => rigaPromoIa(new Common.Model.SellPromoLastCallModel { PriceDiscount = r.PrezzoPromo, Pieces = r.Pezzi }, r, c)).ToArray();
            else
                p.SellPromoDiscountModel = c.Righe.Select(r => rigaPromoIa(new Common.Model.SellPromoDiscountModel { PriceDiscount = r.PrezzoPromo }, r, c)).ToArray();
            return p;
        }

        /// <summary>
        /// Copies the fields shared by both line types. Quantity receives the warehouse stock, not
        /// the promo pieces.
        /// </summary>
        static T rigaPromoIa<T>(T l, RigaPromozioneIa r, CalcoloPromozioneIa c) where T : Common.Model.SellPromoChild
        {
            l.ItemId = r.ItemId;
            l.ItemCode = r.Codice;
            l.ItemDescription = r.Descrizione;
            l.ItemPrice = r.Prezzo;
            l.VatValue = r.Iva;
            l.AvgCost = r.CostoMedio;
            l.ListCost = r.CostoListino;
            l.LastCost = r.CostoUltimo;
            l.Quantity = r.Giacenza;
            l.FromDatetime = c.Dal;
            l.ToDatetime = c.Al;
            l.CreationDate = DateTime.Now;
            l.UpdateDate = DateTime.Now;
            return l;
        }

        // Prezzo con terminazione a .09; al massimo 0,10 sotto la soglia richiesta.
        static double? prezzoPromoIa(double prezzo, double sconto, double minimo)
        {
            // The minimum wins over the discount target, so the price never goes below it.
            var target = Math.Max(minimo, prezzo * (1 - sconto / 100d));
            // Rounding to 6 decimals before Floor stops values like 2.3*10 = 22.999... from
            // dropping a tenth. 2.80 gives 2.89.
            var p = Math.Floor(Math.Round(target * 10, 6)) / 10 + 0.09;
            // Steps back a tenth when the .09 ending overshoots the target: 2.89 becomes 2.79 for
            // a target of 2.80.
            if (p > target + 0.0001) p -= 0.1;
            // Steps up again if that fell below the floor, so the result can sit up to 0.09 above
            // the minimum.
            if (p < minimo - 0.0001) p += 0.1;
            p = Math.Round(p, 2);
            // No price when it rounds below a cent or is not actually lower than the list price.
            return p < 0.01 || p >= prezzo - 0.0001 ? (double?)null : p;
        }

        /// <summary>
        /// Whole-day number used for all day arithmetic here; dataGiornoIa is its inverse.
        /// </summary>
        static int giornoIa(DateTime d) { return (int)(d.Date.Ticks / TicksGiornoIa); }

        // Consegna: quella chiesta, altrimenti il primo giorno del fornitore dopo il lead time;
        // la copertura vale fino alla consegna successiva.
        static void tempiFornitoreIa(int giornoOggi, int lead, int giorniFornitore, int? consegnaChiesta, int? coperturaChiesta,
                                     out int consegna, out int copertura)
        {
            // Delivery day: the requested offset, else the first supplier day at least max(1,
            // lead) days ahead, else today + lead (or 1). With only Monday set, a Wednesday and
            // lead 2 give the next Monday.
            var ordine = consegnaChiesta.HasValue ? giornoOggi + consegnaChiesta.Value
                       : giorniFornitore != 0 ? prossimaConsegnaIa(giornoOggi + Math.Max(1, lead), giorniFornitore)
                       : giornoOggi + (lead > 0 ? lead : 1);
            consegna = ordine - giornoOggi;
            // Coverage runs until the next supplier day after delivery, 7 days in the Monday-only
            // case, or 7 when the supplier has no days.
            copertura = coperturaChiesta ?? (giorniFornitore != 0 ? prossimaConsegnaIa(ordine + 1, giorniFornitore) - ordine : 7);
        }

        /// <summary>
        /// Scans seven consecutive days from giorno. DayOfWeek is shifted by 6 mod 7 so Monday maps
        /// to bit 0 and Sunday to bit 6.
        /// </summary>
        static int prossimaConsegnaIa(int giorno, int giorniFornitore)
        {
            // Bit 0 = lunedi' ... bit 6 = domenica.
            for (var g = giorno; g < giorno + 7; g++)
                if ((giorniFornitore & (1 << (((int)dataGiornoIa(g).DayOfWeek + 6) % 7))) != 0) return g;
            // Reached only when no bit 0–6 is set; the start day itself is returned.
            return giorno;
        }

        /// <summary>
        /// Bit i maps to DayOfWeek (i+1)%7, so bit 6 is Sunday. The names come from the _dateIa
        /// culture.
        /// </summary>
        static string giorniSettimanaIa(int giorniFornitore)
        {
            // Abbreviazioni dei giorni, lunedi' per primo.
            return string.Join(", ", Enumerable.Range(0, 7).Where(i => (giorniFornitore & (1 << i)) != 0)
                                               .Select(i => _dateIa.DateTimeFormat.GetAbbreviatedDayName((DayOfWeek)((i + 1) % 7))));
        }

        /// <summary>
        /// Keeps 2 to 4 decimals: 1.5 gives "1.50" and 1.23456 gives "1.2346".
        /// </summary>
        static string costoIa(double v) { return Math.Round(v, 4).ToString("0.00##", _numeriIa); }

        static DateTime dataGiornoIa(int giorno) { return new DateTime(giorno * TicksGiornoIa); }

        // Magazzino di lavoro: quello scelto, altrimenti quello di default.
        static long magazzinoIa(SqlConnection cn, ParametriAnalisiIa p, TabellaIa t, List<string> descrizione)
        {
            var warehouse = new List<string>();
            // The names go to a local list, so only the single "magazzino ..." entry reaches the
            // caller's notes.
            var magazzini = vociIa(cn, "Warehouses", "Warehouse", "Magazzino", p.Magazzini, t, warehouse);
            if (t.Errore != null) return 0;
            // A proposal works on exactly one warehouse, and the error lists the ones chosen.
            if (magazzini != null && magazzini.Count > 1)
            {
                t.Errore = "Un solo magazzino per proposta: " + string.Join(", ", warehouse) + ".";
                return 0;
            }
            // With no choice, it falls back to the configured default warehouse, else the lowest
            // warehouse ID.
            var mag = leggiIa(cn, "SET NOCOUNT ON; SELECT W.ID, W.Warehouse FROM dbo.Warehouses W WITH(NOLOCK) WHERE W.ID = " +
                                  (magazzini != null ? magazzini[0].ToString(_numeriIa)
                                                     : "ISNULL((SELECT TOP 1 DefaultWarehouse FROM dbo.ServerConfig WITH(NOLOCK)), (SELECT TOP 1 ID FROM dbo.Warehouses WITH(NOLOCK) ORDER BY ID))"));
            if (mag.Count == 0) { t.Errore = "Nessun magazzino."; return 0; }
            // The warehouse name is added to the caller's notes, which end up in the description.
            descrizione.Add("magazzino " + testoCellaIa(mag[0][1]));
            return Convert.ToInt64(mag[0][0]);
        }

        #endregion
    }
}
