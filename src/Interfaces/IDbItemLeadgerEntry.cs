/*
 * Three queries driven by one ItemLeadgerEntryFilter: an int count, an array of entry models, and
 * a summary response built from the same filter.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbItemLeadgerEntry : IDbInterface
    {
        int GetCount(ItemLeadgerEntryFilter filter);
        ItemLeadgerEntryModel[] GetItemLeadgerEntryModels(ItemLeadgerEntryFilter filter);
        Common.Service.ServiceModel.ItemLeadgerEntry.GetSummaryItemLegerEntryResponse GetSummaryItemLegerEntry(ItemLeadgerEntryFilter filter);
    }
}
