/*
 * Declares a data-access contract for four kinds of restaurant device: waiter, kitchen, table and
 * totem. Each kind has the same five operations: add-or-update, batch delete, filtered list,
 * lookup by long id and filtered count. For each kind, the list and count methods take the same
 * filter type.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbRestaurantDevices : IDbInterface
    {
        /// <summary>
        /// The method returns a model, but the signature does not say whether that is the argument
        /// itself or a new instance.
        /// </summary>
        RestaurantWaiterDeviceModel AddOrUpdateRestaurantWaiterDevice(RestaurantWaiterDeviceModel model);
        /// <summary>
        /// The array allows a batch delete in one call, and the single bool reports on the whole
        /// batch rather than on each item.
        /// </summary>
        bool DeleteRestaurantWaiterDevices(RestaurantWaiterDeviceModel[] models);
        RestaurantWaiterDeviceModel[] GetRestaurantWaiterDevices(RestaurantWaiterDevicesFilter filter);
        RestaurantWaiterDeviceModel GetRestaurantWaiterDevice(long id);
        int GetRestaurantWaiterDevicesCount(RestaurantWaiterDevicesFilter filter);
        RestaurantKitchenDeviceModel AddOrUpdateRestaurantKitchenDevice(RestaurantKitchenDeviceModel model);
        bool DeleteRestaurantKitchenDevices(RestaurantKitchenDeviceModel[] models);
        RestaurantKitchenDeviceModel[] GetRestaurantKitchenDevices(RestaurantKitchenDevicesFilter filter);
        RestaurantKitchenDeviceModel GetRestaurantKitchenDevice(long id);
        int GetRestaurantKitchenDevicesCount(RestaurantKitchenDevicesFilter filter);
        RestaurantTableDeviceModel AddOrUpdateRestaurantTableDevice(RestaurantTableDeviceModel model);
        bool DeleteRestaurantTableDevices(RestaurantTableDeviceModel[] models);
        RestaurantTableDeviceModel[] GetRestaurantTableDevices(RestaurantTableDevicesFilter filter);
        RestaurantTableDeviceModel GetRestaurantTableDevice(long id);
        int GetRestaurantTableDevicesCount(RestaurantTableDevicesFilter filter);
        RestaurantTotemDeviceModel AddOrUpdateRestaurantTotemDevice(RestaurantTotemDeviceModel model);
        bool DeleteRestaurantTotemDevices(RestaurantTotemDeviceModel[] models);
        RestaurantTotemDeviceModel[] GetRestaurantTotemDevices(RestaurantTotemDevicesFilter filter);
        RestaurantTotemDeviceModel GetRestaurantTotemDevice(long id);
        int GetRestaurantTotemDevicesCount(RestaurantTotemDevicesFilter filter);
    }
}
