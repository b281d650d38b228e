/*
 * Declares group storage: add-or-update, bulk delete by id, a filtered list, lookup by id and a
 * count over the same filter type.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbGroups : IDbInterface
    {
        GroupsModel AddOrUpdateGroups( GroupsModel groupsModel);
        bool DeleteGroups( long[] groupsIDs);
        GroupsModel[] GetGroups( GroupsFilter groupsFilter);
        GroupsModel GetGroup(long id);
        int GetCount(GroupsFilter filter);
    }
}
