/*
 * Contract for orders: CRUD by model, id and filter. GetPreOrder builds order lines for a supplier
 * and warehouse, with promo/MRP flags and an optional department. MargeOrders combines the given
 * order ids into one order.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbOrder : IDbInterface
    {
        OrderModel AddOrUpdateOrder(OrderModel orderModel);
        bool DeleteOrders(OrderModel[] orderModels);
        bool DeleteOrder(OrderModel orderModel);
        OrderModel GetOrder(long id);
        OrderModel[] GetOrders(OrdersFilter ordersFilter);
        int GetCount(OrdersFilter filter);
        OrderLineItemModel[] GetPreOrder(long supplierId, long warehouseId, bool loadPromo, bool loadMrp, long? departmentId);
        OrderModel MargeOrders(long[] orderModelID);
    }
}
