/*
 * Reads, maps, saves and deletes restaurant printer rows, and builds the filter for restaurant
 * order payments. Each query method first builds a LINQ predicate from a filter object and then
 * runs it on an untracked query. Rows are then mapped into RestaurantPrinterModel. When the global
 * server type is Server, the printer-to-server map rows are loaded with each printer and copied
 * into the model. Saving writes the printer row, then synchronises its server map rows, then reads
 * the row back. The caller therefore receives the stored state rather than the model it passed in.
 */
using Common;
using Common.Enum;
using Common.GlobalProperties;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace DbManager
{
    public partial class DbManager
    {
        /// <summary>
        /// The filter starts from ID &gt; 0, which always holds, so that each condition can be
        /// chained onto it. The ID condition always uses false as the second argument, and the
        /// other conditions use filter.IsOrLogic among themselves, then are ANDed as one group.
        /// </summary>
        private System.Linq.Expressions.Expression<System.Func<RestaurantPrinters, bool>> getRestaurantPrintersFilter(DatabaseEntities db, RestaurantPrintersFilter filter)
        {
            System.Linq.Expressions.Expression<System.Func<RestaurantPrinters, bool>> whereExp = l => l.ID > 0;

            if (filter.ID.HasValue)
            {
                whereExp = whereExp.AndAlso(l => l.ID == filter.ID.Value, false);
            }

            // crit collects only the optional conditions; it stays null when Printer, Context and
            // Enabled are all unset, and is then passed as null to the final AndAlso.
            System.Linq.Expressions.Expression<System.Func<RestaurantPrinters, bool>> crit = null;
            if (!filter.Printer.IsNullOrEmpties())
            {
                // Printer is matched as a substring, not as an exact name.
                crit = crit.AndAlso(l => l.Printer.Contains(filter.Printer), filter.IsOrLogic);
            }

            if (filter.Context.HasValue)
            {
                // The column stores the context as an int, so the enum value is cast before
                // comparing.
                crit = crit.AndAlso(l => l.Context == (int)filter.Context.Value, filter.IsOrLogic);
            }

            if (filter.Enabled.HasValue)
            {
                crit = crit.AndAlso(l => l.Enabled == filter.Enabled.Value, filter.IsOrLogic);
            }

            return whereExp.AndAlso(crit);
        }

        /// <summary>
        /// Returns one page of matching printers ordered by name, or every match when filter.All is
        /// set.
        /// </summary>
        private RestaurantPrinterModel[] getRestaurantPrinters(DatabaseEntities db, RestaurantPrintersFilter filter)
        {
            var whereExp = getRestaurantPrintersFilter(db, filter);
            IQueryable<RestaurantPrinters> restaurantPrinters = db.RestaurantPrinters.AsNoTracking();
            // Only a Server loads the map navigation, so the mapper below can fill ServerMaps
            // without extra queries.
            if (GlobalServerProperty.Instance().ServerType == ServerType.Server) restaurantPrinters = restaurantPrinters.Include(i => i.RestaurantPrintersServerMap);
            // Ordering must come before Skip, because Entity Framework rejects Skip on an
            // unordered query.
            restaurantPrinters = restaurantPrinters.Where(whereExp).OrderBy(o => o.Printer);

            if (!filter.All)
            {
                // getStartAndStopVirtualization receives a delegate that counts the rows matching
                // the same predicate; stop is exclusive, so start 20 and stop 40 give Skip 20,
                // Take 20.
                var allVirtualizationValue = getStartAndStopVirtualization(() => db.RestaurantPrinters.AsNoTracking().Count(whereExp), filter);
                var start = allVirtualizationValue.start;
                var stop = allVirtualizationValue.stop;
                var takeValue = stop - start;
                // Skip and Take get lambdas so Entity Framework sends the numbers as query
                // parameters instead of constants.
                restaurantPrinters = restaurantPrinters.Skip(() => start).Take(() => takeValue);
            }

            var results = new List<RestaurantPrinterModel>();
            var queryResults = restaurantPrinters.ToArray();
            foreach (var curr in queryResults)
            {
                results.Add(getRestaurantPrinter(curr));
            }
            return results.ToArray();
        }

        /// <summary>
        /// Counts with the same predicate as getRestaurantPrinters but without paging or the map
        /// Include.
        /// </summary>
        private int getRestaurantPrintersCount(DatabaseEntities db, RestaurantPrintersFilter filter)
        {
            var whereExp = getRestaurantPrintersFilter(db, filter);
            var restaurantPrinters = db.RestaurantPrinters.AsNoTracking();
            return restaurantPrinters.Count(whereExp);
        }

        /// <summary>
        /// Returns null when no row has this id; otherwise the mapped model, with server maps on a
        /// Server.
        /// </summary>
        private RestaurantPrinterModel getRestaurantPrinter(DatabaseEntities db, long id)
        {
            IQueryable<RestaurantPrinters> restaurantPrinters = db.RestaurantPrinters.AsNoTracking();
            if (GlobalServerProperty.Instance().ServerType == ServerType.Server) restaurantPrinters = restaurantPrinters.Include(i => i.RestaurantPrintersServerMap);
            restaurantPrinters = restaurantPrinters.Where(w => w.ID == id);

            var curr = restaurantPrinters.FirstOrDefault();
            if (curr != null)
            {
                return getRestaurantPrinter(curr);
            }

            return null;
        }

        /// <summary>
        /// Converts stored ticks back to DateTime and the stored ints back to their enums, the
        /// reverse of what addOrUpdateRestaurantPrinter writes.
        /// </summary>
        private RestaurantPrinterModel getRestaurantPrinter(RestaurantPrinters curr)
        {
            var result = new RestaurantPrinterModel()
            {
                ID = curr.ID,
                ServerID = curr.ServerID,
                Printer = curr.Printer,
                Context = curr.Context.ToEnum<PrinterContext>(),
                Address = curr.Address,
                Port = curr.Port,
                ConnectionType = (StandardHelper.Enum.PrinterConnectionType)curr.ConnectionType,
                PrinterPath = curr.PrinterPath,
                Enabled = curr.Enabled,
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
                UpdateDate = curr.UpdateDate.ToDateTime(),
            };

            // ServerMaps is filled only on a Server and only when the navigation was loaded;
            // otherwise it keeps the model's default.
            if (GlobalServerProperty.Instance().ServerType == ServerType.Server && curr.RestaurantPrintersServerMap != null)
            {
                result.ServerMaps = curr.RestaurantPrintersServerMap.Select(s =>
                    new ServerMapModel()
                    {
                        ID = s.ID,
                        EntityID = curr.ID,
                        ServerID = s.ServerSlaveID
                    }).ToArray();
            }

            return result;
        }

        /// <summary>
        /// An ID of 0 means insert; any other ID updates an existing row and returns null if that
        /// row is gone.
        /// </summary>
        private RestaurantPrinterModel addOrUpdateRestaurantPrinter(DatabaseEntities db, RestaurantPrinterModel model)
        {
            var restaurantPrinters = new RestaurantPrinters();
            if (model.ID != 0)
            {
                // This lookup is tracked, unlike the reads, and the loaded entity is then written
                // back with SingleMerge.
                restaurantPrinters = db.RestaurantPrinters.Where(t => t.ID == model.ID).FirstOrDefault();
                if (restaurantPrinters == null)
                    return null;
            }
            else
            {
                // A new row takes its creator and creation time from the update fields, so both
                // pairs start equal.
                restaurantPrinters.CreatedBy = model.UpdateBy;
                restaurantPrinters.CreationDate = model.UpdateDate.Ticks;
            }

            restaurantPrinters.Printer = model.Printer;
            restaurantPrinters.Context = model.Context.ToInt();
            restaurantPrinters.Address = model.Address;
            restaurantPrinters.Port = model.Port;
            restaurantPrinters.ConnectionType = (int)model.ConnectionType;
            restaurantPrinters.PrinterPath = model.PrinterPath;
            restaurantPrinters.Enabled = model.Enabled;

            restaurantPrinters.UpdateBy = model.UpdateBy;
            // Dates are stored as DateTime ticks.
            restaurantPrinters.UpdateDate = model.UpdateDate.Ticks;

            if (model.ID == 0)
            {
                db.RestaurantPrinters.SingleInsert(restaurantPrinters);
            }
            else
            {
                db.RestaurantPrinters.SingleMerge(restaurantPrinters);
            }

            // Runs after the insert or merge, so restaurantPrinters.ID already holds the key that
            // the map rows reference.
            AddOrUpdateServerMapRestaurantPrinters(db, model, restaurantPrinters.ID);

            // Reading the row back returns what the database now holds, including the synchronised
            // maps.
            return getRestaurantPrinter(db, restaurantPrinters.ID);
        }

        /// <summary>
        /// Makes the stored map rows for entityID match model.ServerMaps; ServerMaps must not be
        /// null, because Select is called on it directly.
        /// </summary>
        private void AddOrUpdateServerMapRestaurantPrinters(DatabaseEntities db, RestaurantPrinterModel model, long entityID)
        {
            var data = model.ServerMaps.Select(s => new RestaurantPrintersServerMap() { ID = s.ID, RestaurantPrinterID = entityID, ServerSlaveID = s.ServerID }).ToArray();
            if (data.Length > 0)
            {
                // Synchronize inserts or updates rows by ID and deletes rows absent from data,
                // limited by the subset key to rows of this printer, so other printers' maps stay
                // untouched.
                db.RestaurantPrintersServerMap.BulkSynchronize(data, opt =>
                {
                    opt.ColumnPrimaryKeyExpression = k => k.ID;
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.RestaurantPrinterID;

                });
            }
            else
            {
                //Elimina tutti i collegamenti stampante/server
                db.RestaurantPrintersServerMap.Where(w => w.RestaurantPrinterID == entityID).DeleteFromQuery();
            }
        }

        /// <summary>
        /// Returns true whether or not a row matched the ID.
        /// </summary>
        private bool deleteRestaurantPrinter(DatabaseEntities db, RestaurantPrinterModel model)
        {
            db.RestaurantPrinters.Where(w => w.ID == model.ID).DeleteFromQuery();
            return true;
        }

        /// <summary>
        /// Follows the same pattern as getRestaurantPrintersFilter, with OrderId as the only
        /// optional condition.
        /// </summary>
        private System.Linq.Expressions.Expression<System.Func<RestaurantOrderPayments, bool>> getRestaurantOrderPaymentsFilter(DatabaseEntities db, RestaurantOrderPaymentsFilter filter)
        {
            System.Linq.Expressions.Expression<System.Func<RestaurantOrderPayments, bool>> whereExp = l => l.ID > 0;

            if (filter.ID.HasValue)
            {
                whereExp = whereExp.AndAlso(l => l.ID == filter.ID.Value, false);
            }

            System.Linq.Expressions.Expression<System.Func<RestaurantOrderPayments, bool>> crit = null;
            if (filter.OrderId.HasValue)
            {
                crit = crit.AndAlso(l => l.OrderId == filter.OrderId.Value, filter.IsOrLogic);
            }

            return whereExp.AndAlso(crit);
        }
    }
}
