/*
 * Declares CapTableModel storage with single and bulk delete, lookup by id, a filtered list and a
 * count. The parameters named for nations hold CapTableModel values.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbCap : IDbInterface
    {
        CapTableModel AddOrUpdateCap(CapTableModel nationModel);
        bool DeleteCap(CapTableModel nationModel);
        bool DeleteCaps( CapTableModel[] nationModels);
        CapTableModel GetCap(long id);
        CapTableModel[] GetCaps(CapTableFilter nationFilter);
        int GetCount(CapTableFilter filter);
    }
}
