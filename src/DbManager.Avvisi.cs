/*
 * Produces the promotion stock-shortage notices. It loads the items linked to the given promotions
 * and runs the order calculation on up to 5000 of them. For each item it plays daily demand
 * forward from today against current stock, and finds the first day demand exceeds stock. Items
 * that run out are split into two groups. Each non-empty group becomes one AvvisoModel appended to
 * res.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Common.Service.ServiceModel.Avvisi;
using Common.Service.ServiceModel.LettureIa;
using DbManager.DbOperatons;

namespace DbManager
{
    partial class DbManager
    {
        /// <summary>
        /// Adds nothing to res when promo is empty, when no promotion has item rows, or when the
        /// order calculation returns null; promo IDs must be unique or ToDictionary throws.
        /// </summary>
        private static void senzaMerceAvvisi(SqlConnection cn, List<PromoAvvisi> promo, DateTime oggi, int entro, List<AvvisoModel> res)
        {
            if (promo.Count == 0) return;
            int giornoOggi = giornoIa(oggi);
            Dictionary<long, List<PromoAvvisi>> articoli = new Dictionary<long, List<PromoAvvisi>>();
            Dictionary<long, PromoAvvisi> perID = promo.ToDictionary(k => k.ID);
            // Builds item → promotions from the discount rows; an item in several promotions
            // collects all of them, and perID maps each row's promotion ID back to its
            // PromoAvvisi.
            foreach (object[] k in leggiIa(cn, "SET NOCOUNT ON; " +
                "SELECT DISTINCT D.ID_SellPromo, D.ID_Item " +
                "FROM dbo.SellPromoDiscount D WITH(NOLOCK) " +
                "WHERE D.ID_Item IS NOT NULL AND D.ID_SellPromo IN (" + String.Join(",", promo.Select(s => s.ID)) + ")"))
            {
                long idArticolo = Convert.ToInt64(k[1]);
                if (!articoli.ContainsKey(idArticolo)) articoli[idArticolo] = new List<PromoAvvisi>();
                articoli[idArticolo].Add(perID[Convert.ToInt64(k[0])]);
            }
            if (articoli.Count == 0) return;
            // Keeps at most 5000 items, taking those whose earliest promotion starts soonest
            // first.
            List<long> selezionati = articoli.OrderBy(o => o.Value.Min(m => m.Dal)).Take(5000).Select(s => s.Key).ToList();
            TabellaIa tabella = new TabellaIa();
            CalcoloOrdineIa rilevazione = calcoloOrdineIa(cn, new ParametriAnalisiIa(), oggi, tabella, selezionati);
            if (rilevazione == null) return;
            List<KeyValuePair<RigaOrdineIa, int>> senzaStock = new List<KeyValuePair<RigaOrdineIa, int>>();
            List<KeyValuePair<RigaOrdineIa, int>> civette = new List<KeyValuePair<RigaOrdineIa, int>>();
            Dictionary<long, List<long>> promoArticolo = new Dictionary<long, List<long>>();
            foreach (RigaOrdineIa r in rilevazione.Righe)
            {
                // Looks up by ItemId, so every returned row is expected to be one of the selected
                // items.
                List<PromoAvvisi> promoOk = articoli[r.ItemId];
                // Daily demand is sales times the seasonal factor; items with no positive demand
                // are never short and are skipped.
                double nelGiorno = r.Venduto * r.Stagione;
                if (nelGiorno <= 0) continue;
                int fine = promoOk.Max(m => m.Al);
                double disponibile = Math.Max(0, r.Giacenza);
                double servito = 0;
                int? primaRottura = null;
                // Walks day by day up to the last promotion end, scaling demand by EffettoStimato
                // on days any promotion covers; e.g. stock 10, demand 2, effect 3 on promo days:
                // day one gives 6, day two 12 > 10, so the shortage is on day two.
                for (int d = giornoOggi; d <= fine; d++)
                {
                    servito += promoOk.Any(a => a.Dal <= d && a.Al >= d) ? nelGiorno * r.EffettoStimato : nelGiorno;
                    if (servito <= disponibile) continue;
                    primaRottura = d;
                    break;
                }
                if (primaRottura == null) continue;
                promoArticolo[r.ItemId] = promoOk.Select(s => s.ID).ToList();
                // A promotion that has already started counts as running; if that holds and stock
                // runs out before today plus the delivery lead time, the item goes to the
                // out-of-stock list, otherwise to the scarce-stock list.
                bool rimane = promoOk.Any(a => a.Dal <= giornoOggi);
                (rimane && primaRottura < giornoOggi + r.Consegna ? senzaStock : civette).Add(new KeyValuePair<RigaOrdineIa, int>(r, primaRottura.Value));
            }
            aggiungiSenzaMerceAvvisi(res, TipoAvviso.AppPromoSenzaMerce, LivelloAvviso.Rischio, entro, senzaStock, promoArticolo);
            aggiungiSenzaMerceAvvisi(res, TipoAvviso.AppPromoMerceScarsa, LivelloAvviso.Attenzione, entro, civette, promoArticolo);
        }

        /// <summary>
        /// Orders rows by shortage day, then description, so Data and Esempio come from the
        /// earliest shortage; item codes are distinct, non-empty and capped at 500, and each row
        /// gives one Casi key built with its lowest promotion ID.
        /// </summary>
        private static void aggiungiSenzaMerceAvvisi(List<AvvisoModel> res, TipoAvviso tipo, LivelloAvviso livello, int giorni, List<KeyValuePair<RigaOrdineIa, int>> righe, Dictionary<long, List<long>> promoArticolo)
        {
            if (righe.Count == 0) return;
            List<KeyValuePair<RigaOrdineIa, int>> trovati = righe.OrderBy(o => o.Value).ThenBy(o => o.Key.Descrizione).ToList();
            res.Add(new AvvisoModel()
            {
                Tipo = tipo,
                Livello = livello,
                Numero = trovati.Count,
                Giorni = giorni,
                Data = dataGiornoIa(trovati[0].Value),
                Esempio = trovati[0].Key.Descrizione,
                Articoli = trovati.Select(s => s.Key.Codice).Where(w => w.Length > 0).Distinct().Take(500).ToArray(),
                Promozioni = trovati.SelectMany(s => promoArticolo[s.Key.ItemId]).Distinct().ToArray(),
                Casi = trovati.Select(s => casoArticoloPromoAvvisi(s.Key.ItemId, promoArticolo[s.Key.ItemId].Min())).ToArray(),
            });
        }

        /// <summary>
        /// Shifts the item ID up 24 bits and XORs in the low 24 bits of the promotion ID, e.g. item
        /// 5, promotion 3 gives 0x5000003; promotion IDs that differ only above bit 23 give the
        /// same key.
        /// </summary>
        private static long casoArticoloPromoAvvisi(long articolo, long promozione)
        {
            return (articolo << 24) ^ (promozione & 0xFFFFFF);
        }
    }
}
