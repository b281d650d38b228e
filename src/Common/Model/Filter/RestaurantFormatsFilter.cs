/*
 * Restaurant format filter; its only constructor sets the inherited ID, IsOrLogic and All, leaving
 * format, group and enabled unset.
 */
namespace Common.Model.Filter
{
    public class RestaurantFormatsFilter : GenericFilter
    {
        public RestaurantFormatsFilter(long? id, bool isOrLogic, bool all)
        {
            ID = id;
            IsOrLogic = isOrLogic;
            All = all;
        }

        public string Format { get; set; }

        public long? GroupId { get; set; }

        public bool? Enabled { get; set; }
    }
}
