/*
 * Declares balance storage: add-or-update, single and bulk delete, a filtered list and count, and
 * bag insertion. PLU lists are read and written per pair of balanceId and priceGroupId, so both
 * keys are needed to address one list.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbBalances : IDbInterface
    {
        Common.Model.BalanceModel AddOrUpdateBalance(Common.Model.BalanceModel balanceModel);
        bool DeleteBalance(BalanceModel balanceModel);
        bool DeleteBalances(BalanceModel[] balanceModels);
        Common.Model.BalanceModel[] GetBalanceModels(BalancesFilter balancesFilter);
        int GetCount(BalancesFilter filter);
        Common.Model.PluModel[] GetPluList(long balanceId, long priceGroupId);
        bool AddOrUpdatePluList(long balanceId, long priceGroupId, PluModel[] pluModels);
        bool InsertBag(Common.Model.BagModel[] bagModels);
    }
}
