/*
 * Builds alerts for stock lots that are close to expiry or already expired, for supplier and
 * customer instalments that are due or overdue, and for sale promotions. It reads SQL Server
 * through a connection the caller supplies, and it also records alert state per user.
 * calcolaAvvisi turns the nullable day thresholds in the settings model into integer day numbers
 * relative to today. It then calls the lot, rate and promotion routines in that order, and each
 * one appends AvvisoModel entries to one shared list. Each routine loads its candidate rows once,
 * splits them in memory into day bands that do not overlap, and passes each band to a builder that
 * drops empty bands. scriviStatoAvvisi works on its own: it upserts a timestamp for each alert
 * type and user into a column the caller chooses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DbManager.Interfaces;
using System.Data.SqlClient;
using Common;
using Common.Service.ServiceModel;
using StandardHelper;
using System.Data.Common;
using MySqlConnector;
using Common.Enum;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList,IDbNumerations,IDbItems,IDbItemsCategories,IDbRestaurantIngredients,IDbRestaurant,IDbLogin,IDbOrder,IDbPayment,IDbRates,IDbPaymentTypes,IDbSellPromo,IDbServerConfig,IDbAdvancedStatistics,IDbSuppliers,IDbUser,IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        #region Avvisi

        /// <summary>
        /// Returns false without writing anything when tabellaAvvisi reports the alerts table
        /// unavailable. Otherwise it writes one row per distinct type and returns true.
        /// </summary>
        private static bool scriviStatoAvvisi(SqlConnection cn, long userId, Common.Service.ServiceModel.Avvisi.TipoAvviso[] tipi, string colonna, DateTime quando)
        {
            if (!tabellaAvvisi(cn)) return false;
            // A column name cannot be passed as a parameter, so it is wrapped in brackets and any
            // closing bracket is doubled. A null name becomes an empty bracketed identifier.
            string colonnaSql = "[" + (colonna ?? string.Empty).Replace("]", "]]") + "]";
            // Distinct stops the same upsert from running twice when a type appears more than once
            // in the array.
            foreach (Common.Service.ServiceModel.Avvisi.TipoAvviso tipo in tipi.Distinct()) {
                // Upsert: the user's row for this key is updated first, and a new row with the
                // same values is inserted only when no row matched.
                using (SqlCommand cmd = new SqlCommand("UPDATE dbo.UserAlerts SET " + colonnaSql + " = @q, UpdateDate = @ora WHERE UserId = @u AND AlertKey = @k; IF @@ROWCOUNT = 0 INSERT INTO dbo.UserAlerts (UserId, AlertKey, " + colonnaSql + ", UpdateDate) VALUES (@u, @k, @q, @ora);", cn)) {
                    cmd.CommandTimeout = SecondiAnalisiIa;
                    // Both timestamps are stored as DateTime ticks in BigInt columns, not as SQL
                    // dates.
                    cmd.Parameters.Add(new SqlParameter("@q", SqlDbType.BigInt) { Value = quando.Ticks });
                    cmd.Parameters.Add(new SqlParameter("@ora", SqlDbType.BigInt) { Value = DateTime.Now.Ticks });
                    cmd.Parameters.Add(new SqlParameter("@u", SqlDbType.BigInt) { Value = userId });
                    // The stored key is the enum member name, so renaming a member changes the
                    // key.
                    cmd.Parameters.Add(new SqlParameter("@k", SqlDbType.VarChar, 60) { Value = tipo.ToString() });
                    cmd.ExecuteNonQuery();
                }
            }
            return true;
        }
        private static List<Common.Service.ServiceModel.Avvisi.AvvisoModel> calcolaAvvisi(SqlConnection cn, Common.Service.ServiceModel.Avvisi.ImpostazioniAvvisiModel i, DateTime adesso)
        {
            List<Common.Service.ServiceModel.Avvisi.AvvisoModel> res = new List<Common.Service.ServiceModel.Avvisi.AvvisoModel>();
            // A null settings model gives an empty list rather than an exception.
            if (i == null) return res;
            int oggi = giornoIa(adesso);
            // The three routines append to res in this order, so lot alerts come first, then
            // payments, then promotions.
            lottiAvvisi(cn, i, oggi, res);
            rateAvvisi(cn, i, oggi, res);
            // Promotions receive the calendar date rather than the day number, because their query
            // compares against start-of-day ticks.
            promoAvvisi(cn, i, adesso.Date, res);
            return res;
        }
        private static void lottiAvvisi(SqlConnection cn, Common.Service.ServiceModel.Avvisi.ImpostazioniAvvisiModel i, int oggi, List<Common.Service.ServiceModel.Avvisi.AvvisoModel> res)
        {
            // Each setting is a number of days, and null turns that band off.
            int? critici = i.LottiCritici, importanti = i.LottiImportanti, scaduti = i.Scaduti;
            if (critici == null && importanti == null && scaduti == null) return;
            // Example: today is D, critical is 3, important is 10 and expired is 7. The expired
            // window starts at D-7 and the healthy window ends at D+10, so a single query fetches
            // lots expiring from D-7 through D+10.
            int finestraScaduti = scaduti == null ? oggi : oggi - scaduti.Value;
            // When both forward bands are off, the maximum is -1, so the window ends yesterday and
            // only expired lots are fetched.
            int finestraSana = oggi + Math.Max(critici ?? -1, importanti ?? -1);
            List<LottoAvvisi> lotti = new List<LottoAvvisi>();
            // The query is skipped when the window is empty, for example when the forward bands
            // are off and expired is 0.
            if (finestraSana >= finestraScaduti) {
                // The CASE column flags lots whose item is on the last-call list of a promotional
                // sale still running today. Those lots are left out of the forward bands but kept
                // in the expired band. The bound @a is the start of the day after finestraSana, so
                // that last day is included.
                string sql = "SET NOCOUNT ON; " +
                                    "SELECT L.Expiration, RTRIM(I.ItemCode), I.Description, " +
                                    "CASE WHEN EXISTS (SELECT 1 FROM dbo.SellPromoLastCall LC WITH(NOLOCK) JOIN dbo.SellPromo P WITH(NOLOCK) ON P.ID = LC.ID_SellPromo " +
                                    "WHERE LC.ID_Item = L.ItemId AND P.SellPromoType = " + (int)SellPromoType.Promotionally + " AND P.ToDateTime >= @oggi) THEN 1 ELSE 0 END, L.ID " +
                                    "FROM dbo.ItemLotsAndExpirations L WITH(NOLOCK) " +
                                    "JOIN dbo.Items I WITH(NOLOCK) ON I.ID = L.ItemId " +
                                    "WHERE L.Closed = 0 AND L.Expiration >= @min AND L.Expiration >= @da AND L.Expiration < @a " +
                                    "ORDER BY L.Expiration, I.Description, L.ID";
                foreach (object[] r in leggiIa(cn, sql,
                    new SqlParameter("@oggi", SqlDbType.BigInt) { Value = dataGiornoIa(oggi).Ticks },
                    new SqlParameter("@min", SqlDbType.BigInt) { Value = MinScadenzaAvvisi },
                    new SqlParameter("@da", SqlDbType.BigInt) { Value = dataGiornoIa(finestraScaduti).Ticks },
                    new SqlParameter("@a", SqlDbType.BigInt) { Value = dataGiornoIa(finestraSana + 1).Ticks })) {
                    // The day number is the expiration ticks divided by TicksGiornoIa, which
                    // matches the integer days used in the band comparisons.
                    lotti.Add(new LottoAvvisi { Giorno = (int)(Convert.ToInt64(r[0]) / TicksGiornoIa), Codice = testoCellaIa(r[1]), Descrizione = testoCellaIa(r[2]), LastCall = Convert.ToInt32(r[3]) == 1, ID = Convert.ToInt64(r[4]) });
                }
            }
            // The critical band covers D through D+critici, both ends included.
            if (critici != null) aggiungiLottiAvvisi(res, Common.Service.ServiceModel.Avvisi.TipoAvviso.LottoCritico, Common.Service.ServiceModel.Avvisi.LivelloAvviso.Critico, critici.Value, oggi, oggi + critici.Value, lotti.Where(w => !w.LastCall && w.Giorno >= oggi && w.Giorno <= oggi + critici.Value));
            // When critical is set, the important band starts after it, so each lot is counted
            // only once. With 3 and 10 it covers D+4 through D+10. If importanti is not larger
            // than critici, the band is empty and no alert is added.
            if (importanti != null) aggiungiLottiAvvisi(res, Common.Service.ServiceModel.Avvisi.TipoAvviso.LottoImportante, Common.Service.ServiceModel.Avvisi.LivelloAvviso.Importante, importanti.Value, critici == null ? oggi : oggi + critici.Value + 1, oggi + importanti.Value, lotti.Where(w => !w.LastCall && w.Giorno >= oggi && w.Giorno <= oggi + importanti.Value && (critici == null || w.Giorno > oggi + critici.Value)));
            if (scaduti == null) return;
            // The expired band runs from D-scaduti to D-1, newest first, so the alert's date and
            // example come from the most recent expiry.
            aggiungiLottiAvvisi(res, Common.Service.ServiceModel.Avvisi.TipoAvviso.LottoScaduto, Common.Service.ServiceModel.Avvisi.LivelloAvviso.Critico, scaduti.Value, oggi - scaduti.Value, oggi - 1, lotti.Where(w => w.Giorno < oggi).OrderByDescending(o => o.Giorno));
            // This second query finds open lots that expired before the window, back to
            // MinScadenzaAvvisi, without joining items.
            const string sqlNon = "SET NOCOUNT ON; SELECT L.ID, L.Expiration FROM dbo.ItemLotsAndExpirations L WITH(NOLOCK) WHERE L.Closed = 0 AND L.Expiration >= @min AND L.Expiration < @da";
            List<object[]> vecchi = leggiIa(cn, sqlNon, new SqlParameter("@min", SqlDbType.BigInt) { Value = MinScadenzaAvvisi }, new SqlParameter("@da", SqlDbType.BigInt) { Value = dataGiornoIa(oggi - scaduti.Value).Ticks });
            // The informational alert carries the count, the latest expiry among these older lots
            // and their IDs. Its list range ends the day before the expired window, which is D-8
            // in the example.
            if (vecchi.Count > 0) res.Add(new Common.Service.ServiceModel.Avvisi.AvvisoModel { Tipo = Common.Service.ServiceModel.Avvisi.TipoAvviso.LottoNonScaduto, Livello = Common.Service.ServiceModel.Avvisi.LivelloAvviso.Informativo, Numero = vecchi.Count, Giorni = scaduti.Value, Data = dataTicksIa(vecchi.Max(m => Convert.ToInt64(m[1])))?.Date, Casi = vecchi.Select(s => Convert.ToInt64(s[0])).ToArray(), ElencoDal = new DateTime(MinScadenzaAvvisi), ElencoAl = dataGiornoIa(oggi - scaduti.Value - 1) });
        }
        /// <summary>
        /// dal and al are day numbers for the list range shown with the alert. The caller's filter
        /// has already chosen which lots are in the band.
        /// </summary>
        private static void aggiungiLottiAvvisi(List<Common.Service.ServiceModel.Avvisi.AvvisoModel> res, Common.Service.ServiceModel.Avvisi.TipoAvviso tipo, Common.Service.ServiceModel.Avvisi.LivelloAvviso livello, int giorni, int dal, int al, IEnumerable<LottoAvvisi> lotti)
        {
            // The sequence is materialised once, so the filter runs a single time and the first
            // element can be read.
            List<LottoAvvisi> l = lotti.ToList();
            if (l.Count == 0) return;
            // Data and Esempio come from the first lot, so the caller's ordering decides which lot
            // represents the alert. Articoli holds at most 500 distinct non-empty item codes,
            // while Casi lists every lot ID.
            res.Add(new Common.Service.ServiceModel.Avvisi.AvvisoModel {
                Tipo = tipo,
                Livello = livello,
                Numero = l.Count,
                Giorni = giorni,
                Data = dataGiornoIa(l[0].Giorno),
                Esempio = l[0].Descrizione,
                ElencoDal = dataGiornoIa(dal),
                ElencoAl = dataGiornoIa(al),
                Casi = l.Select(s => s.ID).ToArray(),
                Articoli = l.Select(s => s.Codice).Where(w => w.Length > 0).Distinct().Take(500).ToArray()
            });
        }
        private static void rateAvvisi(SqlConnection cn, Common.Service.ServiceModel.Avvisi.ImpostazioniAvvisiModel i, int oggi, List<Common.Service.ServiceModel.Avvisi.AvvisoModel> res)
        {
            // Without a payment horizon, no rate alerts are produced at all, including overdue
            // ones.
            if (i.Pagamenti == null) return;
            int importanti = i.Pagamenti.Value;
            // Cycle type 1 is treated as passive and its name comes from the supplier; type 0 is
            // active and its name comes from the customer. There is no lower date bound, so every
            // open, non-cancelled rate due before the horizon is read.
            const string sql = "SET NOCOUNT ON; SELECT R.CycleType, R.RateExp, R.RateRemains, CASE WHEN R.CycleType = @passivo THEN S.Society ELSE C.Customer END, R.ID FROM dbo.Rates R WITH(NOLOCK) LEFT JOIN dbo.Documents D WITH(NOLOCK) ON D.ID = R.DocumentId LEFT JOIN dbo.Suppliers S WITH(NOLOCK) ON S.ID = D.SupplierId LEFT JOIN dbo.Customers C WITH(NOLOCK) ON C.ID = D.CustomerId WHERE R.Closed = 0 AND ISNULL(R.Cancel, 0) = 0 AND R.CycleType IN (@passivo, @attivo) AND R.RateExp < @a ORDER BY R.RateExp, R.ID";
            List<RataAvvisi> passive = new List<RataAvvisi>(); List<RataAvvisi> attive = new List<RataAvvisi>();
            // Rows are split into the two lists by cycle type, and Resta holds the remaining
            // amount.
            foreach (object[] r in leggiIa(cn, sql, new SqlParameter("@passivo", SqlDbType.Int) { Value = 1 }, new SqlParameter("@attivo", SqlDbType.Int) { Value = 0 }, new SqlParameter("@a", SqlDbType.BigInt) { Value = dataGiornoIa(oggi + importanti + 1).Ticks })) (Convert.ToInt32(r[0]) == 1 ? passive : attive).Add(new RataAvvisi { Giorno = (int)(Convert.ToInt64(r[1]) / TicksGiornoIa), Resta = numeroIa(r[2]), Chi = testoCellaIa(r[3]), ID = Convert.ToInt64(r[4]) });
            // Upcoming payments are passive rates due from today through today plus the horizon.
            aggiungiRateAvvisi(res, Common.Service.ServiceModel.Avvisi.TipoAvviso.PagamentoImminente, Common.Service.ServiceModel.Avvisi.LivelloAvviso.Importante, importanti, oggi, oggi + importanti, passive.Where(w => w.Giorno >= oggi));
            if (i.Scaduti == null) return;
            // recenti is the first day of the recent overdue band. With 7, anything overdue since
            // D-7 counts as recent and anything older as historical.
            int recenti = oggi - i.Scaduti.Value;
            // Recent overdue payments are critical, while overdue collections further down are
            // only important. Both bands are ordered newest first.
            aggiungiRateAvvisi(res, Common.Service.ServiceModel.Avvisi.TipoAvviso.PagamentoRitardo, Common.Service.ServiceModel.Avvisi.LivelloAvviso.Critico, i.Scaduti.Value, recenti, oggi - 1, passive.Where(w => w.Giorno < oggi && w.Giorno >= recenti).OrderByDescending(o => o.Giorno));
            // Historical bands pass a null start, so their list range has no lower end.
            aggiungiRateAvvisi(res, Common.Service.ServiceModel.Avvisi.TipoAvviso.PagamentoStorico, Common.Service.ServiceModel.Avvisi.LivelloAvviso.Informativo, i.Scaduti.Value, null, recenti - 1, passive.Where(w => w.Giorno < recenti).OrderByDescending(o => o.Giorno));
            aggiungiRateAvvisi(res, Common.Service.ServiceModel.Avvisi.TipoAvviso.IncassoRitardo, Common.Service.ServiceModel.Avvisi.LivelloAvviso.Importante, i.Scaduti.Value, recenti, oggi - 1, attive.Where(w => w.Giorno < oggi && w.Giorno >= recenti).OrderByDescending(o => o.Giorno));
            aggiungiRateAvvisi(res, Common.Service.ServiceModel.Avvisi.TipoAvviso.IncassoStorico, Common.Service.ServiceModel.Avvisi.LivelloAvviso.Informativo, i.Scaduti.Value, null, recenti - 1, attive.Where(w => w.Giorno < recenti).OrderByDescending(o => o.Giorno));
        }
        private static void aggiungiRateAvvisi(List<Common.Service.ServiceModel.Avvisi.AvvisoModel> res, Common.Service.ServiceModel.Avvisi.TipoAvviso tipo, Common.Service.ServiceModel.Avvisi.LivelloAvviso livello, int giorni, int? dal, int al, IEnumerable<RataAvvisi> rate)
        {
            List<RataAvvisi> l = rate.ToList();
            if (l.Count == 0) return;
            // Importo is the sum of the remaining amounts, rounded to two decimals. ElencoDal
            // stays null when dal is null.
            res.Add(new Common.Service.ServiceModel.Avvisi.AvvisoModel { Tipo = tipo, Livello = livello, Numero = l.Count, Giorni = giorni, Importo = Math.Round(l.Sum(s => s.Resta), 2), Data = dataGiornoIa(l[0].Giorno), Esempio = l[0].Chi, ElencoDal = dal == null ? (DateTime?)null : dataGiornoIa(dal.Value), ElencoAl = dataGiornoIa(al), Casi = l.Select(s => s.ID).ToArray() });
        }
        private static void promoAvvisi(SqlConnection cn, Common.Service.ServiceModel.Avvisi.ImpostazioniAvvisiModel i, DateTime oggi, List<Common.Service.ServiceModel.Avvisi.AvvisoModel> res)
        {
            if (i.Promo == null) return;
            int giornoOggi = giornoIa(oggi);
            // entro is the look-ahead in days for confirmed promotions that lack goods.
            int entro = i.Promo.Value;
            List<PromoAvvisi> promo = new List<PromoAvvisi>();
            string sql = "SET NOCOUNT ON; SELECT P.ID, P.FromDateTime, P.ToDateTime, P.Confirmed, P.Description FROM dbo.SellPromo P WITH(NOLOCK) " +
                                "WHERE P.SellPromoType = " + (int)SellPromoType.Promotionally + " AND P.ToDateTime >= @oggi AND P.FromDateTime < @a ORDER BY P.FromDateTime, P.ID";
            // The query covers promotions still running today whose start falls within
            // max(entro,1) days, so tomorrow is always included. For example, entro 0 puts the
            // upper bound at the start of D+2. Confermata is true only when the column holds a
            // boolean true, so DBNull counts as unconfirmed.
            foreach (object[] r in leggiIa(cn, sql, new SqlParameter("@oggi", SqlDbType.BigInt) { Value = oggi.Ticks }, new SqlParameter("@a", SqlDbType.BigInt) { Value = dataGiornoIa(giornoOggi + Math.Max(entro, 1) + 1).Ticks }))
                promo.Add(new PromoAvvisi { ID = Convert.ToInt64(r[0]), Dal = (int)(Convert.ToInt64(r[1]) / TicksGiornoIa), Al = (int)(Convert.ToInt64(r[2]) / TicksGiornoIa), Confermata = r[3] is bool && (bool)r[3], Descrizione = testoCellaIa(r[4]) });
            // Unconfirmed promotions that start today or tomorrow, or are already running, become
            // one critical alert. The SQL ordering makes the first one the earliest to start.
            List<PromoAvvisi> imminenti = promo.Where(w => !w.Confermata && w.Dal <= giornoOggi + 1).ToList();
            if (imminenti.Count > 0) res.Add(new Common.Service.ServiceModel.Avvisi.AvvisoModel { Tipo = Common.Service.ServiceModel.Avvisi.TipoAvviso.PromoInCorso, Livello = Common.Service.ServiceModel.Avvisi.LivelloAvviso.Critico, Numero = imminenti.Count, Giorni = 1, Data = dataGiornoIa(imminenti[0].Dal), Esempio = imminenti[0].Descrizione, Promozioni = imminenti.Select(s => s.ID).ToArray(), Casi = imminenti.Select(s => s.ID).ToArray() });
            // Confirmed promotions ending today or tomorrow are ordered by end day, so the first
            // one is the soonest to end.
            List<PromoAvvisi> prossime = promo.Where(w => w.Confermata && w.Al <= giornoOggi + 1).OrderBy(o => o.Al).ToList();
            if (prossime.Count > 0) res.Add(new Common.Service.ServiceModel.Avvisi.AvvisoModel { Tipo = Common.Service.ServiceModel.Avvisi.TipoAvviso.PromoScadenza, Livello = Common.Service.ServiceModel.Avvisi.LivelloAvviso.Informativo, Numero = prossime.Count, Giorni = 1, Data = dataGiornoIa(prossime[0].Al), Esempio = prossime[0].Descrizione, Promozioni = prossime.Select(s => s.ID).ToArray(), Casi = prossime.Select(s => s.ID).ToArray() });
            // Confirmed promotions starting within entro days are passed to senzaMerceAvvisi,
            // together with the connection and the shared result list.
            senzaMerceAvvisi(cn, promo.Where(w => w.Confermata && w.Dal <= giornoOggi + entro).ToList(), oggi, entro, res);
        }

        #endregion
    }
}
