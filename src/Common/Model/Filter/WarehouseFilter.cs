/*
 * Warehouse search criteria holding a single warehouse name text.
 */
namespace Common.Model.Filter
{
    public class WarehouseFilter : GenericFilter
    {
        public string Warehouse { get; set; }
    }
}
