/*
 * Search criteria for CAP table rows: CAP, province, nation and region, all text that can stay
 * null.
 */
namespace Common.Model.Filter
{
    public class CapTableFilter : GenericFilter
    {
        public string CAP { get; set; }

        public string Province { get; set; }

        public string Nation { get; set; }

        public string Region { get; set; }
    }
}
