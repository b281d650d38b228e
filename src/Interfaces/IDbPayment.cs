/*
 * Contract for payments. Confirmation is a separate call from AddOrUpdatePayment. Reads go by id
 * or filter, with a count and a summary. ProcessPaymentLedgerEntry takes no arguments and returns
 * a BooleanResponse.
 */
using Common.Model;
using Common.Model.Filter;
using Common.Model.Internal;
using Common.Service.ServiceModel.PaymentMethod;

namespace DbManager.Interfaces
{
    public interface IDbPayment : IDbInterface
    {
        PaymentsModel AddOrUpdatePayment(PaymentsModel currModel);
        PaymentsModel ConfirmPayment(PaymentsModel currModel);
        bool DeletePayment(PaymentsModel currModel);
        bool DeletePayments(PaymentsModel[] currModel);
        int GetCount(PaymentsFilter filter);
        PaymentsModel GetPayment(long id);
        PaymentsModel[] GetPayments(PaymentsFilter filter);
        GetSummaryPaymentsResponse GetSummaryPayments(PaymentsFilter filter);
        BooleanResponse ProcessPaymentLedgerEntry();
    }
}
