/*
 * Adds nothing to AdvancedStatisticsModel; it only gives movement results a type of their own.
 */
namespace StandardHelper.Models.Statistics
{
    public class AdvancedStatisticsMovementModel : AdvancedStatisticsModel
    {
    }
}
