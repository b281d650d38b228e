/*
 * Declares customer storage. AddOrUpdateCustomerDb takes a DatabaseEntities from the caller, so
 * the write can share that context, while AddOrUpdateCustomer takes none. Delete calls report
 * success as bool.
 */
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;

namespace DbManager.Interfaces
{
    public interface IDbCustomers : IDbInterface
    {
        CustomerModel AddOrUpdateCustomer(CustomerModel customerModel);
        CustomerModel AddOrUpdateCustomerDb(DatabaseEntities db, CustomerModel customerModel);
        bool DeleteCustomer(CustomerModel customerModel);
        bool DeleteCustomers(CustomerModel[] customerModels);
        CustomerModel GetCustomer(long id);
        CustomerModel[] GetCustomers(CustomersFilter customersFilter);
        int GetCount(CustomersFilter filter);
    }
}
