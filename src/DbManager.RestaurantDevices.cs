/*
 * Provides the restaurant-device part of the DbManager data layer: create, update, delete, list,
 * count and fetch-by-id for waiter, kitchen, table and totem devices, plus queries over restaurant
 * halls. Each public entry point is an explicit IDbRestaurantDevices member that opens its own
 * DatabaseEntities and passes it to a private helper. Writes run inside executeTransaction at
 * ReadCommitted, and reads run inside ReadWithNolock. Totem dates are kept in the table as tick
 * counts and converted back to DateTime for the model. Hall listing builds one LINQ filter
 * expression, which the paged list, the paging count and the plain count all share.
 */
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;

namespace DbManager
{
    public partial class DbManager : Interfaces.IDbRestaurantDevices
    {
        #region Totems
        /// <summary>
        /// Maps a stored totem row to its model. cashNames maps a cash barrier ID to its name. It
        /// must be non-null whenever the row has a CashBarrierId, because ContainsKey is called on
        /// it in that case.
        /// </summary>
        private RestaurantTotemDeviceModel getRestaurantTotemDevice(RestaurantTotemDevices curr, Dictionary<long, string> cashNames)
        {
            // The cash barrier name is filled only when CashBarrierId has a value and that value
            // is a key in cashNames. For example, CashBarrierId 5 with key 5 present takes that
            // entry, while a missing key or a null CashBarrierId gives null instead of an
            // exception. The two date columns hold the Ticks written by
            // addOrUpdateRestaurantTotemDevice and are converted back by ToDateTime.
            RestaurantTotemDeviceModel model = new RestaurantTotemDeviceModel()
            {
                ID = curr.ID,
                DeviceCode = curr.DeviceCode,
                HardwareId = curr.HardwareId,
                Description = curr.Description,
                Enabled = curr.Enabled,
                CashBarrierId = curr.CashBarrierId,
                AllowPayAtTill = curr.AllowPayAtTill,

                _CashBarrierName = curr.CashBarrierId.HasValue && cashNames.ContainsKey(curr.CashBarrierId.Value) ? cashNames[curr.CashBarrierId.Value] : null,

                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
                UpdateDate = curr.UpdateDate.ToDateTime(),
            };

            return model;
        }

        /// <summary>
        /// Saves a totem model and returns it as read back from the database. model.ID 0 means a
        /// new row. Any other ID must match an existing row, otherwise null is returned and nothing
        /// is written. It runs inside the transaction opened by AddOrUpdateRestaurantTotemDevice.
        /// </summary>
        private RestaurantTotemDeviceModel addOrUpdateRestaurantTotemDevice(DatabaseEntities db, RestaurantTotemDeviceModel model)
        {
            RestaurantTotemDevices device;

            if (model.ID == 0)
            {
                // A new row takes its creator and creation time from the model's UpdateBy and
                // UpdateDate. On an update, the stored CreatedBy and CreationDate are left as they
                // were.
                device = new RestaurantTotemDevices()
                {
                    CreatedBy = model.UpdateBy,
                    CreationDate = model.UpdateDate.Ticks
                };
            }
            else
            {
                // Looks the row up in the same context the transaction uses; an ID with no row
                // finds nothing.
                device = db.RestaurantTotemDevices.FirstOrDefault(t => t.ID == model.ID);

                if (device == null)
                {
                    // Returns before any field is copied, so an unknown ID leaves the table
                    // unchanged, and the interface method passes this null back to its caller.
                    return null;
                }
            }

            // Every editable field is overwritten from the model, so a null or default value in
            // the model replaces the stored value rather than keeping it.
            device.DeviceCode = model.DeviceCode;
            device.HardwareId = model.HardwareId;
            device.Description = model.Description;
            device.Enabled = model.Enabled;
            device.CashBarrierId = model.CashBarrierId;
            device.AllowPayAtTill = model.AllowPayAtTill;

            device.UpdateBy = model.UpdateBy;
            // Stored as ticks; a default DateTime in the model would be stored as 0.
            device.UpdateDate = model.UpdateDate.Ticks;

            // Tests model.ID again, not device.ID, so this branch matches the one taken above: a
            // new entity is inserted and a loaded one is merged.
            if (model.ID == 0)
            {
                db.RestaurantTotemDevices.SingleInsert(device);
            }
            else
            {
                db.RestaurantTotemDevices.SingleMerge(device);
            }

            // Reads the saved row back by device.ID through the id-based overload, so the caller
            // gets what the table now holds rather than the model it sent in.
            return getRestaurantTotemDevice(db, device.ID);
        }

        /// <summary>
        /// Deletes the row matching model.ID directly from a query without loading it first; only
        /// ID is read from the model. It returns true whether or not any row matched.
        /// </summary>
        private bool deleteRestaurantTotemDevice(DatabaseEntities db, RestaurantTotemDeviceModel model)
        {
            db.RestaurantTotemDevices
                .Where(w => w.ID == model.ID)
                .DeleteFromQuery();

            return true;
        }

        #endregion

        /// <summary>
        /// Explicit interface member, so it can only be called through an IDbRestaurantDevices
        /// reference. The context exists only for this call and is disposed by the using block. The
        /// helper runs inside a ReadCommitted transaction through executeTransaction, and its
        /// result is returned unchanged.
        /// </summary>
        RestaurantWaiterDeviceModel Interfaces.IDbRestaurantDevices.AddOrUpdateRestaurantWaiterDevice(RestaurantWaiterDeviceModel model)
        {
            using (DatabaseEntities db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                {
                    return addOrUpdateRestaurantWaiterDevice(db, model);
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Deletes the models in array order within one executeTransaction call. The first helper
        /// call that returns false stops the loop and becomes the result, so later models are not
        /// visited. An empty array returns true without touching any row.
        /// </summary>
        bool Interfaces.IDbRestaurantDevices.DeleteRestaurantWaiterDevices(RestaurantWaiterDeviceModel[] models)
        {
            using (DatabaseEntities db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                {
                    foreach (var model in models)
                    {
                        if (!deleteRestaurantWaiterDevice(db, model))
                            return false;
                    }

                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Reads go through ReadWithNolock instead of executeTransaction, and the context is built
        /// with true where the write paths pass false. Every list, single-item and count read below
        /// follows this same pattern.
        /// </summary>
        RestaurantWaiterDeviceModel[] Interfaces.IDbRestaurantDevices.GetRestaurantWaiterDevices(RestaurantWaiterDevicesFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock((trans) =>
                {
                    return getRestaurantWaiterDevices(db, filter);
                });
            }
        }

        RestaurantWaiterDeviceModel Interfaces.IDbRestaurantDevices.GetRestaurantWaiterDevice(long id)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock((trans) =>
                {
                    return getRestaurantWaiterDevice(db, id);
                });
            }
        }

        int Interfaces.IDbRestaurantDevices.GetRestaurantWaiterDevicesCount(RestaurantWaiterDevicesFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock((trans) =>
                {
                    return getRestaurantWaiterDevicesCount(db, filter);
                });
            }
        }

        /// <summary>
        /// Kitchen devices follow the same save flow as waiter devices: own context, ReadCommitted
        /// transaction, helper result returned as is.
        /// </summary>
        RestaurantKitchenDeviceModel Interfaces.IDbRestaurantDevices.AddOrUpdateRestaurantKitchenDevice(RestaurantKitchenDeviceModel model)
        {
            using (DatabaseEntities db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                {
                    return addOrUpdateRestaurantKitchenDevice(db, model);
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Stops at the first kitchen model whose delete returns false, just like the waiter
        /// version.
        /// </summary>
        bool Interfaces.IDbRestaurantDevices.DeleteRestaurantKitchenDevices(RestaurantKitchenDeviceModel[] models)
        {
            using (DatabaseEntities db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                {
                    foreach (var model in models)
                    {
                        if (!deleteRestaurantKitchenDevice(db, model))
                            return false;
                    }

                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }

        RestaurantKitchenDeviceModel[] Interfaces.IDbRestaurantDevices.GetRestaurantKitchenDevices(RestaurantKitchenDevicesFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock((trans) =>
                {
                    return getRestaurantKitchenDevices(db, filter);
                });
            }
        }

        RestaurantKitchenDeviceModel Interfaces.IDbRestaurantDevices.GetRestaurantKitchenDevice(long id)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock((trans) =>
                {
                    return getRestaurantKitchenDevice(db, id);
                });
            }
        }

        int Interfaces.IDbRestaurantDevices.GetRestaurantKitchenDevicesCount(RestaurantKitchenDevicesFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock((trans) =>
                {
                    return getRestaurantKitchenDevicesCount(db, filter);
                });
            }
        }

        /// <summary>
        /// Table devices use the same save wrapper, with addOrUpdateRestaurantTableDevice doing the
        /// work.
        /// </summary>
        RestaurantTableDeviceModel Interfaces.IDbRestaurantDevices.AddOrUpdateRestaurantTableDevice(RestaurantTableDeviceModel model)
        {
            using (DatabaseEntities db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                {
                    return addOrUpdateRestaurantTableDevice(db, model);
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Same early-stop delete loop, applied to table devices.
        /// </summary>
        bool Interfaces.IDbRestaurantDevices.DeleteRestaurantTableDevices(RestaurantTableDeviceModel[] models)
        {
            using (DatabaseEntities db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                {
                    foreach (var model in models)
                    {
                        if (!deleteRestaurantTableDevice(db, model))
                            return false;
                    }

                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }

        RestaurantTableDeviceModel[] Interfaces.IDbRestaurantDevices.GetRestaurantTableDevices(RestaurantTableDevicesFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock((trans) =>
                {
                    return getRestaurantTableDevices(db, filter);
                });
            }
        }

        RestaurantTableDeviceModel Interfaces.IDbRestaurantDevices.GetRestaurantTableDevice(long id)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock((trans) =>
                {
                    return getRestaurantTableDevice(db, id);
                });
            }
        }

        int Interfaces.IDbRestaurantDevices.GetRestaurantTableDevicesCount(RestaurantTableDevicesFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock((trans) =>
                {
                    return getRestaurantTableDevicesCount(db, filter);
                });
            }
        }


        /// <summary>
        /// Entry point for addOrUpdateRestaurantTotemDevice. A model with an unknown non-zero ID
        /// comes back as null.
        /// </summary>
        RestaurantTotemDeviceModel Interfaces.IDbRestaurantDevices.AddOrUpdateRestaurantTotemDevice(RestaurantTotemDeviceModel model)
        {
            using (DatabaseEntities db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                {
                    return addOrUpdateRestaurantTotemDevice(db, model);
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// deleteRestaurantTotemDevice returns true in every case, so for totems this loop visits
        /// every model and returns true unless an exception is thrown.
        /// </summary>
        bool Interfaces.IDbRestaurantDevices.DeleteRestaurantTotemDevices(RestaurantTotemDeviceModel[] models)
        {
            using (DatabaseEntities db = new DatabaseEntities(false, 180))
            {
                return executeTransaction(db, transaction =>
                {
                    foreach (var model in models)
                    {
                        if (!deleteRestaurantTotemDevice(db, model))
                            return false;
                    }

                    return true;
                }, IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Totem list, single and count reads are wrapped the same way as the other device types.
        /// </summary>
        RestaurantTotemDeviceModel[] Interfaces.IDbRestaurantDevices.GetRestaurantTotemDevices(RestaurantTotemDevicesFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock((trans) =>
                {
                    return getRestaurantTotemDevices(db, filter);
                });
            }
        }

        RestaurantTotemDeviceModel Interfaces.IDbRestaurantDevices.GetRestaurantTotemDevice(long id)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock((trans) =>
                {
                    return getRestaurantTotemDevice(db, id);
                });
            }
        }

        int Interfaces.IDbRestaurantDevices.GetRestaurantTotemDevicesCount(RestaurantTotemDevicesFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock((trans) =>
                {
                    return getRestaurantTotemDevicesCount(db, filter);
                });
            }
        }

        #region RestauranHalls

        /// <summary>
        /// Builds the WHERE expression used by both getRestaurantHalls (for the page and its paging
        /// count) and getRestaurantHallsCount, so the list and the count apply identical
        /// conditions. Starting from ID &gt; 0 means exp is never null before the optional
        /// conditions are added.
        /// </summary>
        private System.Linq.Expressions.Expression<Func<RestaurantHalls, bool>> getRestaurantHallsFilter(DatabaseEntities db, RestaurantHallsFilter filter)
        {
            System.Linq.Expressions.Expression<Func<RestaurantHalls, bool>> exp;

            exp = cpu => cpu.ID > 0;

            if (filter.ID.HasValue)
            {
                // The ID condition always passes false to AndAlso, while the Hall and Enabled
                // conditions pass filter.IsOrLogic in one group that is ANDed.
                exp = exp.AndAlso(cpu => cpu.ID == filter.ID.Value, false);
            }

            System.Linq.Expressions.Expression<Func<RestaurantHalls, bool>> crit = null;
            // Contains is a substring test, so a partial hall name matches every hall whose name
            // includes it.
            if (!filter.Hall.IsNullOrEmpties())
            {
                crit = crit.AndAlso(cpu => cpu.Hall.Contains(filter.Hall), filter.IsOrLogic);
            }

            if (filter.Enabled.HasValue)
            {
                crit = crit.AndAlso(cpu => cpu.Enabled == filter.Enabled.Value, filter.IsOrLogic);
            }

            // crit is still null here when neither Hall nor Enabled is set. Otherwise it holds
            // those conditions as one group, which is ANDed onto exp.
            return exp.AndAlso(crit);
        }

        /// <summary>
        /// Returns the halls passing the filter, ordered by Hall, either all of them or one page.
        /// With WithTables set, each hall's RestaurantTables are loaded by the same query.
        /// </summary>
        private RestaurantHallModel[] getRestaurantHalls(DatabaseEntities db, RestaurantHallsFilter filter)
        {
            var exp = getRestaurantHallsFilter(db, filter);
            IQueryable<RestaurantHalls> query = db.RestaurantHalls.AsNoTracking();

            if (filter.WithTables)
                query = query.Include(i => i.RestaurantTables);

            // Entity Framework 6 needs an OrderBy before Skip and Take, and ordering by Hall gives
            // the pages a defined order.
            query = query.Where(exp).OrderBy(o => o.Hall);

            // When All is false, only one page is read. getStartAndStopVirtualization receives the
            // filter and a function that counts matching halls with the same expression but
            // without the Include, and it returns a start and stop index.
            if (!filter.All)
            {
                (int start, int stop) = getStartAndStopVirtualization(() =>
                {
                    return db.RestaurantHalls.AsNoTracking()
                                                    .Where(exp)
                                                    .Count();
                }, filter);

                // stop acts as exclusive here. For example, start 20 and stop 30 give takeValue
                // 10, so the rows at positions 20 to 29 of the ordered result are returned.
                int takeValue = (stop - start);

                // The lambda overloads of Skip and Take from System.Data.Entity send start and
                // takeValue to the database as parameters instead of literal values in the SQL.
                query = query.Skip(() => start).Take(() => takeValue);
            }

            // Reads the first ServerConfig row, or null if there is none, once, and hands it to
            // every hall mapping. The single-hall lookup below passes null here instead.
            var config = db.ServerConfig.AsNoTracking().FirstOrDefault();

            var res = new List<RestaurantHallModel>();

            // ToArray runs the query a single time; the rows are then mapped one by one in memory.
            foreach (var curr in query.ToArray())
            {
                res.Add(getRestaurantHall(db, curr, config));
            }

            return res.ToArray();
        }

        /// <summary>
        /// Counts every hall that matches the filter. All, paging and WithTables are ignored, so
        /// the number is the full total, not the size of one page.
        /// </summary>
        private int getRestaurantHallsCount(DatabaseEntities db, RestaurantHallsFilter filter)
        {
            var exp = getRestaurantHallsFilter(db, filter);

            return db.RestaurantHalls.AsNoTracking()
                                        .Count(exp);
        }

        /// <summary>
        /// Returns null when no hall has this id. For a found hall, the mapping receives null in
        /// place of the server configuration.
        /// </summary>
        private RestaurantHallModel getRestaurantHall(DatabaseEntities db, long id)
        {
            var curr = db.RestaurantHalls.AsNoTracking()
                                            .FirstOrDefault(w => w.ID == id);

            if (curr != null)
            {
                return getRestaurantHall(db, curr, null);
            }

            return null;
        }

        /// <summary>
        /// Maps each given hall ID to its Hall name using one query. Null or empty input returns an
        /// empty dictionary without touching the database. Duplicates are removed first, so [3, 3,
        /// 7] is queried as [3, 7]. IDs with no matching hall are simply absent from the result.
        /// </summary>
        private Dictionary<long, string> hallNamesOf(DatabaseEntities db, IEnumerable<long> hallIds)
        {
            var ids = (hallIds ?? Array.Empty<long>()).Distinct().ToArray();
            if (ids.Length == 0)
                return new Dictionary<long, string>();

            // Contains on the local ids array is translated into an IN list in the SQL query.
            return db.RestaurantHalls.AsNoTracking()
                                     .Where(h => ids.Contains(h.ID))
                                     .ToDictionary(h => h.ID, h => h.Hall);
        }

        #endregion
    }
}
