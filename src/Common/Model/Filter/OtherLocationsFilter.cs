/*
 * Filter by supplier or customer ID; the only constructor sets both IDs plus the inherited
 * IsOrLogic and All.
 */
namespace Common.Model.Filter
{
    public class OtherLocationsFilter : GenericFilter
    {
        public long? CustID { get; set; }

        public long? SuppID { get; set; }

        public OtherLocationsFilter(long? suppId, long? custId, bool isOrLogic, bool all)
        {
            SuppID = suppId;
            CustID = custId;
            IsOrLogic = isOrLogic;
            All = all;
        }
    }
}
