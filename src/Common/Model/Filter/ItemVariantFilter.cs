/*
 * Item variant search by code and description text.
 */
namespace Common.Model.Filter
{
    public class ItemVariantFilter : GenericFilter
    {
        public string Code { get; set; }

        public string Description { get; set; }
    }
}
