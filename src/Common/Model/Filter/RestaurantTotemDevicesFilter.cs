/*
 * Totem device search by device code, hardware ID and enabled state.
 */
namespace Common.Model.Filter
{
    public class RestaurantTotemDevicesFilter : GenericFilter
    {
        public string DeviceCode { get; set; }

        public string HardwareId { get; set; }

        public bool? Enabled { get; set; }
    }
}
