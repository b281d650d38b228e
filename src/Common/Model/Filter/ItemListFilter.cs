/*
 * Item list search by description text and item list code.
 */
namespace Common.Model.Filter
{
    public class ItemListFilter : GenericFilter
    {
        public string Description { get; set; }

        public string ItemListCode { get; set; }
    }
}
