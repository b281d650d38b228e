/*
 * Contract for suppliers: CRUD plus read by id or filter, with a count. AddOrUpdateSupplierDb
 * takes the caller's DatabaseEntities context instead of using its own.
 */
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;

namespace DbManager.Interfaces
{
    public interface IDbSuppliers : IDbInterface
    {
        SupplierModel AddOrUpdateSupplier(SupplierModel supplierModel);
        /// <summary>
        /// Lets a caller already holding a DatabaseEntities run the supplier save against that same
        /// context.
        /// </summary>
        SupplierModel AddOrUpdateSupplierDb(DatabaseEntities db, SupplierModel supplierModel);
        bool DeleteSupplier(SupplierModel supplierModel);
        bool DeleteSuppliers(SupplierModel[] supplierModels);
        SupplierModel GetSupplier(long id);
        SupplierModel[] GetSuppliers(SuppliersFilter supplierFilter);
        int GetCount(SuppliersFilter filter);
    }
}
