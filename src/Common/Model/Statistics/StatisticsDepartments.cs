/*
 * Adds a department name to the StatisticsModel base.
 */
namespace Common.Model.Statistics
{
    public class StatisticsDepartments : StatisticsModel
    {
        public string Department { get; set; }
    }
}
