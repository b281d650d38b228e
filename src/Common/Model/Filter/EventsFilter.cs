namespace Common.Model.Filter
{
    /// <summary>
    /// ID picks one event, MinID returns the events after that ID.
    /// </summary>
    public class EventsFilter : GenericFilter
    {
        public long? MinID { get; set; }
    }
}
