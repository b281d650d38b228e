/*
 * Contract for payment methods: add or update one, delete one or a batch, read by id or filter,
 * and count by the same filter.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbPaymentMethods : IDbInterface
    {
        PaymentMethodsModel AddOrUpdatePaymentMethod(PaymentMethodsModel currModel);
        bool DeletePaymentMethod(PaymentMethodsModel currModel);
        bool DeletePaymentMethods(PaymentMethodsModel[] currModel);
        int GetCount(PaymentMethodsFilter filter);
        PaymentMethodsModel GetPaymentMethod(long id);
        PaymentMethodsModel[] GetPaymentMethods(PaymentMethodsFilter filter);
    }
}
