/*
 * Payment type search by name text and an optional payment method ID.
 */
namespace Common.Model.Filter
{
    public class PaymentTypeFilter : GenericFilter
    {
        public long? PaymentMethodsId { get; set; }

        public string PaymentType { get; set; }
    }
}
