/*
 * Contract for scheduled executions. AddOrUpdate returns the saved model, delete takes one model
 * or a batch and returns bool, and executions are read by id or by filter, with a matching count.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbScheduledExecution : IDbInterface
    {
        ScheduledExecutionModel AddOrUpdateScheduledExecution(ScheduledExecutionModel ScheduledExecutionModel);
        bool DeleteScheduledExecution(ScheduledExecutionModel ScheduledExecutionModel);
        bool DeleteScheduledExecutions(ScheduledExecutionModel[] ScheduledExecutionModels);
        ScheduledExecutionModel GetScheduledExecution(long id);
        ScheduledExecutionModel[] GetScheduledExecutions(ScheduledExecutionFilter ScheduledExecutionFilter);
        int GetCount(ScheduledExecutionFilter filter);
    }
}
