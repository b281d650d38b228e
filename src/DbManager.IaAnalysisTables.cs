/*
 * Builds the result tables of the analyses: an item catalogue, current stock, stock items with no
 * recent movements of ledger type 4, and open lots near expiry. It also has helpers that format
 * movement rows and period labels, check a date range, validate a choice parameter and cap the
 * number of rows. Each table builder follows the same path. It creates a TabellaIa and resolves
 * filters through vociIa or a text search, stopping as soon as Errore is set. It then concatenates
 * numeric IDs into IN lists, reads rows with leggiIa, and fills Titolo, Colonne, RigheTotali, the
 * capped Righe and, in some builders, Totale and Note. The TabellaIa is shared along the way:
 * helpers record the first error in its Errore, and callers must check it before using any result.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Common;
using DbManager.Interfaces;
using System.Data;
using System.Web;
using StandardHelper;
using Common.Service.ServiceModel; 
using Z.EntityFramework.Plus;
using Common.Service.ServiceModel.LettureIa;
/// <summary>
/// L'interfaccia permette di creare un tunnel attraverso il quale poter dialogare con il server database
/// </summary>
namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry,
        IDbCashCategories, IDbCap, 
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
        IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig,
        IDbAdvancedStatistics, IDbSuppliers,
        IDbUser,
        IDbDepartment, IDbPaymentMethods, IDbImportsBuffer,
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
        /// <summary>Valori di una riga di movimento; se richiesto il confronto, anche prima e variazione</summary>
        private static IEnumerable<string> valoriMovimentoIa(RigaMovimentoIa r, bool vendite, bool confronto)
        {
            // Quantity and document count come first in both branches. The number and order of
            // values must match the table's columns: 7 values for sales, 10 for sales with a
            // comparison, 4 for the other branch and 6 for it with a comparison.
            var valori = new List<string> { quantitaIa(r.Quantita), r.Documenti.ToString(_numeriIa) };
            if (vendite)
            {
                // The margin percentage is left empty when the taxable amount is under half a cent
                // in absolute value, which avoids dividing by almost zero. For example, Imponibile
                // 200 and Margine 50 give 25.
                valori.AddRange(new[]
                {
                    euroIa(r.Totale), euroIa(r.Imponibile), euroIa(r.Costo), euroIa(r.Margine),
                    percentualeIa(Math.Abs(r.Imponibile) < 0.005 ? (double?)null : r.Margine / r.Imponibile * 100.0)
                });
                // With a comparison but no previous-period row, three dashes keep the column count
                // the same as when Prima exists.
                if (confronto)
                    valori.AddRange(r.Prima == null
                        ? new[] { "-", "-", "-" }
                        : new[] { euroIa(r.Prima.Totale), euroIa(r.Prima.Margine), variazioneIa(r.Totale, r.Prima.Totale) });
            }
            else
            {
                // This branch puts the taxable amount before the total, the reverse of the sales
                // branch, and it has no cost or margin.
                valori.AddRange(new[] { euroIa(r.Imponibile), euroIa(r.Totale) });
                // Here the comparison is made on the taxable amount, not on the total.
                if (confronto)
                    valori.AddRange(r.Prima == null
                        ? new[] { "-", "-" }
                        : new[] { euroIa(r.Prima.Imponibile), variazioneIa(r.Imponibile, r.Prima.Imponibile) });
            }
            return valori;
        }

        /// <summary>Testo della colonna periodo: giorno della settimana, ora o mese e anno</summary>
        private static string periodoTestoIa(string tempo, RigaMovimentoIa r)
        {
            // Hour rows are checked before Periodo because they use Ora alone. For example, Ora 9
            // gives "09:00-09:59", and a null Ora gives an empty cell.
            if (tempo == "ora") return r.Ora == null ? "" : $"{r.Ora:00}:00-{r.Ora:00}:59";
            // Any grouping other than hour needs Periodo; a row without it gets an empty cell.
            if (r.Periodo == null) return "";
            var d = r.Periodo.Value;
            switch (tempo)
            {
                case "anno": return d.ToString("yyyy", _numeriIa);
                case "mese": return d.ToString("yyyy-MM", _numeriIa);
                case "settimana": return "settimana dal " + d.ToString("yyyy-MM-dd", _numeriIa);
                // Any other grouping, such as by day, shows the date followed by the short weekday
                // name in the _dateIa culture.
                default: return d.ToString("yyyy-MM-dd", _numeriIa) + " " + d.ToString("ddd", _dateIa);
            }
        }

        /// <summary>Catalogo degli articoli: reparti, categorie, giacenze, costi e prezzi</summary>
        private static TabellaIa articoliIa(SqlConnection cn, ParametriAnalisiIa p)
        {
            var t = new TabellaIa();
            var righe = righeIa(p);
            // The catalogue has no way to list everything, so a search text is required. Without
            // it, only the error is returned.
            if (string.IsNullOrWhiteSpace(p.Testo))
            {
                t.Errore = "Indicare codice, barcode o parole della descrizione (testo).";
                return t;
            }
            var descrizioni = new List<string>();
            // vociIa may set t.Errore and add filter descriptions for the title. A null result
            // means no department filter.
            var reparti = vociIa(cn, "Departments", "Department", "Reparti", p.Reparti, t, descrizioni);
            if (t.Errore != null) return t;
            // The search asks for 501 matches so that more than 500 can be detected. Only the
            // numeric ID in the first column is kept.
            var ritorno = cercaArticoliIa(cn, p.Testo.Trim(), 501).Select(r => Convert.ToInt64(r[0])).ToList();
            // Title and columns are set before the empty-result return, so a search with no
            // matches still yields a labelled, empty table.
            t.Titolo = "Articoli per \"" + p.Testo.Trim() + "\"" + (descrizioni.Count > 0 ? "; " + string.Join("; ", descrizioni) : "");
            t.Colonne = new[] { "Codice", "Descrizione", "Reparto", "Categoria", "Prezzo di vendita", "Ultimo costo", "Costo medio", "Giacenza", "Scorta minima", "Promozione" };
            if (ritorno.Count == 0) return t;
            // Unlike in giacenzeIa, too many matches is only a note here; the query below keeps
            // just the first 500 IDs.
            if (ritorno.Count > 500) t.Note.Add($"Piu' di {500} articoli trovati: usare un testo piu' preciso.");
            // The IDs come from Convert.ToInt64, so they are concatenated as numbers. The price
            // comes from the price group set as default in ServerConfig. Costs come from the
            // default warehouse when it has a row, otherwise from the lowest WarehouseId. Stock is
            // summed over all warehouses. The department filter can drop matched items.
            string sql = "SET NOCOUNT ON; " +
                "SELECT RTRIM(I.ItemCode), I.Description, Dep.Department, Cat.Category, PT.Price, IC.LastCost, IC.AvgCost, " +
                    "(SELECT SUM(ST.Quantity) FROM dbo.ItemStocks ST WITH(NOLOCK) WHERE ST.ItemId = I.ID), I.SMin, I.Promo " +
                "FROM dbo.Items I WITH(NOLOCK) " +
                "LEFT JOIN dbo.Departments Dep WITH(NOLOCK) ON Dep.ID = I.Department " +
                "LEFT JOIN dbo.ItemsCategories Cat WITH(NOLOCK) ON Cat.ID = I.Category " +
                "OUTER APPLY (SELECT TOP 1 P.Price FROM dbo.PriceTable P WITH(NOLOCK) WHERE P.ItemID = I.ID " +
                    "AND P.PriceGroupID = (SELECT TOP 1 DefaultPriceGroup FROM dbo.ServerConfig WITH(NOLOCK))) PT " +
                "OUTER APPLY (SELECT TOP 1 C.LastCost, C.AvgCost FROM dbo.ItemsCost C WITH(NOLOCK) WHERE C.ItemId = I.ID " +
                    "ORDER BY CASE WHEN C.WarehouseId = (SELECT TOP 1 DefaultWarehouse FROM dbo.ServerConfig WITH(NOLOCK)) THEN 0 ELSE 1 END, C.WarehouseId) IC " +
                "WHERE I.ID IN (" + string.Join(",", ritorno.Take(500)) + ")" +
                (reparti != null ? " AND I.Department IN (" + string.Join(",", reparti) + ")" : "") + " ORDER BY I.Description";
            var dati = leggiIa(cn, sql);
            // RigheTotali counts every row read, while Righe holds at most the number returned by
            // righeIa.
            t.RigheTotali = dati.Count;
            foreach (var r in dati.Take(righe))
                t.Righe.Add(new[] { testoCellaIa(r[0]), testoCellaIa(r[1]), testoCellaIa(r[2]), testoCellaIa(r[3]), euroOVuotoIa(r[4]), euroOVuotoIa(r[5]), euroOVuotoIa(r[6]), quantitaIa(numeroIa(r[7])), numeroIa(r[8]) > 0 ? quantitaIa(numeroIa(r[8])) : "-", r[9] is bool b && b ? "si" : "no" });
            t.Note.Add("Prezzo del listino di vendita principale; costi del magazzino principale; giacenza di tutti i magazzini.");
            return t;
        }

        /// <summary>Giacenze attuali: sommando i magazzini, con magazzino, reparto, categoria o articolo, valore al costo medio</summary>
        private static TabellaIa giacenzeIa(SqlConnection cn, ParametriAnalisiIa p)
        {
            var t = new TabellaIa();
            // An unknown sort word sets Errore but still returns "valore". The check right after
            // returns that error before any query runs.
            var ordine = sceltaIa(p.Ordina, "valore", "ordina", t, new[] { "valore", "quantita", "descrizione" });
            var righe = righeIa(p);
            if (t.Errore != null) return t;
            var cond = new List<string>();
            var desc = new List<string>();
            string joinWarehouse = "";
            var ricerca = vociIa(cn, "Departments", "Department", "Reparti", p.Reparti, t, desc);
            if (ricerca != null) cond.Add("I.Department IN (" + string.Join(",", ricerca) + ")");
            // Each later filter runs only while there is no error, so the first error is the one
            // reported.
            if (t.Errore == null && (ricerca = vociIa(cn, "ItemsCategories", "Category", "Categorie", p.Categorie, t, desc)) != null)
                cond.Add("I.Category IN (" + string.Join(",", ricerca) + ")");
            // The warehouse filter goes inside the stock CTE, not into cond. It limits which stock
            // is summed, not which items are listed.
            if (t.Errore == null && (ricerca = vociIa(cn, "Warehouses", "Warehouse", "Magazzini", p.Magazzini, t, desc)) != null)
                joinWarehouse = "WHERE ST.WarehouseId IN (" + string.Join(",", ricerca) + ") ";
            if (t.Errore == null && !string.IsNullOrWhiteSpace(p.Testo))
            {
                // Here zero matches or more than 500 matches is an error, because the text is a
                // filter, not the whole request.
                var ritorno = cercaArticoliIa(cn, p.Testo.Trim(), 501).Select(r => Convert.ToInt64(r[0])).ToList();
                if (ritorno.Count == 0) t.Errore = $"Articoli: nessun codice, barcode o descrizione corrisponde a \"{p.Testo.Trim()}\".";
                else if (ritorno.Count > 500) t.Errore = $"\"{p.Testo.Trim()}\" corrisponde a troppi articoli: usare un testo piu' preciso o filtrare per reparto o categoria.";
                else { cond.Add("I.ID IN (" + string.Join(",", ritorno) + ")"); desc.Add($"articoli per \"{p.Testo.Trim()}\""); }
            }
            if (t.Errore != null) return t;
            // A null flag counts as false.
            var sottoScorta = p.SottoScorta == true;
            var negative = p.Negative == true;
            if (sottoScorta) cond.Add("I.SMin > 0 AND ISNULL(G.Q, 0) < I.SMin");
            if (negative) cond.Add("G.Q < 0");
            // Without either flag, items with zero stock or no stock rows are left out. With both
            // flags, both conditions must hold.
            if (!sottoScorta && !negative) cond.Add("ISNULL(G.Q, 0) <> 0");
            // S sums stock per item and warehouse. G multiplies each warehouse quantity by that
            // warehouse's average cost and adds the products per item. SenzaCosto counts
            // warehouses with stock but no cost. For example, 10 units at 2 in one warehouse and 5
            // at 4 in another give Q 15, Valore 40, and an average cost of 40/15 ≈ 2.67.
            string sql = "SET NOCOUNT ON; WITH S AS " +
                "(SELECT ST.ItemId, ST.WarehouseId, SUM(ST.Quantity) AS Q FROM dbo.ItemStocks ST WITH(NOLOCK) " + joinWarehouse +
                "GROUP BY ST.ItemId, ST.WarehouseId), " +
                "G AS (SELECT S.ItemId, SUM(S.Q) AS Q, SUM(S.Q * ISNULL(C.AvgCost, 0)) AS Valore, " +
                    "SUM(CASE WHEN S.Q <> 0 AND ISNULL(C.AvgCost, 0) = 0 THEN 1 ELSE 0 END) AS SenzaCosto " +
                    "FROM S OUTER APPLY (SELECT TOP 1 X.AvgCost FROM dbo.ItemsCost X WITH(NOLOCK) " +
                        "WHERE X.ItemId = S.ItemId AND X.WarehouseId = S.WarehouseId) C GROUP BY S.ItemId) " +
                "SELECT RTRIM(I.ItemCode), I.Description, Dep.Department, ISNULL(G.Q, 0), ISNULL(G.Valore, 0), I.SMin, ISNULL(G.SenzaCosto, 0) " +
                    "FROM dbo.Items I WITH(NOLOCK) LEFT JOIN G ON G.ItemId = I.ID LEFT JOIN dbo.Departments Dep WITH(NOLOCK) ON Dep.ID = I.Department " +
                    "WHERE " + string.Join(" AND ", cond);
            var dati = leggiIa(cn, sql);
            // Any sort value other than "quantita" or "descrizione", which after validation can
            // only be "valore", sorts by value from highest to lowest.
            IEnumerable<object[]> ordinati = ordine == "quantita" ? dati.OrderByDescending(o => numeroIa(o[3]))
                : ordine == "descrizione" ? dati.OrderBy(o => testoCellaIa(o[1]))
                : dati.OrderByDescending(o => numeroIa(o[4]));
            t.Titolo = "Giacenze attuali" + (sottoScorta ? " sotto la scorta minima" : "") + (negative ? " negative" : "")
                + (desc.Count > 0 ? "; " + string.Join("; ", desc) : "");
            t.Colonne = new[] { "Codice", "Descrizione", "Reparto", "Giacenza", "Costo medio", "Valore", "Scorta minima" };
            t.RigheTotali = dati.Count;
            foreach (var r in ordinati.Take(righe))
            {
                var quantita = numeroIa(r[3]);
                var valore = numeroIa(r[4]);
                // The average cost column is worked out as value divided by quantity. It is "-"
                // when the quantity is practically zero, so the division never uses zero.
                t.Righe.Add(new[] { testoCellaIa(r[0]), testoCellaIa(r[1]), testoCellaIa(r[2]), quantitaIa(quantita),
                    Math.Abs(quantita) < 0.0005 ? "-" : euroIa(valore / quantita), euroIa(valore), numeroIa(r[5]) > 0 ? quantitaIa(numeroIa(r[5])) : "-" });
            }
            // The total row appears only with two or more items. It sums the value of every row
            // read, not just the rows shown.
            if (dati.Count > 1) t.Totale = new[] { "TOTALE", $"{dati.Count} articoli", "", "", "", euroIa(dati.Sum(s => numeroIa(s[4]))), "" };
            t.Note.Add("Valore = giacenza x costo medio di ogni magazzino" + (joinWarehouse == "" ? ", tutti i magazzini sommati." : "."));
            // The count of stock entries without a cost also covers all rows, including those
            // beyond the row limit.
            int senzaCosto = dati.Sum(s => Convert.ToInt32(s[6]));
            if (senzaCosto > 0) t.Note.Add($"{senzaCosto} giacenze di articoli senza costo medio: il loro valore conta zero.");
            return t;
        }

        /// <summary>Articoli in giacenza senza vendite da un certo numero di giorni: il valore al costo medio come le giacenze</summary>
        private static TabellaIa articoliFermiIa(SqlConnection cn, ParametriAnalisiIa p, DateTime oggi)
        {
            var t = new TabellaIa();
            // The number of days is kept between 1 and MaxGiorniIa, with a default of 60.
            var giorni = Math.Max(1, Math.Min(MaxGiorniIa, p.Giorni ?? 60));
            var righe = righeIa(p);
            var cond = new List<string>();
            var desc = new List<string>();
            // The warehouse filter needs two fragments: one for the stock CTE and one for the
            // ledger subquery, so that stock and last movement refer to the same warehouses.
            string joinWarehouse = "", joinWarehouseLog = "";
            var ricerca = vociIa(cn, "Departments", "Department", "Reparti", p.Reparti, t, desc);
            if (ricerca != null) cond.Add("I.Department IN (" + string.Join(",", ricerca) + ")");
            if (t.Errore == null && (ricerca = vociIa(cn, "Warehouses", "Warehouse", "Magazzini", p.Magazzini, t, desc)) != null)
            {
                joinWarehouse = "WHERE ST.WarehouseId IN (" + string.Join(",", ricerca) + ") ";
                joinWarehouseLog = " AND L.WarehouseId IN (" + string.Join(",", ricerca) + ")";
            }
            if (t.Errore != null) return t;
            // The threshold is midnight of oggi minus giorni. With the default 60, an item
            // qualifies when its last type-4 movement falls before midnight 60 days ago.
            var soglia = oggi.Date.AddDays(-giorni);
            // With no type-4 movement, the creation date is used; with neither, 0 is used. So
            // items never moved are listed only if they were created before the threshold.
            cond.Add("ISNULL(U.Ultima, ISNULL(I.CreationDate, 0)) < @soglia");
            string sql = "SET NOCOUNT ON; WITH S AS " +
                "(SELECT ST.ItemId, ST.WarehouseId, SUM(ST.Quantity) AS Q FROM dbo.ItemStocks ST WITH(NOLOCK) " + joinWarehouse +
                "GROUP BY ST.ItemId, ST.WarehouseId), " +
                "G AS (SELECT S.ItemId, SUM(S.Q) AS Q, SUM(S.Q * ISNULL(C.AvgCost, 0)) AS Valore " +
                    "FROM S OUTER APPLY (SELECT TOP 1 X.AvgCost FROM dbo.ItemsCost X WITH(NOLOCK) " +
                        "WHERE X.ItemId = S.ItemId AND X.WarehouseId = S.WarehouseId) C GROUP BY S.ItemId HAVING SUM(S.Q) > 0) " +
                "SELECT RTRIM(I.ItemCode), I.Description, Dep.Department, G.Q, G.Valore, U.Ultima " +
                    "FROM G JOIN dbo.Items I WITH(NOLOCK) ON I.ID = G.ItemId LEFT JOIN dbo.Departments Dep WITH(NOLOCK) ON Dep.ID = I.Department " +
                    $"OUTER APPLY (SELECT MAX(L.EntryDate) AS Ultima FROM dbo.ItemLeadgerEntry L WITH(NOLOCK) " +
                        $"WHERE L.ItemId = G.ItemId AND L.EntryType = 4{joinWarehouseLog}) U " +
                    "WHERE " + string.Join(" AND ", cond);
            // The threshold is sent as DateTime ticks in a BigInt, so EntryDate and CreationDate
            // are compared as tick counts.
            var dati = leggiIa(cn, sql, new SqlParameter("@soglia", SqlDbType.BigInt) { Value = soglia.Ticks });
            t.Titolo = $"Articoli in giacenza senza vendite da almeno {giorni} giorni (dal {soglia:dd/MM/yyyy})" + (desc.Count > 0 ? "; " + string.Join("; ", desc) : "");
            t.Colonne = new[] { "Codice", "Descrizione", "Reparto", "Giacenza", "Valore", "Ultima vendita", "Giorni senza vendite" };
            t.RigheTotali = dati.Count;
            foreach (var r in dati.OrderByDescending(o => numeroIa(o[4])).Take(righe))
            {
                // An item with no type-4 movement shows "mai venduto" and "-". Otherwise the days
                // are whole calendar days between the two dates.
                var ultima = dataTicksIa(r[5]);
                t.Righe.Add(new[] { testoCellaIa(r[0]), testoCellaIa(r[1]), testoCellaIa(r[2]), quantitaIa(numeroIa(r[3])), euroIa(numeroIa(r[4])),
                    ultima == null ? "mai venduto" : ultima.Value.ToString("yyyy-MM-dd", _numeriIa),
                    ultima == null ? "-" : (oggi.Date - ultima.Value.Date).Days.ToString(_numeriIa) });
            }
            if (dati.Count > 1) t.Totale = new[] { "TOTALE", $"{dati.Count} articoli", "", "", euroIa(dati.Sum(s => numeroIa(s[4]))), "", "" };
            t.Note.Add("Valore = giacenza x costo medio. Gli articoli creati da meno giorni non sono contati.");
            return t;
        }

        /// <summary>Lotti in magazzino in scadenza: partite aperte con residuo positivo</summary>
        private static TabellaIa lottiIa(SqlConnection cn, ParametriAnalisiIa p, DateTime oggi)
        {
            var t = new TabellaIa();
            // Days are kept between 0 and MaxGiorniIa, with a default of 30. Zero means lots
            // expiring today.
            var giorni = Math.Max(0, Math.Min(MaxGiorniIa, p.Giorni ?? 30));
            // IncludiScaduti is true unless it is explicitly false, so a null includes expired
            // lots.
            var includiScaduti = p.IncludiScaduti != false;
            var righe = righeIa(p);
            var desc = new List<string>();
            var reparti = vociIa(cn, "Departments", "Department", "Reparti", p.Reparti, t, desc);
            if (t.Errore != null) return t;
            // @minimo drops lots whose expiration is before the start of 2000. @fino is midnight
            // after the last day and the comparison is strict: with giorni 30, lots expiring on
            // day 30 are included and day 31 is not.
            string sql = "SET NOCOUNT ON; " +
                "SELECT RTRIM(I.ItemCode), I.Description, L.Lot, L.Expiration, L.QuantityRemains, S.Society, W.Warehouse " +
                    "FROM dbo.ItemLotsAndExpirations L WITH(NOLOCK) JOIN dbo.Items I WITH(NOLOCK) ON I.ID = L.ItemId " +
                    "LEFT JOIN dbo.Suppliers S WITH(NOLOCK) ON S.ID = L.SupplierId LEFT JOIN dbo.Warehouses W WITH(NOLOCK) ON W.ID = L.WarehouseId " +
                    "WHERE ISNULL(L.Closed, 0) = 0 AND L.QuantityRemains > 0 AND L.Expiration >= @minimo AND L.Expiration < @fino" +
                    (includiScaduti ? "" : " AND L.Expiration >= @oggi") +
                    (reparti != null ? " AND I.Department IN (" + string.Join(",", reparti) + ")" : "") + " ORDER BY L.Expiration, I.Description";
            var dati = leggiIa(cn, sql,
                new SqlParameter("@fino", SqlDbType.BigInt) { Value = oggi.Date.AddDays(giorni + 1).Ticks },
                new SqlParameter("@oggi", SqlDbType.BigInt) { Value = oggi.Date.Ticks },
                new SqlParameter("@minimo", SqlDbType.BigInt) { Value = new DateTime(2000, 1, 1).Ticks });
            t.Titolo = $"Lotti in magazzino che scadono entro {giorni} giorni (entro il {oggi.Date.AddDays(giorni):dd/MM/yyyy})" + (includiScaduti ? ", compresi quelli gia' scaduti" : "")
                + (desc.Count > 0 ? "; " + string.Join("; ", desc) : "");
            t.Colonne = new[] { "Codice", "Descrizione", "Lotto", "Scadenza", "Giorni alla scadenza", "Quantita residua", "Fornitore", "Magazzino" };
            t.RigheTotali = dati.Count;
            foreach (var r in dati.Take(righe))
            {
                var scadenza = dataTicksIa(r[3]);
                t.Righe.Add(new[] { testoCellaIa(r[0]), testoCellaIa(r[1]), testoCellaIa(r[2]),
                    scadenza == null ? "" : scadenza.Value.ToString("yyyy-MM-dd", _numeriIa), scadenza == null ? "" : (scadenza.Value.Date - oggi.Date).Days.ToString(_numeriIa),
                    quantitaIa(numeroIa(r[4])), testoCellaIa(r[5]), testoCellaIa(r[6]) });
            }
            // Expired lots are counted over all rows read. A null expiration becomes MaxValue and
            // is never counted.
            int scaduti = dati.Count(c => (dataTicksIa(c[3]) ?? DateTime.MaxValue) < oggi.Date);
            if (scaduti > 0) t.Note.Add($"{scaduti} lotti sono gia' scaduti (giorni alla scadenza negativi).");
            return t;
        }

        /// <summary>Controlla che il periodo ci sia e sia sensato</summary>
        private static bool periodoIa(ParametriAnalisiIa p, TabellaIa t, out DateTime dal, out DateTime al)
        {
            // al is assigned here because the || can skip the second TryParseExact, and an out
            // parameter must be assigned on every path.
            al = DateTime.MinValue;
            if (!DateTime.TryParseExact((p.Dal ?? "").Trim(), "yyyy-MM-dd", _numeriIa, DateTimeStyles.None, out dal)
                || !DateTime.TryParseExact((p.Al ?? "").Trim(), "yyyy-MM-dd", _numeriIa, DateTimeStyles.None, out al))
                t.Errore = "Date dal e al obbligatorie, nel formato AAAA-MM-GG.";
            else if (al < dal)
                t.Errore = "La data al viene prima di dal.";
            else if ((al - dal).TotalDays > 3660)
                t.Errore = "Periodo oltre 10 anni.";
            // The result is true only when no error was set, including one set earlier by the
            // caller.
            return t.Errore == null;
        }

        /// <summary>Valore scelto tra quelli ammessi: sempre prevalente su una parola non prevista, segnalata nel risultato</summary>
        private static string sceltaIa(string valore, string predefinito, string nome, TabellaIa t, params string[] ammessi)
        {
            // A blank value gives the default; anything else is trimmed and lowercased, so
            // "Quantita " matches "quantita".
            var scelto = string.IsNullOrWhiteSpace(valore) ? predefinito : valore.Trim().ToLowerInvariant();
            if (ammessi.Contains(scelto)) return scelto;
            // Only the first error is kept. The default is still returned, so callers must check
            // Errore before using the choice.
            if (t.Errore == null)
                t.Errore = nome + ": valori ammessi " + string.Join(", ", ammessi) + ".";
            return predefinito;
        }

        /// <summary>
        /// Exports use RigheEsportazioneIa. Otherwise the limit is MassimoRighe, 50 by default,
        /// kept between 1 and RigheMassimeIa.
        /// </summary>
        private static int righeIa(ParametriAnalisiIa p) => p.Esportazione ? RigheEsportazioneIa : Math.Max(1, Math.Min(RigheMassimeIa, p.MassimoRighe ?? 50));
    }
}
