/*
 * Filter criteria for cash categories: a name text and an image-inclusion flag.
 */
namespace Common.Model.Filter
{
    public class CashCategoryFilter : GenericFilter
    {
        public string Name { get; set; }

        public bool WithImage { get; set; }
    }
}
