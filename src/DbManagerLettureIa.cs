/*
 * Stores and lists the AI assistant's logged questions, and answers the assistant's named data
 * analyses with a TabellaIa built from raw SQL. AnalisiIa opens a database context, replaces null
 * parameters with empty ones, and hands its connection plus today's date to analisiIa, which
 * routes the analysis name to a builder. For sales and purchases, movimentiIa validates the
 * options into esito, turns optional filters into IN clauses and composes one grouped query. It
 * runs that query through movimentiDelPeriodoIa, and runs it again for the year before when a
 * comparison is requested. Detail rows are matched to their prior-year rows by chiaveMovimentoIa,
 * then sorted, cut to the row limit and rendered as text with a total row and notes.
 */
using Common.Enum;
using Common.Service.ServiceModel.LettureIa;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace DbManager
{
    public partial class DbManager : IDbLettureIa
    {
        #region Analisi dei dati per l'assistente Ia

        /// <summary>
        /// Inserts one question log row and returns its new identity: SCOPE_IDENTITY runs in the
        /// same batch, so it yields this insert's ID, cast to bigint so the single-row result maps
        /// to long. Text goes through testoIa with each column's size, numbers through numeroIa
        /// with precision and scale, e.g. 9,1 for seconds and 12,4 for euro amounts.
        /// </summary>
        static long aggiungiDomandaAssistenteIa(DatabaseEntities db, DomandaAssistenteIaModel d)
        {
            // A null Question is stored as an empty string, while a null Answer becomes DBNull.
            // Answer uses size -1, which SqlClient maps to nvarchar(max), so it is not cut to a
            // fixed length. Single() throws unless exactly one row comes back.
            return db.Database.SqlQuery<long>(
                    "INSERT INTO dbo.AiAssistantQuestions (QuestionDate, UserName, Question, Answer, Sources, Success, "
                  + "Message, Model, ServiceSeconds, TotalSeconds, CostEur, BalanceAfter, OperationId) VALUES "
                  + "(@QuestionDate, @UserName, @Question, @Answer, @Sources, @Success, @Message, @Model, "
                  + "@ServiceSeconds, @TotalSeconds, @CostEur, @BalanceAfter, @OperationId); "
                  + "SELECT CAST(SCOPE_IDENTITY() AS bigint);",
                    parametroIa("@QuestionDate", SqlDbType.DateTime, d.QuestionDate),
                    testoIa("@UserName", d.UserName, 100),
                    testoIa("@Question", d.Question ?? "", 2000),
                    new SqlParameter("@Answer", SqlDbType.NVarChar, -1) { Value = (object)d.Answer ?? DBNull.Value },
                    testoIa("@Sources", d.Sources, 1000),
                    parametroIa("@Success", SqlDbType.Bit, d.Success),
                    testoIa("@Message", d.Message, 400),
                    testoIa("@Model", d.Model, 60),
                    numeroIa("@ServiceSeconds", d.ServiceSeconds, 9, 1),
                    numeroIa("@TotalSeconds", (decimal?)d.TotalSeconds, 9, 1),
                    numeroIa("@CostEur", (decimal?)d.CostEur, 12, 4),
                    numeroIa("@BalanceAfter", d.BalanceAfter, 12, 4),
                    parametroIa("@OperationId", SqlDbType.UniqueIdentifier, d.OperationId)
                ).Single();
        }

        /// <summary>
        /// Lists logged questions, newest ID first and at most MaxDomandeAssistenteIa of them.
        /// Either date bound may be null to leave that side open, and with both null no WHERE
        /// clause is added.
        /// </summary>
        static DomandaAssistenteIaModel[] leggiDomandeAssistenteIa(DatabaseEntities db, DateTime? dal, DateTime? al)
        {
            // Condition texts and their parameters are collected in step, so each condition has
            // its matching parameter.
            List<string> filtri = new List<string>();
            List<SqlParameter> parametri = new List<SqlParameter>();
            if (dal.HasValue)
            {
                filtri.Add("QuestionDate >= @dal");
                // Only the date part counts, so the range starts at midnight of dal.
                parametri.Add(parametroIa("@dal", SqlDbType.DateTime, dal.Value.Date));
            }
            if (al.HasValue)
            {
                filtri.Add("QuestionDate < @al");
                // The upper bound is the exclusive midnight after al, which makes al a whole
                // included day: al at 15:30 becomes the next day at 00:00, so questions asked late
                // on al still match.
                parametri.Add(parametroIa("@al", SqlDbType.DateTime, al.Value.Date.AddDays(1D)));
            }
            // The TOP count is formatted into the text; only the fixed condition strings above are
            // joined in, and their values travel as parameters.
            string sql = string.Format(
                    "SELECT TOP ({0}) ID, QuestionDate, UserName, Question, Answer, Sources, Success, Message, Model, ",
                    MaxDomandeAssistenteIa)
                + "ServiceSeconds, TotalSeconds, CostEur, BalanceAfter, OperationId FROM dbo.AiAssistantQuestions"
                + (filtri.Count > 0 ? " WHERE " + string.Join(" AND ", filtri) : "")
                + " ORDER BY ID DESC";
            return db.Database.SqlQuery<DomandaAssistenteIaModel>(sql, parametri.ToArray()).ToArray();
        }

        TabellaIa IDbLettureIa.AnalisiIa(string strumento, ParametriAnalisiIa parametri)
        {
            // The context is disposed when analisiIa returns, so each builder has to finish its
            // reads on this connection before then. A null parametri is replaced by an empty one
            // so builders can read its properties directly.
            using (DatabaseEntities db = new DatabaseEntities(useCashNetworkConnection: true, tRaw: 180))
                return analisiIa((SqlConnection)db.Database.Connection, strumento, parametri ?? new ParametriAnalisiIa(), DateTime.Today);
        }

        /// <summary>
        /// oggi reaches only the builders that depend on the current date; sales, purchases, items
        /// and stock do not receive it.
        /// </summary>
        static TabellaIa analisiIa(SqlConnection cn, string strumento, ParametriAnalisiIa p, DateTime oggi)
        {
            // String switch matching is ordinal and case sensitive; an unknown or null name yields
            // a table carrying only Errore instead of an exception.
            switch (strumento)
            {
                case "vendite":
                    // Sales and purchases share one builder, and the flag switches line types,
                    // options, columns and notes.
                    return movimentiIa(cn, p, true);
                case "acquisti":
                    return movimentiIa(cn, p, false);
                case "articoli":
                    return articoliIa(cn, p);
                case "giacenze":
                    return giacenzeIa(cn, p);
                case "articoli_fermi":
                    return articoliFermiIa(cn, p, oggi);
                case "lotti_in_scadenza":
                    return lottiIa(cn, p, oggi);
                case "proposta_ordine":
                    return propostaOrdineIa(cn, p, oggi);
                case "proposta_promozione":
                    return propostaPromozioneIa(cn, p, oggi);
                default:
                    return new TabellaIa { Errore = "Analisi sconosciuta: " + strumento };
            }
        }
        #endregion

        #region Movimenti e articoli
        /// <param name="vendite">true: scontrini, fatture, autofatture e note di accredito; false: acquisti, resi del fornitore e sue fatture.</param>
        static TabellaIa movimentiIa(SqlConnection cn, ParametriAnalisiIa p, bool vendite)
        {
            // Each validation step below writes its problem into esito.Errore, and the method
            // returns esito as it stands whenever that is set.
            TabellaIa esito = new TabellaIa();
            DateTime dal, al;
            if (!periodoIa(p, esito, out dal, out al))
                return esito;
            // Hourly grouping is offered only for sales, whose line time can come from
            // DL.DateTimeTicket; purchases use the document date alone.
            string tempo = sceltaIa(p.PerTempo, "nessuno", "per_tempo", esito,
                vendite ? new[] { "nessuno", "anno", "mese", "settimana", "giorno", "ora" }
                        : new[] { "nessuno", "anno", "mese", "settimana", "giorno" });
            string per = sceltaIa(p.Per, "nessuno", "per", esito,
                vendite ? new[] { "nessuno", "reparto", "categoria", "articolo", "magazzino", "iva" }
                        : new[] { "nessuno", "fornitore", "reparto", "categoria", "articolo", "magazzino" });
            // Purchases always use average cost; the cost option is read only for sales.
            string costo = vendite ? sceltaIa(p.Costo, "medio", "costo", esito, new[] { "medio", "ultimo", "listino" }) : "medio";
            // The default order depends on the grouping: with time grouping alone, rows follow the
            // calendar; otherwise they sort by total. Margin order exists only for sales, since
            // purchases show no margin column.
            string ordina = sceltaIa(p.Ordina, tempo != "nessuno" && per == "nessuno" ? "periodo" : "totale", "ordina", esito,
                vendite ? new[] { "totale", "quantita", "margine", "periodo" }
                        : new[] { "totale", "quantita", "periodo" });
            int righe = righeIa(p);
            // Option errors are checked once here, after every choice has been read, so each
            // option is validated before the method stops.
            if (esito.Errore != null)
                return esito;

            List<string> filtri = new List<string>();
            List<string> filtrati = new List<string>();
            List<long> voci;
            // Each lookup returns numeric IDs, or null when that filter is not requested. The IDs
            // are joined as plain numbers into IN clauses, and a description of each applied
            // filter goes to filtrati for the title. Later lookups are skipped once one fails.
            // Department and category filters also drop lines without an item, since a NULL never
            // matches IN.
            if ((voci = vociIa(cn, "Departments", "Department", "Reparti", p.Reparti, esito, filtrati)) != null)
                filtri.Add("I.Department IN (" + string.Join(",", voci) + ")");
            if (esito.Errore == null && (voci = vociIa(cn, "ItemsCategories", "Category", "Categorie", p.Categorie, esito, filtrati)) != null)
                filtri.Add("I.Category IN (" + string.Join(",", voci) + ")");
            if (esito.Errore == null && (voci = vociIa(cn, "Warehouses", "Warehouse", "Magazzini", p.Magazzini, esito, filtrati)) != null)
                filtri.Add("D.WarehouseId IN (" + string.Join(",", voci) + ")");
            // Supplier filtering applies only to purchases.
            if (esito.Errore == null && !vendite && (voci = vociIa(cn, "Suppliers", "Society", "Fornitori", p.Fornitori, esito, filtrati)) != null)
                filtri.Add("D.SupplierId IN (" + string.Join(",", voci) + ")");
            if (esito.Errore == null && (voci = articoliFiltroIa(cn, p.Articoli, esito, filtrati)) != null)
                filtri.Add("DL.ItemId IN (" + string.Join(",", voci) + ")");
            if (esito.Errore != null)
                return esito;

            // Both stamps are tick counts, compared against the BigInt tick parameters @dal and
            // @al. Sales lines prefer their own ticket stamp and fall back to the document date.
            string dataRiga = vendite ? "ISNULL(DL.DateTimeTicket, D.Date)" : "D.Date";
            int scontoSuTotale = (int)DocumentLineType.TICKET_TOTAL_IVA_DISCOUNT_ROW;
            // Labels for lines without an item: the total discount keeps its own description,
            // supplier charges and allowances get fixed labels, and any other item-less type
            // shares one label.
            string tagliaRiga = string.Format(
                "CASE DL.LineType WHEN {0} THEN ISNULL(DL.Description, 'Sconto su Totale') "
                + "WHEN {1} THEN '(spese del fornitore)' "
                + "WHEN {2} THEN '(abbuoni del fornitore)' ELSE '(righe senza articolo)' END",
                scontoSuTotale, (int)DocumentLineType.SUPPLIER_DELIVERY_CHARGE_ROW, (int)DocumentLineType.SUPPLIER_OVERCHARGE_ROW);

            string costoUnitario = costo == "ultimo" ? "IC.LastCost" : (costo == "listino" ? "IC.ListCost" : "IC.AvgCost");
            // Without a grouping choice the key is the constant 0 and the label empty, so all
            // lines collapse into one group per period.
            string chiave = "0";
            string vocePerChiave = "''";
            string unioniPerVoce = "";
            switch (per)
            {
                case "reparto":
                    // Lines without an item get the negated line type as key, so each such type
                    // forms its own group, apart from real department IDs and from 0, which
                    // collects items without a department.
                    chiave = "CASE WHEN DL.ItemId IS NULL THEN -DL.LineType ELSE ISNULL(I.Department, 0) END";
                    vocePerChiave = "CASE WHEN DL.ItemId IS NULL THEN " + tagliaRiga + " ELSE ISNULL(Dep.Department, '(senza reparto)') END";
                    unioniPerVoce = "LEFT JOIN dbo.Departments Dep WITH(NOLOCK) ON Dep.ID = I.Department";
                    break;
                case "categoria":
                    chiave = "CASE WHEN DL.ItemId IS NULL THEN -DL.LineType ELSE ISNULL(I.Category, 0) END";
                    vocePerChiave = "CASE WHEN DL.ItemId IS NULL THEN " + tagliaRiga + " ELSE ISNULL(Cat.Category, '(senza categoria)') END";
                    unioniPerVoce = "LEFT JOIN dbo.ItemsCategories Cat WITH(NOLOCK) ON Cat.ID = I.Category";
                    break;
                case "articolo":
                    chiave = "ISNULL(DL.ItemId, -DL.LineType)";
                    // An ItemId that the LEFT JOIN cannot find in Items is labelled as deleted
                    // rather than dropped.
                    vocePerChiave = "CASE WHEN DL.ItemId IS NULL THEN " + tagliaRiga + " WHEN I.ID IS NULL THEN '(articolo eliminato)' ELSE RTRIM(I.ItemCode) + ' ' + ISNULL(I.Description, '') END";
                    break;
                case "magazzino":
                    // Warehouses is inner joined in the main query, so W.Warehouse needs no extra
                    // join here.
                    chiave = "D.WarehouseId";
                    vocePerChiave = "W.Warehouse";
                    break;
                case "iva":
                    // The rate is scaled by 1000 and rounded to an integer key, so rates equal to
                    // three decimals share one group. The label stays empty and the rate is
                    // rebuilt from the key when printing, e.g. a VatValue of 0.22 gives key 220,
                    // printed as 22%.
                    chiave = "CAST(ROUND(ISNULL(DL.VatValue, 0) * 1000, 0) AS bigint)";
                    break;
                case "fornitore":
                    chiave = "ISNULL(D.SupplierId, 0)";
                    vocePerChiave = "ISNULL(S.Society, '(senza fornitore)')";
                    unioniPerVoce = "LEFT JOIN dbo.Suppliers S WITH(NOLOCK) ON S.ID = D.SupplierId";
                    break;
            }
            // Unused time dimensions are typed NULLs, so they form a single group in the GROUPING
            // SETS.
            string giorno = "CAST(NULL AS date)";
            string ora = "CAST(NULL AS int)";
            switch (tempo)
            {
                case "anno": giorno = "DATEFROMPARTS(YEAR(X.Giorno), 1, 1)"; break;
                case "mese": giorno = "DATEFROMPARTS(YEAR(X.Giorno), MONTH(X.Giorno), 1)"; break;
                // Moves back to the Monday of the week whatever @@DATEFIRST is. With @@DATEFIRST 7
                // a Monday has weekday 2, giving (2+7-2)%7 = 0 days back, and a Sunday has weekday
                // 1, giving 6 days back to the Monday before.
                case "settimana": giorno = "DATEADD(DAY, -((DATEPART(WEEKDAY, X.Giorno) + @@DATEFIRST - 2) % 7), X.Giorno)"; break;
                case "giorno": giorno = "X.Giorno"; break;
                // Hour grouping leaves Periodo null, so the same hour on different days is summed
                // together.
                case "ora": ora = "X.Ora"; break;
            }

            // R holds one row per document line, and the outer query aggregates it into one row
            // per period, hour and key, plus a grand total flagged by GROUPING(Chiave) = 1. CROSS
            // APPLY splits the tick stamp into whole days added to the first day of year 1, the
            // origin of DateTime ticks, and an hour. Ten days and three hours of ticks give the
            // eleventh day and Ora 3. Minus line types count negative quantity, and discount rows
            // count zero. For sales, DocId falls back to the negated document ID, so
            // COUNT(DISTINCT DocId) does not merge a document with a ticket that has the same
            // number.
            string sql = "SET NOCOUNT ON; WITH R AS ("
                + "SELECT " + giorno + " AS Periodo, " + ora + " AS Ora, " + chiave + " AS Chiave, " + vocePerChiave + " AS Voce, "
                + (vendite ? "ISNULL(DL.DocLineTicketId, -D.ID)" : "D.ID") + " AS DocId, D.Confirmed, DL.LineType, X.Q, "
                + "ISNULL(DL.TotalLine, 0) AS Tot, ISNULL(DL.TotalLineNoVat, 0) AS Imp, "
                + "CASE WHEN DL.ItemId IS NULL THEN 0 ELSE ISNULL(" + costoUnitario + ", 0) * X.Q END AS Costo, "
                + "CASE WHEN DL.ItemId IS NOT NULL AND ISNULL(" + costoUnitario + ", 0) = 0 THEN 1 ELSE 0 END AS SenzaCosto "
                + "FROM dbo.DocumentLines DL WITH(NOLOCK) "
                + "JOIN dbo.Documents D WITH(NOLOCK) ON D.ID = DL.DocumentId "
                + "JOIN dbo.Warehouses W WITH(NOLOCK) ON W.ID = D.WarehouseId "
                + "LEFT JOIN dbo.Items I WITH(NOLOCK) ON I.ID = DL.ItemId "
                + "LEFT JOIN dbo.ItemsCost IC WITH(NOLOCK) ON IC.ItemId = DL.ItemId AND IC.WarehouseId = D.WarehouseId "
                + unioniPerVoce + " "
                + "CROSS APPLY (SELECT CAST(DATEADD(DAY, CAST(" + dataRiga + " / " + TicksGiornoIa + " AS int), CAST('00010101' AS date)) AS date) AS Giorno, "
                + "CAST((" + dataRiga + " % " + TicksGiornoIa + ") / " + TicksOraIa + " AS int) AS Ora, "
                + "CASE WHEN DL.LineType IN (" + elencoIa(vendite ? _righeVenditaMenoIa : _righeAcquistoMenoIa) + ") THEN -DL.Quantity "
                + "WHEN DL.LineType = " + (int)DocumentLineType.TICKET_TOTAL_IVA_DISCOUNT_ROW + " THEN 0 "
                + "ELSE DL.Quantity END AS Q) X "
                + "WHERE DL.LineType IN (" + elencoIa(vendite ? _righeVenditaIa : _righeAcquistoIa) + ") "
                + "AND D.Date >= @dal AND D.Date < @al" + string.Concat(filtri.Select(f => " AND " + f)) + ") "
                + "SELECT GROUPING(Chiave) AS Totale, Periodo, Ora, Chiave, MAX(Voce) AS Voce, SUM(Q) AS Q, "
                + "SUM(Tot) AS Tot, SUM(Imp) AS Imp, SUM(Costo) AS Costo, COUNT(DISTINCT DocId) AS Doc, SUM(SenzaCosto) AS SenzaCosto, "
                + "SUM(CASE WHEN LineType = " + (int)DocumentLineType.TICKET_TOTAL_IVA_DISCOUNT_ROW + " THEN Tot ELSE 0 END) AS Sconti, "
                + "COUNT(DISTINCT CASE WHEN Confirmed = 0 THEN DocId END) AS NonConfermati, "
                + "SUM(CASE WHEN Confirmed = 0 THEN Imp ELSE 0 END) AS ImpNonConfermato "
                + "FROM R GROUP BY GROUPING SETS ((Periodo, Ora, Chiave), ())";

            RigaMovimentoIa domanda;
            // The total comes back through out and is never null, so domanda can be read below
            // even when no line matched.
            List<RigaMovimentoIa> dettaglio = movimentiDelPeriodoIa(cn, sql, dal, al, out domanda);

            // Only an explicit true enables the comparison; null counts as no.
            bool confronto = p.ConfrontaAnnoPrima == true;
            // Weekly comparisons go back 364 days so that a Monday stays a Monday; other groupings
            // shift by a calendar year.
            Func<DateTime, DateTime> precedente = d => tempo == "settimana" ? d.AddDays(-364D) : d.AddYears(-1);   //52 settimane
            Func<DateTime, DateTime> successivo = d => tempo == "settimana" ? d.AddDays(364D) : d.AddYears(1);
            RigaMovimentoIa domandaPrecedente = null;
            if (confronto)
            {
                // Prior rows are indexed by the same key as current rows; on a duplicate key only
                // the first is kept.
                Dictionary<string, RigaMovimentoIa> precedenti = new Dictionary<string, RigaMovimentoIa>();
                foreach (RigaMovimentoIa r in movimentiDelPeriodoIa(cn, sql, precedente(dal), precedente(al), out domandaPrecedente))
                {
                    // Rows without a period need no shift, since their key has no date part.
                    if (r.Periodo != null)
                        r.Periodo = successivo(r.Periodo.Value);   //cosi' la chiave combacia con il periodo che lo ha sostituito
                    string cp = chiaveMovimentoIa(r);
                    if (!precedenti.ContainsKey(cp))
                        precedenti.Add(cp, r);
                }
                // Current rows without a prior counterpart keep Prima unset.
                foreach (RigaMovimentoIa r in dettaglio)
                {
                    RigaMovimentoIa ap;
                    if (precedenti.TryGetValue(chiaveMovimentoIa(r), out ap))
                        r.Prima = ap;
                }
                // The prior total is attached even when it has no documents; the closing note
                // reports that case.
                domanda.Prima = domandaPrecedente;
            }

            IEnumerable<RigaMovimentoIa> ordinato;
            // Calendar order sorts by period, then hour, and breaks ties by the largest amount;
            // purchases rank on taxable amount, sales on the total with VAT.
            if (ordina == "periodo")
                ordinato = dettaglio.OrderBy(o => o.Periodo).ThenBy(o => o.Ora).ThenByDescending(o => vendite ? o.Totale : o.Imponibile);
            else if (ordina == "quantita")
                ordinato = dettaglio.OrderByDescending(o => o.Quantita);
            else if (ordina == "margine")
                ordinato = dettaglio.OrderByDescending(o => o.Margine);
            else
                ordinato = dettaglio.OrderByDescending(o => vendite ? o.Totale : o.Imponibile);

            // The title shows the inclusive date range, the chosen groupings, the applied filters
            // and the comparison flag, in that order.
            esito.Titolo = (vendite ? "Vendite" : "Acquisti")
                + string.Format(" dal {0:dd/MM/yyyy} al {1:dd/MM/yyyy}", dal, al)
                + (tempo != "nessuno" ? ", per " + tempo : "")
                + (per != "nessuno" ? ", per " + per : "")
                + (filtrati.Count > 0 ? "; " + string.Join("; ", filtrati) : "")
                + (confronto ? "; con l'anno prima" : "");

            List<string> intestazione = new List<string>();
            if (tempo != "nessuno") intestazione.Add(tempo == "ora" ? "Ora" : "Periodo");
            // The grouping name becomes its column header with a capital first letter, e.g.
            // reparto becomes Reparto.
            if (per != "nessuno") intestazione.Add(per.Substring(0, 1).ToUpper() + per.Substring(1));
            intestazione.AddRange(vendite
                ? new[] { "Quantita", "Scontrini e fatture", "Totale IVA incl.", "Imponibile", "Costo", "Margine", "Margine %" }
                : new[] { "Quantita", "Documenti", "Imponibile", "Totale IVA incl." });
            if (confronto)
                intestazione.AddRange(vendite
                    ? new[] { "Totale anno prima", "Margine anno prima", "Var. totale %" }
                    : new[] { "Imponibile anno prima", "Var. imponibile %" });
            esito.Colonne = intestazione.ToArray();

            // RigheTotali counts all detail rows, including those beyond the righe limit that are
            // left out of Righe.
            esito.RigheTotali = dettaglio.Count;
            foreach (RigaMovimentoIa riga in ordinato.Take(righe))
            {
                List<string> valori = new List<string>();
                if (tempo != "nessuno") valori.Add(periodoTestoIa(tempo, riga));
                // VAT grouping has an empty label, so the rate is printed from the key with at
                // most one decimal, e.g. key 225 gives 22.5 before formatting with _numeriIa.
                if (per != "nessuno") valori.Add(per == "iva" ? ((double)riga.Chiave / 10D).ToString("0.#", _numeriIa) + "%" : (riga.Voce ?? "").Trim());
                valori.AddRange(valoriMovimentoIa(riga, vendite, confronto));
                esito.Righe.Add(valori.ToArray());
            }
            // The total is added only with two or more detail rows, since one row would just
            // repeat itself. The extra empty cell keeps the figures aligned when both a period
            // column and a grouping column come before them.
            if (dettaglio.Count > 1)
            {
                List<string> valori = new List<string> { "TOTALE" };
                if (tempo != "nessuno" && per != "nessuno") valori.Add("");
                valori.AddRange(valoriMovimentoIa(domanda, vendite, confronto));
                esito.Totale = valori.ToArray();
            }

            if (vendite)
            {
                esito.Note.Add("Totale = IVA inclusa; imponibile = senza IVA; costo = costo " + (costo == "listino" ? "di listino" : costo) + " attuale degli articoli per la quantita' (come le Statistiche Avanzate); margine = imponibile - costo. Scontrini e fatture = quanti scontrini, fatture e bolle: il totale diviso questo numero e' lo scontrino medio.");
                // SenzaCosto sums the item lines whose chosen cost is missing or zero.
                if (domanda.SenzaCosto > 0)
                    esito.Note.Add(string.Format("{0} righe vendute di articoli senza costo: il costo conta zero, il margine e' sovrastimato.", domanda.SenzaCosto));
                // The half-cent threshold keeps sub-cent residues from producing a note.
                if (Math.Abs(domanda.Sconti) >= 0.005)
                    esito.Note.Add("Il totale comprende " + euroIa(domanda.Sconti) + " euro di sconti sul totale dello scontrino (voce \"Sconto su Totale\"): non sono attribuiti ad articoli, reparti o aliquote e non hanno imponibile.");
            }
            else if (domanda.NonConfermati > 0)
            {
                // Unconfirmed documents are reported only for purchases; sales notes cover cost
                // and discounts instead.
                esito.Note.Add(string.Format("Comprende {0} documenti non ancora confermati ({1} euro di imponibile).",
                    domanda.NonConfermati, euroIa(domanda.ImponibileNonConfermato)));
            }
            // Real midnight sales also have hour 0, so the note appears whenever any row falls at
            // hour 0.
            if (tempo == "ora" && dettaglio.Any(r => r.Ora == 0))
                esito.Note.Add("Fatture e bolle hanno solo la data: le loro righe cadono all'ora 0.");
            // The prior range is shown as the shifted dates, and a prior total with no documents
            // is reported as no data.
            if (confronto)
                esito.Note.Add(string.Format("Anno prima: dal {0:dd/MM/yyyy} al {1:dd/MM/yyyy}",
                        precedente(dal), precedente(al))
                    + (domandaPrecedente == null || domandaPrecedente.Documenti == 0 ? ", nessun dato." : "."));
            return esito;
        }

        static List<RigaMovimentoIa> movimentiDelPeriodoIa(SqlConnection cn, string sql, DateTime dal, DateTime al, out RigaMovimentoIa totale)
        {
            List<RigaMovimentoIa> corpo = new List<RigaMovimentoIa>();
            // The total starts as an empty row, so the caller gets a usable total even when the
            // query returns nothing.
            totale = new RigaMovimentoIa();
            foreach (object[] dati in leggiIa(cn, sql,
                new SqlParameter { ParameterName = "@dal", SqlDbType = SqlDbType.BigInt, Value = dal.Date.Ticks },
                new SqlParameter { ParameterName = "@al", SqlDbType = SqlDbType.BigInt, Value = al.Date.AddDays(1D).Ticks }))
            {
                RigaMovimentoIa r = new RigaMovimentoIa
                {
                    Periodo = dati[1] == null ? (DateTime?)null : (DateTime)dati[1],
                    Ora = dati[2] == null ? (int?)null : Convert.ToInt32(dati[2]),
                    Chiave = dati[3] == null ? 0 : Convert.ToInt64(dati[3]),
                    Voce = dati[4] as string,
                    Quantita = numeroIa(dati[5]),
                    Totale = numeroIa(dati[6]),
                    Imponibile = numeroIa(dati[7]),
                    Costo = numeroIa(dati[8]),
                    Documenti = dati[9] == null ? 0 : Convert.ToInt32(dati[9]),
                    SenzaCosto = dati[10] == null ? 0 : Convert.ToInt32(dati[10]),
                    Sconti = numeroIa(dati[11]),
                    NonConfermati = dati[12] == null ? 0 : Convert.ToInt32(dati[12]),
                    ImponibileNonConfermato = numeroIa(dati[13])
                };
                // GROUPING(Chiave) is 1 only on the grand total row.
                if (Convert.ToInt32(dati[0]) == 1)
                    totale = r;
                else
                    corpo.Add(r);
            }
            return corpo;
        }

        /// <summary>
        /// Builds the matching key from period ticks, hour and grouping key, and null parts print
        /// empty: no period, hour 14 and key 5 give "|14|5".
        /// </summary>
        static string chiaveMovimentoIa(RigaMovimentoIa r)
        {
            return string.Format("{0}|{1}|{2}", r.Periodo.HasValue ? (long?)r.Periodo.Value.Ticks : null, r.Ora, r.Chiave);
        }
        #endregion
    }
}
