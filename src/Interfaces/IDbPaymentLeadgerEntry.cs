/*
 * Read-only contract for payment ledger entries: count, rows and a summary, all computed from one
 * PaymentsLeadgerEntryFilter.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbPaymentLeadgerEntry : IDbInterface
    {
        int GetCount(PaymentsLeadgerEntryFilter filter);
        PaymentsLeadgerEntryModel[] GetPaymentLeadgerEntryModels(PaymentsLeadgerEntryFilter filter);
        Common.Service.ServiceModel.AccountingLeadgerEntry.GetSummaryPaymentsLegerEntryResponse GetSummaryPaymentsLegerEntry(PaymentsLeadgerEntryFilter filter);
    }
}
