/*
 * Implements the database side of restaurant ingredients, halls, tables, hall decorations,
 * layouts, printers, order payments and order-line actions, plus login, orders and payments, all
 * as explicit interface members. Every method opens its own DatabaseEntities context in a using
 * block and hands the real work to a lower-case helper that takes that context as its first
 * argument, so no context or tracked entity is shared between calls. Writes build the context with
 * false and run inside executeTransaction at ReadCommitted isolation. List and count reads use the
 * parameterless constructor and go through ReadWithNolock. Most single-item lookups by id call
 * their helper directly. Because the members are explicit implementations, callers reach them only
 * through the matching interface type, never through a DbManager reference.
 */
using Common.Enum;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;


namespace DbManager
{
    /// <summary>
    /// DbManager
    /// </summary>
    public partial class DbManager : Interfaces.IDbRestaurantDevices, Interfaces.IDbInterface,
      Interfaces.IDbAccountingAccounts, Interfaces.IDbAccountingLeadgerEntry, Interfaces.IDbCashCategories,
      Interfaces.IDbCap, Interfaces.IDbEvents, Interfaces.IDbCoupons, Interfaces.IDbGroups, Interfaces.IDbItemVariant,
      Interfaces.IDbMobile, Interfaces.IDbPointFidelityLeadgerEntry, Interfaces.IDbPaymentLeadgerEntry,
      Interfaces.IDbItemValueLeadgerEntry, Interfaces.IDbItemLeadgerEntry,
      Interfaces.IDbBalances, Interfaces.IDbCashBarrier, Interfaces.IDbCustomers, Interfaces.IDbDocuments, Interfaces.IDbItemList,
      Interfaces.IDbNumerations, Interfaces.IDbItems,
      Interfaces.IDbItemsCategories, Interfaces.IDbRestaurantIngredients, Interfaces.IDbRestaurant, Interfaces.IDbLogin, Interfaces.IDbOrder, Interfaces.IDbPayment,
      Interfaces.IDbRates, Interfaces.IDbPaymentTypes,
      Interfaces.IDbSellPromo, Interfaces.IDbServerConfig, Interfaces.IDbAdvancedStatistics, Interfaces.IDbSuppliers,
      Interfaces.IDbUser, Interfaces.IDbDepartment, Interfaces.IDbPaymentMethods,
      Interfaces.IDbImportsBuffer, Interfaces.IDbServerSlave, Interfaces.IDbGiftCards, Interfaces.IDbScheduledExecution, Interfaces.IDbTicketsType, Interfaces.IDbVat,
      Interfaces.IDbLettureIa, Interfaces.IDbAvvisi, Interfaces.IDbViews, Interfaces.IDbNation, Interfaces.IDbWarehouse, Interfaces.IDbOnStartup, Interfaces.IDbPriceGroups
    {
        #region RestaurantIngredients

        /// <summary>
        /// Delete restaurant ingredient models
        /// </summary>
        /// <param name="restaurantIngredientModels">restaurant ingredient</param>
        /// <returns>answer</returns>
        bool Interfaces.IDbRestaurantIngredients.DeleteRestaurantIngredients(RestaurantIngredientModel[] restaurantIngredientModels)
        {
            // All ingredients in the array go through this one context, so an exception from any
            // deleteRestaurantIngredient call leaves the loop before true is reached, and the
            // later items are never attempted.
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // The array must not be null, because foreach over a null array throws
                    // NullReferenceException before any deletion runs. An empty array skips the
                    // loop and still yields true.
                    foreach (RestaurantIngredientModel model in restaurantIngredientModels)
                    {
                        deleteRestaurantIngredient(db, model);
                    }

                    // true is returned without looking at anything the per-item calls report, so
                    // the answer only says that the loop finished without throwing.
                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Get restaurant ingredient
        /// </summary>
        /// <param name="filter">filter</param>
        /// <returns>answer</returns>
        RestaurantIngredientModel[] Interfaces.IDbRestaurantIngredients.GetRestaurantIngredients(RestaurantIngredientsFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                // The explicit ExecuteTransactionHandler<RestaurantIngredientModel[]> wrapper
                // names the result type of the read. The lambda ignores its trans argument and
                // queries through the captured db, so the helper works on the same context that
                // ReadWithNolock was called on.
                return db.ReadWithNolock(new Common.Helper.ExecuteTransactionHandler<RestaurantIngredientModel[]>((trans) =>
                {
                    return getRestaurantIngredients(db, filter);
                }));
            }
        }

        /// <summary>
        /// Get restaurant ingredient
        /// </summary>
        /// <param name="id">id restaurant ingredient</param>
        /// <returns>answer</returns>
        RestaurantIngredientModel Interfaces.IDbRestaurantIngredients.GetRestaurantIngredient(long id)
        {
            // The lookup by id is not wrapped in ReadWithNolock or executeTransaction.
            // getRestaurantIngredient runs directly on the plain context, with no read wrapper
            // opened here.
            using (DatabaseEntities db = new DatabaseEntities())
            {
                return getRestaurantIngredient(db, id);
            }
        }

        /// <summary>
        /// Get restaurant ingredient count
        /// </summary>
        /// <param name="filter">filter</param>
        /// <returns>answer</returns>
        int Interfaces.IDbRestaurantIngredients.GetCount(RestaurantIngredientsFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                // The count takes the same RestaurantIngredientsFilter as the list. Each call
                // opens its own context and read, so rows changed between a list call and a count
                // call can make the page and the total disagree.
                return db.ReadWithNolock(new Common.Helper.ExecuteTransactionHandler<int>((trans) =>
                {
                    return getRestaurantIngredientsCount(db, filter);
                }));
            }
        }
        #endregion


        #region Restaurant

        #region RestaurantHalls

        /// <summary>
        /// Add or update restaurant hall
        /// </summary>
        /// <param name="restaurantHallModel">Restaurant hall model</param>
        /// <returns>Restaurant hall</returns>
        RestaurantHallModel Interfaces.IDbRestaurant.AddOrUpdateRestaurantHall(RestaurantHallModel restaurantHallModel)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // Whether a hall row is inserted or updated is decided inside
                    // addOrUpdateRestaurantHall from the model. This method only supplies the
                    // context and the ReadCommitted transaction around it.
                    return addOrUpdateRestaurantHall(db, restaurantHallModel);
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Delete restaurant hall
        /// </summary>
        /// <param name="restaurantHallModels">restaurant hall</param>
        /// <returns>answer</returns>
        bool Interfaces.IDbRestaurant.DeleteRestaurantHalls(RestaurantHallModel[] restaurantHallModels)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // Halls are deleted one after another in array order on the same context. A
                    // hall listed twice reaches deleteRestaurantHall twice within the one
                    // transaction.
                    foreach (RestaurantHallModel model in restaurantHallModels)
                    {
                        deleteRestaurantHall(db, model);
                    }

                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Get restaurant halls
        /// </summary>
        /// <param name="filter">filter</param>
        /// <returns>answer</returns>
        RestaurantHallModel[] Interfaces.IDbRestaurant.GetRestaurantHalls(RestaurantHallsFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                return db.ReadWithNolock(new Common.Helper.ExecuteTransactionHandler<RestaurantHallModel[]>((trans) =>
                {
                    // The filter goes to getRestaurantHalls untouched; any paging or criteria it
                    // carries are applied by that helper.
                    return getRestaurantHalls(db, filter);
                }));
            }
        }

        /// <summary>
        /// Get restaurant hall
        /// </summary>
        /// <param name="id">id restaurant hall</param>
        /// <returns>answer</returns>
        RestaurantHallModel Interfaces.IDbRestaurant.GetRestaurantHall(long id)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                // Like the ingredient lookup, the hall read by id bypasses ReadWithNolock. It
                // returns whatever getRestaurantHall produces for the id, including for an id with
                // no row.
                return getRestaurantHall(db, id);
            }
        }

        /// <summary>
        /// Get restaurant halls count
        /// </summary>
        /// <param name="filter">filter</param>
        /// <returns>answer</returns>
        int Interfaces.IDbRestaurant.GetRestaurantHallsCount(RestaurantHallsFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                return db.ReadWithNolock(new Common.Helper.ExecuteTransactionHandler<int>((trans) =>
                {
                    // The count runs in a separate read from getRestaurantHalls. A filter object
                    // shared by both calls must stay unchanged between them for the numbers to
                    // match.
                    return getRestaurantHallsCount(db, filter);
                }));
            }
        }
        #endregion

        #region RestaurantTables

        /// <summary>
        /// Add or update restaurant table
        /// </summary>
        /// <param name="restaurantTableModel">Restaurant table model</param>
        /// <returns>Restaurant table</returns>
        RestaurantTableModel Interfaces.IDbRestaurant.AddOrUpdateRestaurantTable(RestaurantTableModel restaurantTableModel)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // Tables are saved through their own helper with the same transaction setup as
                    // halls. A table save is therefore not part of any hall save the caller made
                    // just before.
                    return addOrUpdateRestaurantTable(db, restaurantTableModel);
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Delete restaurant table
        /// </summary>
        /// <param name="restaurantTableModels">restaurant table</param>
        /// <returns>answer</returns>
        bool Interfaces.IDbRestaurant.DeleteRestaurantTables(RestaurantTableModel[] restaurantTableModels)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // All tables in the array share one context and one ReadCommitted transaction,
                    // deleted in array order. A null array throws at the foreach, and an empty one
                    // returns true with nothing deleted.
                    foreach (RestaurantTableModel model in restaurantTableModels)
                    {
                        deleteRestaurantTable(db, model);
                    }

                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Get restaurant tables
        /// </summary>
        /// <param name="filter">filter</param>
        /// <returns>answer</returns>
        RestaurantTableModel[] Interfaces.IDbRestaurant.GetRestaurantTables(RestaurantTablesFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                return db.ReadWithNolock(new Common.Helper.ExecuteTransactionHandler<RestaurantTableModel[]>((trans) =>
                {
                    // Tables come from getRestaurantTables inside a ReadWithNolock read. The
                    // lambda's own transaction argument is unused.
                    return getRestaurantTables(db, filter);
                }));
            }
        }

        /// <summary>
        /// Get restaurant table
        /// </summary>
        /// <param name="id">id restaurant table</param>
        /// <returns>answer</returns>
        RestaurantTableModel Interfaces.IDbRestaurant.GetRestaurantTable(long id)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                // A single table is read straight through getRestaurantTable on a default context,
                // with no read wrapper opened here.
                return getRestaurantTable(db, id);
            }
        }

        /// <summary>
        /// Get restaurant tables count
        /// </summary>
        /// <param name="filter">filter</param>
        /// <returns>answer</returns>
        int Interfaces.IDbRestaurant.GetRestaurantTablesCount(RestaurantTablesFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                return db.ReadWithNolock(new Common.Helper.ExecuteTransactionHandler<int>((trans) =>
                {
                    // Pairing this count with GetRestaurantTables under the same filter gives the
                    // total for paging, subject to both being separate reads.
                    return getRestaurantTablesCount(db, filter);
                }));
            }
        }
        #endregion

        #region RestaurantHallDecoration

        /// <summary>
        /// Add or update restaurant hall decoration
        /// </summary>
        /// <param name="restaurantHallDecorationModel">Restaurant hall decoration model</param>
        /// <returns>Restaurant hall decoration</returns>
        RestaurantHallDecorationModel Interfaces.IDbRestaurant.AddOrUpdateRestaurantHallDecoration(RestaurantHallDecorationModel restaurantHallDecorationModel)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // Decorations have only add-or-update, delete and list entry points here.
                    // There is no single lookup by id or count for them in this region.
                    return addOrUpdateRestaurantHallDecoration(db, restaurantHallDecorationModel);
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Delete restaurant hall decoration
        /// </summary>
        /// <param name="restaurantHallDecorationModels">restaurant hall decoration</param>
        /// <returns>answer</returns>
        bool Interfaces.IDbRestaurant.DeleteRestaurantHallDecorations(RestaurantHallDecorationModel[] restaurantHallDecorationModels)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // Each decoration model is passed to deleteRestaurantHallDecoration in turn.
                    // An exception from one stops the loop, so the remaining models are not
                    // reached.
                    foreach (RestaurantHallDecorationModel model in restaurantHallDecorationModels)
                    {
                        deleteRestaurantHallDecoration(db, model);
                    }

                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Get restaurant hall decorations
        /// </summary>
        /// <param name="filter">filter</param>
        /// <returns>answer</returns>
        RestaurantHallDecorationModel[] Interfaces.IDbRestaurant.GetRestaurantHallDecorations(RestaurantHallDecorationsFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                return db.ReadWithNolock(new Common.Helper.ExecuteTransactionHandler<RestaurantHallDecorationModel[]>((trans) =>
                {
                    // The list of decorations is read with the same ReadWithNolock pattern as
                    // halls and tables, filtered by getRestaurantHallDecorations.
                    return getRestaurantHallDecorations(db, filter);
                }));
            }
        }
        #endregion

        #region TableLayout

        /// <summary>
        /// Reset restaurant hall layout
        /// </summary>
        /// <param name="hallId">restaurant hall id</param>
        /// <returns>Created tables</returns>
        RestaurantTableModel[] Interfaces.IDbRestaurant.ResetRestaurantHallLayout(long hallId)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // The layout reset for hallId and the tables returned as created both come
                    // from resetRestaurantHallLayout inside one ReadCommitted transaction. The
                    // array handed back is whatever set of tables that helper reports.
                    return resetRestaurantHallLayout(db, hallId);
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Merge restaurant tables into a group
        /// </summary>
        /// <param name="tableIds">Table IDs to merge</param>
        /// <param name="groupModel">Group model with details</param>
        /// <returns>Created or updated table group</returns>
        RestaurantTableModel Interfaces.IDbRestaurant.MergeRestaurantTables(long[] tableIds, RestaurantTableModel groupModel)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // tableIds and groupModel reach mergeRestaurantTables together in one
                    // transaction, so the group row and any changes to the member tables go
                    // through a single context. The result is the group table model, new or
                    // updated.
                    return mergeRestaurantTables(db, tableIds, groupModel);
                }, IsolationLevel.ReadCommitted);
            }
        }
        #endregion

        #region Printers

        /// <summary>
        /// Add or update restaurant printer
        /// </summary>
        /// <param name="restaurantPrinterModel">Restaurant printer model</param>
        /// <returns>Restaurant printer</returns>
        RestaurantPrinterModel Interfaces.IDbRestaurant.AddOrUpdateRestaurantPrinter(RestaurantPrinterModel restaurantPrinterModel)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // Printer saves use the same context-and-transaction shape as the other
                    // restaurant entities. The returned model is the one built by
                    // addOrUpdateRestaurantPrinter.
                    return addOrUpdateRestaurantPrinter(db, restaurantPrinterModel);
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Delete restaurant printers
        /// </summary>
        /// <param name="restaurantPrinterModels">Restaurant printer models</param>
        /// <returns>true if deleted</returns>
        bool Interfaces.IDbRestaurant.DeleteRestaurantPrinters(RestaurantPrinterModel[] restaurantPrinterModels)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // Printers are deleted in array order inside one transaction. The loop result
                    // is true whenever no deletion throws.
                    foreach (RestaurantPrinterModel model in restaurantPrinterModels)
                    {
                        deleteRestaurantPrinter(db, model);
                    }

                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Get restaurant printers
        /// </summary>
        /// <param name="filter">filter</param>
        /// <returns>Restaurant printers</returns>
        RestaurantPrinterModel[] Interfaces.IDbRestaurant.GetRestaurantPrinters(RestaurantPrintersFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                return db.ReadWithNolock(new Common.Helper.ExecuteTransactionHandler<RestaurantPrinterModel[]>((trans) =>
                {
                    // Printer lists are read without an explicit transaction of their own, through
                    // ReadWithNolock and getRestaurantPrinters.
                    return getRestaurantPrinters(db, filter);
                }));
            }
        }

        /// <summary>
        /// Get restaurant printer
        /// </summary>
        /// <param name="id">Restaurant printer ID</param>
        /// <returns>Restaurant printer</returns>
        RestaurantPrinterModel Interfaces.IDbRestaurant.GetRestaurantPrinter(long id)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                // A single printer by id is read on the plain context; nothing here checks that
                // the id exists.
                return getRestaurantPrinter(db, id);
            }
        }

        /// <summary>
        /// Get restaurant printers count
        /// </summary>
        /// <param name="filter">filter</param>
        /// <returns>Count</returns>
        int Interfaces.IDbRestaurant.GetRestaurantPrintersCount(RestaurantPrintersFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                return db.ReadWithNolock(new Common.Helper.ExecuteTransactionHandler<int>((trans) =>
                {
                    // The printer count is computed by getRestaurantPrintersCount from the same
                    // filter type as the list.
                    return getRestaurantPrintersCount(db, filter);
                }));
            }
        }
        #endregion

        #region OrderPayment

        /// <summary>
        /// Add or update restaurant order payment
        /// </summary>
        /// <param name="restaurantOrderPaymentModel">Restaurant order payment model</param>
        /// <returns>Restaurant order payment</returns>
        RestaurantOrderPaymentModel Interfaces.IDbRestaurant.AddRestaurantOrderPayment(RestaurantOrderPaymentModel restaurantOrderPaymentModel)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // Order payments can only be added through this interface, and each call is
                    // its own transaction. Two payments added in two calls are committed
                    // independently.
                    return addRestaurantOrderPayment(db, restaurantOrderPaymentModel);
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Get restaurant order payments
        /// </summary>
        /// <param name="filter">filter</param>
        /// <returns>Restaurant order payments</returns>
        RestaurantOrderPaymentModel[] Interfaces.IDbRestaurant.GetRestaurantOrderPayments(RestaurantOrderPaymentsFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                return db.ReadWithNolock(new Common.Helper.ExecuteTransactionHandler<RestaurantOrderPaymentModel[]>((trans) =>
                {
                    // Payments for orders are listed from the filter by
                    // getRestaurantOrderPayments. As with the other lists, the read is wrapped in
                    // ReadWithNolock.
                    return getRestaurantOrderPayments(db, filter);
                }));
            }
        }
        #endregion

        #region OrderActions

        /// <summary>
        /// Mark document lines as sent
        /// </summary>
        /// <param name="documentLineIds">document line IDs</param>
        /// <param name="sentAt">sent time</param>
        void Interfaces.IDbRestaurant.MarkDocumentLinesSent(long[] documentLineIds, DateTime sentAt)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                // executeTransaction needs a lambda that returns a value, so true is returned and
                // the outer result is discarded. The method is void, so a caller can only learn of
                // a failure through an exception.
                executeTransaction(db, (transaction) =>
                {
                    // One sentAt value is passed for the whole array of line ids. Lines sent
                    // together in one call are therefore given the same time.
                    markDocumentLinesSent(db, documentLineIds, sentAt);
                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Mark document lines kitchen status
        /// </summary>
        /// <param name="documentLineIds">document line IDs</param>
        /// <param name="status">kitchen status</param>
        void Interfaces.IDbRestaurant.MarkDocumentLinesKitchenStatus(long[] documentLineIds, RestaurantOrderRowStatus status)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                executeTransaction(db, (transaction) =>
                {
                    // status is a single RestaurantOrderRowStatus for every id in the array. Lines
                    // that need different statuses need separate calls.
                    markDocumentLinesKitchenStatus(db, documentLineIds, status);
                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Close restaurant order
        /// </summary>
        /// <param name="orderId">order ID</param>
        /// <param name="cashBarrierId">cash barrier ID</param>
        /// <param name="additionalDiscount">additional discount</param>
        /// <param name="user">user</param>
        /// <returns>Created document</returns>
        DocumentsModel Interfaces.IDbRestaurant.CloseRestaurantOrder(long orderId, long cashBarrierId, double additionalDiscount, string user)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                // res is declared outside the lambda so the created document can be returned after
                // executeTransaction comes back. The lambda assigns it through the closure.
                DocumentsModel res = null;

                executeTransaction(db, (transaction) =>
                {
                    res = closeRestaurantOrder(db, orderId, cashBarrierId, additionalDiscount, user);

                    // The lambda reports success as res != null, so a helper that produced no
                    // document makes executeTransaction see false. That bool is not kept.
                    return res != null;
                }, IsolationLevel.ReadCommitted);

                // The caller gets whatever closeRestaurantOrder produced, regardless of
                // executeTransaction's own result. For example, closing order 12 on cash barrier 3
                // with additionalDiscount 0 returns the helper's DocumentsModel, or null if it
                // built none.
                return res;
            }
        }

        /// <summary>
        /// Mark document lines as split payment
        /// </summary>
        /// <param name="documentLineIds">document line IDs</param>
        /// <param name="splitPaymentId">split payment ID</param>
        void Interfaces.IDbRestaurant.MarkDocumentLinesSplitPayment(long[] documentLineIds, long splitPaymentId)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                executeTransaction(db, (transaction) =>
                {
                    // One splitPaymentId is applied to every line id in the array, so each call
                    // ties one set of lines to one split payment.
                    markDocumentLinesSplitPayment(db, documentLineIds, splitPaymentId);
                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }

        #endregion

        #endregion

        #region Login

        /// <summary>
        /// CheckUser 
        /// </summary>
        /// <param name="username">username</param>
        /// <param name="password">password</param>
        /// <returns>return true if exist</returns>
        bool Interfaces.IDbLogin.CheckUser(string username, string password)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                // The username and password are compared as given inside a LINQ Any, which the
                // provider runs as a single existence query. The result is true when at least one
                // user row matches both values under the database's comparison rules. No
                // transaction wrapper is opened here.
                return db.Users.Any(u => u.Username == username && u.Password == password);
            }
        }

        /// <summary>
        /// Get user
        /// </summary>
        /// <param name="user">username</param>
        /// <returns>user</returns>
        UserModel Interfaces.IDbLogin.GetUser(string user)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                // The user is looked up by the name string alone, and the result is whatever
                // getUser builds for it.
                return getUser(db, user);
            }
        }
        #endregion

        #region Order

        /// <summary>
        /// Add or update order
        /// </summary>
        /// <param name="orderModel">Order model</param>
        /// <returns>Order</returns>
        OrderModel Interfaces.IDbOrder.AddOrUpdateOrder(OrderModel orderModel)
        {

            // res is declared outside both using blocks so the id saved through the first context
            // can be read back through the second.
            long? res = null;
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                // addOrUpdateOrder returns the order id as long?. No value means nothing to read
                // back, so the method returns null without opening the second context. This save
                // is not wrapped in executeTransaction here.
                res = addOrUpdateOrder(db, orderModel);
                if (!res.HasValue)
                {
                    return null;
                }

            }
            // The read-back uses a fresh context, which starts with an empty change tracker. The
            // order is therefore loaded from the database rather than from entities the disposed
            // save context was holding.
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                // For example, if addOrUpdateOrder returns 57, this becomes getOrder(db, 57,
                // true). That loaded model, not the orderModel passed in, is what the caller gets.
                return getOrder(db, res.Value, true);
            }
        }

        /// <summary>
        /// Delete orders
        /// </summary>
        /// <param name="orderModels">ers</param>
        /// <returns>answer</returns>
        bool Interfaces.IDbOrder.DeleteOrders(OrderModel[] orderModels)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    foreach (OrderModel model in orderModels)
                    {
                        deleteOrder(db, model);
                    }
                    // The batch delete ignores each deleteOrder result and returns true once the
                    // loop ends. A false from one order does not change the answer.
                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Delete order
        /// </summary>
        /// <param name="orderModel">order</param>
        /// <returns>answer</returns>
        bool Interfaces.IDbOrder.DeleteOrder(OrderModel orderModel)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // The single delete returns deleteOrder's own result. It can answer false
                    // where DeleteOrders, given the same order, would still say true.
                    return deleteOrder(db, orderModel);
                }, IsolationLevel.ReadCommitted
                );
            }
        }

        /// <summary>
        /// Get  order
        /// </summary>
        /// <param name="id">Order id</param>
        /// <returns>Order</returns>
        OrderModel Interfaces.IDbOrder.GetOrder(long id)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                // The order is fetched with the same true third argument as the read-back in
                // AddOrUpdateOrder, so a direct lookup and a freshly saved order are loaded the
                // same way.
                return getOrder(db, id, true);
            }
        }

        /// <summary>
        /// Get orders
        /// </summary>
        /// <param name="ordersFilter">Fileter</param>
        /// <returns>Orders</returns>
        OrderModel[] Interfaces.IDbOrder.GetOrders(OrdersFilter ordersFilter)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                // The lambda is passed to ReadWithNolock without the explicit
                // ExecuteTransactionHandler wrapper used in the restaurant regions. Both forms
                // give it a delegate that ignores the transaction argument.
                return db.ReadWithNolock((transaction) =>
                {
                    return getOrders(db, ordersFilter);
                });
            }
        }

        /// <summary>
        /// Get orders count
        /// </summary>
        /// <param name="filter">filter</param>
        /// <returns>Orders count</returns>
        int Interfaces.IDbOrder.GetCount(OrdersFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                return db.ReadWithNolock((transaction) =>
                {
                    // The order count is computed by getOrdersCount in its own read, separate from
                    // any GetOrders call with the same filter.
                    return getOrdersCount(db, filter);
                });
            }
        }

        /// <summary>
        /// get  preorder
        /// </summary>
        /// <param name="supplierId">id Supplier</param>
        /// <param name="warehouseId">Warehouse otion</param>
        /// <param name="loadPromo">load promo</param>
        /// <param name="loadMrp">load MRP</param>
        /// <param name="departmentId">id of departmen</param>
        /// <returns>PreOrder</returns>
        OrderLineItemModel[] Interfaces.IDbOrder.GetPreOrder(long supplierId, long warehouseId,
            bool loadPromo, bool loadMrp, long? departmentId)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                // supplierId, warehouseId, the two flags and the optional departmentId go to
                // getPreOrder unchanged; a null departmentId is passed on as null. Nothing is
                // validated here, and no read wrapper is opened.
                return getPreOrder(db, supplierId, warehouseId, loadPromo, loadMrp, departmentId);
            }
        }

        /// <summary>
        /// get margeOrders
        /// </summary>
        /// <param name="orderModelID">id Array fro marg</param>
        /// <returns>OrderModel</returns>
        OrderModel Interfaces.IDbOrder.MargeOrders(long[] orderModelID)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                // The id array goes to margeOrders inside ReadWithNolock on a context built with
                // the parameterless constructor, the same setup the list reads use. The single
                // OrderModel returned is the helper's result.
                return db.ReadWithNolock((transaction) =>
                {
                    return margeOrders(db, orderModelID);
                });
            }
        }


        #endregion
        #region Payment

        /// <summary>
        /// Add or update payment
        /// </summary>
        /// <param name="currModel">PaymentModel</param>
        /// <returns>payment</returns>
        PaymentsModel Interfaces.IDbPayment.AddOrUpdatePayment(PaymentsModel currModel)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // The insert-or-update choice for the payment is made inside
                    // addOrUpdatePayment. This method adds only the context and the ReadCommitted
                    // transaction.
                    return addOrUpdatePayment(db, currModel);
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Confirm payment
        /// </summary>
        /// <param name="currModel">PaymentModel</param>
        /// <returns>PaymentModel</returns>
        PaymentsModel Interfaces.IDbPayment.ConfirmPayment(PaymentsModel currModel)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // Confirmation is a separate call with its own transaction. A payment saved by
                    // AddOrUpdatePayment and confirmed later is written in two independent units
                    // of work.
                    return confirmPayment(db, currModel);
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Delete payment
        /// </summary>
        /// <param name="currModel">PaymentsModel</param>
        /// <returns>true</returns>
        bool Interfaces.IDbPayment.DeletePayment(PaymentsModel currModel)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // The single delete returns deletePayment's own answer, while DeletePayments
                    // below returns true once its loop ends, whatever each call reported.
                    return deletePayment(db, currModel);
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        ///Delete payments
        /// </summary>
        /// <param name="currModel">PaymentsModel[]</param>
        /// <returns>true</returns>
        bool Interfaces.IDbPayment.DeletePayments(PaymentsModel[] currModel)
        {
            using (DatabaseEntities db = new DatabaseEntities(false))
            {
                return executeTransaction(db, (transaction) =>
                {
                    // One transaction covers every payment in the array. A null array throws at
                    // the foreach, and an empty one returns true with nothing deleted.
                    foreach (PaymentsModel model in currModel)
                    {
                        deletePayment(db, model);
                    }
                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Get count of payment
        /// </summary>
        /// <param name="filter">PaymentsFilter</param>
        /// <returns>count</returns>
        int Interfaces.IDbPayment.GetCount(PaymentsFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                return db.ReadWithNolock((transaction) =>
                {
                    // The payment count uses the same filter type as payment lists and is read
                    // inside ReadWithNolock.
                    return getPaymentsCount(db, filter);
                });
            }
        }

        /// <summary>
        /// Get payment
        /// </summary>
        /// <param name="id">identity of payment</param>
        /// <returns>PaymentsModel</returns>
        PaymentsModel Interfaces.IDbPayment.GetPayment(long id)
        {
            using (DatabaseEntities db = new DatabaseEntities())
            {
                // The payment is read on the plain context with the true third argument, matching
                // the order lookups, and with no read wrapper around it.
                return getPayment(db, id, true);
            }
        }

        #endregion
    }
}
