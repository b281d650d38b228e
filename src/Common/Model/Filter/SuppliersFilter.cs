/*
 * Supplier search by society name text and import alias.
 */
namespace Common.Model.Filter
{
    public class SuppliersFilter : GenericFilter
    {
        public string Society { get; set; }

        public string ImportAlias { get; set; }
    }
}
