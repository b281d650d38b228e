/*
 * Declares ledger-entry reads: a count, an entry list and a summary response. All three take the
 * same AccountingLeadgerEntryFilter type, so one filter can drive every call.
 */
using Common.Model;
using Common.Model.Filter;
using Common.Service.ServiceModel.AccountingLeadgerEntry;

namespace DbManager.Interfaces
{
    public interface IDbAccountingLeadgerEntry : IDbInterface
    {
        int GetCount(AccountingLeadgerEntryFilter filter);
        AccountingLeadgerEntryModel[] GetAccountingLeadgerEntryModels(AccountingLeadgerEntryFilter filter);
        GetSummaryAccountingLegerEntryResponse GetSummaryAccountingLegerEntry(AccountingLeadgerEntryFilter filter);
    }
}
