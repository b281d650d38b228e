/*
 * Stores alert settings in dedicated columns of the shared ServerConfig table and per-user alert
 * state in UserAlerts rows keyed by AlertKey. Before touching a column or table it checks that it
 * exists, so an older schema yields null or false instead of a SQL error. Read case IDs are packed
 * into a compact range string on write and expanded again on read. Each interface method opens its
 * own DatabaseEntities on the cash network connection and passes its SqlConnection to a static
 * helper. The IA helpers turn sale ticks into day numbers and compute per-item net sales split by
 * promotion days, a promotion lift index, department seasonality against 364 days earlier, and a
 * median.
 */
using DbManager.DbOperatons;
using DbManager.Interfaces;
using Common.Enum;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;


namespace DbManager
{

    public partial class DbManager : IDbRestaurantDevices, IDbInterface,
        IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap,
        IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile,
        IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry,
        IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier,
        IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems,
        IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder,
        IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig,
        IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment,
        IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution,
        IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        // === LOGICA AVVISI ===
        // Le impostazioni stanno nel ServerConfig condiviso dai client; lo stato per utente sta
        // in UserAlerts (chiave AlertKey).
        private static Common.Service.ServiceModel.Avvisi.ImpostazioniAvvisiModel leggiImpostazioniAvvisi(SqlConnection cn)
        {
            // Returns null when any settings column is missing, so callers can tell an older
            // schema apart from a schema with no values set.
            if (!colonneAvvisi(cn))
                return null;
            // Only the first ServerConfig row by ID is read, and c[0]..c[6] map by position to
            // _colonneAvvisi, so that column list order must match the property order below.
            List<object[]> r = leggiIa(cn,
                "SET NOCOUNT ON; SELECT TOP 1 " + string.Join(", ", _colonneAvvisi) +
                " FROM dbo.ServerConfig WITH(NOLOCK) ORDER BY ID");
            // With the columns present but no ServerConfig row, a model with default values is
            // returned instead of null.
            if (r.Count == 0)
                return new Common.Service.ServiceModel.Avvisi.ImpostazioniAvvisiModel();
            object[] c = r[0];
            // A null cell stays null in the model, so an unset threshold is not read as zero.
            Func<object, int?> i = o => o == null ? (int?)null : Convert.ToInt32(o);
            return new Common.Service.ServiceModel.Avvisi.ImpostazioniAvvisiModel
            {
                LottiCritici = i(c[0]),
                LottiImportanti = i(c[1]),
                Scaduti = i(c[2]),
                Pagamenti = i(c[3]),
                Promo = i(c[4]),
                RipetiCriticiOre = i(c[5]),
                CreditoIaSotto = c[6] == null ? (double?)null : numeroIa(c[6])
            };
        }

        /// <summary>
        /// Clamps every value into its allowed range before writing; returns false for a null model
        /// or missing columns, without writing.
        /// </summary>
        private static bool salvaImpostazioniAvvisi(SqlConnection cn,
            Common.Service.ServiceModel.Avvisi.ImpostazioniAvvisiModel i)
        {
            if (i == null || !colonneAvvisi(cn))
                return false;
            // Clamps v into [min, max] and maps null to DBNull, so a cleared setting is stored as
            // NULL; e.g. n(-3, 0, MaxGiorniAvvisi) gives 0 and n(0, 1, MaxGiorniAvvisi) gives 1.
            Func<int?, int, int, object> n = (v, min, max) => v == null
                ? (object)DBNull.Value : Math.Max(min, Math.Min(max, v.Value));
            // NOCOUNT is OFF so ExecuteNonQuery reports affected rows. The UPDATE has no WHERE, so
            // every ServerConfig row gets the same values; parameters @p0..@p6 follow
            // _colonneAvvisi by index.
            using (SqlCommand c = new SqlCommand("SET NOCOUNT OFF; UPDATE dbo.ServerConfig SET " +
                string.Join(", ", _colonneAvvisi.Select((s, x) => s + " = @p" + x)), cn))
            {
                c.CommandTimeout = SecondiAnalisiIa;
                c.Parameters.Add(new SqlParameter("@p0", System.Data.SqlDbType.Int) { Value = n(i.LottiCritici, 0, MaxGiorniAvvisi) });
                c.Parameters.Add(new SqlParameter("@p1", System.Data.SqlDbType.Int) { Value = n(i.LottiImportanti, 0, MaxGiorniAvvisi) });
                // Scaduti and RipetiCriticiOre have a minimum of 1, while the other day thresholds
                // may be 0.
                c.Parameters.Add(new SqlParameter("@p2", System.Data.SqlDbType.Int) { Value = n(i.Scaduti, 1, MaxGiorniAvvisi) });
                c.Parameters.Add(new SqlParameter("@p3", System.Data.SqlDbType.Int) { Value = n(i.Pagamenti, 0, MaxGiorniAvvisi) });
                c.Parameters.Add(new SqlParameter("@p4", System.Data.SqlDbType.Int) { Value = n(i.Promo, 0, MaxGiorniAvvisi) });
                c.Parameters.Add(new SqlParameter("@p5", System.Data.SqlDbType.Int) { Value = n(i.RipetiCriticiOre, 1, MaxOreAvvisi) });
                // The credit threshold is a float clamped to [0, MaxCreditoAvvisi], not an
                // integer.
                c.Parameters.Add(new SqlParameter("@p6", System.Data.SqlDbType.Float)
                {
                    Value = i.CreditoIaSotto == null
                        ? (object)DBNull.Value : Math.Max(0, Math.Min(MaxCreditoAvvisi, i.CreditoIaSotto.Value))
                });
                // False when ServerConfig has no rows, since nothing was updated.
                return c.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// COL_LENGTH is NULL for a missing column; OR-ing the checks makes the result 1 only when
        /// every settings column exists.
        /// </summary>
        private static bool colonneAvvisi(SqlConnection cn)
        {
            string sql = "SET NOCOUNT ON; SELECT CASE WHEN " +
                string.Join(" OR ", _colonneAvvisi.Select(s => "COL_LENGTH('dbo.ServerConfig', '" + s + "') IS NULL")) +
                " THEN 0 ELSE 1 END";
            return Convert.ToInt32(leggiIa(cn, sql)[0][0]) == 1;
        }

        /// <summary>
        /// OBJECT_ID with type 'U' checks that UserAlerts exists as a user table.
        /// </summary>
        private static bool tabellaAvvisi(SqlConnection cn)
        {
            return leggiIa(cn, "SET NOCOUNT ON; SELECT OBJECT_ID(N'dbo.UserAlerts', N'U')")[0][0] != null;
        }

        /// <summary>
        /// ReadKeys is checked separately from the table because UserAlerts can exist without it;
        /// reads then skip read cases and writes of read cases return false.
        /// </summary>
        private static bool colonnaLettiAvvisi(SqlConnection cn)
        {
            return leggiIa(cn, "SET NOCOUNT ON; SELECT COL_LENGTH('dbo.UserAlerts', 'ReadKeys')")[0][0] != null;
        }

        // Casi letti in forma compatta: elenco separato da virgole, tratti consecutivi come "inizio_fine"
        private static string chiaviAvvisi(IEnumerable<long> casi)
        {
            // Duplicates are dropped and values sorted so consecutive runs can be found; e.g.
            // {5,1,2,3,3,7,8} becomes [1,2,3,5,7,8] and is written as "1_3,5,7_8".
            List<long> ordinati = casi.Distinct().OrderBy(o => o).ToList();
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            for (int i = 0; i < ordinati.Count;)
            {
                // j walks forward while the next value is exactly one more, ending on the last
                // value of the run.
                int j = i; // estremo di un tratto consecutivo
                while (j + 1 < ordinati.Count && ordinati[j + 1] == ordinati[j] + 1)
                    j++;
                if (b.Length > 0)
                    b.Append(',');
                b.Append(ordinati[i].ToString(_numeriIa));
                if (j > i)
                    // Un tratto consecutivo diventa un'unica coppia "inizio_fine".
                    b.Append('_').Append(ordinati[j].ToString(_numeriIa));
                // Resumes after the run, so each value is emitted once, either alone or inside a
                // range.
                i = j + 1;
            }
            return b.ToString();
        }

        /// <summary>
        /// Reverses chiaviAvvisi: "1_3,5" gives {1,2,3,5}. A null or empty string gives an empty
        /// set.
        /// </summary>
        private static HashSet<long> casiAvvisi(string chiavi)
        {
            HashSet<long> elenco = new HashSet<long>();
            foreach (string v in (chiavi ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parti = v.Split('_');
                long inizio;
                // An entry whose start is not a number is skipped rather than failing the whole
                // string.
                if (!long.TryParse(parti[0], System.Globalization.NumberStyles.Integer, _numeriIa, out inizio))
                    continue;
                long fine;
                // A missing, unparsable or backwards end makes the entry a single value; e.g.
                // "9_4" gives just 9.
                if (parti.Length < 2 || !long.TryParse(parti[1], System.Globalization.NumberStyles.Integer, _numeriIa, out fine) || fine < inizio)
                    fine = inizio;
                // Ranges wider than MaxCasiIntervalloAvvisi are skipped whole, which bounds how
                // many values one entry can add to the set.
                if (fine - inizio > MaxCasiIntervalloAvvisi)
                    continue;
                for (long c = inizio; c <= fine; c++)
                    elenco.Add(c);
            }
            return elenco;
        }

        /// <summary>
        /// Returns null when UserAlerts does not exist, and otherwise a possibly empty map from
        /// AlertKey to snooze, last-shown and read state.
        /// </summary>
        private static Dictionary<string, StatoAvvisoUtente> leggiStatoAvvisi(
            SqlConnection cn, long userId)
        {
            if (!tabellaAvvisi(cn))
                return null;
            // Without a ReadKeys column, a typed NULL placeholder is selected so the row shape
            // stays the same and Letti ends up null.
            bool conLetti = colonnaLettiAvvisi(cn);
            // Keys compare case-insensitively, so AlertKey values differing only in case map to
            // one entry.
            Dictionary<string, StatoAvvisoUtente> e =
                new Dictionary<string, StatoAvvisoUtente>(StringComparer.OrdinalIgnoreCase);
            foreach (object[] r in leggiIa(cn,
                "SET NOCOUNT ON; SELECT AlertKey, SnoozedUntil, LastShown, " +
                (conLetti ? "ReadKeys" : "CAST(NULL AS varchar(1))") + " FROM dbo.UserAlerts WITH(NOLOCK) WHERE UserId = @u",
                new SqlParameter("@u", System.Data.SqlDbType.BigInt) { Value = userId }))
            {
                // Indexer assignment means that with duplicate AlertKey rows for a user the last
                // row read wins.
                e[testoCellaIa(r[0])] = new StatoAvvisoUtente
                {
                    RimandatoFino = dataTicksIa(r[1]),
                    Mostrato = dataTicksIa(r[2]),
                    Letti = r[3] == null ? null : casiAvvisi(r[3] as string)
                };
            }
            return e;
        }

        /// <summary>
        /// Upserts the read cases of each alert type for the user; returns false without writing
        /// when the table or the ReadKeys column is missing.
        /// </summary>
        private static bool scriviLettiAvvisi(SqlConnection cn, long userId,
            IDictionary<Common.Service.ServiceModel.Avvisi.TipoAvviso, long[]> casi, DateTime quando)
        {
            if (!tabellaAvvisi(cn) || !colonnaLettiAvvisi(cn))
                return false;
            foreach (KeyValuePair<Common.Service.ServiceModel.Avvisi.TipoAvviso, long[]> v in casi)
            {
                // UPDATE first and INSERT only when no row matched, so each (UserId, AlertKey)
                // pair gets one row. ReadKeys is replaced whole, not merged with earlier reads.
                using (SqlCommand cm = new SqlCommand("UPDATE dbo.UserAlerts SET ReadKeys = @casi, ReadAt = @q, UpdateDate = @ora WHERE UserId = @u AND AlertKey = @k; IF @@ROWCOUNT = 0 INSERT INTO dbo.UserAlerts (UserId, AlertKey, ReadKeys, ReadAt, UpdateDate) VALUES (@u, @k, @casi, @q, @ora);", cn))
                {
                    cm.CommandTimeout = SecondiAnalisiIa;
                    // A null case array is stored as the empty string, which casiAvvisi reads back
                    // as an empty set.
                    cm.Parameters.Add(new SqlParameter("@casi", System.Data.SqlDbType.VarChar, -1) { Value = chiaviAvvisi(v.Value ?? new long[0]) });
                    // Times are stored as DateTime ticks in bigint columns, matching what
                    // leggiStatoAvvisi reads back through dataTicksIa.
                    cm.Parameters.Add(new SqlParameter("@q", System.Data.SqlDbType.BigInt) { Value = quando.Ticks });
                    cm.Parameters.Add(new SqlParameter("@ora", System.Data.SqlDbType.BigInt) { Value = DateTime.Now.Ticks });
                    cm.Parameters.Add(new SqlParameter("@u", System.Data.SqlDbType.BigInt) { Value = userId });
                    // The key is the enum name of the alert type, so renaming an enum member
                    // orphans existing rows.
                    cm.Parameters.Add(new SqlParameter("@k", System.Data.SqlDbType.VarChar, 60) { Value = v.Key.ToString() });
                    cm.ExecuteNonQuery();
                }
            }
            return true;
        }

        #region Avvisi
        Common.Service.ServiceModel.Avvisi.ImpostazioniAvvisiModel IDbAvvisi.GetImpostazioniAvvisi()
        {
            using (DatabaseEntities db = new DatabaseEntities(useCashNetworkConnection: true, tRaw: 180))
                return leggiImpostazioniAvvisi((SqlConnection)db.Database.Connection);
        }

        bool IDbAvvisi.SalvaImpostazioniAvvisi(Common.Service.ServiceModel.Avvisi.ImpostazioniAvvisiModel impostazioni)
        {
            using (DatabaseEntities db = new DatabaseEntities(useCashNetworkConnection: true, tRaw: 180))
                return salvaImpostazioniAvvisi((SqlConnection)db.Database.Connection, impostazioni);
        }

        /// <summary>
        /// ToArray runs inside the using block, so any deferred enumeration from calcolaAvvisi
        /// finishes before the context is disposed.
        /// </summary>
        Common.Service.ServiceModel.Avvisi.AvvisoModel[] IDbAvvisi.CalcolaAvvisi(Common.Service.ServiceModel.Avvisi.ImpostazioniAvvisiModel impostazioni, DateTime adesso)
        {
            using (DatabaseEntities db = new DatabaseEntities(useCashNetworkConnection: true, tRaw: 180))
                return calcolaAvvisi((SqlConnection)db.Database.Connection, impostazioni, adesso).ToArray();
        }

        Dictionary<string, StatoAvvisoUtente> IDbAvvisi.GetStatoAvvisi(long userId)
        {
            using (DatabaseEntities db = new DatabaseEntities(useCashNetworkConnection: true, tRaw: 180))
                return leggiStatoAvvisi((SqlConnection)db.Database.Connection, userId);
        }

        /// <summary>
        /// A snooze writes only the SnoozedUntil column for the single given type.
        /// </summary>
        bool IDbAvvisi.RimandaAvviso(long userId, Common.Service.ServiceModel.Avvisi.TipoAvviso tipo, DateTime fino)
        {
            using (DatabaseEntities db = new DatabaseEntities(useCashNetworkConnection: true, tRaw: 180))
                return scriviStatoAvvisi((SqlConnection)db.Database.Connection, userId, new[] { tipo }, "SnoozedUntil", fino);
        }

        /// <summary>
        /// A null type array becomes empty, so nothing is written for the user.
        /// </summary>
        bool IDbAvvisi.AvvisiMostrati(long userId, Common.Service.ServiceModel.Avvisi.TipoAvviso[] tipi, DateTime quando)
        {
            using (DatabaseEntities db = new DatabaseEntities(useCashNetworkConnection: true, tRaw: 180))
                return scriviStatoAvvisi((SqlConnection)db.Database.Connection, userId, tipi ?? new Common.Service.ServiceModel.Avvisi.TipoAvviso[0], "LastShown", quando);
        }

        /// <summary>
        /// A null map becomes empty, so the call still returns true when the table and the ReadKeys
        /// column exist.
        /// </summary>
        bool IDbAvvisi.AvvisiLetti(long userId, IDictionary<Common.Service.ServiceModel.Avvisi.TipoAvviso, long[]> casi, DateTime quando)
        {
            using (DatabaseEntities db = new DatabaseEntities(useCashNetworkConnection: true, tRaw: 180))
                return scriviLettiAvvisi((SqlConnection)db.Database.Connection, userId, casi ?? new Dictionary<Common.Service.ServiceModel.Avvisi.TipoAvviso, long[]>(), quando);
        }
        #endregion





        #region IA
        // Primo giorno (numero di giorni dall'anno 1) in cui il magazzino ha venduto
        private static int? primoGiornoVenditeIa(SqlConnection cn, long magazzino)
        {
            // Takes the earliest document date in the warehouse among documents with at least one
            // Articolo line, so documents with no item lines do not move the start earlier.
            List<object[]> r = leggiIa(cn,
                "SET NOCOUNT ON; SELECT MIN(D.Date) FROM dbo.Documents D WITH(NOLOCK) WHERE D.WarehouseId = @mag " +
                "AND EXISTS (SELECT 1 FROM dbo.DocumentLines DL WITH(NOLOCK) WHERE DL.DocumentId = D.ID AND DL.LineType = " + (int)DocumentLineType.Articolo + ")",
                new SqlParameter("@mag", System.Data.SqlDbType.BigInt) { Value = magazzino });
            // Document ticks divided by TicksGiornoIa give a day number; null when the warehouse
            // has no such document.
            return r.Count == 0 || r[0][0] == null ? (int?)null : (int)(Convert.ToInt64(r[0][0]) / TicksGiornoIa);
        }

        // Qta vendute (netto resi) per articolo nell'ultimo anno: dall'inizio della finestra settimanale
        // (totale e fuori promozione), nell'anno in promozione e fuori promozione, e scontrini
        // dall'inizio della finestra settimanale.
        // NOTA: i giorni in cui un articolo ha fatto una promozione ma non ha venduto non compaiono
        // (il GROUP BY si basa sulle vendite).
        private static Dictionary<long, VenditeArticoloIa> venditeArticoliIa(SqlConnection cn, string ambito,
            long magazzino, int giornoOggi, int inizioW)
        {
            // Items with no sales lines in the window have no entry.
            Dictionary<long, VenditeArticoloIa> esito = new Dictionary<long, VenditeArticoloIa>();
            // A line's day comes from its ticket time when set, else from the document date.
            string giorno = "CAST(ISNULL(DL.DateTimeTicket, D.Date) / " + TicksGiornoIa + " AS int)";
            // Promo = il giorno cade dentro un intervallo di una SellPromo.
            string sql = "SET NOCOUNT ON; WITH G AS (SELECT DL.ItemId, " + giorno + " AS Giorno, " +
                "SUM(CASE WHEN DL.LineType IN (" + elencoIa(_righeVenditaMenoIa) + ") THEN -DL.Quantity WHEN DL.LineType = " + (int)DocumentLineType.ImportoTracciabilita + " THEN 0 ELSE DL.Quantity END) AS Q, " +
                "COUNT(DISTINCT ISNULL(DL.DocLineTicketId, -D.ID)) AS Scontrini FROM dbo.DocumentLines DL WITH(NOLOCK) JOIN dbo.Documents D WITH(NOLOCK) ON D.ID = DL.DocumentId " +
                "WHERE DL.LineType IN (" + elencoIa(_righeVenditaIa) + ") AND D.Date >= @inizio AND D.Date < @fine AND D.WarehouseId = @mag AND DL.ItemId IN (" + ambito + ") GROUP BY DL.ItemId, " + giorno + "), " +
                "P AS (SELECT DISTINCT D.ID_Item AS ItemId, CAST(X.FromDateTime / " + TicksGiornoIa + " AS int) AS Dal, CAST(X.ToDateTime / " + TicksGiornoIa + " AS int) AS Al " +
                "FROM dbo.SellPromoDiscount D WITH(NOLOCK) JOIN dbo.SellPromo X WITH(NOLOCK) ON X.ID = D.ID_SellPromo " +
                "WHERE X.SellPromoType = " + (int)ZalriVo.Struct.SellPromo.SellPromoType.Articolo + " AND X.Confirmed = 1 AND X.ToDateTime >= @inizio AND D.ID_Item IN (" + ambito + ")) " +
                "SELECT G.ItemId, SUM(CASE WHEN G.Giorno >= @giornoW THEN G.Q ELSE 0 END), " +
                "SUM(CASE WHEN G.Giorno >= @giornoW AND M.Promo = 0 THEN G.Q ELSE 0 END), " +
                "SUM(CASE WHEN M.Promo = 1 THEN G.Q ELSE 0 END), SUM(CASE WHEN M.Promo = 0 THEN G.Q ELSE 0 END), " +
                "SUM(CASE WHEN G.Giorno >= @giornoW THEN G.Scontrini ELSE 0 END) FROM G " +
                "CROSS APPLY (SELECT CASE WHEN EXISTS (SELECT 1 FROM P WHERE P.ItemId = G.ItemId AND P.Dal <= G.Giorno AND P.Al >= G.Giorno) THEN 1 ELSE 0 END AS Promo) M GROUP BY G.ItemId";
            // The window runs from day giornoOggi - MaxGiorniAvvisi up to the start of giornoOggi,
            // so today's sales are left out.
            foreach (object[] r in leggiIa(cn, sql,
                new SqlParameter("@inizio", System.Data.SqlDbType.BigInt) { Value = dataGiornoIa(giornoOggi - MaxGiorniAvvisi).Ticks },
                new SqlParameter("@fine", System.Data.SqlDbType.BigInt) { Value = dataGiornoIa(giornoOggi).Ticks },
                new SqlParameter("@mag", System.Data.SqlDbType.BigInt) { Value = magazzino },
                new SqlParameter("@giornoW", System.Data.SqlDbType.Int) { Value = inizioW }))
                esito[Convert.ToInt64(r[0])] = new VenditeArticoloIa
                {
                    Settimane = numeroIa(r[1]),
                    SettimaneSenzaPromo = numeroIa(r[2]),
                    AnnoInPromo = numeroIa(r[3]),
                    AnnoSenzaPromo = numeroIa(r[4]),
                    Scontrini = r[5] == null ? 0 : Convert.ToInt32(r[5])
                };
            return esito;
        }

        // Intervalli [dal,al] di promo (giorni) per articolo che toccano il periodo [da;a]
        private static Dictionary<long, List<int[]>> promozioniVenditaIa(SqlConnection cn, string ambito, int da, int a)
        {
            // Each item maps to its [start day, end day] promo intervals; the end day is
            // inclusive, as inPromoIa tests.
            Dictionary<long, List<int[]>> esito = new Dictionary<long, List<int[]>>();
            string sql = "SET NOCOUNT ON; SELECT DISTINCT D.ID_Item, CAST(X.FromDateTime / " + TicksGiornoIa + " AS int), CAST(X.ToDateTime / " + TicksGiornoIa + " AS int) " +
                "FROM dbo.SellPromoDiscount D WITH(NOLOCK) JOIN dbo.SellPromo X WITH(NOLOCK) ON X.ID = D.ID_SellPromo " +
                "WHERE X.SellPromoType = " + (int)ZalriVo.Struct.SellPromo.SellPromoType.Articolo + " AND X.Confirmed = 1 AND X.ToDateTime >= @da AND X.FromDateTime < @a AND D.ID_Item IN (" + ambito + ")";
            foreach (object[] r in leggiIa(cn, sql,
                new SqlParameter("@da", System.Data.SqlDbType.BigInt) { Value = dataGiornoIa(da).Ticks },
                new SqlParameter("@a", System.Data.SqlDbType.BigInt) { Value = dataGiornoIa(a + 1).Ticks }))
            {
                long articolo = Convert.ToInt64(r[0]);
                if (!esito.ContainsKey(articolo))
                    esito[articolo] = new List<int[]>();
                esito[articolo].Add(new[] { Convert.ToInt32(r[1]), Convert.ToInt32(r[2]) });
            }
            return esito;
        }

        private static bool inPromoIa(List<int[]> intervalli, int giorno)
        {
            return intervalli != null && intervalli.Any(a => a[0] <= giorno && a[1] >= giorno);
        }

        /// <summary>
        /// Counts promo days in the half-open range [da, a); e.g. with one interval [10,12], da = 8
        /// and a = 12 it returns 2 (days 10 and 11).
        /// </summary>
        private static int giorniInPromoIa(List<int[]> intervalli, int da, int a)
        {
            if (intervalli == null || a <= da)
                return 0;
            int n = 0;
            for (int g = da; g < a; g++)
                if (inPromoIa(intervalli, g))
                    n++;
            return n;
        }

        // Indice promo in [1;5]: media giornaliera in promo / media giornaliera fuori promo (un anno).
        // NULL se mancano vendite o promozioni dell'articolo, giorni sufficienti o vendite fuori promo.
        private static double? effettoPromoIa(long itemId, long creazione, Dictionary<long, VenditeArticoloIa> vendite,
            Dictionary<long, List<int[]>> promo, int giornoOggi, int? primoGiorno)
        {
            VenditeArticoloIa v;
            List<int[]> p;
            // An item with no sales or no promo in range has no index.
            if (!vendite.TryGetValue(itemId, out v) || !promo.TryGetValue(itemId, out p))
                return null;
            // The counted span starts at the latest of: window start, the warehouse's first sale
            // day and the item's creation day, so days before the item could sell do not dilute
            // its averages.
            int da = Math.Max(giornoOggi - MaxGiorniAvvisi, Math.Max(primoGiorno ?? 0, creazione > 0 ? (int)(creazione / TicksGiornoIa) : 0));
            int inPromo = giorniInPromoIa(p, da, giornoOggi);
            int senzaPromo = giornoOggi - da - inPromo;
            // Servono almeno 3 giorni in promo, 14 giorni fuori promo e vendite fuori promo.
            if (inPromo < 3 || senzaPromo < 14 || v.AnnoSenzaPromo <= 0)
                return null;
            // Example: 30 pieces over 5 promo days is 6 a day and 100 pieces over 50 other days is
            // 2 a day, giving 3; a ratio of 0.8 is raised to 1.
            double mediaIn = v.AnnoInPromo / inPromo;
            double mediaOut = v.AnnoSenzaPromo / senzaPromo;
            double esito = mediaIn / mediaOut;
            return Math.Max(1, Math.Min(5, esito));
        }

        // Stagionalità per reparto, sull'anno scorso: media giornaliera nel periodo corrispondente
        // alla copertura (dopo la consegna) diviso la media giornaliera nella finestra settimanale
        // recente, limitata a [0,5;2].
        // I reparti con meno di 20 pezzi nella finestra non compaiono.
        private static Dictionary<long, double> stagionalitaRepartiIa(SqlConnection cn, List<long> reparti, long magazzino,
            int giornoOggi, int inizioW, int consegna, int copertura, int? primoGiorno, out bool calcolata)
        {
            Dictionary<long, double> esito = new Dictionary<long, double>();
            // 364 days is exactly 52 weeks, so last year's windows fall on the same weekdays as
            // this year's.
            int daW = inizioW - 364, aW = giornoOggi - 364;
            // Example: giornoOggi 1000, inizioW 972, consegna 2, copertura 7 give daW 608, aW 636,
            // daC 638 and aC 645.
            int daC = giornoOggi + consegna - 364, aC = daC + copertura;
            // Seasonality is computed only when the warehouse has sales history reaching back to
            // daW and at least one department is given; the out flag tells callers whether an
            // empty result means not computed.
            calcolata = primoGiorno.HasValue && primoGiorno.Value <= daW && reparti.Count > 0;
            if (!calcolata)
                return esito;
            string giorno = "CAST(ISNULL(DL.DateTimeTicket, D.Date) / " + TicksGiornoIa + " AS int)";
            // Stessa base di vendite (netto resi) usata da venditeArticoliIa.
            string sql = "SET NOCOUNT ON; SELECT I.Department, SUM(CASE WHEN " + giorno + " < @aW THEN X.Q ELSE 0 END), SUM(CASE WHEN " + giorno + " >= @daC THEN X.Q ELSE 0 END) " +
                "FROM dbo.DocumentLines DL WITH(NOLOCK) JOIN dbo.Documents D WITH(NOLOCK) ON D.ID = DL.DocumentId JOIN dbo.Items I WITH(NOLOCK) ON I.ID = DL.ItemId " +
                "CROSS APPLY (SELECT CASE WHEN DL.LineType IN (" + elencoIa(_righeVenditaMenoIa) + ") THEN -DL.Quantity WHEN DL.LineType = " + (int)DocumentLineType.ImportoTracciabilita + " THEN 0 ELSE DL.Quantity END AS Q) X " +
                "WHERE DL.LineType IN (" + elencoIa(_righeVenditaIa) + ") AND D.WarehouseId = @mag AND I.Department IN (" + string.Join(",", reparti) + ") " +
                "AND ((D.Date >= @tDaW AND D.Date < @tAW) OR (D.Date >= @tDaC AND D.Date < @tAC)) GROUP BY I.Department";
            foreach (object[] r in leggiIa(cn, sql,
                new SqlParameter("@aW", System.Data.SqlDbType.Int) { Value = aW },
                new SqlParameter("@daC", System.Data.SqlDbType.Int) { Value = daC },
                new SqlParameter("@tDaW", System.Data.SqlDbType.BigInt) { Value = dataGiornoIa(daW).Ticks },
                new SqlParameter("@tAW", System.Data.SqlDbType.BigInt) { Value = dataGiornoIa(aW).Ticks },
                new SqlParameter("@tDaC", System.Data.SqlDbType.BigInt) { Value = dataGiornoIa(daC).Ticks },
                new SqlParameter("@tAC", System.Data.SqlDbType.BigInt) { Value = dataGiornoIa(aC).Ticks },
                new SqlParameter("@mag", System.Data.SqlDbType.BigInt) { Value = magazzino }))
            {
                // With the example above, 56 pieces in the 28-day window give 2 a day and 21
                // pieces in the 7-day coverage give 3 a day, so the factor is 1.5.
                double mediaW = numeroIa(r[1]) / (aW - daW), mediaC = numeroIa(r[2]) / Math.Max(1, aC - daC);
                // Departments under 20 pieces in the window or with a null department are left
                // out, and the factor is clamped to [0.5, 2].
                if (r[0] != null && numeroIa(r[1]) >= 20 && mediaW > 0)
                    esito[Convert.ToInt64(r[0])] = Math.Max(0.5, Math.Min(2.0, mediaC / mediaW));
            }
            return esito;
        }

        private static double medianaIa(List<double> valori)
        {
            // Returns 1 for an empty list; [3,1,2] gives 2 and [4,1,3,2] gives (2 + 3) / 2 = 2.5.
            List<double> o = valori.OrderBy(x => x).ToList();
            if (o.Count == 0)
                return 1;
            return o.Count % 2 == 1 ? o[o.Count / 2] : (o[o.Count / 2 - 1] + o[o.Count / 2]) / 2.0;
        }
        #endregion
    }
}
