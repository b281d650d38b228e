/*
 * Declares cash barrier storage, plus bag lookup by balance group and bag number. It also declares
 * variation building and the clearing of the variations archive for a given DateTime.
 */
using Common.Model;
using Common.Model.Filter;
using System;

namespace DbManager.Interfaces
{
    public interface IDbCashBarrier : IDbInterface
    {
        BagModel[] GetBag(int balanceGroup, int bagNo);
        /// <summary>
        /// updateBalances and continueProcess are out parameters, so every implementation must
        /// assign both before it returns normally.
        /// </summary>
        bool BuildVariations(bool sendRemote, int start, int step, bool sync, DateTime datetime, long? listID, out bool updateBalances, out bool continueProcess);
        bool ClearVariationsArchive(DateTime datetime);
        CashBarrierModel AddOrUpdateCashBarrier(CashBarrierModel cashBarrierModel);
        bool DeleteCashBarrier(CashBarrierModel cashBarrierModel);
        bool DeleteCashBarriers(CashBarrierModel[] cashBarrierModel);
        Common.Model.CashBarrierModel[] GetCashBarrierModels(CashBarrierFilter cashBarrierFilter);
        int GetCount(CashBarrierFilter filter);
    }
}
