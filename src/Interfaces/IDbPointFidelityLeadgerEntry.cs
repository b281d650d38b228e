/*
 * Read-only contract for fidelity-point ledger entries: a count, the entry rows and a summary
 * response, all taken from one PointFidelityLeadgerEntryFilter.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbPointFidelityLeadgerEntry : IDbInterface
    {
        int GetCount(PointFidelityLeadgerEntryFilter filter);
        PointFidelityLeadgerEntryModel[] GetPointFidelityLeadgerEntryModels(PointFidelityLeadgerEntryFilter filter);
        Common.Service.ServiceModel.PointFidelityLeadgerEntry.GetSummaryPointFidelityLegerEntryResponse GetSummaryPointFidelityLeadgerEntryEntry(PointFidelityLeadgerEntryFilter filter);
    }
}
