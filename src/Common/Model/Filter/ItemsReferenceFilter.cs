/*
 * Item filter that adds a supplier ID; its constructor passes false for all three base settings.
 */
namespace Common.Model.Filter
{
    public class ItemsReferenceFilter : ItemsFilter
    {
        public long? SupplierId { get; set; }

        public ItemsReferenceFilter()
            : base(false, false, false)
        {
        }
    }
}
