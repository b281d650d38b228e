/*
 * Contract for nations: read one by id or many by filter with a count, add or update one, and
 * delete one or a batch.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbNation : IDbInterface
    {
        NationModel GetNation(long id);
        NationModel[] GetNations(NationsFilter nationFilter);
        int GetCount(NationsFilter filter);
        NationModel AddOrUpdateNation(NationModel nationModel);
        bool DeleteNation(NationModel nationModel);
        bool DeleteNations(NationModel[] nationModels);
    }
}
