/*
 * Payment method search by name text and an optional FattElettPaymentType.
 */
using Common.Enum;

namespace Common.Model.Filter
{
    public class PaymentMethodsFilter : GenericFilter
    {
        public FattElettPaymentType? FattElettPaymentType { get; set; }

        public string PaymentMethods { get; set; }
    }
}
