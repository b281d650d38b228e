/*
 * Contract for item lists. A list is built either from an array of item ids, with user and
 * document number, or from a filter request; GenerateListFromFilter returns a nullable id. The
 * contract also reads lists by id or by filter, counts them, and returns the price-changed lines.
 */
using Common.Model;
using Common.Model.Filter;
using Common.Service.ServiceModel.ItemLists.Request;

namespace DbManager.Interfaces
{
    public interface IDbItemList : IDbInterface
    {
        ItemListModel GenerateItemList(long[] itemToList, string user, string documentNo);
        ItemListModel[] GetItemLists(ItemListFilter itemListFilter);
        ItemListModel GetItemList(long id);
        int GetCount(ItemListFilter filter);
        ItemListLineModel[] GetChangedPrice(GetItemListPriceChangedRequest request);
        long? GenerateListFromFilter(GenerateListFromFilterRequest request);
    }
}
