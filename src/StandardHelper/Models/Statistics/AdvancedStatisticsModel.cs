namespace StandardHelper.Models.Statistics
{
    /// <summary>
    /// One row of an advanced statistic: the period and entity it is grouped by, its totals and the matching row of the comparison period.
    /// </summary>
    public class AdvancedStatisticsModel
    {
        public int? YearGrouped { get; set; }

        public int? MonthGrouped { get; set; }

        public int? WeekGrouped { get; set; }

        public int? DayGrouped { get; set; }

        public int? HourGrouped { get; set; }

        public string EntityGrouped { get; set; }

        public long EntityGroupedID { get; set; }

        public double TotalGrouped { get; set; }

        public double TotalCostGrouped { get; set; }

        public double QuantityGrouped { get; set; }

        public long CounterQGrouped { get; set; }

        public double TotalWithPromoGrouped { get; set; }

        public AdvancedStatisticsModel CompareModel { get; set; }
    }
}
