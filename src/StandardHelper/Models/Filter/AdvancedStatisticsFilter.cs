/*
 * Input for an advanced statistics query. It holds the statistics type, a required From–To period,
 * and an optional comparison period in FromCompare/ToCompare. It also holds grouping and temporary
 * grouping with their ids, cost and stock-level options, and optional price group, warehouse ids
 * and CustomerID, which is an array despite its name.
 */
using System;
using Common.Enum;

namespace StandardHelper.Models.Filter
{
    public class AdvancedStatisticsFilter
    {
        public AdvancedStatisticsType Type { get; set; }

        public DateTime From { get; set; }

        public DateTime To { get; set; }

        public DateTime? FromCompare { get; set; }

        public DateTime? ToCompare { get; set; }

        public AdvancedStatisticsGrouping Grouping { get; set; }

        public AdvancedStatisticsTemporaryGrouping TemporaryGrouping { get; set; }

        public long[] GroupingIDs { get; set; }

        public AdvancedStatisticsCostType CostType { get; set; }

        public AdvancedStatisticsLevelStock LevelStock { get; set; }

        public long? PriceGroupID { get; set; }

        public long[] WarehouseIDs { get; set; }

        public long[] CustomerID { get; set; }
    }
}
