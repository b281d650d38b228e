/*
 * Declares department storage: add-or-update, bulk delete only, a filtered list, lookup by id and
 * a count over the same filter type.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbDepartment : IDbInterface
    {
        DepartmentModel AddOrUpdateDepartment(DepartmentModel model);
        bool DeleteDepartments(DepartmentModel[] models);
        DepartmentModel[] GetDepartments(DepartmentFilter filter);
        DepartmentModel GetDepartment(long id);
        int GetCount(DepartmentFilter filter);
    }
}
