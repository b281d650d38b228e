/*
 * Table device search by device code, hardware ID, table ID and enabled state.
 */
namespace Common.Model.Filter
{
    public class RestaurantTableDevicesFilter : GenericFilter
    {
        public string DeviceCode { get; set; }

        public string HardwareId { get; set; }

        public long? TableId { get; set; }

        public bool? Enabled { get; set; }
    }
}
