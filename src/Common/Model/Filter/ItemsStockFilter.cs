/*
 * Stock criteria given as whole model objects rather than IDs; unlike most filters here, it has no
 * GenericFilter base.
 */
using Common.Model;

namespace Common.Model.Filter
{
    public class ItemsStockFilter
    {
        public DepartmentModel Department { get; set; }

        public ItemsCategoryModel ItemCategory { get; set; }

        public int Promo { get; set; }

        public SupplierModel Supplier { get; set; }

        public WarehouseModel Warehouse { get; set; }
    }
}
