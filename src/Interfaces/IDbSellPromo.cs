/*
 * Contract for sell promos. AddOrUpdateSellPromo carries a byServer flag; deletion goes by id, one
 * or many, and promos are listed and counted by filter.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbSellPromo : IDbInterface
    {
        SellPromoModel AddOrUpdateSellPromo(SellPromoModel sellPromoModel, bool byServer);
        bool DeleteSellPromos(long[] sellPromoIds);
        bool DeleteSellPromo(long sellPromoId);
        SellPromoModel[] GetSellPromos(SellPromoFilter filter);
        int GetCount(SellPromoFilter filter);
    }
}
