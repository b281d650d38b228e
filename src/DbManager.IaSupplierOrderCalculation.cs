/*
 * Builds a supplier order proposal for one warehouse from recent sales, supplier delivery data and
 * sales promotions, and writes its title and explanatory notes into the TabellaIa it receives. The
 * request parameters are clamped and turned into SQL filter fragments, and then one query reads
 * one row per item with its preferred supplier reference and stock. Helper methods load per-item
 * sales, promotion intervals, department seasonality and promotion effects over the same item set.
 * Each row then gets a daily sales rate and a need for the horizon, minus stock, rounded to
 * cartons. Errors go into t.Errore, which later steps check to skip their work; on any error the
 * method returns null.
 */
using Common;
using Common.Service.ServiceModel.LettureIa;
using DbManager.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using System.Transactions;
using Z.EntityFramework.Plus;
using Common.Enum;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        
        #region Ordine a fornitori guidato dall'IA

        /// <summary>
        /// Returns the computed rows, or null when t.Errore is set. When idArticoli is given it
        /// replaces the article filter from p and turns off the movement and purchase-history
        /// conditions.
        /// </summary>
        private static DbManager.CalcoloOrdineIa calcoloOrdineIa(SqlConnection cn, ParametriAnalisiIa p,
            DateTime oggi, TabellaIa t, List<long> idArticoli = null)
        {
            // Bounds for the sales history length in weeks; the default is 8 when the request
            // gives none.
            const int settimaneMin = 2, settimaneMax = 26;

            int b = Math.Max(settimaneMin, Math.Min(settimaneMax, p.SettimaneStorico ?? 8));
            // Days to cover, delivery days and safety days stay null when not requested, so
            // supplier data or defaults can fill them later; non-null values are clamped to 1..60,
            // 0..30 and 0..30.
            int? c = p.Giorni == null ? (int?)null : Math.Max(1, Math.Min(60, p.Giorni.Value));
            int? e = p.GiorniConsegna == null ? (int?)null : Math.Max(0, Math.Min(30, p.GiorniConsegna.Value));
            int? f = p.GiorniSicurezza == null ? (int?)null : Math.Max(0, Math.Min(30, p.GiorniSicurezza.Value));
            // Percentage correction applied to the final need, clamped to -90..300; 0 leaves it
            // unchanged.
            int h = Math.Max(-90, Math.Min(300, p.Correzione ?? 0));

            List<string> i = new List<string>(), l = new List<string>();
            // Each lookup below runs only while t.Errore is still null, so the first failing
            // filter stops the rest; a null list means that filter was not used.
            List<long> m = vociIa(cn, "Suppliers", "Society", "Fornitori", p.Fornitori, t, i);
            List<long> n = t.Errore == null ? vociIa(cn, "Departments", "Department", "Reparti", p.Reparti, t, i) : null;
            List<long> o = t.Errore == null ? idArticoli ?? articoliFiltroIa(cn, p.Articoli, t, i) : null;
            List<string> r = new List<string>();
            // Excluded articles get their own label list r, so the title can show them after
            // "esclusi".
            List<long> al = t.Errore == null ? articoliFiltroIa(cn, p.Escludi, t, r) : null;
            // At least one positive filter is required; exclusions alone leave the item set
            // unrestricted.
            if (t.Errore == null && m == null && n == null && o == null)
                t.Errore = "Indicare almeno un fornitore, un reparto o degli articoli.";

            // Warehouse id used for stock, movements and sales; 0 only when an earlier error means
            // it is never used.
            long q = t.Errore == null ? magazzinoIa(cn, p, t, i) : 0;
            if (t.Errore != null) return null;

            if (n != null) l.Add("I.Department IN (" + string.Join(",", n) + ")");
            if (o != null) l.Add("I.ID IN (" + string.Join(",", o) + ")");
            if (al != null) l.Add("I.ID NOT IN (" + string.Join(",", al) + ")");

            // Movement cutoff: three months back by default, otherwise the requested days clamped
            // between 7 and MaxGiorniMovimentoIa.
            DateTime bb = p.GiorniMovimento == null ? oggi.Date.AddMonths(-3) : oggi.Date.AddDays(-Math.Max(7, Math.Min(MaxGiorniMovimentoIa, p.GiorniMovimento.Value)));
            string dia = p.GiorniMovimento == null ? string.Format("negli ultimi {0} mesi", 3) : string.Format("negli ultimi {0} giorni", (oggi.Date - bb).Days);
            if (idArticoli == null)
            {
                // EntryDate is compared with bb.Ticks, so ledger dates are stored as ticks; only
                // items moved in this warehouse since the cutoff are kept.
                l.Add(string.Format("EXISTS (SELECT 1 FROM dbo.ItemLeadgerEntry L WITH(NOLOCK) WHERE L.ItemId = I.ID AND L.WarehouseId = {0} AND L.EntryDate >= {1})", q, bb.Ticks));
                // Also require that the item was ordered before or has a Buy ledger entry, which
                // drops new items that were never purchased.
                l.Add("(I.ID IN (SELECT OL.ItemID FROM dbo.OrderLinesItem OL WITH(NOLOCK)) "
                    + string.Format("OR EXISTS (SELECT 1 FROM dbo.ItemLeadgerEntry B WITH(NOLOCK) WHERE B.ItemId = I.ID AND B.EntryType = {0}))",
                        (int)ItemLeadgerEntryType.Buy));
            }

            // Checks whether Suppliers has both DeliveryDays and SafetyDays; without them the
            // query selects two NULL ints so columns 25 and 26 keep their positions.
            bool da = Convert.ToInt32(leggiIa(cn,
                "SET NOCOUNT ON; SELECT CASE WHEN COL_LENGTH('dbo.Suppliers', 'DeliveryDays') IS NULL OR COL_LENGTH('dbo.Suppliers', 'SafetyDays') IS NULL THEN 0 ELSE 1 END")[0][0]) == 1;
            // Column positions 0..26 are read by index in the loop below, so adding or reordering
            // columns means changing every buy[n]. CROSS APPLY keeps one supplier reference per
            // item, with the largest TotalQuantity first, then the latest UpdateDate, then the
            // lowest ID. Items without a matching reference are dropped. The sale price comes from
            // the configured default price group, or from the lowest PriceGroups ID when none is
            // set, and SPV takes the lowest discount of an active discount promotion.
            string db = "SET NOCOUNT ON; SELECT I.ID, RTRIM(I.ItemCode), I.Description, I.Department, Dep.Department, I.UM, I.PxC, ISNULL(I.CxS, 0), ISNULL(I.SxP, 0), I.SMin, V.VatValue, I.CreationDate, SR.ID, SR.Supplier, S.Society, SR.Reference, SR.ListPrice, SR.LastPrice, SR.InPromo, SR.PricePromo, S.Lead_Time, (SELECT SUM(ST.Quantity) FROM dbo.ItemStocks ST WITH(NOLOCK) WHERE ST.ItemId = I.ID AND ST.WarehouseId = @mag), PT.Price, I.Promo, SPV.PriceDiscount, "
                + (da ? "S.DeliveryDays, S.SafetyDays " : "CAST(NULL AS int), CAST(NULL AS int) ")
                + "FROM dbo.Items I WITH(NOLOCK) JOIN dbo.VAT V WITH(NOLOCK) ON V.ID = I.VAT "
                + "LEFT JOIN dbo.Departments Dep WITH(NOLOCK) ON Dep.ID = I.Department "
                + "CROSS APPLY (SELECT TOP 1 R.ID, R.Supplier, R.Reference, R.ListPrice, R.LastPrice, R.InPromo, R.PricePromo "
                + "FROM dbo.SuppliersReference R WITH(NOLOCK) WHERE R.Item = I.ID" + (m != null ? " AND R.Supplier IN (" + string.Join(",", m) + ")" : "")
                + " ORDER BY R.TotalQuantity DESC, R.UpdateDate DESC, R.ID) SR "
                + "JOIN dbo.Suppliers S WITH(NOLOCK) ON S.ID = SR.Supplier "
                + "OUTER APPLY (SELECT TOP 1 X.Price FROM dbo.PriceTable X WITH(NOLOCK) WHERE X.ItemID = I.ID AND X.PriceGroupID = "
                + "ISNULL((SELECT TOP 1 DefaultPriceGroup FROM dbo.ServerConfig WITH(NOLOCK)), (SELECT TOP 1 ID FROM dbo.PriceGroups WITH(NOLOCK) ORDER BY ID))) PT "
                + string.Format("OUTER APPLY (SELECT TOP 1 D.PriceDiscount FROM dbo.SellPromoDiscount D WITH(NOLOCK) JOIN dbo.SellPromo X WITH(NOLOCK) "
                    + "ON X.ID = D.ID_SellPromo WHERE D.ID_Item = I.ID AND X.Active = 1 AND X.SellPromoType = {0} ORDER BY D.PriceDiscount) SPV ", (int)SellPromoType.Discount)
                + string.Format("WHERE I.State = {0} AND I.Type IN ({1}, {2})", (int)ItemState.Active, (int)ItemType.Normal, (int)ItemType.Combo)
                + string.Concat(l.Select(s => " AND " + s));
            // ID-only version of the same item filter, passed as a subquery to the sales and
            // promotion helpers; EXISTS replaces the CROSS APPLY so both queries return the same
            // items.
            string oh = string.Format("SELECT I.ID FROM dbo.Items I WITH(NOLOCK) WHERE I.State = {0} AND I.Type IN ({1}, {2})", (int)ItemState.Active, (int)ItemType.Normal, (int)ItemType.Combo)
                + string.Concat(l.Select(s => " AND " + s))
                + " AND EXISTS (SELECT 1 FROM dbo.SuppliersReference R WITH(NOLOCK) WHERE R.Item = I.ID" + (m != null ? " AND R.Supplier IN (" + string.Join(",", m) + ")" : "") + ")";
            List<object[]> gf = leggiIa(cn, db, new SqlParameter("@mag", SqlDbType.BigInt) { Value = q });
            // Too large a result is rejected as a whole instead of being cut, and the message asks
            // the user for a narrower filter.
            if (gf.Count > MaxArticoliPropostaIa)
            {
                t.Errore = string.Format("Troppi articoli ({0}, al massimo {1}): restringere per fornitore o reparto.", gf.Count, MaxArticoliPropostaIa);
                return null;
            }

            // Magazzino and PerReparto are copied onto the result for the caller.
            DbManager.CalcoloOrdineIa id = new DbManager.CalcoloOrdineIa { Magazzino = q, PerReparto = p.PerReparto == true };
            // g is today's day number from giornoIa, and j is the start of the history window;
            // with b = 8, j = g - 56.
            int g = giornoIa(oggi), j = g - 7 * b;
            foreach (object[] buy in gf)
            {
                // Lead_Time is in ticks, and 864000000000 ticks are one day; dividing and rounding
                // up turns 1.5 days into 2.
                long cat = buy[20] == null ? 0L : (long)Math.Ceiling(Convert.ToInt64(buy[20]) / 864000000000d);
                // Only the low 7 bits of DeliveryDays are kept; giorniSettimanaIa later renders
                // this value as weekdays.
                int cid = buy[25] == null ? 0 : Convert.ToInt32(buy[25]) & 0x7F;
                int? dja = buy[26] == null ? (int?)null : Math.Max(0, Math.Min(30, Convert.ToInt32(buy[26])));
                int dgj, dgk;
                // tempiFornitoreIa turns today, the lead time capped at 30 days, the weekday mask
                // and the requested delivery and coverage into the row's delivery and coverage
                // days.
                tempiFornitoreIa(g, (int)Math.Min(30, cat), cid, e, c, out dgj, out dgk);
                id.Righe.Add(new DbManager.RigaOrdineIa
                {
                    Consegna = dgj, Copertura = dgk,
                    Sicurezza = f ?? dja ?? 2, GiorniFornitore = cid,
                    ConsegnaDiBase = e == null && cat <= 0 && cid == 0,
                    CoperturaDiBase = c == null && cid == 0,
                    SicurezzaDiBase = f == null && dja == null,
                    ItemId = Convert.ToInt64(buy[0]), Codice = testoCellaIa(buy[1]),
                    Descrizione = testoCellaIa(buy[2]), RepartoId = buy[3] == null ? (long?)null : Convert.ToInt64(buy[3]),
                    Reparto = testoCellaIa(buy[4]), UM = Convert.ToInt32(buy[5]), PxC = Convert.ToInt32(buy[6]),
                    CxS = Convert.ToInt32(buy[7]), SxP = Convert.ToInt32(buy[8]), ScortaMinima = numeroIa(buy[9]),
                    Iva = numeroIa(buy[10]), Creazione = buy[11] == null ? 0 : Convert.ToInt64(buy[11]),
                    SuppRefId = Convert.ToInt64(buy[12]), SupplierId = Convert.ToInt64(buy[13]),
                    Fornitore = testoCellaIa(buy[14]), CodiceFornitore = testoCellaIa(buy[15]),
                    CostoListino = numeroIa(buy[16]), CostoUltimo = numeroIa(buy[17]),
                    InPromoAcquisto = buy[18] is bool && (bool)buy[18] && numeroIa(buy[19]) > 0,
                    PrezzoPromoAcquisto = numeroIa(buy[19]), Giacenza = numeroIa(buy[21]), Prezzo = numeroIa(buy[22]), PromoVendita = buy[23] is bool && (bool)buy[23],
                    PrezzoPromoVendita = buy[24] == null ? (double?)null : numeroIa(buy[24])
                });
            }

            // gv is the latest horizon end over all rows, so one promotion query covers every
            // row's delivery, coverage and safety days.
            int gv = g + (id.Righe.Count > 0 ? id.Righe.Max(s => s.Consegna + s.Copertura + s.Sicurezza) : 0);
            RigaOrdineIa ss = id.Righe.FirstOrDefault();
            // First day the warehouse sold anything, or null; counting never starts before it.
            int? hg = primoGiornoVenditeIa(cn, q);
            Dictionary<long, VenditeArticoloIa> or = venditeArticoliIa(cn, oh, q, g, j);
            // Promotion intervals are loaded from MaxGiorniAvvisi days in the past up to gv, to
            // cover both the history and the horizon.
            Dictionary<long, List<int[]>> pt = promozioniVenditaIa(cn, oh, g - MaxGiorniAvvisi, gv);
            bool sc;
            // Seasonality uses the first row's delivery and coverage days, or 1 and 7 when there
            // are no rows, for every department; sc reports whether last year's sales made it
            // computable.
            Dictionary<long, double> sb = stagionalitaRepartiIa(cn, id.Righe.Where(w => w.RepartoId.HasValue).Select(s => s.RepartoId.Value).Distinct().ToList(), q, g, j, ss != null ? ss.Consegna : 1, ss != null ? ss.Copertura : 7, hg, out sc);
            // L'effetto di ogni articolo, poi per reparto dove manca.
            Dictionary<long, double> effetti = new Dictionary<long, double>();
            foreach (DbManager.RigaOrdineIa riga in id.Righe)
            {
                double? effetto = effettoPromoIa(riga.ItemId, riga.Creazione, or, pt, g, hg);
                if (effetto != null) effetti[riga.ItemId] = effetto.Value;
            }
            // Department median of the item effects, kept only for departments with at least 5
            // items that have their own effect.
            Dictionary<long, double> sr = id.Righe.Where(w => w.RepartoId.HasValue && effetti.ContainsKey(w.ItemId)).GroupBy(g2 => g2.RepartoId.Value).Where(w => w.Count() >= 5).ToDictionary(k => k.Key, v => medianaIa(v.Select(s => effetti[s.ItemId]).ToList()));
            foreach (DbManager.RigaOrdineIa riga in id.Righe)
            {
                VenditeArticoloIa st;
                List<int[]> intervalli;
                or.TryGetValue(riga.ItemId, out st);
                pt.TryGetValue(riga.ItemId, out intervalli);

                // Counting starts at the latest of the window start, the warehouse's first sale
                // and the item's creation day, so new items are not diluted by days when they
                // could not sell.
                int dgs = Math.Max(j, Math.Max(hg ?? j, riga.Creazione > 0 ? (int)(riga.Creazione / TicksGiornoIa) : j));
                int dgt = Math.Max(0, g - dgs);
                int dgu = giorniInPromoIa(intervalli, dgs, g);
                int dgv = dgt - dgu;
                // With at least 7 non-promotion days, the rate is non-promotion sales over those
                // days: 92 over 46 days gives 2 per day.
                if (st != null && dgv >= 7)
                    riga.Venduto = Math.Max(0, st.SettimaneSenzaPromo / dgv);
                else if (st != null && dgt > 0)
                {
                    // Fallback: all sales over all counted days, including promotion days, which
                    // is why the note is added when some exist.
                    riga.Venduto = Math.Max(0, st.Settimane / dgt);
                    if (dgu > 0 && riga.Venduto > 0) riga.Motivi.Add("venduto quasi solo in promozione");
                }
                // Marks that the rate covers a shorter period than the full window.
                if (dgs > j && riga.Venduto > 0)
                    riga.Motivi.Add(string.Format("venduto dal {0:dd/MM}", dataGiornoIa(dgs)));
                if (riga.RepartoId.HasValue && sb.ContainsKey(riga.RepartoId.Value)) riga.Stagione = sb[riga.RepartoId.Value];
                if (effetti.TryGetValue(riga.ItemId, out double dh)) riga.EffettoStimato = dh;
                else if (riga.RepartoId.HasValue && sr.ContainsKey(riga.RepartoId.Value)) riga.EffettoStimato = sr[riga.RepartoId.Value];

                // dgx is the first day after coverage ends; the horizon is g..dgx-1, and safety
                // days are added separately below.
                int dgx = g + riga.Consegna + riga.Copertura;
                riga.GiorniPromo = giorniInPromoIa(intervalli, g, dgx);
                if (riga.GiorniPromo > 0)
                {
                    if (effetti.TryGetValue(riga.ItemId, out dh)) riga.Effetto = dh;
                    else
                    {
                        // An item with no promotion history takes its department median, else the
                        // fixed EffettoPromoStimatoIa.
                        riga.Effetto = riga.RepartoId.HasValue && sr.ContainsKey(riga.RepartoId.Value) ? sr[riga.RepartoId.Value] : EffettoPromoStimatoIa;
                        riga.Motivi.Add("effetto promo stimato (articolo senza promozioni passate)");
                    }
                    // Finds the first promotion day inside the horizon, which exists because
                    // GiorniPromo is above zero.
                    int di = Enumerable.Range(g, dgx - g).First(d => inPromoIa(intervalli, d));
                    riga.Motivi.Add(string.Format("in promozione dal {0:dd/MM}", dataGiornoIa(di)));
                }

                double dk = riga.Venduto * riga.Stagione;
                // Promotion days count Effetto times: with dk 2, delivery 1, coverage 7, 3
                // promotion days, effect 1.5 and 2 safety days, need = 2 × (8 - 3 + 4.5) + 2 × 2 =
                // 23.
                double dl = dk * (dgx - g - riga.GiorniPromo + riga.GiorniPromo * riga.Effetto) + dk * riga.Sicurezza;
                // A correction of 10 turns 23 into 25.3.
                dl *= 1 + h / 100d;
                // Minimum stock is a floor on the need, applied after the correction.
                if (riga.ScortaMinima > 0 && dl < riga.ScortaMinima)
                {
                    dl = riga.ScortaMinima;
                    riga.Motivi.Add("scorta minima " + quantitaIa(riga.ScortaMinima));
                }
                riga.Fabbisogno = dl;

                double dm = riga.Giacenza;
                // Negative stock counts as zero, so it does not increase the order.
                if (dm < 0)
                {
                    riga.Motivi.Add("giacenza negativa contata zero");
                    dm = 0;
                }
                double dn = dl - dm;
                if (dn > 0)
                {
                    // Items sold by weight are ordered in tenths and skip carton rounding.
                    if (riga.APeso) riga.Quantita = Math.Round(dn, 1);
                    else
                    {
                        int pxc = Math.Max(1, riga.PxC);
                        // Rounds to whole cartons with halves going up: 17 pieces with 6 per
                        // carton gives 2.83, so 3 cartons and 18 pieces; a PxC of 0 or less counts
                        // as 1.
                        riga.Cartoni = (int)Math.Round(dn / pxc, 0, MidpointRounding.AwayFromZero);
                        // When rounding gives no carton but at least one piece is missing and
                        // stock will not last through delivery plus safety days, one carton is
                        // forced.
                        if (riga.Cartoni == 0 && dn >= 1 && dm < dk * (riga.Consegna + riga.Sicurezza))
                        {
                            riga.Cartoni = 1;
                            riga.Motivi.Add("un cartone per non restare senza");
                        }
                        riga.Quantita = riga.Cartoni * pxc;
                    }
                }
                // Days the stock plus the order will last at the adjusted daily rate; 0 when
                // nothing sells.
                riga.GiorniCoperti = dk > 0 ? (dm + riga.Quantita) / dk : 0;
            }

            // Only rows with a positive quantity make up the proposal for the title and supplier
            // notes; te falls back to all rows when none qualify.
            List<DbManager.RigaOrdineIa> ss2 = id.Righe.Where(w => w.Quantita > 0).ToList();
            List<int> te = ss2.Count > 0 ? ss2.Select(s => s.Copertura).Distinct().ToList() : id.Righe.Select(s => s.Copertura).Distinct().ToList();
            t.Titolo = "Proposta d'ordine "
                + (te.Count == 1 ? string.Format("per {0} giorni dopo la consegna", te[0])
                    : "fino alla consegna successiva di ogni fornitore")
                + (i.Count > 0 ? "; " + string.Join("; ", i) : "") + (r.Count > 0 ? "; esclusi " + string.Join(", ", r) : "");
            t.Note.Add(string.Format("Venduto al giorno = media delle ultime {0} settimane nel magazzino, senza i giorni in promozione (dal {1:dd/MM/yyyy}).", b, dataGiornoIa(j)) + (hg.HasValue && hg.Value > j ? string.Format(" Il magazzino vende dal {0:dd/MM/yyyy}: si conta da li'.", dataGiornoIa(hg.Value)) : ""));
            t.Note.Add("Fabbisogno = venduto al giorno x (giorni alla consegna + giorni da coprire + giorni di scorta di sicurezza), con la stagionalita' e l'effetto delle promozioni; si toglie la giacenza e si arrotonda ai cartoni (gli articoli a peso al decimo di kg)." + (h != 0 ? string.Format(" Correzione {0}{1}% sul fabbisogno.", h > 0 ? "+" : "", h) : ""));
            if (e != null) t.Note.Add(string.Format("Consegna tra {0} giorni, come chiesto.", e));
            List<string> to = new List<string>(), tp = new List<string>(), um = new List<string>();
            // Each supplier's note uses its first row, since rows of one supplier share the same
            // delivery data.
            foreach (IGrouping<long, RigaOrdineIa> dmk in ss2.GroupBy(x => x.SupplierId))
            {
                DbManager.RigaOrdineIa dhg = dmk.First();
                DateTime dhh = oggi.Date.AddDays(dhg.Consegna);
                if (dhg.GiorniFornitore != 0)
                    to.Add(string.Format("{0} consegna {1}: arriva {2}, copre {3} giorni ", dhg.Fornitore, giorniSettimanaIa(dhg.GiorniFornitore), dhh.ToString("ddd dd/MM", _dateIa), dhg.Copertura) + string.Format("fino a {0}, scorta {1} giorni", dhh.AddDays(dhg.Copertura).ToString("ddd dd/MM", _dateIa), dhg.Sicurezza));
                else if (dhg.ConsegnaDiBase) um.Add(dhg.Fornitore);
                else if (e == null) tp.Add(string.Format("{0} tra {1} giorni", dhg.Fornitore, dhg.Consegna));
            }
            // Each supplier list is cut to 20 entries, with "..." marking the rest.
            if (to.Count > 0) t.Note.Add("Dai giorni di consegna nell'anagrafica del fornitore: " + string.Join("; ", to.Take(20)) + (to.Count > 20 ? "; ..." : "") + ".");
            if (tp.Count > 0) t.Note.Add("Consegna dal tempo indicato nell'anagrafica del fornitore: " + string.Join(", ", tp.Take(20)) + (tp.Count > 20 ? ", ..." : "") + ".");
            // Suppliers with neither delivery weekdays nor a lead time are listed as using the
            // default one-day delivery.
            if (um.Count > 0) t.Note.Add("Consegna tra " + 1 + " giorno, valore di base: " + string.Join(", ", um.Take(20)) + (um.Count > 20 ? ", ..." : "") + " non ha ne' i giorni ne' il tempo di consegna nell'anagrafica.");
            List<string> wi = new List<string>();
            // The 7 and 2 in these notes are the default coverage and safety days; 2 is the
            // Sicurezza fallback above.
            if (ss2.Any(a => a.CoperturaDiBase)) wi.Add(string.Format("{0} giorni da coprire", 7));
            if (ss2.Any(a => a.SicurezzaDiBase)) wi.Add(string.Format("{0} giorni di scorta di sicurezza", 2));
            if (wi.Count > 0) t.Note.Add("Valori di base, non indicati nella richiesta ne' nell'anagrafica del fornitore: " + string.Join(", ", wi) + ".");
            t.Note.Add(sc ? "Stagionalita' = come cambiavano le vendite del reparto l'anno prima dalle settimane considerate ai giorni da coprire (tra x0,5 e x2)." : "Stagionalita' non calcolata: mancano le vendite dell'anno prima.");
            t.Note.Add("Effetto promo = quanto vendeva in piu' al giorno l'articolo nelle promozioni di vendita dell'ultimo anno (al massimo x5); senza promozioni passate la mediana del reparto, se no x1,5. Contano le promozioni confermate.");
            t.Note.Add("Gli ordini gia' inviati si considerano arrivati: non si tolgono dal fabbisogno. Esclusi gli articoli fuori acquisto, non attivi o senza magazzino.");
            // This note is added only when the movement and purchase-history filters were applied,
            // that is, without an explicit item list.
            if (idArticoli == null) t.Note.Add(string.Format("Solo gli articoli movimentati nel magazzino {0} (dal {1:dd/MM/yyyy}) e gia' ordinati o caricati da un fornitore: ", dia, bb) + "gli articoli nuovi li aggiunge a mano il responsabile del punto vendita.");
            return id;
        }
        #endregion
    }
}
