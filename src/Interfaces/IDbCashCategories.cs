/*
 * Declares cash category storage: add-or-update, single and bulk delete, a filtered list, lookup
 * by id and a count over the same filter type.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbCashCategories : IDbInterface
    {
        CashCategoryModel AddOrUpdateCashCategory(CashCategoryModel model);
        bool DeleteCashCategory(CashCategoryModel model);
        bool DeleteCashCategories( CashCategoryModel[] models);
        CashCategoryModel[] GetCashCategories(CashCategoryFilter filter);
        CashCategoryModel GetCashCategory(long id);
        int GetCount(CashCategoryFilter filter);
    }
}
