/*
 * Declares gift card storage and a GetGiftCardForCash lookup by card code. AddOrUpdateGiftCardDb
 * takes a DatabaseEntities from the caller, so the write can share that context. Both
 * add-or-update calls carry an updateAll flag.
 */
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;

namespace DbManager.Interfaces
{
    public interface IDbGiftCards : IDbInterface
    {
        GiftCardsModel AddOrUpdateGiftCard(GiftCardsModel GiftCardsModel, bool updateAll);
        GiftCardsModel AddOrUpdateGiftCardDb( DatabaseEntities db, GiftCardsModel GiftCardsModel, bool updateAll );
        bool DeleteGiftCard(GiftCardsModel GiftCardsModel);
        bool DeleteGiftCards(GiftCardsModel[] GiftCardsModels);
        GiftCardsModel GetGiftCard(long id);
        GiftCardsModel[] GetGiftCards(GiftCardsFilter GiftCardFilter);
        int GetCount(Common.Model.Filter.GiftCardsFilter filter);
        GiftCardsModel GetGiftCardForCash(string cardCode);
    }
}
