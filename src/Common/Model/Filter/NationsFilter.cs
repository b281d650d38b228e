/*
 * Nation search criteria holding a single nation name text.
 */
namespace Common.Model.Filter
{
    public class NationsFilter : GenericFilter
    {
        public string Nation { get; set; }
    }
}
