/*
 * Declares one query that returns advanced statistics for a filter as a List rather than an array.
 */
using StandardHelper.Models.Filter;
using StandardHelper.Models.Statistics;
using System.Collections.Generic;

namespace DbManager.Interfaces
{
    public interface IDbAdvancedStatistics : IDbInterface
    {
        List<AdvancedStatisticsModel> GetAdvancedStatistics(AdvancedStatisticsFilter filter);
    }
}
