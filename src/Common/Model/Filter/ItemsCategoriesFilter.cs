/*
 * Item category search by name, type and parent category name or ID, with plain bool flags for
 * main, root or sub categories and images, all false by default.
 */
using Common.Enum;

namespace Common.Model.Filter
{
    public class ItemsCategoriesFilter : GenericFilter
    {
        public string Category { get; set; }

        public CategoryType CategoryType { get; set; }

        public string MainCategory { get; set; }

        public long? MainCategoryID { get; set; }

        public bool OnlyMainCategories { get; set; }

        public bool OnlyRootCategories { get; set; }

        public bool OnlySubCategory { get; set; }

        public bool WithImage { get; set; }
    }
}
