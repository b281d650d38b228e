/*
 * Scheduled execution search by name text and an optional enabled state.
 */
namespace Common.Model.Filter
{
    public class ScheduledExecutionFilter : GenericFilter
    {
        public bool? Enabled { get; set; }

        public string Name { get; set; }
    }
}
