/*
 * Hall search by name and enabled state; WithTables defaults to false.
 */
namespace Common.Model.Filter
{
    public class RestaurantHallsFilter : GenericFilter
    {
        public string Hall { get; set; }

        public bool? Enabled { get; set; }

        public bool WithTables { get; set; }
    }
}
