/*
 * Implements the IDbCustomers members by opening a DatabaseEntities context for each call and
 * passing the work to private helpers. Writes run through executeTransaction. GetCustomers and
 * GetCount read through ReadWithNolock, while GetCustomer calls its helper directly.
 * AddOrUpdateCustomerDb is the only member that uses a context supplied by the caller instead of
 * creating one.
 */
using Common.Helper;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using IsolationLevel = System.Data.IsolationLevel;

namespace DbManager
{
    public partial class DbManager
    {
        #region interface

        CustomerModel Interfaces.IDbCustomers.AddOrUpdateCustomer(CustomerModel customerModel)
        {
            using (var db = new DatabaseEntities())
            {
                return executeTransaction(db, transaction => addOrUpdateCustomer(db, customerModel));
            }
        }

        /// <summary>
        /// The context comes from the caller and is not disposed here, so the caller owns its
        /// lifetime and any work it already holds shares this call's transaction handling.
        /// </summary>
        CustomerModel Interfaces.IDbCustomers.AddOrUpdateCustomerDb(DatabaseEntities db, CustomerModel customerModel)
        {
            return executeTransaction(db, transaction => addOrUpdateCustomer(db, customerModel));
        }

        bool Interfaces.IDbCustomers.DeleteCustomer(CustomerModel customerModel)
        {
            using (var db = new DatabaseEntities())
            {
                return executeTransaction(db, transaction => deleteCustomer(db, customerModel));
            }
        }

        bool Interfaces.IDbCustomers.DeleteCustomers(CustomerModel[] customerModels)
        {
            using (var db = new DatabaseEntities())
            {
                // All deletions share one context and one executeTransaction call. The return
                // value of deleteCustomer is ignored, so the callback returns true whenever the
                // loop finishes without throwing. An empty array also returns true.
                return executeTransaction(db, transaction =>
                {
                    foreach (var customerModel in customerModels)
                    {
                        deleteCustomer(db, customerModel);
                    }

                    return true;
                });
            }
        }

        CustomerModel Interfaces.IDbCustomers.GetCustomer(long id)
        {
            using (var db = new DatabaseEntities(true))
            {
                // Unlike GetCustomers and GetCount, this read does not go through ReadWithNolock.
                return getCustomer(db, id);
            }
        }

        CustomerModel[] Interfaces.IDbCustomers.GetCustomers(CustomersFilter customersFilter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans => getCustomers(db, customersFilter));
            }
        }

        int Interfaces.IDbCustomers.GetCount(CustomersFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans => getCustomersCount(db, filter));
            }
        }

        #endregion
    }
}
