/*
 * Builds a sales-statistics SQL query over document lines for a date range, runs it, and turns the
 * rows into AdvancedStatisticsModel objects. getAdvancedStatisticsSell writes the SQL as text in
 * stages. A first CTE signs quantities and picks a cost for each line, a second CTE adds a cost
 * total, and a final SELECT takes its columns, WHERE, GROUP BY, HAVING and ORDER BY from the
 * filter. filtroElementiScelti supplies the clause that keeps only the chosen group members, and
 * ordineVoci derives the ORDER BY list from the grouping columns. When a comparison range is
 * given, the same text is run again with other dates, and stessaRigaConfronto pairs each result
 * row with a comparison row.
 */
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using StandardHelper.Models.Filter;
using StandardHelper.Models.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DbManager
    {
    public partial class DbManager
        {
        /// <summary>
        /// Returns one model per output row. When neither grouping is set, the final SELECT has
        /// only aggregates and no GROUP BY, so a single totals row comes back. The text must be
        /// assembled in this order, because later steps replace or append to what earlier steps
        /// wrote.
        /// </summary>
        private List<AdvancedStatisticsModel> getAdvancedStatisticsSell(DbOperatons.DatabaseEntities db, AdvancedStatisticsFilter filter)
            {
            try
                {
                // NL is appended after most clauses so the logged query stays readable; SQL treats
                // it as plain whitespace.
                string NL = Environment.NewLine;
                string query = "";
                // Falls back to the DefaultPriceGroup of the first ServerConfig row when the
                // filter gives none. The value is written straight into the PriceTable join
                // condition.
                long? priceGroup = filter.PriceGroupID ?? db.ServerConfig.AsNoTracking().Select(s => s.DefaultPriceGroup).FirstOrDefault();
                // Makes Monday the first day of the week for this batch, which changes what
                // DATEPART(WK, ...) returns in the weekly grouping below.
                query += "set datefirst 1;" +
                        "WITH subQuery1 as (";
                // {0} is the requested cost type, so ItemCost is the average, list or last cost of
                // the item in that warehouse; a cost type matching none of {1}-{3} leaves it NULL.
                // QuantitySgn signs each quantity by line type, and CounterQ gives the same sign
                // as plus or minus one. For example, an OutDdT line of 5 pieces yields QuantitySgn
                // -5 and CounterQ -1, while OrderWeb lines count 0. OrderWeb lines also get a NULL
                // Vat and use their description for Department, Category and Brand. Arguments must
                // stay in placeholder order.
                query += string.Format("SELECT  " +
                            "ISNULL(DL.DateTimeTicket,D.Date) as Date " +
                            ",DL.LineType  " +
                            ",CASE {0}" +
                            "       WHEN {1} THEN IC.AvgCost " +
                            "       WHEN {2} THEN IC.ListCost" +
                            "       WHEN {3} THEN IC.LastCost" +
                            "    END as ItemCost " +
                            ",dbo.ToDateTime(ISNULL(DL.DateTimeTicket,D.Date)) as DateT" +
                            ",CASE DL.LineType" +
                            "    WHEN {4} THEN -DL.Quantity  " +//BOLLA USCITA
                            "    WHEN {5} THEN DL.Quantity" +//BOLLA ENTRATA
                            "    WHEN {6} THEN -DL.Quantity" +//FATTURA VENDITA
                            "    WHEN {7} THEN DL.Quantity" +//FATTURA ACQUISTO
                            "    WHEN {8} THEN DL.Quantity" + // NOTA CREDITO VENDITA
                            "    WHEN {9} THEN -DL.Quantity" + // NOTA CREDITO ACQUISTO
                            "    WHEN {10} THEN DL.Quantity " + // TICKET VENDITA
                            "    WHEN {11} THEN -DL.Quantity " + // TICKET RESO
                            "    WHEN {12} THEN DL.Quantity" + // SCONTRINO
                            "    WHEN {13} THEN 0 " + // ORDINE
                            "END as QuantitySgn" +
                            "\r\n				,CASE DL.LineType" +
                            "    WHEN {14} THEN -1  " +//BOLLA USCITA
                            "    WHEN {15} THEN 1" +//BOLLA ENTRATA
                            "    WHEN {16} THEN -1" +//FATTURA VENDITA
                            "    WHEN {17} THEN 1" +//FATTURA ACQUISTO
                            "    WHEN {18} THEN 1" + // NOTA CREDITO VENDITA
                            "    WHEN {19} THEN -1" + // NOTA CREDITO ACQUISTO
                            "    WHEN {20} THEN 1 " + // TICKET VENDITA
                            "    WHEN {21} THEN -1 " + // TICKET RESO
                            "    WHEN {22} THEN 1" + // SCONTRINO
                            "    WHEN {23} THEN 0 " + // ORDINE
                            "END as CounterQ " +
                            ",DL.TotalLine" +
                            ",CASE WHEN DL.LineType = {24} THEN NULL ELSE DL.VatValue END as Vat" +
                            ",DL.Description" +
                            ",Dep.ID as DepartmentID" +
                            ",ISNULL(Dep.Department, CASE WHEN DL.LineType = {25} THEN DL.Description END) as Department" +
                            ",Cat.ID as CategoryID" +
                            ",ISNULL(Cat.Category, CASE WHEN DL.LineType = {26} THEN DL.Description END) as Category" +
                            ",C.ID as CustomerID" +
                            ",C.Customer" +
                            ",S.ID as SupplierID" +
                            ",S.Society as Supplier" +
                            ",W.ID as WarehouseID" +
                            ",W.Warehouse as Warehouse" +
                            ",I.ID as ItemID" +
                            ",I.ItemCode" +
                            ",ISNULL(NULLIF(LTRIM(RTRIM(I.Brand)), ''), CASE WHEN DL.LineType = {27} THEN DL.Description END) as Brand" +
                                                                                                                                          ",(CASE WHEN DL.TotalDiscount>0 THEN DL.TotalLine" +
                                                                                                                                       "\t\t\t\tELSE 0" +
                                                                                                                                       "\t\t\t\tEND) as TotalWithPromo" +
                                                                                                                                       "\r\n\t\t\t,ST.Quantity as Stock" +
                            "\r\n                            ",
                            filter.CostType.ToInt(), // 0
                            AdvancedStatisticsCostType.Average.ToInt(), // 1
                            AdvancedStatisticsCostType.List.ToInt(), // 2
                            AdvancedStatisticsCostType.Last.ToInt(), // 3
                            DocumentLineType.OutDdT.ToInt(), // 4
                            DocumentLineType.InDdT.ToInt(), // 5
                            DocumentLineType.SalesBill.ToInt(), // 6
                            DocumentLineType.Invoice.ToInt(), // 7
                            DocumentLineType.SalesCreditNote.ToInt(), // 8
                            DocumentLineType.CreditNote.ToInt(), // 9
                            DocumentLineType.Ticket.ToInt(), // 10
                            DocumentLineType.TicketCredit.ToInt(), // 11
                            DocumentLineType.Receipt.ToInt(), // 12
                            DocumentLineType.OrderWeb.ToInt(), // 13
                            DocumentLineType.OutDdT.ToInt(), // 14
                            DocumentLineType.InDdT.ToInt(), // 15
                            DocumentLineType.SalesBill.ToInt(), // 16
                            DocumentLineType.Invoice.ToInt(), // 17
                            DocumentLineType.SalesCreditNote.ToInt(), // 18
                            DocumentLineType.CreditNote.ToInt(), // 19
                            DocumentLineType.Ticket.ToInt(), // 20
                            DocumentLineType.TicketCredit.ToInt(), // 21
                            DocumentLineType.Receipt.ToInt(), // 22
                            DocumentLineType.OrderWeb.ToInt(), // 23
                            DocumentLineType.OrderWeb.ToInt(), // 24
                            DocumentLineType.OrderWeb.ToInt(), // 25
                            DocumentLineType.OrderWeb.ToInt(), // 26
                            DocumentLineType.OrderWeb.ToInt());

                // Only Documents and Warehouses are inner joins, so a line without an item still
                // appears, with NULL item columns. ItemsCost and ItemStocks match on both item and
                // warehouse, so cost and Stock come from the document's warehouse, and Stock is
                // repeated on every line of that item. WITH(NOLOCK) reads each table without
                // taking shared locks.
                query += string.Format(" FROM DocumentLines DL WITH(NOLOCK)\r\n	                        JOIN Documents D WITH(NOLOCK)\r\n		                        ON D.ID = DL.DocumentId\r\n                            JOIN Warehouses W WITH(NOLOCK)\r\n		                        ON W.ID = D.WarehouseId\r\n                            LEFT JOIN Items I WITH(NOLOCK)\r\n		                        ON I.ID = DL.ItemId\r\n                            LEFT JOIN Departments Dep WITH(NOLOCK)\r\n		                        ON Dep.ID = I.Department\r\n                            LEFT JOIN ItemsCategories Cat WITH(NOLOCK)\r\n		                        ON Cat.ID = I.Category\r\n                            LEFT JOIN Customers C WITH(NOLOCK)\r\n		                        ON C.ID = D.CustomerID\r\n                            LEFT JOIN Suppliers S WITH(NOLOCK)\r\n		                        ON S.ID = D.SupplierID\r\n	                        LEFT JOIN ItemsCost IC WITH(NOLOCK)\r\n		                        ON IC.ItemId = DL.ItemId\r\n                                AND IC.WarehouseId = D.WarehouseId\r\n	                        LEFT JOIN PriceTable PT WITH(NOLOCK)\r\n		                        ON PT.ItemID= DL.ItemId\r\n			                        AND PT.PriceGroupID = {0}\r\n	                        LEFT JOIN ItemStocks ST WITH(NOLOCK)\r\n		                        ON ST.ItemId = DL.ItemId " +
                        "AND ST.WarehouseId = D.WarehouseId ", priceGroup);
                // 'dateFrom' and 'dateTo' are literal markers, not parameters. They stay in the
                // text until they are replaced below with yyyyMMdd strings, which lets the
                // comparison run reuse the same text. D.Date is compared with dbo.ToTicks of those
                // strings, and both ends are inclusive.
                query += string.Format(" WHERE 1=1\r\n	                        AND DL.LineType in (11,12,13,14,15,16,20,22,24,{0})  {1}\r\n	                        AND D.Date>= dbo.ToTicks('dateFrom')  {2}\r\n	                        AND D.Date<= dbo.ToTicks('dateTo')  {3}", DocumentLineType.OrderWeb.ToInt(), NL, NL, NL);
                // An empty WarehouseIDs list adds no condition, so every warehouse is included;
                // CustomerID below works the same way.
                if (filter.WarehouseIDs.Any())
                    {
                    query += " AND D.WarehouseId in (" + filter.WarehouseIDs.ToStringable() + ")  " + NL;
                    }

                if (filter.CustomerID.Any())
                    {
                    query += " AND D.CustomerId in (" + filter.CustomerID.ToStringable() + ")  " + NL;
                    }

                // The second CTE passes every column through and adds Cost as ItemCost times
                // QuantitySgn, taking NULLs as zero. For example, a cost of 2.5 on a line with
                // QuantitySgn -4 gives -10.
                query += ")" +
                        ", subQuery " +
                        "as ( " +
                        "SELECT  " + NL +
                        " ISNULL(ItemCost,0) * ISNULL(QuantitySgn,0) as Cost  " + NL +
                        " ,Date " + NL +
                        " ,LineType " + NL +
                        " ,ItemCost " + NL +
                        " ,DateT " + NL +
                        " ,QuantitySgn " + NL +
                        " ,CounterQ " + NL +
                        " ,TotalLine " + NL +
                        " ,Vat " + NL +
                        " ,Description " + NL +
                        " ,DepartmentID " + NL +
                        " ,Department " + NL +
                        " ,CategoryID " + NL +
                        " ,Category " + NL +
                        " ,CustomerID " + NL +
                        " ,Customer " + NL +
                        " ,SupplierID " + NL +
                        " ,Supplier " + NL +
                        " ,WarehouseID " + NL +
                        " ,Warehouse " + NL +
                        " ,ItemID " + NL +
                        " ,ItemCode  " + NL +
                        " ,Brand  " + NL +
                        " ,TotalWithPromo  " + NL +
                        " ,Stock  " + NL +
                        " FROM subQuery1 " + NL +
                        ")";
                // "SELECT * FROM" here is a marker that is later replaced with the computed column
                // list, so no earlier part of the text may contain that exact phrase.
                query += "SELECT * FROM subQuery " + NL;

                // whereCol collects the final SELECT's columns, whereParse the GROUP BY
                // expressions, and whereIDs the date column names later passed to convertTable.
                var whereCol = "";
                var whereIDs = "";
                var whereParse = "";
                // At this point the text ends with the final SELECT plus NL, not with whereString,
                // so the check below adds WHERE before the group-member clause.
                var whereString = $" WHERE  {NL}";

                // The member filter is applied only when GroupingIDs has items. For groupings that
                // filtroElementiScelti does not handle, it returns null and no WHERE is written.
                var clauseCodeIn = filter.GroupingIDs?.Length > 0 ? filtroElementiScelti(filter, NL) : null;
                if (clauseCodeIn != null)
                    {
                    if (!query.EndsWith(whereString))
                        query += whereString;
                    else query += " AND ";

                    query += clauseCodeIn;
                    }

                // GROUP BY is written now, but its expressions, held in whereParse, are appended
                // only after the SELECT column list has been replaced in.
                if (filter.Grouping != AdvancedStatisticsGrouping.Nothing || filter.TemporaryGrouping != AdvancedStatisticsTemporaryGrouping.Nothing)
                    query += " GROUP BY ";

                // Each date case adds its date parts to both the select list and the GROUP BY,
                // plus a DateOrder number that sorts chronologically. whereCol and whereParse are
                // still empty here, so the comma guards add nothing.
                if (filter.TemporaryGrouping != AdvancedStatisticsTemporaryGrouping.Nothing)
                    {
                    if (!whereCol.IsNullOrEmpties()) whereCol += ", ";
                    if (!whereParse.IsNullOrEmpties()) whereParse += ", ";
                    switch (filter.TemporaryGrouping)
                        {
                        case AdvancedStatisticsTemporaryGrouping.Yearly:
                            whereCol += "YEAR(DateT) as DateYear " + NL;
                            // For yearly grouping, DateOrder is simply the year as a number.
                            whereCol += " , CONVERT(bigint, FORMAT(YEAR(DateT), '0') ) as DateOrder  " + NL;
                            whereParse += " YEAR(DateT)  " + NL;
                            whereIDs = "DateYear";
                            break;

                        case AdvancedStatisticsTemporaryGrouping.Monthly:
                            whereCol += "YEAR(DateT) as DateYear, MONTH(DateT) as DateMonth " + NL;
                            // The month is zero-padded to two digits so the joined number sorts by
                            // year, then month. Month 4 of year YYYY becomes YYYY04, which is less
                            // than YYYY10.
                            whereCol += " , CONVERT(bigint, FORMAT(YEAR(DateT), '0') + FORMAT(MONTH(DateT), '00')) as DateOrder  " + NL;
                            whereParse += " YEAR(DateT), MONTH(DateT)  " + NL;
                            whereIDs = "DateMonth,DateYear";
                            break;

                        case AdvancedStatisticsTemporaryGrouping.Weekly:
                            // The week number follows the datefirst setting at the top of the
                            // query, and it is paired with the calendar year of the date, giving
                            // DateOrder values such as YYYY01.
                            whereCol += "YEAR(DateT) as DateYear, DATEPART(WK, DateT) DateWeek   " + NL;
                            whereCol += " , CONVERT(bigint, FORMAT(YEAR(DateT), '0') + FORMAT(DATEPART(WK, DateT), '00')) as DateOrder  " + NL;
                            whereParse += " YEAR(DateT), DATEPART(WK, DateT)  " + NL;
                            whereIDs = "DateWeek, DateYear";
                            break;

                        case AdvancedStatisticsTemporaryGrouping.Daily:
                            whereCol += "YEAR(DateT) as DateYear, MONTH(DateT) as DateMonth, DAY(DateT) as DateDay " + NL;
                            // Daily grouping joins the year, the two-digit month and the two-digit
                            // day into one eight-digit number of the form YYYYMMDD.
                            whereCol += " , CONVERT(bigint, FORMAT(YEAR(DateT), '0') + FORMAT(MONTH(DateT), '00') + FORMAT(DAY(DateT), '00')) as DateOrder  " + NL;
                            whereParse += " YEAR(DateT), MONTH(DateT), DAY(DateT)  " + NL;
                            whereIDs = "DateYear,DateMonth,DateDay";
                            break;

                        case AdvancedStatisticsTemporaryGrouping.Hourly:
                            // Hourly grouping uses no date part, so lines from every day in the
                            // range fall into the same hour buckets, and DateOrder is just the
                            // hour from 0 to 23.
                            whereCol += "DATEPART(HOUR, DateT) as DateHour " + NL;
                            whereCol += " , CONVERT(bigint, FORMAT(DATEPART(HOUR, DateT), '00')) as DateOrder  " + NL;
                            whereParse += " DATEPART(HOUR, DateT) " + NL;
                            whereIDs = "DateHour";
                            break;

                        default:
                            whereCol += " ,DateT as DateOrder {NL}";
                            break;
                        }
                    }

                // groupBy holds only the entity columns, without date parts. It drives the ORDER
                // BY through ordineVoci and is split below to find the ID column.
                string groupBy = "";

                // Entity grouping comes after any date grouping; whereParse gets a separating
                // comma only when date parts are already there.
                if (filter.Grouping != AdvancedStatisticsGrouping.Nothing)
                    {
                    if (filter.TemporaryGrouping != AdvancedStatisticsTemporaryGrouping.Nothing)
                        whereParse += " , ";

                    if (!whereCol.IsNullOrEmpties()) whereCol += ", ";
                    switch (filter.Grouping)
                        {
                        case AdvancedStatisticsGrouping.Department:
                            whereCol += "DepartmentID, Department";
                            whereParse += " DepartmentID, Department ";
                            groupBy += " DepartmentID, Department ";
                            break;

                        case AdvancedStatisticsGrouping.Category:
                            whereCol += "CategoryID, Category";
                            whereParse += " CategoryID, Category ";
                            groupBy += " CategoryID, Category ";
                            break;

                        case AdvancedStatisticsGrouping.VAT:
                            // VAT grouping has no ID column. Rows with NULL Vat, including
                            // OrderWeb lines, get the largest of their descriptions as
                            // VatDescription so they still carry a label.
                            whereCol += " Vat, MAX(CASE WHEN Vat IS NULL THEN Description END) as VatDescription";
                            whereParse += " Vat";
                            groupBy += " Vat ";
                            break;

                        case AdvancedStatisticsGrouping.Brand:
                            whereCol += "Brand";
                            whereParse += " Brand";
                            groupBy += " Brand ";
                            break;

                        case AdvancedStatisticsGrouping.Customer:
                            whereCol += "CustomerID, Customer";
                            whereParse += " CustomerID, Customer";
                            groupBy += " CustomerID, Customer ";
                            break;

                        case AdvancedStatisticsGrouping.Supplier:
                            whereCol += "SupplierID, Supplier";
                            whereParse += " SupplierID, Supplier";
                            groupBy += " SupplierID, Supplier ";
                            break;

                        case AdvancedStatisticsGrouping.Warehouse:
                            whereCol += "WarehouseID, Warehouse";
                            whereParse += " WarehouseID, Warehouse";
                            groupBy += " WarehouseID, Warehouse ";
                            break;

                        case AdvancedStatisticsGrouping.Items:
                            // Items grouping also groups by Description, so one item whose lines
                            // have different descriptions yields several rows.
                            whereCol += "ItemID, ItemCode, Description";
                            whereParse += " ItemID, ItemCode, Description";
                            groupBy += " ItemID, ItemCode, Description ";
                            break;
                        }
                    }

                // Adds a comma only when date or entity columns come before the aggregates.
                if (!whereCol.IsNullOrEmpties()) whereCol += ", ";
                // Quantity is the signed sum rounded to three decimals. CounterQ returns that sum
                // when it is whole, e.g. 7. When the sum has a fraction, e.g. 2.5, it returns the
                // signed count of lines instead. Total, TotalCost, TotalWithPromo and Stock are
                // sums rounded to two decimals.
                whereCol += " ROUND(SUM(QuantitySgn),3) as Quantity, " + //PEZZI VENDUTI (I PEZZI DELLE BOLLE E FATTURE CONTANO UGUALE FINCHE NON VENGONO FATTURATI)
                                    "\r\n									CASE WHEN ROUND(SUM(QuantitySgn), 0) = SUM(QuantitySgn) THEN ROUND(SUM(QuantitySgn),3)" + // SE SI PUO' CONVERTIRE IN INTERO NON SERVONO DECIMALI...
                                    "\r\n										ELSE ROUND(SUM(CounterQ),0) END as CounterQ," + // ...ALTRIMENTI SI PRENDONO I VERI PEZZI
                                    "\r\n									ROUND(SUM(TotalLine),2) as Total, " + // TOTALE DI VENDITA
                                    "\r\n									ROUND(SUM(Cost),2) as TotalCost, " + // TOTALE COSTO
                                    "\r\n									ROUND(SUM(TotalWithPromo),2) as TotalWithPromo," +
                                    "\r\n									ROUND(SUM(Stock),2) as Stock " + NL; // GIACENZA ATTUALE

                // Replace turns the marker into the real select list. whereParse then follows the
                // GROUP BY keyword written earlier; without any grouping it is empty.
                query = query.Replace("SELECT * FROM", "SELECT " + whereCol + " FROM");
                query += whereParse;

                // HAVING keeps only groups whose summed Stock has the requested sign; with ANY, no
                // HAVING is written.
                if (filter.LevelStock != AdvancedStatisticsLevelStock.ANY)
                    {
                    query += " HAVING ";
                    switch (filter.LevelStock)
                        {
                        case AdvancedStatisticsLevelStock.POSITIVE:
                            query += " SUM(Stock) > 0 ";
                            break;

                        case AdvancedStatisticsLevelStock.NEGATIVE:
                            query += " SUM(Stock) < 0 ";
                            break;

                        case AdvancedStatisticsLevelStock.ZERO:
                            query += " SUM(Stock) = 0 ";
                            break;

                        case AdvancedStatisticsLevelStock.POSITIVE_ZERO:
                            query += " SUM(Stock) >= 0 ";
                            break;

                        case AdvancedStatisticsLevelStock.NEGATIVE_ZERO:
                            query += " SUM(Stock) <= 0 ";
                            break;
                        }
                    }

                // Sorting is added only with an entity grouping. It orders by DateOrder when dates
                // are grouped too, otherwise by the entity's name columns from ordineVoci, e.g.
                // Department. With date grouping alone, no ORDER BY is written.
                if (filter.Grouping != AdvancedStatisticsGrouping.Nothing)
                    query += filter.TemporaryGrouping != AdvancedStatisticsTemporaryGrouping.Nothing ? " order by DateOrder  " + NL : " order by " + ordineVoci(groupBy) + " " + NL;

                // queryData keeps the date markers so that the comparison run can fill in its own
                // range.
                string queryData = query;
                // Both dates are written as yyyyMMdd strings in place of the quoted markers.
                query = query.Replace("'dateFrom'", "'" + filter.From.ToString("yyyyMMdd") + "'");
                query = query.Replace("'dateTo'", "'" + filter.To.ToString("yyyyMMdd") + "'");

                Logger.VerboseInfo(query);
                var table = db.DynamicListFromSql(query);
                // Splitting the entity columns, e.g. " DepartmentID, Department ", gives "
                // DepartmentID" and " Department ". The part ending in ID becomes entityGrouped
                // and the rest stay in selectValues, untrimmed. VAT and Brand have no ID part, so
                // entityGrouped is null for them. With no entity grouping, selectValues holds a
                // single empty string.
                var selectValues = groupBy.Split(',').ToArray();
                var entityGrouped = selectValues.Where(w => w.EndsWith("ID")).FirstOrDefault();
                selectValues = selectValues.Where(w => !w.EndsWith("ID")).ToArray();
                var result = new List<AdvancedStatisticsModel>();
                // convertTable fills result from the table, using the date column names in
                // whereIDs and the entity columns found above.
                convertTable<AdvancedStatisticsSellModel>(result, table, whereIDs, selectValues, entityGrouped);
                // Runs the same query for the comparison period, only when both FromCompare and
                // ToCompare are set.
                if (filter.FromCompare != null && filter.ToCompare != null)
                    {
                    // seconda receives the comparison rows, mapped with the same column names as
                    // the main result.
                    var seconda = new List<AdvancedStatisticsModel>();

                    // Starts from queryData, because query has already had its markers replaced.
                    var dqd = queryData.Replace("'dateFrom'", "'" + filter.FromCompare.Value.ToString("yyyyMMdd") + "'")
                        .Replace("'dateTo'", "'" + filter.ToCompare.Value.ToString("yyyyMMdd") + "'");
                    var seconTable = db.DynamicListFromSql(dqd);
                    convertTable<AdvancedStatisticsSellModel>(seconda, seconTable, whereIDs, selectValues, entityGrouped);
                    foreach (var item in result)
                        {
                        // Each main row gets the first comparison row that stessaRigaConfronto
                        // accepts, or null when none matches.
                        item.CompareModel = (seconda.Where(w => stessaRigaConfronto(w, item)).FirstOrDefault());
                        }
                    }

                return result;
                }
            catch (Exception e)
                {
                // Logs the failure and rethrows it to the caller, so no partial result is
                // returned.
                Logger.Error(e);
                throw e;
                }
            }

        /// <summary>
        /// Returns the condition that keeps only the group members listed in GroupingIDs. Groupings
        /// without a case here, such as Brand, get null, so the caller writes no WHERE.
        /// </summary>
        private static string filtroElementiScelti(AdvancedStatisticsFilter filter, string NL)
            {
            switch (filter.Grouping)
                {
                case AdvancedStatisticsGrouping.Department:
                    return " DepartmentID in ( " + filter.GroupingIDs.ToStringable() + " ) " + NL;

                case AdvancedStatisticsGrouping.Category:
                    return " CategoryID in ( " + filter.GroupingIDs.ToStringable() + " ) " + NL;

                case AdvancedStatisticsGrouping.Customer:
                    return " CustomerID in ( " + filter.GroupingIDs.ToStringable() + " ) " + NL;

                case AdvancedStatisticsGrouping.Supplier:
                    return " SupplierID in ( " + filter.GroupingIDs.ToStringable() + " ) " + NL;

                case AdvancedStatisticsGrouping.Warehouse:
                    return " WarehouseID in ( " + filter.GroupingIDs.ToStringable() + " ) " + NL;

                case AdvancedStatisticsGrouping.Items:
                    return " ItemID in ( " + filter.GroupingIDs.ToStringable() + " ) " + NL;

                case AdvancedStatisticsGrouping.VAT:
                    // VAT rows carry a rate rather than an ID. The chosen VAT IDs are therefore
                    // turned into their rates, and both sides are rounded to four decimals before
                    // comparing.
                    return " ROUND(Vat, 4) in ( SELECT ROUND(V.VatValue, 4) FROM VAT V WITH(NOLOCK) WHERE V.ID in ( " + filter.GroupingIDs.ToStringable() + " ) ) " + NL;
                }

            return null;
            }

        /// <summary>
        /// Builds the ORDER BY list from the entity columns; " ItemID, ItemCode, Description "
        /// becomes "ItemCode, Description". Parts are trimmed before the ID test, blanks are
        /// dropped, and an empty input gives an empty string.
        /// </summary>
        private static string ordineVoci(string entityGrouped)
            {
            return string.Join(", ",
                entityGrouped.Split(',')
                    .Select(s => s.Trim())
                    .Where(w => w != "" && !w.EndsWith("ID")));
            }

        /// <summary>
        /// Decides whether comparison row w matches current row r. Each date part must equal r's
        /// unless r's is null. When r's year is not 0, w's year must be exactly one less. The
        /// entity IDs must be equal, and when r's is 0 the entity names must agree too. For
        /// example, r for month 4 of year Y with ID 7 matches w for month 4 of year Y-1 with ID 7.
        /// </summary>
        private static bool stessaRigaConfronto(AdvancedStatisticsModel w, AdvancedStatisticsModel r)
            {
            if ((r.WeekGrouped == w.WeekGrouped || r.WeekGrouped == null) &&
                (r.YearGrouped == 0 || w.YearGrouped == r.YearGrouped - 1) &&
                (r.DayGrouped == w.DayGrouped || r.DayGrouped == null) &&
                (r.MonthGrouped == w.MonthGrouped || r.MonthGrouped == null) &&
                (r.HourGrouped == w.HourGrouped || r.HourGrouped == null) &&
                (w.EntityGroupedID == r.EntityGroupedID) &&
                (r.EntityGroupedID != 0 || w.EntityGrouped == r.EntityGrouped))
                return true;
            return false;
            }

        /// <summary>
        /// Returns the display text for the VAT field named gf of a result row.
        /// </summary>
        private static string testoIva(DbOperatons.DatabaseEntitiesExtension.Row item, string gf)
            {
            object iva = item.GetFieldByName(gf).Value;
            // A missing rate, as on OrderWeb lines, shows the VatDescription text instead. If that
            // field is absent or its value is not a string, the result is an empty string.
            if (iva is null || iva is DBNull)
                return item.GetFieldByName("VatDescription")?.Value as string ?? "";

            // The P format multiplies by 100 and adds a percent sign in the current culture's
            // style, so 0.22 shows as 22.00 with a percent sign.
            return iva.ToDouble().ToString("P");
            }
        }
    }
