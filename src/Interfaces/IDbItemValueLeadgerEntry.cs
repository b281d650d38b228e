/*
 * Three queries driven by one ItemValueLeadgerEntryFilter: an int count, an array of value-entry
 * models, and a summary response computed from the same filter.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbItemValueLeadgerEntry : IDbInterface
    {
        int GetCount(ItemValueLeadgerEntryFilter filter);
        ItemValueLeadgerEntryModel[] GetItemValueLeadgerEntryModels(ItemValueLeadgerEntryFilter filter);
        Common.Service.ServiceModel.ItemValueLeadgerEntry.GetSummaryItemValueLegerEntryResponse GetSummaryItemValueLegerEntry(ItemValueLeadgerEntryFilter filter);
    }
}
