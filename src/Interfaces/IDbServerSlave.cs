/*
 * Contract for slave servers. Besides CRUD, AssignServerSlaves links server ids to entity ids of
 * one EntityType; its entity ids are nullable.
 */
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbServerSlave : IDbInterface
    {
        Common.Model.ServerSlaveModel AddOrUpdateServerSlave(Common.Model.ServerSlaveModel serverSlaveModel);
        /// <summary>
        /// Both arrays are passed whole; the signature does not pair them by position.
        /// </summary>
        bool AssignServerSlaves(Common.Enum.EntityType entityType, long?[] entityIds, long[] serverIds);
        bool DeleteServerSlave(Common.Model.ServerSlaveModel serverSlaveModel);
        bool DeleteServerSlaves(Common.Model.ServerSlaveModel[] serverSlaveModels);
        int GetCount(ServerSlaveFilter filter);
        Common.Model.ServerSlaveModel GetServerSlave(long id);
        Common.Model.ServerSlaveModel[] GetServerSlaves(ServerSlaveFilter filter);
    }
}
