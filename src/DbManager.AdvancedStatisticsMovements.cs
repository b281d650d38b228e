/*
 * Builds and runs reporting queries for a partial DbManager class. The movements statistic builds
 * T-SQL text in stages. An inner CTE selects signed quantities, costs and lookup names for the
 * filtered document lines, and a second CTE adds a cost per line. The outer SELECT is then
 * rewritten with grouping columns and aggregates, followed by GROUP BY, HAVING and ORDER BY. Date
 * placeholders are filled last, so the same text can run for the main period and the comparison
 * period, and both results pass through convertTable before compare rows are attached. The ledger
 * part builds an expression predicate that a count query applies.
 */
using Common.Helper;
using Common.Helper.Extention;
using DbManager;
using DbManager.DbOperatons;
using StandardHelper.Models.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Enum;
using StandardHelper.Models.Filter;

namespace DbManager
{
	public partial class DbManager
	{
		/// <summary>
		/// Returns one model per grouped row. The order of appends matters: sel, grp and rag are
		/// filled only after the "SELECT * FROM subQuery" text is written, and sel is spliced in
		/// later by a Replace. grp must follow the WHERE clause and the GROUP BY keyword, and
		/// HAVING and ORDER BY must follow grp.
		/// </summary>
		private List<AdvancedStatisticsModel> getAdvancedStatisticsMovements(DatabaseEntities db, AdvancedStatisticsFilter filter)
		{
			try
			{
				var nl = Environment.NewLine;

				String SQL = "";

				// Setting datefirst 1 makes Monday the first weekday, which affects DATEPART(WK,
				// ...) in the week grouping below.
				SQL += @"set datefirst 1;
                            WITH subQuery1 as (";

				// The first CASE switches on the filter's cost type: one of the three cost-type
				// values picks AvgCost, ListCost or LastCost, and any other value yields NULL,
				// which later becomes a cost of 0. QuantitySgn and CounterQ make carried lines
				// positive and delivered lines negative, so sums net them. For example, 5 carried
				// and 2 delivered give a quantity of 3 and a counter of 0.
				SQL += string.Format(
							@"SELECT  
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
                            END as QuantitySgn
							,CASE DL.LineType
                                WHEN {6} THEN 1  
                                WHEN {7} THEN -1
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
                            ", filter.CostType.ToInt(), AdvancedStatisticsCostType.GovPurchase.ToInt(), AdvancedStatisticsCostType.GovList.ToInt(), AdvancedStatisticsCostType.GovLast.ToInt(),
							DocumentLineType.CarriedItems.ToInt(), DocumentLineType.DeliveredItems.ToInt(), DocumentLineType.CarriedItems.ToInt(), DocumentLineType.DeliveredItems.ToInt());

				// Only the document and warehouse joins are inner. The rest are LEFT joins, so a
				// line with no item, customer, supplier, cost, price or stock row is kept with
				// NULL columns. The price group ID is formatted directly into the text.
				SQL += string.Format(
						@" FROM DocumentLines DL WITH(NOLOCK)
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
                                AND ST.WarehouseId = D.WarehouseId "
				, filter.PriceGroupID);

				// 'dateFrom' and 'dateTo' are literal placeholders that getSQLWithDate replaces
				// for each period just before execution; 1=1 lets every further condition start
				// with AND.
				SQL += @" WHERE 1=1
	                        AND DL.LineType in (18,19)
	                        AND D.Date>= dbo.ToTicks('dateFrom')
	                        AND D.Date<= dbo.ToTicks('dateTo') ";

				// Each optional ID list is joined with commas into an IN list; an empty list adds
				// no condition.
				if (filter.WarehouseIDs.Any())
				{
					SQL += @" AND D.WarehouseId in (" + filter.WarehouseIDs.ToStringable(',') + ") ";
				}

				if (filter.CustomerID.Any())
				{
					SQL += @" AND D.CustomerId in (" + filter.CustomerID.ToStringable(',') + ") ";
				}
				// The second CTE computes Cost as item cost times signed quantity, treating NULL
				// as 0 on either side, and passes the other columns through unchanged.
				SQL +=
						@"), subQuery as ( SELECT " + nl +
						@" ISNULL(ItemCost,0) * ISNULL(QuantitySgn,0) as Cost " + nl +
						@" ,Date " + nl +
						@" ,LineType " + nl +
						@" ,ItemCost " + nl +
						@" ,DateT " + nl +
						@" ,QuantitySgn " + nl +
						@" ,CounterQ " + nl +
						@" ,TotalLine " + nl +
						@" ,Vat " + nl +
						@" ,Description " + nl +
						@" ,DepartmentID " + nl +
						@" ,Department " + nl +
						@" ,CategoryID " + nl +
						@" ,Category " + nl +
						@" ,CustomerID " + nl +
						@" ,Customer " + nl +
						@" ,SupplierID " + nl +
						@" ,Supplier " + nl +
						@" ,WarehouseID " + nl +
						@" ,Warehouse " + nl +
						@" ,ItemID " + nl +
						@" ,ItemCode " + nl +
						@" ,Brand " + nl +
						@" ,Stock " + nl +
						@" FROM subQuery1 " + nl +
						@")";
				// Placeholder outer query; its "SELECT * FROM" text is later replaced with the
				// built column list.
				SQL += @"SELECT * FROM subQuery " + nl;

				// sel collects the outer column list.
				String sel = "";
				// grp collects the GROUP BY column list.
				String grp = "";
				// rag holds the names of the date columns that are handed to convertTable.
				String rag = "";

				String c = " WHERE ";
				// The element condition is built only when GroupingIDs has entries; otherwise it
				// is null and nothing is added.
				String condElementi = (filter.GroupingIDs?.Length ?? 0) > 0 ? filtroElementiScelti(filter, nl) : null;
				if (condElementi != null)
				{
					// At this point the text ends with the subQuery line and a newline, so WHERE
					// is the branch taken.
					if (!SQL.EndsWith(c))
					{
						SQL += c;
					}
					else
					{
						SQL += " AND ";
					}
					SQL += condElementi;
				}

				// GROUP BY is written before grp is filled; the two grouping switches below supply
				// its columns whenever either grouping is set.
				if (filter.Grouping != AdvancedStatisticsGrouping.None || filter.TemporaryGrouping != AdvancedStatisticsTemporaryGrouping.None)
				{
					SQL += " GROUP BY ";
				}

				// Each case adds date parts to both the select and group lists, plus a DateOrder
				// bigint built from zero-padded parts so that ordering on it is chronological. For
				// example, month 7 becomes '07', so the value is the four-digit year followed by
				// 07. The Hour case groups by hour of day across all dates.
				if (filter.TemporaryGrouping != AdvancedStatisticsTemporaryGrouping.None)
				{
					if (!sel.IsNullOrEmpties())
					{
						sel += ", ";
					}
					if (!grp.IsNullOrEmpties())
					{
						grp += ", ";
					}

					switch (filter.TemporaryGrouping)
					{
						case AdvancedStatisticsTemporaryGrouping.Year:
							sel += "YEAR(DateT) as DateYear " + nl; ;
							sel += " , CONVERT(bigint, FORMAT(YEAR(DateT), '0') ) as DateOrder " + nl;
							grp += " YEAR(DateT) " + nl;
							rag = "DateYear";
							break;
						case AdvancedStatisticsTemporaryGrouping.Month:
							sel += "YEAR(DateT) as DateYear, MONTH(DateT) as DateMonth  " + nl;
							sel += " , CONVERT(bigint, FORMAT(YEAR(DateT), '0') + FORMAT(MONTH(DateT), '00')) as DateOrder " + nl;
							grp += " YEAR(DateT), MONTH(DateT) ";
							rag = "DateMonth,DateYear";
							break;
						case AdvancedStatisticsTemporaryGrouping.Week:
							sel += "YEAR(DateT) as DateYear, DATEPART(WK, DateT) DateWeek " + nl;
							sel += " , CONVERT(bigint, FORMAT(YEAR(DateT), '0') + FORMAT(DATEPART(WK, DateT), '00')) as DateOrder " + nl;
							grp += " YEAR(DateT), DATEPART(WK, DateT) " + nl;
							rag = "DateWeek, DateYear";
							break;
						case AdvancedStatisticsTemporaryGrouping.Day:
							sel += "YEAR(DateT) as DateYear, MONTH(DateT) as DateMonth, DAY(DateT) as DateDay " + nl;
							sel += " , CONVERT(bigint, FORMAT(YEAR(DateT), '0') + FORMAT(MONTH(DateT), '00') + FORMAT(DAY(DateT), '00')) as DateOrder " + nl;
							grp += " YEAR(DateT), MONTH(DateT), DAY(DateT) " + nl;
							rag = "DateYear,DateMonth,DateDay";
							break;
						case AdvancedStatisticsTemporaryGrouping.Hour:
							sel += "DATEPART(HOUR, DateT) as DateHour " + nl;
							sel += " , CONVERT(bigint, FORMAT(DATEPART(HOUR, DateT), '00')) as DateOrder " + nl;
							grp += " DATEPART(HOUR, DateT) " + nl;
							rag = "DateHour";
							break;
						default:
							//ordino la tabella per data
							sel += " ,DateT as DateOrder {NL}";
							break;
					}
				}

				String orderBy = "";
				// Entity grouping adds ID and name columns to the select, group and order lists.
				// The select separator depends on sel already having content, and the group
				// separator on a temporal grouping being set.
				if (filter.Grouping != AdvancedStatisticsGrouping.None)
				{
					if (filter.TemporaryGrouping != AdvancedStatisticsTemporaryGrouping.None)
					{
						grp += " , ";
					}
					if (!sel.IsNullOrEmpties())
					{
						sel += ", ";
					}
					switch (filter.Grouping)
					{
						case AdvancedStatisticsGrouping.Department:
							sel += "DepartmentID, Department";
							grp += " DepartmentID, Department ";
							orderBy += " DepartmentID, Department ";
							break;
						case AdvancedStatisticsGrouping.Category:
							sel += "CategoryID, Category";
							grp += " CategoryID, Category ";
							orderBy += " CategoryID, Category ";
							break;
						case AdvancedStatisticsGrouping.VatPercentage:
							sel += " Vat";
							grp += " Vat";
							orderBy += " Vat ";
							break;
						case AdvancedStatisticsGrouping.Brand:
							sel += "Brand";
							grp += " Brand";
							orderBy += " Brand ";
							break;
						case AdvancedStatisticsGrouping.Customer:
							sel += "CustomerID, Customer";
							grp += " CustomerID, Customer";
							orderBy += " CustomerID, Customer ";
							break;
						case AdvancedStatisticsGrouping.Supplier:
							sel += "SupplierID, Supplier";
							grp += " SupplierID, Supplier";
							orderBy += " SupplierID, Supplier ";
							break;
						case AdvancedStatisticsGrouping.Warehouse:
							sel += "WarehouseID, Warehouse";
							grp += " WarehouseID, Warehouse";
							orderBy += " WarehouseID, Warehouse ";
							break;
						// All groups per item by ID, code and description.
						case AdvancedStatisticsGrouping.All:
							sel += "ItemID, ItemCode, Description";
							grp += " ItemID, ItemCode, Description";
							orderBy += " ItemID, ItemCode, Description ";
							break;
					}
				}

				// The aggregate columns always close the select list, so a separator is needed
				// whenever grouping columns came first.
				if (!sel.IsNullOrEmpties())
				{
					sel += ", ";
				}

				// CounterQ shows the rounded quantity sum when that sum is whole, else the sum of
				// per-line signs. For example, carried quantities 2.5 and 1 sum to 3.5, which is
				// not whole, so CounterQ is 2. Quantity rounds to 3 decimals; totals, cost and
				// stock round to 2.
				sel += " ROUND(SUM(QuantitySgn),3) as Quantity,\r\n" +
										@"   CASE WHEN ROUND(SUM(QuantitySgn), 0) = SUM(QuantitySgn) THEN ROUND(SUM(QuantitySgn),3)
										ELSE ROUND(SUM(CounterQ),0) END as CounterQ,
								   ROUND(SUM(TotalLine),2) as Total, 
								   ROUND(SUM(Cost),2) as TotalCost,
								   ROUND(SUM(Stock), 2) as Stock " + nl;

				// The outer placeholder is the only place "SELECT * FROM" occurs in the text, so
				// this swaps in the built column list.
				SQL = SQL.Replace("SELECT * FROM", "SELECT " + sel + " FROM");

				SQL += grp;

				// HAVING filters groups by summed stock; the All level adds no clause.
				if (filter.LevelStock != AdvancedStatisticsLevelStock.All)
				{
					SQL += " HAVING ";

					switch (filter.LevelStock)
					{
						case AdvancedStatisticsLevelStock.Positive: SQL += " SUM(Stock) > 0 "; break;
						case AdvancedStatisticsLevelStock.Negative: SQL += " SUM(Stock) < 0 "; break;
						case AdvancedStatisticsLevelStock.Zero: SQL += " SUM(Stock) = 0 "; break;
						case AdvancedStatisticsLevelStock.GreaterEqualZero: SQL += " SUM(Stock) >= 0 "; break;
						case AdvancedStatisticsLevelStock.LessEqualZero: SQL += " SUM(Stock) <= 0 "; break;
					}
				}

				// ORDER BY is added only with an entity grouping: by DateOrder if a temporal
				// grouping is also set, otherwise by the entity columns via ordineVoci. A temporal
				// grouping alone gets no ORDER BY.
				if (filter.Grouping != AdvancedStatisticsGrouping.None)
				{
					SQL += filter.TemporaryGrouping != AdvancedStatisticsTemporaryGrouping.None ?
											" order by DateOrder" : " order by " + ordineVoci(orderBy) + " " + nl;
				}

				// This local helper fills the placeholders with quoted eight-digit year-month-day
				// strings, which dbo.ToTicks converts inside SQL; only the day part of each
				// DateTime is used.
				String getSQLWithDate(String sql, DateTime dateFrom, DateTime dateTo) => sql.Replace("'dateFrom'", "'" + dateFrom.ToString("yyyyMMdd") + "'").Replace("'dateTo'", "'" + dateTo.ToString("yyyyMMdd") + "'");

				var table = db.DynamicListFromSql(getSQLWithDate(SQL, filter.From, filter.To));
				// orderBy is split back into names. The first name ending in "ID" becomes id and
				// the rest become grouping, keeping their spaces: " DepartmentID, Department "
				// yields id " DepartmentID" and grouping " Department ". With no entity grouping,
				// orderBy is empty, which gives one empty entry and a null id.
				var grouping = orderBy.Split(',').ToArray();
				String id = grouping.Where(w => w.EndsWith("ID")).FirstOrDefault();
				grouping = grouping.Where(w => !w.EndsWith("ID")).ToArray();

				List<AdvancedStatisticsModel> result = new List<AdvancedStatisticsModel>();
				convertTable<AdvancedStatisticsMovementModel>(result, table, rag, grouping, id);

				// The comparison period runs only when both compare bounds are set.
				if (filter.FromCompare != null && filter.ToCompare != null)
				{
					// The same SQL runs with the compare bounds. Each main row then gets the first
					// compare row that stessaRigaConfronto matches, or null if none does.
					List<AdvancedStatisticsModel> compareResult = new List<AdvancedStatisticsModel>();
					var tableComapre = db.DynamicListFromSql(getSQLWithDate(SQL, (DateTime)filter.FromCompare, (DateTime)filter.ToCompare));
					convertTable<AdvancedStatisticsMovementModel>(compareResult, tableComapre, rag, grouping, id);

					foreach (AdvancedStatisticsModel el in result)
					{
						el.CompareModel = compareResult.Where(w => stessaRigaConfronto(w, el)).FirstOrDefault();
					}
				}

				return result;
			}
			catch (Exception ex)
			{
				// The error is logged under the method name and then rethrown to the caller.
				ex.Error("getAdvancedStatisticsMovements");
				throw ex;
			}
		}

		#region accountingLeadgerEntry

		/// <summary>
		/// Builds the ledger entry predicate. It starts from ID &gt; 0 so every optional condition
		/// has an expression to combine with. Some conditions pass filter.IsOrLogic, as one group
		/// ANDed with the others, which always pass false.
		/// </summary>
		private System.Linq.Expressions.Expression<Func<DbOperatons.AccountingLeadgerEntry, bool>> getAccountingLeadgerEntryFilter(DatabaseEntities db, Common.Model.Filter.AccountingLeadgerEntryFilter filter)
		{
			// Dates are turned into ticks and the enum into an int before the lambdas, so the
			// expressions compare EntryDate and Type against plain captured values.
			long? fromDatetimeTick = filter?.FromDatetime?.Ticks;
			long? toDatetimeTick = filter?.ToDatetime?.Ticks;
			int? documentType = filter?.DocumentType?.ToInt();

			System.Linq.Expressions.Expression<Func<DbOperatons.AccountingLeadgerEntry, bool>> predicate = l => l.ID > 0;

			// ID and DocumentId narrow the result to exact matches.
			if (filter.ID != null)
				predicate = predicate.AndAlso(l => l.ID == filter.ID, false);
			if (filter.DocumentId != null)
				predicate = predicate.AndAlso(l => l.DocumentId == filter.DocumentId, false);
			System.Linq.Expressions.Expression<Func<DbOperatons.AccountingLeadgerEntry, bool>> crit = null;
			if (documentType != null)
				crit = crit.AndAlso(l => l.Documents.Type == documentType, filter.IsOrLogic);
			// DocumentCode must match the whole code, ignoring case, while AccountingAccount
			// matches any substring of the account name, ignoring case.
			if (!filter.DocumentCode.IsNullOrEmpties())
				predicate = predicate.AndAlso(l => l.Documents.Code.ToLower() == filter.DocumentCode.ToLower(), false);
			if (filter.AccountingId != null)
				predicate = predicate.AndAlso(l => l.AccountingId == filter.AccountingId, false);
			if (!filter.AccountingAccount.IsNullOrEmpties())
				predicate = predicate.AndAlso(l => l.AccountingAccounts.AccountingAccount.ToLower().Contains(filter.AccountingAccount.ToLower()), false);
			if (fromDatetimeTick != null)
				crit = crit.AndAlso(l => l.EntryDate >= fromDatetimeTick, filter.IsOrLogic);
			if (toDatetimeTick != null)
				crit = crit.AndAlso(l => l.EntryDate <= toDatetimeTick, filter.IsOrLogic);
			if (filter.SupplierId != null)
				crit = crit.AndAlso(l => l.Documents.SupplierId == filter.SupplierId, filter.IsOrLogic);
			if (filter.CustomerId != null)
				crit = crit.AndAlso(l => l.Documents.CustomerId == filter.CustomerId, filter.IsOrLogic);
			if (filter.Closed != null)
				crit = crit.AndAlso(l => l.Closed == filter.Closed, filter.IsOrLogic);

			// The grouped conditions collected in crit are joined to the main predicate as a
			// single block.
			return predicate.AndAlso(crit);
		}

		/// <summary>
		/// Counts the matching ledger entries without change tracking, using the predicate built
		/// above.
		/// </summary>
		private int getAccountingLeadgerEntryCount(DatabaseEntities db, Common.Model.Filter.AccountingLeadgerEntryFilter filter)
		{
			var fltr = getAccountingLeadgerEntryFilter(db, filter);
			return db.AccountingLeadgerEntry.AsNoTracking().Count(fltr);
		}

		#endregion
	}
}
