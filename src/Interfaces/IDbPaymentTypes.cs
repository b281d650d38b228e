/*
 * Contract for payment types: add or update one, delete one or a batch, read by id or by
 * PaymentTypeFilter, with a count.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbPaymentTypes : IDbInterface
    {
        PaymentTypesModel AddOrUpdatePaymentType(PaymentTypesModel currModel);
        bool DeletePaymentType(PaymentTypesModel currModel);
        bool DeletePaymentTypes(PaymentTypesModel[] currModel);
        int GetCount(PaymentTypeFilter filter);
        PaymentTypesModel GetPaymentType(long id);
        PaymentTypesModel[] GetPaymentTypes(PaymentTypeFilter filter);
    }
}
