/*
 * Builds and runs a SQL Server statistics query over document lines, then maps each aggregated row
 * into AdvancedStatisticsBuyModel objects. getAdvancedStatisticsBuy assembles the statement as
 * text in stages: a CTE that signs quantities by line type and picks an item cost, a second CTE
 * that derives per-line cost, then a final SELECT whose column list, GROUP BY, HAVING and ORDER BY
 * depend on the filter's temporal grouping, entity grouping and stock level. The date range is
 * left as placeholders, so the same template serves both the main period and an optional
 * comparison period. convertTable turns each result row into a model, and comparison rows are
 * attached to main rows through stessaRigaConfronto.
 */
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using DbManager.DbOperatons;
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
        /// Appends one T per row of sqlTable to res, in row order. temporaryGroupedFields is the
        /// comma-separated list of date aliases chosen by the caller, such as "DateMonth,DateYear";
        /// grupedFields are the non-ID entity columns whose values form the label; groupFieldsID
        /// names the entity ID column and may be null when the grouping has none.
        /// </summary>
        private void convertTable<T>(List<AdvancedStatisticsModel> res, DatabaseEntitiesExtension.TableResult sqlTable,
            string temporaryGroupedFields, string[] grupedFields, string groupFieldsID) where T : AdvancedStatisticsModel, new()
        {
            foreach (DatabaseEntitiesExtension.Row row in sqlTable.Rows)
            {
                T sm = new T();

                //crea oggetto Data se c'è
                if (!temporaryGroupedFields.Trim().IsNullOrEmpties())
                {
                    // Each listed name is read as an integer and routed by its trimmed name to the
                    // matching Grouped property; a name outside the five handled ones is read but
                    // not stored.
                    foreach (string s in temporaryGroupedFields.Split(',').ToArray())
                    {
                        var value = row.GetFieldByName(s).Value.ToInt();

                        if (s.Trim() == "DateYear")
                            sm.YearGrouped = value;
                        else if (s.Trim() == "DateMonth")
                            sm.MonthGrouped = value;
                        else if (s.Trim() == "DateDay")
                            sm.DayGrouped = value;
                        else if (s.Trim() == "DateWeek")
                            sm.WeekGrouped = value;
                        else if (s.Trim() == "DateHour")
                            sm.HourGrouped = value;
                    }
                }

                // Non-empty names are concatenated in array order with "-" between them, so an
                // Item grouping yields ItemCode-Description, and a Vat column is rendered through
                // testoIva instead of its raw value. An entry that is blank after trimming, like
                // the single empty entry produced when there is no entity grouping, is skipped and
                // EntityGrouped is left untouched.
                foreach (string s in grupedFields)
                {
                    if (!s.Trim().IsNullOrEmpties())
                    {
                        if (sm.EntityGrouped.IsNullOrEmpties())
                        {
                            if (s.Trim() == "Vat")
                                sm.EntityGrouped = testoIva(row, s);
                            else
                                sm.EntityGrouped = row.GetFieldByName(s).Value.ToString();
                        }
                        else
                        {
                            if (s.Trim() == "Vat")
                                sm.EntityGrouped += "-" + testoIva(row, s);
                            else
                                sm.EntityGrouped += "-" + row.GetFieldByName(s).Value.ToString();
                        }
                    }
                }

                // Only groupings that carry an ID column fill EntityGroupedID; a value that does
                // not unbox as a long becomes 0.
                if (!groupFieldsID.IsNullOrEmpties())
                    sm.EntityGroupedID = row.GetFieldByName(groupFieldsID).Value as long? ?? 0;

                // The aggregates arrive already rounded by SQL and are rounded again to three
                // decimals here; a value that does not unbox as a double falls back to 0.
                sm.TotalGrouped = Math.Round(row.GetFieldByName("Total").Value as double? ?? 0, 3);
                sm.TotalCostGrouped = Math.Round(row.GetFieldByName("TotalCost").Value as double? ?? 0, 3);
                sm.QuantityGrouped = Math.Round(row.GetFieldByName("Quantity").Value as double? ?? 0, 3);
                // CounterQ is read as a double and converted to a whole count, with 0 when the
                // conversion yields null.
                sm.CounterQGrouped = (row.GetFieldByName("CounterQ").Value as double?).ToLongOrNull() ?? 0;
                // Unlike the lines above, this lookup uses the null-conditional operator; the buy
                // query in this file selects no TotalWithPromo column.
                sm.TotalWithPromoGrouped = Math.Round(row.GetFieldByName("TotalWithPromo")?.Value as double? ?? 0, 3);

                res.Add(sm);
            }
        }

        /// <summary>
        /// Builds the query text for the filter, runs it for filter.From to filter.To and, when
        /// both comparison bounds are set, runs the identical text for the comparison range and
        /// links the results. Returns one model per result row; with no grouping at all the query
        /// aggregates everything into a single row.
        /// </summary>
        private List<AdvancedStatisticsModel> getAdvancedStatisticsBuy(DatabaseEntities db, AdvancedStatisticsFilter filter)
        {
            try
            {
                string newLine = Environment.NewLine;

                string sql = "";

                // SET DATEFIRST 1 makes Monday the first day of the week for this batch, which
                // DATEPART(WK, ...) in the weekly grouping depends on.
                sql += @"set datefirst 1;
                            WITH subQuery1 as (";

                // Placeholder {0} is the filter's cost type, matched against the three cost type
                // values so ItemCost takes the average, list or last cost from ItemsCost; any
                // other cost type leaves it NULL, which the next CTE turns into 0. QuantitySgn and
                // CounterQ share the same sign per line type: Sell, AdjustmentFree and
                // MultiAdjustmentFree count positive, Buy and FreeAndChargedAdjustment negative,
                // and other types give NULL.
                sql += string.Format(@"SELECT  
                            D.Date 
                            ,DL.LineType  
                            ,CASE {0}
                                    WHEN {1} THEN IC.AvgCost 
                                    WHEN {2} THEN IC.ListCost
                                    WHEN {3} THEN IC.LastCost
                                END as ItemCost 
                            ,dbo.ToDateTime(D.Date) as DateT
                            ,CASE DL.LineType
                                WHEN {4} THEN DL.Quantity  
                                WHEN {5} THEN -DL.Quantity
                                WHEN {6} THEN DL.Quantity
                                WHEN {7} THEN DL.Quantity
                                WHEN {8} THEN -DL.Quantity
                            END as QuantitySgn
						   ,CASE DL.LineType
                                WHEN {9} THEN 1 
                                WHEN {10} THEN -1
                                WHEN {11} THEN 1
                                WHEN {12} THEN 1
                                WHEN {13} THEN -1
                            END as CounterQ
                            ,DL.TotalLine
                            ,DL.VatValue as Vat
                            ,DL.Description
                            ,Dep.ID as DepartmentID
                            ,Dep.Department
                            ,Cat.ID as CategoryID
                            ,Cat.Category
                            ,C.ID as CustomerID
                            ,C.Customer
                            ,S.ID as SupplierID
                            ,S.Society as Supplier
                            ,W.ID as WarehouseID
                            ,W.Warehouse as Warehouse
                            ,I.ID as ItemID
                            ,I.ItemCode 
                            ,NULLIF(LTRIM(RTRIM(I.Brand)), '') as Brand
							,ST.Quantity as Stock 
                            ",
                    filter.CostType.ToInt(),
                    AdvancedStatisticsCostType.AvgCost.ToInt(),
                    AdvancedStatisticsCostType.ListCost.ToInt(),
                    AdvancedStatisticsCostType.LastCost.ToInt(),
                    DocumentLineType.Sell.ToInt(),
                    DocumentLineType.Buy.ToInt(),
                    DocumentLineType.AdjustmentFree.ToInt(),
                    DocumentLineType.MultiAdjustmentFree.ToInt(),
                    DocumentLineType.FreeAndChargedAdjustment.ToInt(),
                    DocumentLineType.Sell.ToInt(),
                    DocumentLineType.Buy.ToInt(),
                    DocumentLineType.AdjustmentFree.ToInt(),
                    DocumentLineType.MultiAdjustmentFree.ToInt(),
                    DocumentLineType.FreeAndChargedAdjustment.ToInt()
                    );

                // Only Documents and Warehouses are inner joins, so a line without a document or
                // warehouse is dropped, while a missing item, category, customer, supplier, cost
                // or stock only leaves NULLs. The PriceTable join is restricted to
                // filter.PriceGroupID; none of its columns are selected.
                sql += string.Format(@" FROM DocumentLines DL WITH(NOLOCK)
	                        JOIN Documents D WITH(NOLOCK)
		                        ON D.ID = DL.DocumentId
                            JOIN Warehouses W WITH(NOLOCK)
		                        ON W.ID = D.WarehouseId
                            LEFT JOIN Items I WITH(NOLOCK)
		                        ON I.ID = DL.ItemId
                            LEFT JOIN Departments Dep WITH(NOLOCK)
		                        ON Dep.ID = I.Department
                            LEFT JOIN ItemsCategories Cat WITH(NOLOCK)
		                        ON Cat.ID = I.Category
                            LEFT JOIN Customers C WITH(NOLOCK)
		                        ON C.ID = D.CustomerID
                            LEFT JOIN Suppliers S WITH(NOLOCK)
		                        ON S.ID = D.SupplierID
	                        LEFT JOIN ItemsCost IC WITH(NOLOCK)
		                        ON IC.ItemId = DL.ItemId
                                AND IC.WarehouseId = D.WarehouseId
	                        LEFT JOIN PriceTable PT WITH(NOLOCK)
		                        ON PT.ItemID= DL.ItemId
			                        AND PT.PriceGroupID = {0}
	                        LEFT JOIN ItemStocks ST WITH(NOLOCK)
		                        ON ST.ItemId = DL.ItemId 
                                AND ST.WarehouseId = D.WarehouseId ", filter.PriceGroupID);

                // 'dateFrom' and 'dateTo' are literal placeholders, replaced with yyyyMMdd strings
                // just before execution and converted through dbo.ToTicks for comparison with
                // D.Date.
                sql += @" WHERE 1=1
	                        AND DL.LineType in (2,3,4,5,6)
	                        AND D.Date>= dbo.ToTicks('dateFrom')
	                        AND D.Date<= dbo.ToTicks('dateTo') ";

                // An empty WarehouseIDs list applies no warehouse restriction; otherwise the IDs
                // are rendered through ToStringable(',') into an IN list.
                if (filter.WarehouseIDs.Any())
                {
                    sql += " AND D.WarehouseId in (" + filter.WarehouseIDs.ToStringable(',') + ") ";
                }

                // As with warehouses, an empty CustomerID list leaves customers unrestricted.
                if (filter.CustomerID.Any())
                {
                    sql += " AND D.CustomerId in (" + filter.CustomerID.ToStringable(',') + ") ";
                }

                // The second CTE adds Cost as signed quantity times item cost, with ISNULL making
                // a line without a cost or quantity contribute 0; the other columns pass through
                // unchanged.
                sql += "), subQuery as ( SELECT  ISNULL(ItemCost,0) * ISNULL(QuantitySgn,0) as Cost " + newLine +
                  " ,Date " + newLine +
                  " ,LineType " + newLine +
                  " ,ItemCost " + newLine +
                  " ,DateT " + newLine +
                  " ,QuantitySgn " + newLine +
                  " ,CounterQ " + newLine +
                  " ,TotalLine " + newLine +
                  " ,Vat " + newLine +
                  " ,Description " + newLine +
                  " ,DepartmentID " + newLine +
                  " ,Department " + newLine +
                  " ,CategoryID " + newLine +
                  " ,Category " + newLine +
                  " ,CustomerID " + newLine +
                  " ,Customer " + newLine +
                  " ,SupplierID " + newLine +
                  " ,Supplier " + newLine +
                  " ,WarehouseID " + newLine +
                  " ,Warehouse " + newLine +
                  " ,ItemID " + newLine +
                  " ,ItemCode " + newLine +
                  " ,Brand " + newLine +
                  " ,Stock " + newLine +
                  " FROM subQuery1 " + newLine + ")";

                // "SELECT * FROM" acts as a marker: it is the only occurrence in the text so far,
                // and it is later replaced with the computed column list.
                sql += "SELECT * FROM subQuery " + newLine;

                // select, groupBy and the temporal alias list are built side by side so the SELECT
                // list, the GROUP BY clause and convertTable's parsing stay in step.
                string select = "";
                string groupBy = "";
                string campiRaggruppamentoTemporaneo = "";

                string whereStr = " WHERE ";
                // filtroElementiScelti is only called when GroupingIDs has elements; otherwise no
                // extra row filter is added.
                string filtroCelle = filter.GroupingIDs?.Length > 0 ? filtroElementiScelti(filter, newLine) : null;

                if (filtroCelle != null)
                {
                    // At this point sql ends with a newline, so the WHERE keyword is appended
                    // rather than AND.
                    if (!sql.EndsWith(whereStr))
                        sql += whereStr;
                    else
                        sql += " AND ";

                    sql += filtroCelle;
                }

                // The GROUP BY keyword is emitted when either grouping is active; with both off,
                // the aggregates in the select list summarise all rows into one.
                if (filter.Grouping != AdvancedStatisticsGrouping.None || filter.TemporaryGrouping != AdvancedStatisticsTemporaryGrouping.None)
                {
                    sql += " GROUP BY  " + newLine;
                }

                if (filter.TemporaryGrouping != AdvancedStatisticsTemporaryGrouping.None)
                {
                    if (!select.IsNullOrEmpties())
                        select += ", ";
                    
                    if (!groupBy.IsNullOrEmpties())
                        groupBy += ", ";

                    // Each case adds the date parts to both select and groupBy, plus a DateOrder
                    // bigint that sorts chronologically. For Month, the year's digits are followed
                    // by the two-digit month, so month 4 ends in "04"; Day appends two day digits
                    // the same way, and Week uses the DATEFIRST-dependent week number. The aliases
                    // recorded in campiRaggruppamentoTemporaneo are the ones convertTable reads
                    // back.
                    switch (filter.TemporaryGrouping)
                    {
                        case AdvancedStatisticsTemporaryGrouping.Year:
                            select += "YEAR(DateT) as DateYear " + newLine;
                            select += " , CONVERT(bigint, FORMAT(YEAR(DateT), '0') ) as DateOrder " + newLine;
                            groupBy += " YEAR(DateT) " + newLine;
                            campiRaggruppamentoTemporaneo = "DateYear";
                            break;
                        case AdvancedStatisticsTemporaryGrouping.Month:
                            select += "YEAR(DateT) as DateYear, MONTH(DateT) as DateMonth " + newLine;
                            select += " , CONVERT(bigint, FORMAT(YEAR(DateT), '0') + FORMAT(MONTH(DateT), '00')) as DateOrder " + newLine;
                            groupBy += " YEAR(DateT), MONTH(DateT) " + newLine;
                            campiRaggruppamentoTemporaneo = "DateMonth,DateYear";
                            break;
                        case AdvancedStatisticsTemporaryGrouping.Week:
                            select += "YEAR(DateT) as DateYear, DATEPART(WK, DateT) DateWeek " + newLine;
                            select += " , CONVERT(bigint, FORMAT(YEAR(DateT), '0') + FORMAT(DATEPART(WK, DateT), '00')) as DateOrder " + newLine;
                            groupBy += " YEAR(DateT), DATEPART(WK, DateT) " + newLine;
                            campiRaggruppamentoTemporaneo = "DateWeek, DateYear";
                            break;
                        case AdvancedStatisticsTemporaryGrouping.Day:
                            select += "YEAR(DateT) as DateYear, MONTH(DateT) as DateMonth, DAY(DateT) as DateDay " + newLine;
                            select += " , CONVERT(bigint, FORMAT(YEAR(DateT), '0') + FORMAT(MONTH(DateT), '00') + FORMAT(DAY(DateT), '00')) as DateOrder " + newLine;
                            groupBy += " YEAR(DateT), MONTH(DateT), DAY(DateT) " + newLine;
                            campiRaggruppamentoTemporaneo = "DateYear,DateMonth,DateDay";
                            break;
                        // Hour groups by hour of day only, so lines from different days fall into
                        // the same bucket, 24 at most.
                        case AdvancedStatisticsTemporaryGrouping.Hour:
                            select += "DATEPART(HOUR, DateT) as DateHour " + newLine;
                            select += " , CONVERT(bigint, FORMAT(DATEPART(HOUR, DateT), '00')) as DateOrder " + newLine;
                            groupBy += " DATEPART(HOUR, DateT) " + newLine;
                            campiRaggruppamentoTemporaneo = "DateHour";
                            break;
                        default:
                            select += " ,DateT as DateOrder " + newLine;
                            break;
                    }
                }

                string campiRaggruppamento = "";

                if (filter.Grouping != AdvancedStatisticsGrouping.None)
                {
                    // When temporal grouping is also on, " , " separates the date columns from the
                    // entity columns in GROUP BY.
                    if (filter.TemporaryGrouping != AdvancedStatisticsTemporaryGrouping.None)
                        groupBy += " , ";

                    if (!select.IsNullOrEmpties())
                        select += ", ";

                    // Each case keeps the ID before the name; campiRaggruppamento is later split
                    // on commas, the first part ending in "ID" becomes the ID field and the rest
                    // form the label. Vat and Brand have no ID column.
                    switch (filter.Grouping)
                    {
                        case AdvancedStatisticsGrouping.Department:
                            select += "DepartmentID, Department";
                            groupBy += " DepartmentID, Department ";
                            campiRaggruppamento += " DepartmentID, Department ";
                            break;
                        case AdvancedStatisticsGrouping.Category:
                            select += "CategoryID, Category";
                            groupBy += " CategoryID, Category ";
                            campiRaggruppamento += " CategoryID, Category ";
                            break;
                        case AdvancedStatisticsGrouping.Vat:
                            select += " Vat";
                            groupBy += " Vat";
                            campiRaggruppamento += " Vat ";
                            break;
                        case AdvancedStatisticsGrouping.Brand:
                            select += "Brand";
                            groupBy += " Brand";
                            campiRaggruppamento += " Brand ";
                            break;
                        case AdvancedStatisticsGrouping.Customer:
                            select += "CustomerID, Customer";
                            groupBy += " CustomerID, Customer";
                            campiRaggruppamento += " CustomerID, Customer ";
                            break;
                        case AdvancedStatisticsGrouping.Supplier:
                            select += "SupplierID, Supplier";
                            groupBy += " SupplierID, Supplier";
                            campiRaggruppamento += " SupplierID, Supplier ";
                            break;
                        case AdvancedStatisticsGrouping.Warehouse:
                            select += "WarehouseID, Warehouse";
                            groupBy += " WarehouseID, Warehouse";
                            campiRaggruppamento += " WarehouseID, Warehouse ";
                            break;
                        case AdvancedStatisticsGrouping.Item:
                            select += "ItemID, ItemCode, Description";
                            groupBy += " ItemID, ItemCode, Description";
                            campiRaggruppamento += " ItemID, ItemCode, Description ";
                            break;
                        default:
                            break;
                    }
                }

                if (!select.IsNullOrEmpties())
                    select += ", ";

                // Quantity sums signed quantities. CounterQ equals the rounded quantity sum when
                // that sum is whole, otherwise the sum of ±1 counters: quantities 2 and 3 give 5,
                // which is whole, so CounterQ is 5; quantities 1.5 and 2 give 3.5, so CounterQ
                // becomes 1 + 1 = 2.
                select += @" ROUND(SUM(QuantitySgn),3) as Quantity, 
								   CASE WHEN ROUND(SUM(QuantitySgn), 0) = SUM(QuantitySgn) THEN ROUND(SUM(QuantitySgn),3)
										ELSE ROUND(SUM(CounterQ),0) END as CounterQ,
								   ROUND(SUM(TotalLine),2) as Total, 
								   ROUND(SUM(Cost),2) as TotalCost,
								   ROUND(SUM(Stock), 2) as Stock " + newLine;

                // Swaps the marker for the built column list, then appends the GROUP BY columns
                // after the keyword added earlier.
                sql = sql.Replace("SELECT * FROM", "SELECT " + select + " FROM");
                sql += groupBy;

                // HAVING filters groups on the summed Stock column, which adds each line's
                // ST.Quantity in the group.
                if (filter.LevelStock != AdvancedStatisticsLevelStock.None)
                {
                    sql += " HAVING ";

                    switch (filter.LevelStock)
                    {
                        case AdvancedStatisticsLevelStock.GreaterThanZero:
                            sql += " SUM(Stock) > 0 ";
                            break;
                        case AdvancedStatisticsLevelStock.MinorThanZero:
                            sql += " SUM(Stock) < 0 ";
                            break;
                        case AdvancedStatisticsLevelStock.EqualToZero:
                            sql += " SUM(Stock) = 0 ";
                            break;
                        case AdvancedStatisticsLevelStock.GreaterOrEqualToZero:
                            sql += " SUM(Stock) >= 0 ";
                            break;
                        case AdvancedStatisticsLevelStock.LessOrEqualToZero:
                            sql += " SUM(Stock) <= 0 ";
                            break;
                        default:
                            break;
                    }
                }

                // Ordering is only added with an entity grouping: by DateOrder when a temporal
                // grouping is also on, otherwise by what ordineVoci derives from
                // campiRaggruppamento. With only a temporal grouping, no ORDER BY is added.
                if (filter.Grouping != AdvancedStatisticsGrouping.None)
                {
                    if (filter.TemporaryGrouping != AdvancedStatisticsTemporaryGrouping.None)
                        sql += " order by DateOrder";
                    else
                        sql += " order by " + ordineVoci(campiRaggruppamento) + " " + newLine;
                }

                // sqlComparison keeps the placeholders so the same template can be filled twice;
                // the main run substitutes From and To as yyyyMMdd text.
                string sqlComparison = sql;

                //FILTRO DATA PRINCIPALE
                string sqlComplet = sqlComparison.Replace("'dateFrom'", "'" + filter.From.ToString("yyyyMMdd") + "'");
                sqlComplet = sqlComplet.Replace("'dateTo'", "'" + filter.To.ToString("yyyyMMdd") + "'");

                DatabaseEntitiesExtension.TableResult tableResult = db.DynamicListFromSql(sqlComplet);

                // Splitting on commas keeps the surrounding spaces: for Department, "
                // DepartmentID, Department " gives " DepartmentID" as the ID field and "
                // Department " as the only label field. With no entity grouping the text is empty,
                // the split yields one empty entry, groupFieldsID is null and convertTable skips
                // the empty label.
                string[] groupings = campiRaggruppamento.Split(',').ToArray();

                // FirstOrDefault takes the first part ending in "ID"; for Vat, Brand or no
                // grouping nothing matches and the result is null.
                string groupFieldsID = groupings.Where(w => w.EndsWith("ID")).FirstOrDefault();

                groupings = groupings.Where(w => !w.EndsWith("ID")).ToArray();

                List<AdvancedStatisticsModel> res = new List<AdvancedStatisticsModel>();

                // Rows are built as AdvancedStatisticsBuyModel but stored in the base-typed list.
                convertTable<AdvancedStatisticsBuyModel>(res, tableResult, campiRaggruppamentoTemporaneo, groupings, groupFieldsID);

                // The comparison runs only when both FromCompare and ToCompare have values; a
                // single bound is ignored.
                if (filter.FromCompare != null && filter.ToCompare != null)
                {
                    // The comparison query is the same text with the comparison range substituted,
                    // so its rows have the same columns and grouping as the main ones.
                    List<AdvancedStatisticsModel> resultsCompare = new List<AdvancedStatisticsModel>();

                    //FILTRO DATA COMPARAZIONE
                    string sqlCompare = sqlComparison.Replace("'dateFrom'", "'" + filter.FromCompare.Value.ToString("yyyyMMdd") + "'");
                    sqlCompare = sqlCompare.Replace("'dateTo'", "'" + filter.ToCompare.Value.ToString("yyyyMMdd") + "'");

                    DatabaseEntitiesExtension.TableResult tableResultC = db.DynamicListFromSql(sqlCompare);
                    
                    convertTable<AdvancedStatisticsBuyModel>(resultsCompare, tableResultC, campiRaggruppamentoTemporaneo, groupings, groupFieldsID);

                    // Each main row receives the first comparison row that stessaRigaConfronto
                    // matches, or null; comparison rows that match no main row are not returned.
                    foreach (AdvancedStatisticsModel item in res)
                    {
                        item.CompareModel = resultsCompare.Where(w => stessaRigaConfronto(w, item)).FirstOrDefault();
                    }
                }

                return res;
            }
            catch (Exception ex)
            {
                // Errors are passed to Logger.Error together with 1000 and then rethrown to the
                // caller.
                Logger.Error(ex, 1000);
                throw ex;
            }
        }
    }
}
