/*
 * Contract for numerations. Besides CRUD with a filter and count, there are three TakeValue
 * variants for a NumerationType: one with an explicit prefix and suffix, one with neither, and a
 * Default one. Each takes checkIfBusy and returns the numeration model.
 */
using Common.Enum;
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbNumerations : IDbInterface
    {
        NumerationsModel AddOrUpdateNumeration(NumerationsModel itemPrefixModel);
        bool DeleteNumerations(NumerationsModel[] numerationsModels);
        NumerationsModel[] GetNumerations(NumerationsFilter numerationsFilter);
        int GetCount(NumerationsFilter filter);
        NumerationsModel TakeValue(NumerationType numerationType, string prefix, string suffix, bool checkIfBusy);
        NumerationsModel TakeValue(NumerationType numerationType, bool checkIfBusy);
        NumerationsModel TakeValueDefault(NumerationType numerationType, bool checkIfBusy);
    }
}
