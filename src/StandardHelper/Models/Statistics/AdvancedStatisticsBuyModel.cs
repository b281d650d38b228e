/*
 * Adds nothing to AdvancedStatisticsModel; it only gives buy results a type of their own.
 */
namespace StandardHelper.Models.Statistics
{
    public class AdvancedStatisticsBuyModel : AdvancedStatisticsModel
    {
    }
}
