/*
 * Adds nothing to AdvancedStatisticsModel; it only gives sell results a type of their own.
 */
namespace StandardHelper.Models.Statistics
{
    public class AdvancedStatisticsSellModel : AdvancedStatisticsModel
    {
    }
}
