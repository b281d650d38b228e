/*
 * Order payment filter; the constructor takes a non-null order ID, although OrderId itself stays
 * nullable.
 */
namespace Common.Model.Filter
{
    public class RestaurantOrderPaymentsFilter : GenericFilter
    {
        public RestaurantOrderPaymentsFilter(long orderId)
        {
            OrderId = orderId;
        }

        public long? OrderId { get; set; }
    }
}
