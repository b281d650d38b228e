/*
 * Scale search by Balance text, with WithPlu as a plain, always-set bool.
 */
namespace Common.Model.Filter
{
    public class BalancesFilter : GenericFilter
    {
        public string Balance { get; set; }

        public bool WithPlu { get; set; }
    }
}
