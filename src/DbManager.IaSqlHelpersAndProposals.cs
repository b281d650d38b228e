/*
 * Read-only helpers and queries over the production tables, used to build the AI analysis tables
 * and the order and promotion proposals. Filter names and item searches are resolved to ID lists
 * through parameterised LIKE queries, and `leggiIa` runs them. Each row comes back as an object
 * array with nulls in place of DBNull. A problem is reported by setting `TabellaIa.Errore` and
 * returning null, and callers read that message back as their `problema` output. The order
 * proposal runs `calcoloOrdineIa`, keeps the rows with a positive quantity and formats them with
 * the number and text helpers into columns, a total row and notes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbManager;
using Common.Model;
using Common.Service.ServiceModel;
using Common.Service.ServiceModel.LettureIa;
using Common.Enum;
using DbManager.DbOperatons;
using System.Data;
using System.Data.SqlClient;

namespace DbManager
{
    /// <summary>
    /// Letture in sola consultazione delle tabelle gia' maturate per la produzione, per chi fa le analisi con l'IA.
    /// Non scrivono mai sul database di produzione e non toccano il registro, le giacenze ne' i pagamenti.
    /// </summary>
    public partial class DbManager
    {
        #region helpers condivisi

        /// <summary>
        /// Resolves each requested name to the IDs of rows whose column contains it. It returns
        /// null both when no names are given (no filter) and on failure; only on failure is
        /// `t.Errore` set. The matched names are appended to `descrizione`.
        /// </summary>
        static List<long> vociIa(SqlConnection cn, string tabella, string colonna, string cosa, string[] nomi, TabellaIa t, List<string> descrizione)
        {
            // Blank entries are dropped, and names that differ only in case or surrounding spaces
            // count once.
            var distinti = (nomi ?? new string[0]).Where(w => !string.IsNullOrWhiteSpace(w)).Select(s => s.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (distinti.Count == 0) return null;
            var voci = new Dictionary<long, string>();
            foreach (var nome in distinti)
            {
                // It fetches 51 rows, one more than the 50 allowed, so that the check below can
                // tell when there are too many matches.
                var righe = leggiIa(cn, $"SET NOCOUNT ON; SELECT TOP ({51}) ID, {colonna} FROM dbo.{tabella} WITH(NOLOCK) " +
                    $"WHERE {colonna} LIKE @n ORDER BY {colonna}",
                    new SqlParameter("@n", SqlDbType.NVarChar, 200) { Value = "%" + likeIa(nome) + "%" });

                // se c'e' un nome esattamente uguale, si prende quello solo: "parmigiano" non prende anche "grattugia parmigiano"
                var esatte = righe.Where(w => string.Equals(testoCellaIa(w[1]), nome, StringComparison.OrdinalIgnoreCase)).ToList();
                // An exact match replaces the partial ones; if there is none, every partial match
                // is kept.
                if (esatte.Count > 0) righe = esatte;

                if (righe.Count == 0)
                {
                    // When nothing matches, up to 100 existing names are listed so the caller can
                    // choose one. A count of exactly 100 is shown as "the first 100".
                    var esistono = leggiIa(cn, $"SET NOCOUNT ON; SELECT TOP 100 {colonna} FROM dbo.{tabella} WITH(NOLOCK) " +
                        $"WHERE ISNULL({colonna}, '') <> '' ORDER BY {colonna}");
                    t.Errore = $"{cosa}: nessun nome contiene \"{nome}\"." + (esistono.Count == 0 ? "" :
                        " Nomi esistenti" + (esistono.Count == 100 ? " (i primi 100)" : "") + ": " +
                        string.Join(", ", esistono.Select(s => testoCellaIa(s[0]))) + ".");
                    return null;
                }
                if (righe.Count > 50)
                {
                    t.Errore = $"{cosa}: \"{nome}\" e' nel nome di troppe voci, indicare un nome piu' preciso.";
                    return null;
                }
                // Keying by ID merges the same row when two requested names both match it.
                foreach (var r in righe) voci[Convert.ToInt64(r[0])] = testoCellaIa(r[1]);
            }
            // Only distinct display names go into the description, even when several IDs share one
            // name.
            descrizione.Add($"{cosa.ToLowerInvariant()} {string.Join(", ", voci.Values.Distinct())}");
            return voci.Keys.ToList();
        }

        /// <summary>Gli articoli cercati con codice preciso, barcode o parole della descrizione.</summary>
        static List<long> articoliFiltroIa(SqlConnection cn, string[] articoli, TabellaIa t, List<string> descrizione)
        {
            // Same contract as `vociIa`: null with no error means no item filter, and null with
            // `t.Errore` set means failure.
            var distinti = (articoli ?? new string[0]).Where(w => !string.IsNullOrWhiteSpace(w)).Select(s => s.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (distinti.Count == 0) return null;
            var voci = new Dictionary<long, string>();
            foreach (var testo in distinti)
            {
                // It asks for 501 rows so that more than 500 matches can be detected.
                var righe = cercaArticoliIa(cn, testo, 500 + 1);
                if (righe.Count == 0)
                {
                    t.Errore = $"Articoli: nessun codice, barcode o descrizione corrisponde a \"{testo}\".";
                    return null;
                }
                if (righe.Count > 500)
                {
                    t.Errore = $"Articoli: \"{testo}\" corrisponde a troppi articoli (oltre {500}), usare parole piu' precise o filtrare per reparto o categoria.";
                    return null;
                }
                foreach (var r in righe) voci[Convert.ToInt64(r[0])] = $"{testoCellaIa(r[1])} {testoCellaIa(r[2])}".Trim();
            }
            // The limit is checked again on the union. For example, two search texts with 300
            // different items each give 600 and fail here, although each passed alone.
            if (voci.Count > 500)
            {
                t.Errore = $"Troppi articoli in tutto (oltre {500}): usare parole piu' precise.";
                return null;
            }
            // Up to 5 items are listed by code and description; more are summarised as a count
            // plus the quoted search texts.
            descrizione.Add(voci.Count <= 5 ? $"articoli {string.Join(", ", voci.Values)}" : $"{voci.Count} articoli per " + string.Join(", ", distinti.Select(s => $"\"{s}\"")));
            return voci.Keys.ToList();
        }

        /// <summary>Un articolo si cerca per intero sul codice o il barcode, poi sulle parole della descrizione, tutte presenti: cosi' "parmigiano 2 kg" trova "PARMIGIANO GRATUGGIATO 2 KG".</summary>
        static List<object[]> cercaArticoliIa(SqlConnection cn, string testo, int quanti)
        {
            // An exact code or barcode match wins outright. The text is cut to 50 characters to
            // fit the VarChar(50) parameter.
            var esatti = leggiIa(cn, $"SET NOCOUNT ON; SELECT TOP ({quanti}) I.ID, RTRIM(I.ItemCode), I.Description FROM dbo.Items I WITH(NOLOCK) " +
                "WHERE I.ItemCode = @t OR I.ID IN (SELECT B.ItemId FROM dbo.Barcodes B WITH(NOLOCK) WHERE B.Barcode = @t) ORDER BY I.Description",
                new SqlParameter("@t", SqlDbType.VarChar, 50) { Value = testo.Length > 50 ? testo.Substring(0, 50) : testo });
            if (esatti.Count > 0) return esatti;
            // At most 8 words are used, and every one must appear in the description (AND of
            // LIKEs).
            var parole = testo.Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Take(8).ToArray();
            // A text made only of separators gives no words, and the empty exact-match list is
            // returned.
            if (parole.Length == 0) return esatti;
            return leggiIa(cn, $"SET NOCOUNT ON; SELECT TOP ({quanti}) I.ID, RTRIM(I.ItemCode), I.Description FROM dbo.Items I WITH(NOLOCK) WHERE " +
                string.Join(" AND ", parole.Select((s, i) => $"I.Description LIKE @p{i}")) + " ORDER BY I.Description",
                parole.Select((s, i) => new SqlParameter($"@p{i}", SqlDbType.VarChar, 60)
                    { Value = "%" + likeIa(s.Length > 50 ? s.Substring(0, 50) : s) + "%" }).ToArray());
        }

        /// <summary>
        /// Runs the SQL on the caller's connection with the shared timeout and materialises every
        /// row into an object array in column order.
        /// </summary>
        static List<object[]> leggiIa(SqlConnection cn, string sql, params SqlParameter[] parametri)
        {
            var righe = new List<object[]>();
            using (var cm = new SqlCommand(sql, cn) { CommandTimeout = SecondiAnalisiIa })
            {
                cm.Parameters.AddRange(parametri);
                using (var rd = cm.ExecuteReader())
                    while (rd.Read())
                    {
                        var riga = new object[rd.FieldCount];
                        rd.GetValues(riga);
                        // Turning DBNull into null lets `numeroIa`, `testoCellaIa` and the other
                        // helpers test only for null.
                        for (int i = 0; i < riga.Length; i++) if (riga[i] is DBNull) riga[i] = null;
                        righe.Add(riga);
                    }
            }
            return righe;
        }

        /// <summary>Elenco dei tipi di riga separati da virgola, per un IN nella query.</summary>
        static string elencoIa(DocumentLineType[] tipi) => string.Join(",", tipi.Select(s => ((int)s).ToString(_numeriIa)));

        /// <summary>Nel LIKE "%", "_" e "[" si proteggono per non trattarli come caratteri jolly, che nei nomi di articoli e clienti ci sono.</summary>
        static string likeIa(string s) => s.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");

        /// <summary>
        /// A null cell counts as 0, so missing amounts add nothing to sums.
        /// </summary>
        static double numeroIa(object v) => v == null ? 0d : Convert.ToDouble(v, _numeriIa);

        /// <summary>Testo per la tabella in arrivo: la barra dei campi non si usa e, se ci fosse, spezzerebbe le colonne.</summary>
        static string testoCellaIa(object v) => (v as string ?? "").Trim().Replace("|", "/");

        /// <summary>
        /// Reads a cell holding ticks. Zero, negative or null gives null, as does a value beyond
        /// `DateTime.MaxValue.Ticks`, which would otherwise make the constructor throw.
        /// </summary>
        static DateTime? dataTicksIa(object v)
        {
            var t = v == null ? 0L : Convert.ToInt64(v);
            return t > 0 && t <= DateTime.MaxValue.Ticks ? new DateTime(t) : (DateTime?)null;
        }

        /// <summary>
        /// Always two decimals: 12.5 gives "12.50".
        /// </summary>
        static string euroIa(double v) => Math.Round(v, 2).ToString("0.00", _numeriIa);

        /// <summary>
        /// A null amount is shown as "-" rather than 0.00, so "no value" stays distinct from zero.
        /// </summary>
        static string euroOVuotoIa(object v) => v == null ? "-" : euroIa(numeroIa(v));

        /// <summary>
        /// Up to three decimals with trailing zeros dropped: 2.5 gives "2.5", 3.0 gives "3".
        /// </summary>
        static string quantitaIa(double v) => Math.Round(v, 3).ToString("0.###", _numeriIa);

        /// <summary>
        /// Null becomes "-"; otherwise one decimal, so 12.34 gives "12.3".
        /// </summary>
        static string percentualeIa(double? v) => v == null ? "-" : Math.Round(v.Value, 1).ToString("0.0", _numeriIa);

        /// <summary>Variazione percentuale della prima delle settimane rispetto alla seconda; vuoto se non si puo' calcolare.</summary>
        static string variazioneIa(double ora, double prima) =>
            Math.Abs(prima) < 0.005 ? "-" : percentualeIa((ora - prima) / Math.Abs(prima) * 100d);

        /// <summary>
        /// Values longer than the declared length are truncated rather than rejected, and null
        /// becomes DBNull.
        /// </summary>
        private static SqlParameter testoIa(string nome, string valore, int lunghezza)
        {
            if (valore != null && valore.Length > lunghezza) valore = valore.Substring(0, lunghezza);
            return new SqlParameter(nome, SqlDbType.NVarChar, lunghezza) { Value = valore ?? (object)DBNull.Value };
        }

        private static SqlParameter parametroIa(string nome, SqlDbType tipo, object valore) =>
            new SqlParameter(nome, tipo) { Value = valore ?? (object)DBNull.Value };

        /// <summary>
        /// The value is rounded to the scale before it is set, so the parameter already carries the
        /// stored precision.
        /// </summary>
        private static SqlParameter numeroIa(string nome, decimal? valore, byte precisione, byte scala) =>
            new SqlParameter(nome, SqlDbType.Decimal) { Precision = precisione, Scale = scala, Value = valore == null ? (object)DBNull.Value : Math.Round(valore.Value, scala) };

        #endregion

        #region Ordine da proporre

        /// <summary>
        /// Parameters that are null are replaced by defaults, and today's date drives the
        /// calculation. `problema` always receives `t.Errore`, and a null calculation yields a null
        /// result.
        /// </summary>
        OrderModel[] Interfaces.IDbLettureIa.OrdiniIa(ParametriAnalisiIa parametri, out string problema)
        {
            using (var db = new DatabaseEntities(useCashNetworkConnection: true, tRaw: 180))
            {
                var t = new TabellaIa();
                var cn = (SqlConnection)db.Database.Connection;
                var c = calcoloOrdineIa(cn, parametri ?? new ParametriAnalisiIa(), DateTime.Today, t, null);
                problema = t.Errore;
                return c == null ? null : ordiniDaCalcoloIa(db, c);
            }
        }

        /// <summary>
        /// Besides the error from the calculation, an empty result is turned into its own message,
        /// so the caller never gets a promotion with no items.
        /// </summary>
        SellPromoModel Interfaces.IDbLettureIa.PromozioneIa(ParametriAnalisiIa parametri, out string problema)
        {
            using (var db = new DatabaseEntities(useCashNetworkConnection: true, tRaw: 180))
            {
                var t = new TabellaIa();
                var cn = (SqlConnection)db.Database.Connection;
                var c = calcoloPromozioneIa(cn, parametri ?? new ParametriAnalisiIa(), DateTime.Today, t);
                problema = t.Errore;
                if (c == null) return null;
                if (c.Righe.Count == 0)
                {
                    problema = "Nessun articolo da mettere in promozione con questi criteri.";
                    return null;
                }
                return promozioneDaCalcoloIa(c);
            }
        }

        /// <summary>
        /// Builds the order proposal table from the calculation. If the calculation fails, the
        /// table carries only the error.
        /// </summary>
        private static TabellaIa propostaOrdineIa(SqlConnection cn, ParametriAnalisiIa p, DateTime oggi)
        {
            var t = new TabellaIa();
            var c = calcoloOrdineIa(cn, p, oggi, t, null);
            if (c == null) return t;
            // Only items with a positive quantity are proposed, sorted by supplier, department and
            // description, so each supplier's lines stay together.
            var righe = c.Righe.Where(w => w.Quantita > 0).OrderBy(o => o.Fornitore).ThenBy(o => o.Reparto).ThenBy(o => o.Descrizione).ToList();
            t.Colonne = new[] { "Fornitore", "Codice", "Descrizione", "Reparto", "Giacenza", "Venduto al giorno", "Effetto promo", "Stagionalita", "Fabbisogno",
                "Pezzi per cartone", "Cartoni", "Quantita", "Costo unitario", "Importo", "Giorni coperti", "Motivo" };
            // `RigheTotali` counts every proposed item, while the rows shown are capped by
            // `righeIa(p)`.
            t.RigheTotali = righe.Count;
            foreach (var r in righe.Take(righeIa(p)))
                t.Righe.Add(new[] { r.Fornitore, r.Codice, r.Descrizione, r.Reparto, quantitaIa(r.Giacenza), quantitaIa(Math.Round(r.Venduto, 2)),
                    r.GiorniPromo > 0 ? $"x{r.Effetto.ToString("0.0", _numeriIa)} per {r.GiorniPromo} giorni" : "-",
                    Math.Abs(r.Stagione - 1d) < 0.005 ? "-" : $"x{r.Stagione.ToString("0.00", _numeriIa)}",
                    quantitaIa(Math.Round(r.Fabbisogno, 1)), r.APeso ? "-" : Math.Max(1, r.PxC).ToString(_numeriIa), r.APeso ? "-" : r.Cartoni.ToString(_numeriIa),
                    quantitaIa(r.Quantita), costoIa(r.CostoUnitario) + (r.InPromoAcquisto ? " (promo)" : ""), euroIa(r.Importo),
                    r.Venduto > 0 ? Math.Round(r.GiorniCoperti).ToString(_numeriIa) : "-", string.Join("; ", r.Motivi) });
            // The total row has 16 cells to match the columns; the summed amount sits in the 14th,
            // under "Importo".
            if (righe.Count > 0)
                t.Totale = new[] { "TOTALE", $"{righe.Count} articoli", "", "", "", "", "", "", "", "", "", "", "", euroIa(righe.Sum(s => s.Importo)), "", "" };
            // Groups the proposed lines into orders: per supplier, or per supplier and department
            // when `c.PerReparto` is set.
            var gruppi = gruppiOrdineIa(righe, c.PerReparto);
            // Only the first 20 orders are named; the rest are shown as "...".
            if (gruppi.Count > 1)
                t.Note.Add($"{gruppi.Count} ordini, " + (c.PerReparto ? "uno per fornitore e reparto, come chiesto: " : "uno per fornitore con tutti i suoi reparti: ") +
                    string.Join("; ", gruppi.Take(20).Select(s => $"{s.First().Fornitore}" + (c.PerReparto ? " " + s.First().Reparto : "") + $" {s.Count()} articoli {euroIa(s.Sum(x => x.Importo))} euro")) +
                    (gruppi.Count > 20 ? "; ..." : "") + ".");
            else if (c.PerReparto && righe.Count > 0)
                t.Note.Add("Un ordine solo: gli articoli da ordinare sono di un fornitore e di un reparto.");
            // Items without sales are counted over all examined items, not only the ones to order.
            int senzaVendite = c.Righe.Count(w => w.Venduto <= 0);
            t.Note.Add($"Articoli esaminati {c.Righe.Count}, da ordinare {righe.Count}" +
                (senzaVendite > 0 ? $", senza vendite nelle settimane considerate {senzaVendite} (non si ordinano, salvo la scorta minima)" : "") + ".");
            return t;
        }

        #endregion
    }
}
