/*
 * Contract for item variants. One model is added or updated and returned, a batch is deleted with
 * a bool result, and variants are read by id or by filter, with a count.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbItemVariant : IDbInterface
    {
        ItemVariantModel AddOrUpdateItemVariant(ItemVariantModel model);
        bool DeleteItemVariants(ItemVariantModel[] models);
        ItemVariantModel[] GetItemVariants(ItemVariantFilter filter);
        ItemVariantModel GetItemVariant(long id);
        int GetCount(ItemVariantFilter filter);
    }
}
