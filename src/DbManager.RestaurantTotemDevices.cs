/*
 * Reads and counts totem devices and attaches the name of each device's cash barrier. The filter
 * builder produces one expression shared by the paged list and the count. The list query orders by
 * DeviceCode and pages unless All is set. It then resolves all referenced cash barriers in one
 * query and hands the resulting ID-to-name map to the model converter for every device. The
 * single-item getter builds the same kind of map with at most one entry.
 */
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace DbManager
{
    /// <summary>
    /// Gestione dispositivi totem del ristorante
    /// </summary>
    public partial class DbManager
    {
        #region Filter

        private Expression<Func<RestaurantTotemDevices, bool>> getRestaurantTotemDevicesFilter(DatabaseEntities db, RestaurantTotemDevicesFilter filter)
        {
            // Same shape as the table device filter: an ID > 0 base, a requested ID always ANDed
            // on, and optional DeviceCode substring, exact HardwareId and Enabled criteria chained
            // in crit by IsOrLogic.
            Expression<Func<RestaurantTotemDevices, bool>> expr = l => l.ID > 0;

            if (filter.ID.HasValue) expr = expr.AndAlso(l => l.ID == filter.ID.Value);

            Expression<Func<RestaurantTotemDevices, bool>> crit = null;
            if (!filter.DeviceCode.IsNullOrEmpties())
                crit = crit.AndAlso(l => l.DeviceCode.Contains(filter.DeviceCode), filter.IsOrLogic);

            if (!filter.HardwareId.IsNullOrEmpties())
                crit = crit.AndAlso(l => l.HardwareId == filter.HardwareId, filter.IsOrLogic);

            if (filter.Enabled.HasValue)
                crit = crit.AndAlso(l => l.Enabled == filter.Enabled.Value, filter.IsOrLogic);

            return expr.AndAlso(crit);
        }

        #endregion Filter

        #region Read

        /// <summary>
        /// Restituisce lista dispositivi totem
        /// </summary>
        /// <param name="db"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        private RestaurantTotemDeviceModel[] getRestaurantTotemDevices(DatabaseEntities db, RestaurantTotemDevicesFilter filter)
        {
            var expr = getRestaurantTotemDevicesFilter(db, filter);

            IQueryable<RestaurantTotemDevices> query = db.RestaurantTotemDevices.AsNoTracking().Where(expr).OrderBy(o => o.DeviceCode);

            if (!filter.All)
            {
                // Paging skips start rows and takes stop minus start rows, with the total counted
                // through the same filter expression.
                var (start, stop) = getStartAndStopVirtualization(() => db.RestaurantTotemDevices.AsNoTracking().Count(expr), filter);

                int takeValue = (stop - start);

                query = query.Skip(() => start).Take(() => takeValue);
            }

            var ret = query.ToArray();

            // Recupera i nomi delle casse barriera
            var cashIds = ret.Where(r => r.CashBarrierId.HasValue).Select(r => r.CashBarrierId.Value).Distinct().ToArray();
            // With no cash barrier IDs the database is not queried and an empty map is used;
            // devices without a CashBarrierId never add an ID.
            var cashNames = cashIds.Length == 0 ? new Dictionary<long, string>() :
                db.CashBarrier.AsNoTracking()
                    .Where(c => cashIds.Contains(c.ID))
                    .ToDictionary(c => c.ID, c => c.CashName);

            var result = new List<RestaurantTotemDeviceModel>();
            foreach (var curr in ret)
            {
                result.Add(getRestaurantTotemDevice(curr, cashNames));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Restituisce numero di dispositivi totem
        /// </summary>
        /// <param name="db"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        private int getRestaurantTotemDevicesCount(DatabaseEntities db, RestaurantTotemDevicesFilter filter)
        {
            // The count ignores All and paging.
            return db.RestaurantTotemDevices.AsNoTracking().Count(getRestaurantTotemDevicesFilter(db, filter));
        }

        /// <summary>
        /// Restituisce dispositivo totem singolo
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private RestaurantTotemDeviceModel getRestaurantTotemDevice(DatabaseEntities db, long id)
        {
            var curr = db.RestaurantTotemDevices.AsNoTracking().FirstOrDefault(w => w.ID == id);

            if (curr == null) return null;

            // The map holds the device's cash barrier only when it is set and found, and stays
            // empty otherwise, so the converter receives the same kind of input as the list path.
            var cashNames = new Dictionary<long, string>();
            if (curr.CashBarrierId.HasValue)
            {
                var cash = db.CashBarrier.AsNoTracking().FirstOrDefault(c => c.ID == curr.CashBarrierId.Value);
                if (cash != null) cashNames[cash.ID] = cash.CashName;
            }

            return getRestaurantTotemDevice(curr, cashNames);
        }

        #endregion Read
    }
}
