/*
 * Selects item value stock by optional item and warehouse IDs.
 */
namespace Common.Model.Filter
{
    public class ItemsValueStockFilter : GenericFilter
    {
        public long? ItemId { get; set; }

        public long? WarehouseId { get; set; }
    }
}
