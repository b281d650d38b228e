/*
 * Selects hall decorations by an optional hall ID.
 */
namespace Common.Model.Filter
{
    public class RestaurantHallDecorationsFilter : GenericFilter
    {
        public long? HallId { get; set; }
    }
}
