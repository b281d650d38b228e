/*
 * Contract for price groups: add or update, delete one or a batch, list by filter and count. There
 * is no read by id here.
 */
using Common.Model;

namespace DbManager.Interfaces
{
    public interface IDbPriceGroups : IDbInterface
    {
        bool DeletePriceGroup(Common.Model.PriceGroupsModel priceGroupsModel);
        bool DeletePriceGroups(Common.Model.PriceGroupsModel[] priceGroupsModels);
        Common.Model.PriceGroupsModel[] GetPriceGroupsModels(Common.Model.Filter.PriceGroupsFilter priceGroupsFilter);
        int GetCount(Common.Model.Filter.PriceGroupsFilter filter);
        PriceGroupsModel AddOrUpdatePriceGroup(PriceGroupsModel priceGroupsModel);
    }
}
