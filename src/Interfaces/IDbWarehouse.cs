/*
 * Contract for warehouses: read by id or filter, with a count; add or update one; delete one or a
 * batch.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbWarehouse : IDbInterface
    {
        WarehouseModel GetWarehouse(long id);
        WarehouseModel[] GetWarehouses(WarehouseFilter warehouseFilter);
        int GetCount(WarehouseFilter filter);
        WarehouseModel AddOrUpdateWarehouse(WarehouseModel warehouseModel);
        bool DeleteWarehouse(WarehouseModel warehouseModel);
        bool DeleteWarehouses(WarehouseModel[] warehouseModels);
    }
}
