/*
 * Checks the T-SQL that the statistics and AI reading jobs build, by listening to the static
 * SQLite connection events while each call runs. sqlOf collects the text of every command disposed
 * while a call that must throw runs, and the tests inspect the last text. answered instead
 * rewrites the statistic's query, recognised by its set datefirst prefix, into a SQLite query, so
 * the call can finish and its row mapping can be checked. Both handlers are process-wide, so each
 * is removed in a finally block before the next call.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text.RegularExpressions;
using Common.Enum;
using Common.Model;
using DbManager.Interfaces;
using StandardHelper.Models.Filter;
using Xunit;

namespace DbManager.Tests
{
    /// <summary>
    /// The jobs that send hand-written T-SQL can't run on the stand-in; these tests check the SQL
    /// text they build from their arguments, as the database receives it, and their early returns.
    /// </summary>
    public class HandWrittenSqlTests : StandInTest
    {
        /// <summary>
        /// Runs the call, which fails on the stand-in, and returns the text of every command the
        /// database was given meanwhile.
        /// </summary>
        static List<string> sqlOf(Action call)
        {
            var texts = new List<string>();
            // Commands are read at DisposingCommand and empty texts are skipped, so the list holds
            // each non-empty statement in the order the library disposed them.
            SQLiteConnectionEventHandler seen = (sender, e) =>
            {
                if (e.EventType == SQLiteConnectionEventType.DisposingCommand && !string.IsNullOrEmpty(e.Command.CommandText))
                {
                    texts.Add(e.Command.CommandText);
                }
            };
            SQLiteConnection.Changed += seen;
            try
            {
                // The call must throw; a call that succeeds fails the test here instead of
                // returning its texts.
                Assert.ThrowsAny<Exception>(call);
            }
            finally
            {
                // Changed is static, so without removing the handler every later command in the
                // process would still be appended to this list.
                SQLiteConnection.Changed -= seen;
            }
            return texts;
        }

        /// <summary>
        /// Runs the call with the statistic's T-SQL answered by the given SQLite query instead, as
        /// the real host would answer it.
        /// </summary>
        static T answered<T>(string answer, Func<T> call)
        {
            SQLiteConnectionEventHandler swap = (sender, e) =>
            {
                // Only the statistic's query is rewritten; setup commands and any other commands
                // run unchanged.
                if (e.EventType == SQLiteConnectionEventType.NewDataReader && e.Command.CommandText.StartsWith("set datefirst"))
                {
                    e.Command.CommandText = answer;
                }
            };
            SQLiteConnection.Changed += swap;
            try
            {
                // Unlike in sqlOf, the call must succeed here, and its result is returned for the
                // test to check.
                return call();
            }
            finally
            {
                SQLiteConnection.Changed -= swap;
            }
        }

        [StandInFact]
        public void GetAdvancedStatistics_builds_each_types_query_from_the_filter_and_returns_null_for_an_unknown_type()
        {
            global::DbManager.DbManager.Instance(out IDbAdvancedStatistics statistics, out IDbPriceGroups priceGroups, out IDbServerConfig config);
            // The server's default price group is the one the Sell query falls back to when the
            // filter names none, as the Sell check below shows.
            long shop = priceGroups.AddOrUpdatePriceGroup(new PriceGroupsModel { PriceGroup = "Shop", UpdateBy = "t", UpdateDate = DateTime.Now, ServerMaps = new ServerMapModel[0] }).ID;
            config.AddOrUpdateServerConfig(new ServerConfigModel { ServerType = ServerType.Single, DefaultPriceGroup = shop });

            // Last() picks the final command sent during the call, which the assertions below
            // treat as the statistics query.
            var buy = sqlOf(() => statistics.GetAdvancedStatistics(new AdvancedStatisticsFilter
            {
                Type = AdvancedStatisticsType.Buy, From = new DateTime(2024, 1, 1), To = new DateTime(2024, 1, 31),
                WarehouseIDs = new long[] { 3, 5 }, CustomerID = new long[] { 9 }, PriceGroupID = 7,
                Grouping = AdvancedStatisticsGrouping.Department, TemporaryGrouping = AdvancedStatisticsTemporaryGrouping.Month,
                LevelStock = AdvancedStatisticsLevelStock.GreaterThanZero
            })).Last();
            // From and To reach the text as yyyyMMdd strings inside dbo.ToTicks, and the id lists
            // are joined with commas, so {3,5} becomes in (3,5).
            Assert.Contains("D.Date>= dbo.ToTicks('20240101')", buy);
            Assert.Contains("D.Date<= dbo.ToTicks('20240131')", buy);
            Assert.Contains("D.WarehouseId in (3,5)", buy);
            Assert.Contains("D.CustomerId in (9)", buy);
            Assert.Contains("PT.PriceGroupID = 7", buy);
            Assert.Contains("SELECT YEAR(DateT) as DateYear, MONTH(DateT) as DateMonth", buy);
            // Month grouping puts the year and month columns first and the department columns
            // after them, GreaterThanZero adds HAVING SUM(Stock) > 0, and the text must end with
            // the DateOrder ordering.
            Assert.Matches(@"GROUP BY\s+YEAR\(DateT\), MONTH\(DateT\)\s+,\s+DepartmentID, Department\s+HAVING\s+SUM\(Stock\) > 0\s+order by DateOrder$", buy);

            var sell = sqlOf(() => statistics.GetAdvancedStatistics(new AdvancedStatisticsFilter
            {
                Type = AdvancedStatisticsType.Sell, From = new DateTime(2024, 2, 1), To = new DateTime(2024, 2, 29),
                WarehouseIDs = new long[0], CustomerID = new long[0], Grouping = AdvancedStatisticsGrouping.Item
            })).Last();
            // The filter has no PriceGroupID, so the shop group set as the server default is used.
            Assert.Contains("PT.PriceGroupID = " + shop, sell);
            Assert.Contains("dbo.ToTicks('20240229')", sell);
            // Empty id arrays drop their in clause entirely, and a filter with no LevelStock gives
            // no HAVING.
            Assert.DoesNotContain("D.WarehouseId in", sell);
            Assert.DoesNotContain("HAVING", sell);

            var movements = sqlOf(() => statistics.GetAdvancedStatistics(new AdvancedStatisticsFilter
            {
                Type = AdvancedStatisticsType.Movements, From = new DateTime(2023, 12, 1), To = new DateTime(2023, 12, 31),
                WarehouseIDs = new long[] { 4 }, CustomerID = new long[0], PriceGroupID = 2, Grouping = AdvancedStatisticsGrouping.Warehouse
            })).Last();
            Assert.Contains("dbo.ToTicks('20231201')", movements);
            Assert.Contains("D.WarehouseId in (4)", movements);
            // An empty customer list drops the customer clause, while a one-element warehouse list
            // still gives in (4).
            Assert.DoesNotContain("D.CustomerId in", movements);
            Assert.Contains("order by", movements);

            // Each line type a statistic selects is one it gives a sign, and the reverse, and none is a restaurant row type.
            Func<string, string, string[]> numbers = (text, pattern) => Regex.Matches(text, pattern).Select(m => m.Groups[1].Value).OrderBy(n => n).ToArray();
            foreach (var sql in new[] { buy, sell, movements })
            {
                // Both sides are sorted as strings, so the line types the query selects and the
                // ones it gives a sign are compared as sets, whatever order they are written in.
                Assert.Equal(numbers(Regex.Match(sql, @"LineType in \(([\d,]+)\)").Groups[1].Value, @"(\d+)"),
                    numbers(Regex.Match(sql, @"CASE DL.LineType(.*?)END as QuantitySgn", RegexOptions.Singleline).Groups[1].Value, @"WHEN (\d+)"));
                // Each DocumentRowType value is compared as a decimal string against the same
                // selected numbers.
                Assert.Empty(numbers(Regex.Match(sql, @"LineType in \(([\d,]+)\)").Groups[1].Value, @"(\d+)").Intersect(Enum.GetValues(typeof(DocumentRowType)).Cast<int>().Select(n => n.ToString())));
            }

            // The rewritten query returns one row carrying DateYear and DateWeek, and Single()
            // checks that the week grouping yields exactly one model.
            var week = answered("SELECT 2024 AS DateYear, 5 AS DateWeek, 7 AS DepartmentID, 'Bakery' AS Department, 12.5 AS Total, 4.0 AS TotalCost, 3.0 AS Quantity, 3.0 AS CounterQ", () => statistics.GetAdvancedStatistics(new AdvancedStatisticsFilter
            {
                Type = AdvancedStatisticsType.Buy, From = new DateTime(2024, 1, 1), To = new DateTime(2024, 2, 29), WarehouseIDs = new long[0], CustomerID = new long[0],
                Grouping = AdvancedStatisticsGrouping.Department, TemporaryGrouping = AdvancedStatisticsTemporaryGrouping.Week
            })).Single();
            // Department maps to EntityGrouped, DepartmentID to EntityGroupedID and Total to
            // TotalGrouped; the cost and quantity columns are not checked.
            Assert.Equal((2024, 5, "Bakery", 7L, 12.5), (week.YearGrouped.Value, week.WeekGrouped.Value, week.EntityGrouped, week.EntityGroupedID, week.TotalGrouped));
            // Even with FromCompare set, the row built from this answer carries no CompareModel.
            Assert.Null(answered("SELECT 7 AS DepartmentID, 'Bakery' AS Department, 12.5 AS Total, 4.0 AS TotalCost, 3.0 AS Quantity, 3.0 AS CounterQ", () => statistics.GetAdvancedStatistics(new AdvancedStatisticsFilter
            {
                Type = AdvancedStatisticsType.Buy, From = new DateTime(2024, 1, 1), To = new DateTime(2024, 2, 29), FromCompare = new DateTime(2023, 1, 1), WarehouseIDs = new long[0], CustomerID = new long[0], Grouping = AdvancedStatisticsGrouping.Department
            })).Single().CompareModel);

            // The call runs directly, not through sqlOf, so for this type value the method must
            // return null without throwing.
            Assert.Null(statistics.GetAdvancedStatistics(new AdvancedStatisticsFilter { Type = (AdvancedStatisticsType)9 }));
        }

        /// <summary>
        /// Conditions take SqlParameters, which the stand-in refuses before running anything, so
        /// only the unfiltered reads reach it.
        /// </summary>
        [StandInFact]
        public void AI_readings_and_questions_with_no_bounds_and_a_blank_context_are_read_unfiltered_newest_first()
        {
            global::DbManager.DbManager.Instance(out IDbLettureIa ai);

            // A context of only spaces counts as no filter, giving the plain read capped at 5000
            // rows with the highest IDs first.
            var readings = sqlOf(() => ai.GetLettureIa(null, null, "  ")).Last();
            Assert.StartsWith("SELECT TOP (5000) ID, ReadingDate,", readings);
            Assert.EndsWith("FROM dbo.AiDocumentReadings ORDER BY ID DESC", readings);
            // Questions take no context argument and are capped at 2000 rows.
            var questions = sqlOf(() => ai.GetDomandeAssistenteIa(null, null)).Last();
            Assert.StartsWith("SELECT TOP (2000) ID, QuestionDate,", questions);
            Assert.EndsWith("FROM dbo.AiAssistantQuestions ORDER BY ID DESC", questions);
        }
    }
}
