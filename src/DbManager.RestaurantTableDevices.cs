/*
 * Reads, counts, writes and deletes table devices. One filter builder turns a
 * RestaurantTableDevicesFilter into an expression that both the list and the count use, so paging
 * and totals agree. The list query orders by DeviceCode and pages unless All is set. It then
 * fetches the referenced tables and their halls in batch lookups and attaches table and hall names
 * to each model. Writes follow an insert-or-merge path keyed on ID 0 and return the device reread
 * through the single-item getter, so the result carries the same names as a list entry.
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
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Expressions;

namespace DbManager
{
    public partial class DbManager
    {
        #region Filter

        /// <summary>
        /// Restituisce query filter for restaurant table devices
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        private Expression<Func<RestaurantTableDevices, bool>> getRestaurantTableDevicesFilter(DatabaseEntities db, RestaurantTableDevicesFilter filter)
        {
            // The ID > 0 base gives a non-null expression to extend, and a requested ID is always
            // ANDed on regardless of IsOrLogic.
            Expression<Func<RestaurantTableDevices, bool>> expr = l => l.ID > 0;

            if (((GenericFilter)filter).ID.HasValue)
            {
                expr = expr.AndAlso(l => l.ID == filter.ID.Value);
            }

            // Optional criteria collect in crit, each chained with the filter's IsOrLogic flag;
            // crit stays null when none of them is set, and the whole group is then ANDed with the
            // ID conditions.
            Expression<Func<RestaurantTableDevices, bool>> crit = null;
            if (!filter.DeviceCode.IsNullOrEmpties())
            {
                // DeviceCode matches as a substring, while HardwareId below must match exactly.
                crit = crit.AndAlso(l => l.DeviceCode.Contains(filter.DeviceCode), ((GenericFilter)filter).IsOrLogic);
            }

            if (!filter.HardwareId.IsNullOrEmpties())
            {
                crit = crit.AndAlso(l => l.HardwareId == filter.HardwareId, ((GenericFilter)filter).IsOrLogic);
            }

            if (filter.TableId.HasValue)
            {
                crit = crit.AndAlso(l => l.TableId == filter.TableId.Value, ((GenericFilter)filter).IsOrLogic);
            }

            if (filter.Enabled.HasValue)
            {
                crit = crit.AndAlso(l => l.Enabled == filter.Enabled.Value, ((GenericFilter)filter).IsOrLogic);
            }

            return expr.AndAlso(crit);
        }

        #endregion Filter



        #region Read

        /// <summary>
        /// Restituisce data restaurant device list
        /// </summary>
        /// <param name="db"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        private RestaurantTableDeviceModel[] getRestaurantTableDevices(DatabaseEntities db, RestaurantTableDevicesFilter filter)
        {
            var expr = getRestaurantTableDevicesFilter(db, filter);

            IQueryable<RestaurantTableDevices> query = db.RestaurantTableDevices.AsNoTracking().Where(expr).OrderBy(o => o.DeviceCode);

            if (!filter.All)
            {
                // The total is passed as a delegate built on the same filter expression.
                var (start, stop) = getStartAndStopVirtualization(() => db.RestaurantTableDevices.AsNoTracking().Count(expr), filter);

                // Example: start 20 and stop 40 skip 20 rows and take 20.
                int takeValue = (stop - start);

                // Passing lambdas to Skip and Take makes Entity Framework send the values as query
                // parameters instead of constants.
                query = query.Skip(() => start).Take(() => takeValue);
            }

            var ret = query.ToArray();

            // Distinct table IDs keep the table lookup to one query, however many devices share a
            // table.
            var tableIds = ret.Select(r => r.TableId).Distinct().ToArray();

            var tables = db.RestaurantTables
                .AsNoTracking()
                .Where(t => tableIds.Contains(t.ID))
                .Select(t => new
                {
                    t.ID,
                    t.TableName,
                    t.HallId
                })
                .ToArray();

            // Hall names are looked up by HallId; a hall missing from the result yields a null
            // hall name rather than an exception.
            var hallNames = hallNamesOf(db, tables.Select(t => t.HallId));

            List<RestaurantTableDeviceModel> retval = new List<RestaurantTableDeviceModel>();

            foreach (var curr in ret)
            {
                // A device whose table row is missing gets null for both table and hall name; the
                // list keeps the DeviceCode order of ret.
                var curr_table = tables.FirstOrDefault(t => t.ID == curr.TableId);

                retval.Add(getRestaurantTableDevice(curr, curr_table?.TableName, curr_table != null && hallNames.ContainsKey(curr_table.HallId) ? hallNames[curr_table.HallId] : null));
            }


            return retval.ToArray();
        }

        /// <summary>
        /// Restituisce data restaurant device count
        /// </summary>
        /// <param name="db"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        private int getRestaurantTableDevicesCount(DatabaseEntities db, RestaurantTableDevicesFilter filter)
        {
            // Counts with the same filter but ignores All and paging, giving the full match total.
            return db.RestaurantTableDevices.AsNoTracking().Count(getRestaurantTableDevicesFilter(db, filter));
        }

        /// <summary>
        /// Restituisce data restaurant device
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private RestaurantTableDeviceModel getRestaurantTableDevice(DatabaseEntities db, long id)
        {
            var curr = db.RestaurantTableDevices.AsNoTracking().FirstOrDefault(w => w.ID == id);

            // An unknown ID returns null before any table lookup.
            if (curr == null)
                return null;

            var table = db.RestaurantTables
                .AsNoTracking()
                .Where(t => t.ID == curr.TableId)
                .Select(t => new
                {
                    t.TableName,
                    t.HallId
                })
                .FirstOrDefault();

            // Without a table an empty ID list is passed, and the null check below keeps the hall
            // name null.
            var hallNames = hallNamesOf(db, table != null ? new long[] { table.HallId } : Array.Empty<long>());

            return getRestaurantTableDevice(curr, table?.TableName, table != null && hallNames.ContainsKey(table.HallId) ? hallNames[table.HallId] : null);
        }

        /// <summary>
        /// Convert to model
        /// </summary>
        /// <param name="curr"></param>
        /// <returns></returns>
        private RestaurantTableDeviceModel getRestaurantTableDevice(RestaurantTableDevices curr, string tableName, string hallName)
        {

            // CreationDate and UpdateDate hold long ticks, written from DateTime.Ticks by
            // addOrUpdateRestaurantTableDevice, and pass through ToDateTime here; tableName and
            // hallName come from the caller's lookups.
            return new RestaurantTableDeviceModel()
            {
                ID = curr.ID
                , DeviceCode = curr.DeviceCode
                , HardwareId = curr.HardwareId
                , Description = curr.Description
                , Enabled = curr.Enabled
                , TableId = curr.TableId
                , ShowPrices = curr.ShowPrices
                , Pin = curr.Pin
                , _TableName = tableName
                , _HallName = hallName
                , CreatedBy = curr.CreatedBy
                , CreationDate = curr.CreationDate.ToDateTime()
                , UpdateBy = curr.UpdateBy
                , UpdateDate = curr.UpdateDate.ToDateTime()
            };
        }

        #endregion Read


        #region CRUD

        /// <summary>
        ///  Aggiunge data restaurant device
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        private RestaurantTableDeviceModel addOrUpdateRestaurantTableDevice(DatabaseEntities db, RestaurantTableDeviceModel model)
        {
            RestaurantTableDevices curr;

            // ID 0 creates a device whose creation stamp is copied from the update stamp; any
            // other ID loads the tracked row and returns null if it is absent.
            if (model.ID == 0)
            {
                curr = new RestaurantTableDevices()
                {
                    CreatedBy = model.UpdateBy,
                    CreationDate = model.UpdateDate.Ticks
                };
            }
            else
            {
                curr = db.RestaurantTableDevices.FirstOrDefault(t => t.ID == model.ID);

                if (curr == null)
                    return null;
            }


            // Every field is overwritten from the model, so a caller must send complete values,
            // not only the changed ones.
            curr.DeviceCode = model.DeviceCode;
            curr.HardwareId = model.HardwareId;
            curr.Description = model.Description;
            curr.Enabled = model.Enabled;
            curr.TableId = model.TableId;
            curr.ShowPrices = model.ShowPrices;
            curr.Pin = model.Pin;
            curr.UpdateBy = model.UpdateBy;
            curr.UpdateDate = model.UpdateDate.Ticks;

            #region SAVE/UPDATE/INSERT

            if (model.ID == 0)
            {
                db.RestaurantTableDevices.SingleInsert(curr);
            }
            else
            {
                db.RestaurantTableDevices.SingleMerge(curr);
            }

            #endregion SAVE/UPDATE/INSERT


            // Rereading through the single getter adds the table and hall names that the saved
            // entity lacks.
            return getRestaurantTableDevice(db, curr.ID);
        }

        /// <summary>
        ///  Elimina restaurant device
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        private bool deleteRestaurantTableDevice(DatabaseEntities db, RestaurantTableDeviceModel model)
        {
            db.RestaurantTableDevices
                .Where(w => w.ID == model.ID).DeleteFromQuery();

            // True comes back even when no row matched model.ID.
            return true;
        }

        #endregion CRUD
    }
}
