/*
 * Implements, as explicit interface members of the partial DbManager class, the data-access entry
 * points for payments, rates, payment types, sell promos, server configuration, advanced
 * statistics, suppliers, users, departments, payment methods and the imports buffer. Every method
 * except AddOrUpdateSupplierDb creates its own DatabaseEntities context in a using block, passes
 * it to a lower-case helper, and disposes it when the call returns, so calls share no context.
 * Most reads go through db.ReadWithNolock. Writes and a few reads go through executeTransaction
 * with ReadCommitted isolation. Bulk deletes loop a single-item helper inside one such call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;
using Common.Helper;
using Common.Model;
using Common.Model.Filter;
using Common.Model.Imports;
using Common.Model.Internal;
using Common.Service.ServiceModel;
using Common.Service.ServiceModel.PaymentMethod;
using Common.Service.ServiceModel.Rates;
using DbManager.Interfaces;
using DbManager.DbOperatons;
using StandardHelper;
using StandardHelper.Models.Statistics;
using StandardHelper.Models.Filter;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {

        #region IDbPayment

        /// <summary>
        /// Explicit interface implementation, so it can be called only through an IDbPayment
        /// reference. The lambda ignores its trans argument, and getPayments uses the captured db,
        /// the same context ReadWithNolock was invoked on.
        /// </summary>
        PaymentsModel[] IDbPayment.GetPayments(PaymentsFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                 // The using block disposes db as soon as this returns, so getPayments must hand
                 // back a fully built array that does not depend on the context afterwards.
                 return db.ReadWithNolock(trans => getPayments(db, filter));
            }
        }

        GetSummaryPaymentsResponse IDbPayment.GetSummaryPayments(PaymentsFilter filter)
        {
            // Built with the parameterless constructor, unlike its neighbours, and the helper's
            // result is returned without a ReadWithNolock or executeTransaction wrapper.
            using (var db = new DatabaseEntities())
            {
                return getSummaryPayments(db, filter);
            }
        }

        /// <summary>
        /// Takes no filter or ids. processPaymentLedgerEntry works only from what it reads through
        /// db, inside one ReadCommitted transaction.
        /// </summary>
        BooleanResponse IDbPayment.ProcessPaymentLedgerEntry()
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db, transaction => processPaymentLedgerEntry(db), IsolationLevel.ReadCommitted);
            }
        }

        #endregion

        #region IDbRates

        /// <summary>
        /// Takes the same RatesFilter type as GetRates. The count is computed by getRatesCount
        /// through ReadWithNolock.
        /// </summary>
        int IDbRates.GetCount(RatesFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans => getRatesCount(db,filter));
            }
        }

        /// <summary>
        /// Single-id lookup with no ReadWithNolock or transaction wrapper. What an unknown id
        /// yields is decided entirely by getRate.
        /// </summary>
        RatesModel IDbRates.GetRate(long id)
        {
            using (var db = new DatabaseEntities(true))
            {
                return getRate(db, id);
            }
        }

        RatesModel[] IDbRates.GetRates(RatesFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans => getRates(db,filter));
            }
        }

        /// <summary>
        /// paymentInfo and datePayment are forwarded unchanged to paymentRate. The context is built
        /// with true, as the read methods here do, while the other writes in this file pass false.
        /// </summary>
        BooleanResponse IDbRates.PaymentRate(RatesModel ratesModel, string paymentInfo, DateTime datePayment)
        {
            using (var db = new DatabaseEntities(true))
            {
                return executeTransaction(db,

                    transaction => paymentRate(db, ratesModel, paymentInfo, datePayment),

                    IsolationLevel.ReadCommitted);
            }
        }


        /// <summary>
        /// Like GetSummaryPayments, this uses the parameterless context and calls the helper
        /// directly.
        /// </summary>
        GetSummaryRatesResponse IDbRates.GetSummaryRates(RatesFilter filter)
        {
            using (var db = new DatabaseEntities())
            {
                return getSummaryRates(db, filter);
            }
        }

        #endregion

        #region IDbPaymentTypes

        /// <summary>
        /// One helper handles both insert and update, so the choice between them is made inside
        /// addOrUpdatePaymentType, not here. The result is whatever model that helper returns.
        /// </summary>
        PaymentTypesModel IDbPaymentTypes.AddOrUpdatePaymentType(PaymentTypesModel currModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db, transaction => addOrUpdatePaymentType(db, currModel), IsolationLevel.ReadCommitted);
            }
        }

        bool IDbPaymentTypes.DeletePaymentType(PaymentTypesModel currModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db, transaction => deletePaymentType(db, currModel), IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Bulk delete: each model goes through deletePaymentType inside one executeTransaction
        /// call. The per-item bool results are discarded and true is returned once the loop ends.
        /// An empty array returns true with nothing deleted. A null array makes the foreach throw
        /// inside the transaction delegate.
        /// </summary>
        bool IDbPaymentTypes.DeletePaymentTypes(PaymentTypesModel[] currModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db, transaction => { foreach (var curr in currModel) { deletePaymentType(db, curr); } return true; }, IsolationLevel.ReadCommitted);
            }
        }

        int IDbPaymentTypes.GetCount(PaymentTypeFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans => getPaymentTypesCount(db,filter));
            }
        }

        PaymentTypesModel IDbPaymentTypes.GetPaymentType(long id)
        {
            using (var db = new DatabaseEntities(true))
            {
                return getPaymentType(db, id);
            }
        }

        PaymentTypesModel[] IDbPaymentTypes.GetPaymentTypes(PaymentTypeFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans => getPaymentTypes(db, filter));
            }

        }

        #endregion

        #region IDbSellPromo

        /// <summary>
        /// byServer is forwarded unchanged to addOrUpdateSellPromo, which alone decides what it
        /// changes.
        /// </summary>
        SellPromoModel IDbSellPromo.AddOrUpdateSellPromo(SellPromoModel sellPromoModel, bool byServer)
        {
            using (var db = new DatabaseEntities(false))
            {

                return executeTransaction(db,

                    transaction => addOrUpdateSellPromo(db, sellPromoModel, byServer),

                    IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Unlike the other bulk deletes in this file, this one saves explicitly. deleteSellPromo
        /// runs for each id, and BatchSaveChanges runs once after the loop, so every deletion is
        /// flushed in a single save. A duplicated id reaches deleteSellPromo twice.
        /// </summary>
        bool IDbSellPromo.DeleteSellPromos(long[] sellPromoIds)
        {
            using (var db = new DatabaseEntities(false))
            {

                return executeTransaction(db,

                    transaction =>
                    {
                        foreach (var i in sellPromoIds)
                            deleteSellPromo(db, i);

                        // This must stay after the loop. Moving it inside would turn the single
                        // save into one save per id.
                        db.BatchSaveChanges();
                        return true;
                    },

                    IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Returns true whether or not anything was deleted.
        /// </summary>
        bool IDbSellPromo.DeleteSellPromo(long sellPromoId)
        {
            using (var db = new DatabaseEntities(false))
            {

                return executeTransaction(db,

                    transaction =>
                    {
                        // BatchSaveChanges runs only when deleteSellPromo reports true. A false
                        // result skips the save, but the method still returns true.
                        if (deleteSellPromo(db, sellPromoId))
                        {
                            db.BatchSaveChanges();
                        }

                        return true;
                    },

                    IsolationLevel.ReadCommitted);
            }
        }

        SellPromoModel[] IDbSellPromo.GetSellPromos(SellPromoFilter filter)
        {
            // Built with false, whereas the other filtered readers in this file pass true. Both go
            // through ReadWithNolock.
            using (var db = new DatabaseEntities(false))
            {
                return db.ReadWithNolock(trans => getSellPromos(db, filter));
            }
        }

        int IDbSellPromo.GetCount(SellPromoFilter filter)
        {
            // Same context setup as GetSellPromos, so the list and the count are read with the
            // same constructor argument.
            using (var db = new DatabaseEntities(false))
            {
                return db.ReadWithNolock(trans => getSellPromosCount(db, filter));
            }
        }

        #endregion

        #region IDbServerConfig

        /// <summary>
        /// The parameter is named userModel but carries a ServerConfigModel. It is passed as-is to
        /// addOrUpdateServerConfig.
        /// </summary>
        ServerConfigModel IDbServerConfig.AddOrUpdateServerConfig(ServerConfigModel userModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db, transaction => addOrUpdateServerConfig(db,userModel), IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// This read goes through executeTransaction rather than ReadWithNolock, so it runs in a
        /// ReadCommitted transaction. A null from getDefaultPriceGroup is returned unchanged.
        /// </summary>
        long? IDbServerConfig.GetDefaultPriceGroup()
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db, transaction => getDefaultPriceGroup(db), IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Same pattern as GetDefaultPriceGroup. A null from getDefaultWarehouse passes straight
        /// through to the caller.
        /// </summary>
        long? IDbServerConfig.GetDefaultWarehouse()
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db, transaction => getDefaultWarehouse(db), IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Passes false as the second argument of getMainAccountingAccounts and calls it without
        /// any read or transaction wrapper.
        /// </summary>
        AccountingAccountsModel[] IDbServerConfig.GetMainAccount()
        {
            using (var db = new DatabaseEntities(true))
            {
                return getMainAccountingAccounts(db, false);
            }
        }
        
        /// <summary>
        /// Reads the configuration directly from a fresh context. Nothing is cached between calls.
        /// </summary>
        ServerConfigModel IDbServerConfig.GetServerConfig()
        {
            using (var db = new DatabaseEntities(true))
            {
                return getServerConfig(db);
            }
        }

        #endregion

        #region IDbAdvancedStatistics

        /// <summary>
        /// Returns a List rather than an array, and calls the helper directly on a context built
        /// with false.
        /// </summary>
        List<AdvancedStatisticsModel> IDbAdvancedStatistics.GetAdvancedStatistics(AdvancedStatisticsFilter filter)
        {
            using (var db = new DatabaseEntities(false))
            {
                return getAdvancedStatistics(db,filter);
            }
        }

        #endregion

        #region IDbSuppliers

        SupplierModel IDbSuppliers.AddOrUpdateSupplier(SupplierModel supplierModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db, transaction => addOrUpdateSupplier(db, supplierModel), IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// The only method here that uses a caller-supplied context. It does not create or dispose
        /// db, so the caller owns its lifetime and must pass one that is not yet disposed.
        /// executeTransaction still runs on that context.
        /// </summary>
        SupplierModel IDbSuppliers.AddOrUpdateSupplierDb(DatabaseEntities db, SupplierModel supplierModel)
        {
            return executeTransaction(db, transaction => addOrUpdateSupplier(db, supplierModel), IsolationLevel.ReadCommitted);
        }

        bool IDbSuppliers.DeleteSupplier(SupplierModel supplierModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db, transaction => deleteSupplier(db, supplierModel), IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Loops deleteSupplier inside one executeTransaction call. The per-item results are
        /// ignored, and the method returns true once every model has been processed.
        /// </summary>
        bool IDbSuppliers.DeleteSuppliers(SupplierModel[] supplierModels)
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db, transaction => { foreach (var model in supplierModels) { deleteSupplier(db, model); } return true; }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Direct lookup by id with no wrapper, mirroring GetRate and GetPaymentType.
        /// </summary>
        SupplierModel IDbSuppliers.GetSupplier(long id)
        {
            using (var db = new DatabaseEntities(true))
            {
                return getSupplier(db, id);
            }
        }

        SupplierModel[] IDbSuppliers.GetSuppliers(SuppliersFilter supplierFilter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans => getSuppliers(db, supplierFilter));
            }
        }

        int IDbSuppliers.GetCount(SuppliersFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans => getSuppliersCount(db, filter));
            }
        }

        #endregion


        #region IDbUser

        /// <summary>
        /// Filtered user read through ReadWithNolock. It pairs with GetCount, which takes the same
        /// UsersFilter type.
        /// </summary>
        UserModel[] IDbUser.GetUsers(UsersFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans => getUsers(db,filter));
            }
        }

        int IDbUser.GetCount(UsersFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans => getUsersCount(db, filter));
            }
        }

        /// <summary>
        /// addOrUpdateUser decides whether the model is inserted or updated. This method only
        /// supplies the context and the ReadCommitted transaction.
        /// </summary>
        UserModel IDbUser.AddOrUpdateUser(UserModel userModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db,

                    transaction => addOrUpdateUser(db,userModel),
                    
                    
                    IsolationLevel.ReadCommitted);
            }
        }

        bool IDbUser.DeleteUser(UserModel userModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db,

                    transaction => deleteUser(db, userModel),


                    IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Every user in the array is deleted inside one executeTransaction call. An empty array
        /// returns true without touching the database.
        /// </summary>
        bool IDbUser.DeleteUsers(UserModel[] userModels)
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db,

                    transaction => { foreach (var user in userModels) { deleteUser(db, user); } return true; },


                    IsolationLevel.ReadCommitted);
            }
        }


        #endregion

        #region IDbDepartment

        DepartmentModel IDbDepartment.AddOrUpdateDepartment(DepartmentModel model)
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db,

                    transaction => addOrUpdateDepartment(db, model),


                    IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Same bulk pattern as DeleteUsers: each department goes through deleteDepartment, results
        /// are discarded, and true is returned.
        /// </summary>
        bool IDbDepartment.DeleteDepartments(DepartmentModel[] models)
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db,

                    transaction => { foreach (var dep in models) { deleteDepartment(db, dep); } return true; },


                    IsolationLevel.ReadCommitted);
            }
        }

        DepartmentModel[] IDbDepartment.GetDepartments(DepartmentFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans => getDepartments(db,filter));
            }
        }

        /// <summary>
        /// Direct lookup by id on a context built with true, with no ReadWithNolock.
        /// </summary>
        DepartmentModel IDbDepartment.GetDepartment(long id)
        {
            using (var db = new DatabaseEntities(true))
            {
                return getDepartment(db, id);
            }
        }

        int IDbDepartment.GetCount(DepartmentFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans => getDepartmentsCount(db, filter));
            }
        }

        #endregion

        #region IDbPaymentMethods

        PaymentMethodsModel IDbPaymentMethods.AddOrUpdatePaymentMethod(PaymentMethodsModel currModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db, transaction => addOrUpdatePaymentMethod(db, currModel), IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// The single-item delete calls deletePaymentMethods, the same helper the bulk overload
        /// loops over, and returns its bool.
        /// </summary>
        bool IDbPaymentMethods.DeletePaymentMethod(PaymentMethodsModel currModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db, transaction => deletePaymentMethods(db, currModel), IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Calls deletePaymentMethods once per model within a single executeTransaction call,
        /// ignoring each result.
        /// </summary>
        bool IDbPaymentMethods.DeletePaymentMethods(PaymentMethodsModel[] currModel)
        {
            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db, transaction => { foreach (var curr in currModel) { deletePaymentMethods(db, curr); } return true; }, IsolationLevel.ReadCommitted);
            }
        }

        int IDbPaymentMethods.GetCount(PaymentMethodsFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans => getPaymentMethodsCount(db, filter));
            }
        }

        PaymentMethodsModel IDbPaymentMethods.GetPaymentMethod(long id)
        {
            using (var db = new DatabaseEntities(true))
            {
                return getPaymentMethod(db, id);
            }
        }

        PaymentMethodsModel[] IDbPaymentMethods.GetPaymentMethods(PaymentMethodsFilter filter)
        {
            using (var db = new DatabaseEntities(true))
            {
                return db.ReadWithNolock(trans => getPaymentMethods(db, filter));
            }

        }

        #endregion



        #region IImportsBuffer

        /// <summary>
        /// The whole id array is handed to deleteImportsBuffer in one call rather than looped here,
        /// so how empty or duplicate ids are handled depends on that helper.
        /// </summary>
        bool IDbImportsBuffer.DeleteImportedBuffer(long[] idsToDel)
        {

            using (var db = new DatabaseEntities(false))
            {
                return executeTransaction(db, transaction => deleteImportsBuffer(db, idsToDel), IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Reads through getImportModels directly on a context built with false, with no
        /// ReadWithNolock wrapper, unlike the other filtered reads.
        /// </summary>
        ImportModel[] IDbImportsBuffer.GetImportedBuffer(ImportModelFilter filter)
        {
         
            using (var db = new DatabaseEntities(false))
            {
                return getImportModels(db,filter);
            }
        }


        #endregion 
    }
}
