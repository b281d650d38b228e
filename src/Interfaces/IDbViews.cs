/*
 * Read-only contract for three database views. Item references and items each have a filtered
 * list, a count and a single-row read by request object; meat controls have only a list and a
 * count. GetCount is overloaded by filter type.
 */
using Common.Model.Filter;
using Common.Model.View;

namespace DbManager.Interfaces
{
    public interface IDbViews : IDbInterface
    {
        ViewItemReferenceModel[] GetViewItemReferenceModels(ViewItemReferenceFilter filter);
        int GetCount(ViewItemReferenceFilter filter);
        ViewItemReferenceModel GetViewItemReferenceModel(GetViewItemReferenceRequest request);
        ViewItemModel[] GetViewItemModels(ViewItemFilter filter);
        int GetCount(ViewItemFilter filter);
        ViewItemModel GetViewItemModel(GetViewItemRequest request);
        ViewMeatControlModel[] GetViewMeatControls(ViewMeatControlFilter filter);
        int GetCount(ViewMeatControlFilter filter);
    }
}
