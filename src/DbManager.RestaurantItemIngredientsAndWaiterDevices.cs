/*
 * Persists restaurant item ingredients and the waiter and kitchen device records for this partial
 * DbManager. An item's ingredient rows are rebuilt from incoming models and written with one bulk
 * synchronization scoped to that item. Waiter and kitchen devices share one pattern: a filter
 * method builds a predicate expression, the list method orders by DeviceCode and optionally pages,
 * related names (default hall or printer) are fetched in one batch, and a mapper overload turns
 * each entity into its model. Writes store dates as ticks, and reads pass them through ToDateTime.
 */
using Common.Enum;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;


namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices
    {
        #region Restaurant Ingredients
        /// <summary>
        /// Each model is matched to an ingredient already loaded on the item by ID; a model whose
        /// ID is 0 or not found becomes a new row bound to items.ID. Every resulting row is then
        /// synchronized in a single call.
        /// </summary>
        private void addOrUpdateRestaurantItemIngredients(DatabaseEntities db, Items items, RestaurantItemIngredientModel[] models, bool onlyAddOrUpdate = false)
        {
            // A null array leaves the stored ingredients untouched, while an empty array clears
            // them unless onlyAddOrUpdate is set.
            if (models == null)
                return;

            var newIngredients = new System.Collections.Generic.List<RestaurantItemIngredients>();
            foreach (var model in models)
            {
                var ingredient =  items?.RestaurantItemIngredients?.FirstOrDefault(t => t.ID == model.ID);
                if( ingredient == null)
                    ingredient = new RestaurantItemIngredients() { ItemId = items.ID };

                ingredient.IngredientId = model.IngredientId;
                ingredient.MaterialType = model.MaterialType?.ToInt();
                ingredient.Quantity = model.Quantity;
                ingredient.IsRemovable = model.IsRemovable;
                ingredient.SortOrder = model.SortOrder;
                // Matched and new rows go into the same list, so the synchronization sees the
                // item's full wanted set.
                newIngredients.Add(ingredient);
            }

            // The delete subset is keyed on ItemId, so rows of this item that are missing from the
            // list are removed and other items' ingredients are not touched.
            if (newIngredients.Count > 0)
                db.RestaurantItemIngredients.BulkSynchronize(newIngredients, e => e.ColumnSynchronizeDeleteKeySubsetExpression = c => c.ItemId);
            else
            {
                // With no models, onlyAddOrUpdate keeps existing rows; otherwise every ingredient
                // of the item is deleted.
                if (onlyAddOrUpdate)
                    return;

                db.RestaurantItemIngredients
                    .Where(w => w.ItemId == items.ID)
                    .DeleteFromQuery();
            }
        }
        #endregion

        #region RestaurantWaiters

        /// <summary>
        /// The ID &gt; 0 seed gives the ID condition something to join. ID is kept in where,
        /// separate from crit, so IsOrLogic only changes how DeviceCode (substring), HardwareId
        /// (exact) and Enabled combine with each other before crit is joined to where.
        /// </summary>
        private Expression<Func<RestaurantWaiterDevices, bool>> getRestaurantWaiterDevicesFilter(DatabaseEntities db, RestaurantWaiterDevicesFilter filter)
        {
            Expression<Func<RestaurantWaiterDevices, bool>> where = (l => l.ID > 0);

            if (filter.ID != null)
                where = where.AndAlso(l => l.ID == filter.ID, false);

            // crit starts null and grows only for the criteria the filter actually sets.
            Expression<Func<RestaurantWaiterDevices, bool>> crit = null;
            if (!filter.DeviceCode.IsNullOrEmpties())
                crit = crit.AndAlso(l => l.DeviceCode.Contains(filter.DeviceCode), filter.IsOrLogic);

            if (!filter.HardwareId.IsNullOrEmpties())
                crit = crit.AndAlso(l => l.HardwareId == filter.HardwareId, filter.IsOrLogic);

            if (filter.Enabled != null)
                crit = crit.AndAlso(l => l.Enabled == filter.Enabled, filter.IsOrLogic);

            return where.AndAlso(crit);
        }

        private RestaurantWaiterDeviceModel[] getRestaurantWaiterDevices(DatabaseEntities db, RestaurantWaiterDevicesFilter filter)
        {
            var where = getRestaurantWaiterDevicesFilter(db, filter);
            // Ordering comes before Skip and Take because Entity Framework needs an ordered query
            // to page, and DeviceCode order keeps pages consistent between calls.
            IQueryable<RestaurantWaiterDevices> one = db.RestaurantWaiterDevices.AsNoTracking().Where(where).OrderBy(o => o.DeviceCode);
            if (!filter.All)
            {
                // The count is passed as a delegate over the same predicate, so paging bounds are
                // measured against the filtered set; for example start 20 and stop 40 give a take
                // of 20.
                var (start, stop) = getStartAndStopVirtualization(() => db.RestaurantWaiterDevices.AsNoTracking().Count(where), filter);
                var takeValue = stop - start;
                // The lambda forms of Skip and Take make Entity Framework send start and take as
                // parameters rather than constants in the SQL.
                one = one.Skip(() => start).Take(() => takeValue);
            }

            var curses = one.ToArray();
            // Hall names for the whole page are resolved in one call from the devices that have a
            // DefaultHallId, instead of one lookup per device.
            var hallNames = hallNamesOf(
                db,
                curses.Where(r => r.DefaultHallId.HasValue).Select(r => r.DefaultHallId.Value)
            );

            var restaurantWaiters = new System.Collections.Generic.List<RestaurantWaiterDeviceModel>();
            foreach (var curr in curses)
                restaurantWaiters.Add(getRestaurantWaiterDevice(curr, hallNames));
            return restaurantWaiters.ToArray();
        }

        private int getRestaurantWaiterDevicesCount(DatabaseEntities db, RestaurantWaiterDevicesFilter filter)
        {
            var where = getRestaurantWaiterDevicesFilter(db, filter);
            int count = db.RestaurantWaiterDevices.AsNoTracking().Count(where);
            return count;
        }

        /// <summary>
        /// Returns null when no device has this ID; otherwise looks up at most the one hall name
        /// before mapping.
        /// </summary>
        private RestaurantWaiterDeviceModel getRestaurantWaiterDevice(DatabaseEntities db, long id)
        {
            var curr = db.RestaurantWaiterDevices.AsNoTracking().FirstOrDefault(w => w.ID == id);
            if (curr == null)
                return null;

            var hallNames = hallNamesOf(
                db,
                curr.DefaultHallId.HasValue ? new[] { curr.DefaultHallId.Value } : Array.Empty<long>()
            );

            return getRestaurantWaiterDevice(curr, hallNames);
        }

        /// <summary>
        /// Builds the model from an already loaded entity; _DefaultHallName is null when the device
        /// has no hall or the hall ID is missing from the dictionary.
        /// </summary>
        private RestaurantWaiterDeviceModel getRestaurantWaiterDevice(RestaurantWaiterDevices curr, System.Collections.Generic.Dictionary<long, string> hallNames)
        {
            var restaurantWaiterDevice =
                new RestaurantWaiterDeviceModel()
                {
                    ID = curr.ID,
                    DeviceCode = curr.DeviceCode,
                    HardwareId = curr.HardwareId,
                    Description = curr.Description,
                    Enabled = curr.Enabled,

                    DefaultHallId = curr.DefaultHallId,
                    _DefaultHallName = curr.DefaultHallId != null && hallNames.ContainsKey(curr.DefaultHallId.Value)
                        ? hallNames[curr.DefaultHallId.Value]
                        : null,

                    CreatedBy = curr.CreatedBy,
                    CreationDate = curr.CreationDate.ToDateTime(),
                    UpdateBy = curr.UpdateBy,
                    UpdateDate = curr.UpdateDate.ToDateTime(),
                };

            return restaurantWaiterDevice;
        }

        /// <summary>
        /// ID 0 means insert, with CreatedBy and CreationDate taken from the model's update fields;
        /// any other ID must match an existing row or null is returned and nothing is written.
        /// </summary>
        private RestaurantWaiterDeviceModel addOrUpdateRestaurantWaiterDevice(DatabaseEntities db, RestaurantWaiterDeviceModel model)
        {
            RestaurantWaiterDevices restaurantWaiterDevices;
            if (model.ID == 0)
            {
                restaurantWaiterDevices =
                     new RestaurantWaiterDevices()
                     {
                         CreatedBy = model.UpdateBy,
                         CreationDate = model.UpdateDate.Ticks,
                     };
            }
            else
            {
                restaurantWaiterDevices = db.RestaurantWaiterDevices.FirstOrDefault(t => t.ID == model.ID);
                if (restaurantWaiterDevices == null)
                    return null;
            }

            // These fields are copied on both paths, so an update overwrites them with the model's
            // values, including nulls.
            restaurantWaiterDevices.DeviceCode = model.DeviceCode;
            restaurantWaiterDevices.HardwareId = model.HardwareId;
            restaurantWaiterDevices.Description = model.Description;
            restaurantWaiterDevices.Enabled = model.Enabled;

            restaurantWaiterDevices.DefaultHallId = model.DefaultHallId;

            restaurantWaiterDevices.UpdateBy = model.UpdateBy;
            restaurantWaiterDevices.UpdateDate = model.UpdateDate.Ticks;

            // The same ID 0 test chooses between insert and merge.
            if (model.ID == 0)
                db.RestaurantWaiterDevices.SingleInsert(restaurantWaiterDevices);
            else
                db.RestaurantWaiterDevices.SingleMerge(restaurantWaiterDevices);

            // The saved device is read back by ID so the result is mapped the same way as a normal
            // read, including the hall name.
            return getRestaurantWaiterDevice(db, restaurantWaiterDevices.ID);
        }

        /// <summary>
        /// Deletes by ID in one query without loading the entity; returns true whether or not a row
        /// matched.
        /// </summary>
        private bool deleteRestaurantWaiterDevice(DatabaseEntities db, RestaurantWaiterDeviceModel model)
        {
            db.RestaurantWaiterDevices
              .Where(w => w.ID == model.ID)
              .DeleteFromQuery();

            return true;
        }
        #endregion

        #region RestaurantKitchens
        /// <summary>
        /// Same shape as the waiter filter: ID goes into where, while DeviceCode, HardwareId and
        /// Enabled build crit joined by IsOrLogic.
        /// </summary>
        private Expression<Func<RestaurantKitchenDevices, bool>> getRestaurantKitchenDevicesFilter(DatabaseEntities db, RestaurantKitchenDevicesFilter filter)
        {
            Expression<Func<RestaurantKitchenDevices, bool>> where = (l => l.ID > 0);

            if (filter.ID != null)
                where = where.AndAlso(l => l.ID == filter.ID, false);

            Expression<Func<RestaurantKitchenDevices, bool>> crit = null;
            if (!filter.DeviceCode.IsNullOrEmpties())
                crit = crit.AndAlso(l => l.DeviceCode.Contains(filter.DeviceCode), filter.IsOrLogic);

            if (!filter.HardwareId.IsNullOrEmpties())
                crit = crit.AndAlso(l => l.HardwareId == filter.HardwareId, filter.IsOrLogic);

            if (filter.Enabled != null)
                crit = crit.AndAlso(l => l.Enabled == filter.Enabled, filter.IsOrLogic);

            return where.AndAlso(crit);
        }

        private RestaurantKitchenDeviceModel[] getRestaurantKitchenDevices(DatabaseEntities db, RestaurantKitchenDevicesFilter filter)
        {
            var where = getRestaurantKitchenDevicesFilter(db, filter);
            // Same ordering-before-paging rule as the waiter list.
            IQueryable<RestaurantKitchenDevices> one = db.RestaurantKitchenDevices.AsNoTracking().Where(where).OrderBy(o => o.DeviceCode);
            if (!filter.All)
            {
                var (start, stop) = getStartAndStopVirtualization(() => db.RestaurantKitchenDevices.AsNoTracking().Count(where), filter);
                var takeValue = stop - start;
                one = one.Skip(() => start).Take(() => takeValue);
            }

            var curses = one.ToArray();
            // Printer IDs are made distinct so each printer is fetched once for the page.
            var printerIds = curses
                .Where(r => r.PrinterId.HasValue)
                .Select(r => r.PrinterId.Value)
                .Distinct()
                .ToArray();

            // With no printer IDs the query is skipped; otherwise one query maps printer ID to the
            // Printer column.
            var printerNames = printerIds.Length == 0
                ? new System.Collections.Generic.Dictionary<long, string>()
                : db.RestaurantPrinters.AsNoTracking()
                    .Where(p => printerIds.Contains(p.ID))
                    .ToDictionary(p => p.ID, p => p.Printer);

            var restaurantKitchenDevices = new System.Collections.Generic.List<RestaurantKitchenDeviceModel>();
            foreach (var curr in curses)
                restaurantKitchenDevices.Add(getRestaurantKitchenDevice(curr, printerNames));
            return restaurantKitchenDevices.ToArray();
        }

        private int getRestaurantKitchenDevicesCount(DatabaseEntities db, RestaurantKitchenDevicesFilter filter)
        {
            var where = getRestaurantKitchenDevicesFilter(db, filter);
            int count = db.RestaurantKitchenDevices.AsNoTracking().Count(where);
            return count;
        }

        private RestaurantKitchenDeviceModel getRestaurantKitchenDevice(DatabaseEntities db, long id)
        {
            var curr = db.RestaurantKitchenDevices.AsNoTracking().FirstOrDefault(w => w.ID == id);
            if (curr == null)
                return null;

            // A device without a printer, or whose printer row is gone, keeps an empty dictionary,
            // so the mapper leaves _PrinterName null.
            var printerNames = new System.Collections.Generic.Dictionary<long, string>();
            if (curr.PrinterId.HasValue)
            {
                var printer = db.RestaurantPrinters.AsNoTracking().FirstOrDefault(x => x.ID == curr.PrinterId.Value);
                if (printer != null)
                    printerNames[printer.ID] = printer.Printer;
            }

            return getRestaurantKitchenDevice(curr, printerNames);
        }

        /// <summary>
        /// Mirrors the waiter mapper: _PrinterName is filled only when PrinterId is set and present
        /// in printerNames.
        /// </summary>
        private RestaurantKitchenDeviceModel getRestaurantKitchenDevice(RestaurantKitchenDevices curr, System.Collections.Generic.Dictionary<long, string> printerNames)
        {
            var restaurantKitchenDevice =
                new RestaurantKitchenDeviceModel()
                {
                    ID = curr.ID,
                    DeviceCode = curr.DeviceCode,
                    HardwareId = curr.HardwareId,
                    Description = curr.Description,
                    Enabled = curr.Enabled,

                    PrinterId = curr.PrinterId,
                    _PrinterName = curr.PrinterId != null && printerNames.ContainsKey(curr.PrinterId.Value)
                        ? printerNames[curr.PrinterId.Value]
                        : null,

                    CreatedBy = curr.CreatedBy,
                    CreationDate = curr.CreationDate.ToDateTime(),
                    UpdateBy = curr.UpdateBy,
                    UpdateDate = curr.UpdateDate.ToDateTime(),
                };

            return restaurantKitchenDevice;
        }


        #endregion
    }
}
