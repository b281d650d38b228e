/*
 * Maps restaurant halls, tables and hall decorations between their database entities and the
 * shared model types, and writes them back. Readers build a model from an entity and fill derived
 * fields with extra queries: effective self-order limits from the server configuration, a cash
 * barrier name, a hall name and an open order id. Each add-or-update method treats ID 0 as a new
 * row, copies the editable fields onto the entity, stores dates as ticks, inserts or merges it,
 * and then rereads the row so the caller gets the stored state back. The table list and count
 * queries share one filter expression, which keeps them in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System.Collections.Concurrent;
using System.Data.Entity.Infrastructure;
using Common;
using System.Data.Entity;
using Common.Helper.Extention;
using System.Reflection.Emit;
using System.Security.Cryptography;
using Common.Enum;
using StandardHelper;
using Common.Helper;
using static Common.Helper.DBUtility;
using static Common.Helper.Extention.DateTimeExtend;
using System.ComponentModel;


namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        /// <summary>
        /// Builds a hall model from a loaded entity, including its tables, each mapped through
        /// getRestaurantTable. The optional config lets a caller that maps many halls read the
        /// server configuration once and pass it in.
        /// </summary>
        private RestaurantHallModel getRestaurantHall(DatabaseEntities db, RestaurantHalls curr, ServerConfig config = null)
        {
            var model = new RestaurantHallModel
            {
                ID = curr.ID,
                ServerID = curr.ServerID,
                Hall = curr.Hall,
                Description = curr.Description,
                Enabled = curr.Enabled,
                CoverItemId = curr.CoverItemId,
                CashBarrierId = curr.CashBarrierId,
                SelfOrderMaxDishes = curr.SelfOrderMaxDishes,
                SelfOrderIntervalMinutes = curr.SelfOrderIntervalMinutes,
                SelfOrderMaxPerItemPerCover = curr.SelfOrderMaxPerItemPerCover,
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
                UpdateDate = curr.UpdateDate.ToDateTime()
            };

            // When no config is passed, the first ServerConfig row is read here on every call. A
            // missing row is fine because applySelfOrderDefaults handles a null config.
            applySelfOrderDefaults(model, config ?? db.ServerConfig.AsNoTracking().FirstOrDefault());

            // The cash barrier name is looked up only when an id is set. An id with no matching
            // row leaves the name null rather than failing.
            if (model.CashBarrierId.HasValue)
            {
                model._CashBarrierName = db.CashBarrier
                    .AsNoTracking()
                    .Where(w => w.ID == model.CashBarrierId.Value)
                    .Select(s => s.CashName)
                    .FirstOrDefault();
            }

            // Tables stays unset when the hall has none, so callers should expect a null array as
            // well as an empty one.
            if (curr.RestaurantTables != null && curr.RestaurantTables.Count > 0)
            {
                model.Tables = curr.RestaurantTables
                    .Select(t => getRestaurantTable(db, t))
                    .ToArray();
            }

            return model;
        }

        /// <summary>
        /// Overload for callers holding only a context: it reads the first ServerConfig row and
        /// defers to the version below.
        /// </summary>
        private void applySelfOrderDefaults(DatabaseEntities db, RestaurantHallModel model)
        {
            applySelfOrderDefaults(model, db.ServerConfig.AsNoTracking().FirstOrDefault());
        }

        /// <summary>
        /// Each effective limit is the hall's own value if set, otherwise the global value from
        /// config, otherwise 0. Example: hall SelfOrderMaxDishes null and global 5 gives 5, hall 3
        /// gives 3 whatever the global is, and both null or config null gives 0. The raw nullable
        /// fields stay unchanged, so saving the model back does not store the global value on the
        /// hall.
        /// </summary>
        private void applySelfOrderDefaults(RestaurantHallModel model, ServerConfig config)
        {
            model._EffectiveSelfOrderMaxDishes = model.SelfOrderMaxDishes ?? config?.SelfOrderMaxDishesGlobal ?? 0;
            model._EffectiveSelfOrderIntervalMinutes = model.SelfOrderIntervalMinutes ?? config?.SelfOrderIntervalMinutesGlobal ?? 0;
            model._EffectiveSelfOrderMaxPerItemPerCover = model.SelfOrderMaxPerItemPerCover ?? config?.SelfOrderMaxPerItemPerCoverGlobal ?? 0;
        }

        /// <summary>
        /// Creates the hall when model.ID is 0, otherwise updates the existing row. It returns null
        /// when the ID is not found, and otherwise the reread model.
        /// </summary>
        private RestaurantHallModel addOrUpdateRestaurantHall(DatabaseEntities db, RestaurantHallModel model)
        {
            RestaurantHalls curr;
            if (model.ID == 0)
            {
                // A new row takes its creator and creation date from the model's update fields,
                // because the model carries no separate creation input for this path.
                curr = new RestaurantHalls
                {
                    CreatedBy = model.UpdateBy,
                    CreationDate = model.UpdateDate.Ticks
                };
            }
            else
            {
                curr = db.RestaurantHalls.FirstOrDefault(t => t.ID == model.ID);
                if (curr == null)
                {
                    return null;
                }
            }

            // All editable fields are overwritten, including nullable ones, so a null self-order
            // limit in the model clears a stored per-hall value.
            curr.Hall = model.Hall;
            curr.Description = model.Description;
            curr.Enabled = model.Enabled;
            curr.CoverItemId = model.CoverItemId;
            curr.CashBarrierId = model.CashBarrierId;
            curr.SelfOrderMaxDishes = model.SelfOrderMaxDishes;
            curr.SelfOrderIntervalMinutes = model.SelfOrderIntervalMinutes;
            curr.SelfOrderMaxPerItemPerCover = model.SelfOrderMaxPerItemPerCover;
            curr.UpdateBy = model.UpdateBy;
            curr.UpdateDate = model.UpdateDate.Ticks;

            if (model.ID == 0)
            {
                db.RestaurantHalls.SingleInsert(curr);
            }
            else
            {
                db.RestaurantHalls.SingleMerge(curr);
            }

            // Rereading by ID returns the stored state with the derived fields filled, instead of
            // echoing the input model.
            return getRestaurantHall(db, curr.ID);
        }

        /// <summary>
        /// DeleteFromQuery deletes the matching rows in the database without loading them, and the
        /// method returns true whether or not a row matched.
        /// </summary>
        private bool deleteRestaurantHall(DatabaseEntities db, RestaurantHallModel model)
        {
            db.RestaurantHalls
                .Where(w => w.ID == model.ID)
                .DeleteFromQuery();
            return true;
        }

        /// <summary>
        /// The ID &gt; 0 seed gives the expression a starting body to extend, and it matches every
        /// stored row.
        /// </summary>
        private Expression<Func<RestaurantTables, bool>> getRestaurantTablesFilter(DatabaseEntities db, RestaurantTablesFilter filter)
        {
            Expression<Func<RestaurantTables, bool>> expr = l => l.ID > 0;

            // ID is combined with the flag fixed to false. The other criteria pass
            // filter.IsOrLogic among themselves, so only they change with it.
            if (filter.ID != null)
                expr = expr.AndAlso(l => l.ID == filter.ID, false);

            // crit collects the optional criteria separately. When none of them is set it stays
            // null and is passed to the final AndAlso as it is.
            Expression<Func<RestaurantTables, bool>> crit = null;
            if (!filter.Table.IsNullOrEmpties())
                crit = crit.AndAlso(l => l.TableName.Contains(filter.Table), filter.IsOrLogic);

            if (filter.HallId.HasValue)
                crit = crit.AndAlso(l => l.HallId == filter.HallId.Value, filter.IsOrLogic);

            if (filter.Enabled != null)
                crit = crit.AndAlso(l => l.Enabled == filter.Enabled, filter.IsOrLogic);

            // Status is stored as an int, so the enum is cast for a comparison that the database
            // can translate.
            if (filter.Status != null)
                crit = crit.AndAlso(l => l.Status == (int)filter.Status.Value, filter.IsOrLogic);

            return expr.AndAlso(crit);
        }

        /// <summary>
        /// Returns the filtered tables ordered by name, either all of them or one page when
        /// filter.All is false.
        /// </summary>
        private RestaurantTableModel[] getRestaurantTables(DatabaseEntities db, RestaurantTablesFilter filter)
        {
            var expr = getRestaurantTablesFilter(db, filter);

            IQueryable<RestaurantTables> query = db.RestaurantTables.AsNoTracking()
                .Include(i => i.RestaurantHalls)
                .Where(expr)
                .OrderBy(o => o.TableName);

            if (!filter.All)
            {
                (int start, int stop) = getStartAndStopVirtualization(() =>
                {
                    return db.RestaurantTables.AsNoTracking().Count(expr);
                }, filter);

                // Example: start 20 and stop 40 give takeValue 20, so the query skips 20 rows and
                // takes the next 20.
                int takeValue = stop - start;

                // The lambda forms of Skip and Take in Entity Framework send start and takeValue
                // as query parameters instead of constants in the SQL.
                query = query.Skip(() => start)
                    .Take(() => takeValue);
            }

            List<RestaurantTableModel> list = new List<RestaurantTableModel>();

            // Each table is mapped separately, and each mapping runs its own Documents query for
            // OpenOrderId, so one list call issues one extra query per row.
            foreach (var curr in query.ToArray())
            {
                list.Add(getRestaurantTable(db, curr));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Uses the same filter expression as the list query, so the count matches the rows that
        /// listing with All would return.
        /// </summary>
        private int getRestaurantTablesCount(DatabaseEntities db, RestaurantTablesFilter filter)
        {
            var expr = getRestaurantTablesFilter(db, filter);
            return db.RestaurantTables.AsNoTracking().Count(expr);
        }

        /// <summary>
        /// Loads one table with its hall included so that _HallName can be filled. It returns null
        /// when the ID does not exist.
        /// </summary>
        private RestaurantTableModel getRestaurantTable(DatabaseEntities db, long id)
        {
            var curr = db.RestaurantTables.AsNoTracking()
                         .Include(i => i.RestaurantHalls)
                         .FirstOrDefault(w => w.ID == id);
            if (curr != null)
            {
                return getRestaurantTable(db, curr);
            }
            return null;
        }

        /// <summary>
        /// Status and Shape are stored as ints and converted to their enums here. DefaultShape uses
        /// the nullable conversion, so an unset default stays null.
        /// </summary>
        private RestaurantTableModel getRestaurantTable(DatabaseEntities db, RestaurantTables curr)
        {
            var model = new RestaurantTableModel
            {
                ID = curr.ID,
                ServerID = curr.ServerID,
                HallId = curr.HallId,
                Table = curr.TableName,
                Description = curr.Description,
                Seats = curr.Seats,
                Enabled = curr.Enabled,
                Status = curr.Status.ToEnum<Common.Enum.RestaurantTableStatus>(),
                PosX = curr.PosX,
                PosY = curr.PosY,
                Width = curr.Width,
                Height = curr.Height,
                Shape = curr.Shape.ToEnum<Common.Enum.TableShape>(),
                Rotation = curr.Rotation,
                DefaultPosX = curr.DefaultPosX,
                DefaultPosY = curr.DefaultPosY,
                DefaultWidth = curr.DefaultWidth,
                DefaultHeight = curr.DefaultHeight,
                DefaultRotation = curr.DefaultRotation,
                DefaultSeats = curr.DefaultSeats,
                DefaultShape = curr.DefaultShape.ToEnumOrNull<Common.Enum.TableShape>(),
                IsTemporary = curr.IsTemporary,
                MergedIntoTableId = curr.MergedIntoTableId,
                HiddenForService = curr.HiddenForService,
                Info = curr.Info,
                FontSize = curr.FontSize,
                FontColor = curr.FontColor,
                FontBold = curr.FontBold,
                FillColor = curr.FillColor,
                BorderColor = curr.BorderColor,
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
                UpdateDate = curr.UpdateDate.ToDateTime(),
            };
            // The hall name is filled only when the hall navigation is already loaded on curr,
            // which the Include calls in this file provide.
            if (curr.RestaurantHalls != null)
            {
                model._HallName = curr.RestaurantHalls.Hall;
            }

            // Looks for an open document of type 8 linked to this table. The query has no
            // ordering, so if several match, which ID comes back is not fixed, and the result is
            // null when none is open.
            model.OpenOrderId = db.Documents.AsNoTracking()
                                    .Where(d => d.TableId == curr.ID && d.Type == 8
                                                && !d.Closed)
                                    .Select(d => (long?)d.ID).FirstOrDefault();

            return model;
        }

        /// <summary>
        /// Same pattern as the hall version: ID 0 inserts, an unknown ID returns null, and the
        /// result is reread through getRestaurantTable.
        /// </summary>
        private RestaurantTableModel addOrUpdateRestaurantTable(DatabaseEntities db, RestaurantTableModel model)
        {
            RestaurantTables curr;
            if (model.ID == 0)
            {
                curr = new RestaurantTables
                {
                    CreatedBy = model.UpdateBy,
                    CreationDate = model.UpdateDate.Ticks
                };
            }
            else
            {
                curr = db.RestaurantTables.FirstOrDefault(t => t.ID == model.ID);
                if (curr == null)
                {
                    return null;
                }
            }

            curr.HallId = model.HallId;
            curr.TableName = model.Table;
            curr.Description = model.Description;
            curr.Seats = model.Seats;
            curr.Enabled = model.Enabled;
            // Enums are stored as ints. This mapping must stay the reverse of the ToEnum calls in
            // getRestaurantTable or values will not round-trip.
            curr.Status = model.Status.ToInt();
            curr.PosX = model.PosX;
            curr.PosY = model.PosY;
            curr.Width = model.Width;
            curr.Height = model.Height;
            curr.Shape = model.Shape.ToInt();
            curr.Rotation = model.Rotation;
            curr.DefaultPosX = model.DefaultPosX;
            curr.DefaultPosY = model.DefaultPosY;
            curr.DefaultWidth = model.DefaultWidth;
            curr.DefaultHeight = model.DefaultHeight;
            curr.DefaultRotation = model.DefaultRotation;
            curr.DefaultSeats = model.DefaultSeats;
            // Keeps null as null instead of converting it, matching ToEnumOrNull on the read side.
            curr.DefaultShape = model.DefaultShape == null ? (int?)null : model.DefaultShape.Value.ToInt();
            curr.IsTemporary = model.IsTemporary;
            // MergedIntoTableId and HiddenForService are copied as given, and nothing here checks
            // that the target table exists.
            curr.MergedIntoTableId = model.MergedIntoTableId;
            curr.HiddenForService = model.HiddenForService;
            curr.Info = model.Info;
            curr.FontSize = model.FontSize;
            curr.FontColor = model.FontColor;
            curr.FontBold = model.FontBold;
            curr.FillColor = model.FillColor;
            curr.BorderColor = model.BorderColor;
            curr.UpdateBy = model.UpdateBy;
            curr.UpdateDate = model.UpdateDate.Ticks;

            if (model.ID == 0)
            {
                db.RestaurantTables.SingleInsert(curr);
            }
            else
            {
                db.RestaurantTables.SingleMerge(curr);
            }

            // The reread also recomputes OpenOrderId and _HallName, which the input model may not
            // have had correct.
            return getRestaurantTable(db, curr.ID);
        }

        /// <summary>
        /// Deletes directly in the database. Like the hall delete, it returns true even when no row
        /// had that ID.
        /// </summary>
        private bool deleteRestaurantTable(DatabaseEntities db, RestaurantTableModel model)
        {
            db.RestaurantTables
                .Where(w => w.ID == model.ID)
                .DeleteFromQuery();
            return true;
        }

        /// <summary>
        /// HallId is the only optional criterion. With a single criterion, IsOrLogic has nothing to
        /// combine it with, so it still acts as a plain condition.
        /// </summary>
        private Expression<Func<RestaurantHallDecorations, bool>> getRestaurantHallDecorationsFilter(DatabaseEntities db, RestaurantHallDecorationsFilter filter)
        {
            Expression<Func<RestaurantHallDecorations, bool>> expr = l => l.ID > 0;

            if (filter.ID != null)
                expr = expr.AndAlso(l => l.ID == filter.ID, false);
            Expression<Func<RestaurantHallDecorations, bool>> crit = null;
            if (filter.HallId != null)
                crit = crit.AndAlso(l => l.HallId == filter.HallId.Value, filter.IsOrLogic);

            return expr.AndAlso(crit);
        }

        /// <summary>
        /// ToArray materializes the entities before the mapping, because a method group such as
        /// getRestaurantHallDecoration cannot be translated by LINQ to Entities and has to run in
        /// memory.
        /// </summary>
        private RestaurantHallDecorationModel[] getRestaurantHallDecorations(DatabaseEntities db, RestaurantHallDecorationsFilter filter)
        {
            var expr = getRestaurantHallDecorationsFilter(db, filter);

            return db.RestaurantHallDecorations.AsNoTracking()
                .Where(expr)
                .ToArray()
                .Select(getRestaurantHallDecoration)
                .ToArray();
        }

        /// <summary>
        /// Pure in-memory mapping with no database access. Type and Shape come from stored ints.
        /// </summary>
        private RestaurantHallDecorationModel getRestaurantHallDecoration(RestaurantHallDecorations curr)
        {
            return new RestaurantHallDecorationModel
            {
                ID = curr.ID,
                ServerID = curr.ServerID,
                HallId = curr.HallId,
                Type = curr.Type.ToEnum<Common.Enum.RestaurantDecorationType>(),
                Shape = curr.Shape.ToEnum<Common.Enum.TableShape>(),
                PosX = curr.PosX,
                PosY = curr.PosY,
                Width = curr.Width,
                Height = curr.Height,
                Rotation = curr.Rotation,
                Info = curr.Info,
                FontSize = curr.FontSize,
                FontColor = curr.FontColor,
                FontBold = curr.FontBold,
                FillColor = curr.FillColor,
                BorderColor = curr.BorderColor,
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
                UpdateDate = curr.UpdateDate.ToDateTime(),
            };
        }

        /// <summary>
        /// Same insert-or-merge pattern as halls and tables. It returns null only when an existing
        /// ID is not found.
        /// </summary>
        private RestaurantHallDecorationModel addOrUpdateRestaurantHallDecoration(DatabaseEntities db, RestaurantHallDecorationModel model)
        {
            RestaurantHallDecorations decoration;
            if (model.ID == 0)
            {
                decoration = new RestaurantHallDecorations
                {
                    CreatedBy = model.UpdateBy,
                    CreationDate = model.UpdateDate.Ticks
                };
            }
            else
            {
                decoration = db.RestaurantHallDecorations.FirstOrDefault(t => t.ID == model.ID);
                if (decoration == null)
                {
                    return null;
                }
            }

            decoration.HallId = model.HallId;
            decoration.Type = model.Type.ToInt();
            decoration.Shape = model.Shape.ToInt();
            decoration.PosX = model.PosX;
            decoration.PosY = model.PosY;
            decoration.Width = model.Width;
            decoration.Height = model.Height;
            decoration.Rotation = model.Rotation;
            decoration.Info = model.Info;
            decoration.FontSize = model.FontSize;
            decoration.FontColor = model.FontColor;
            decoration.FontBold = model.FontBold;
            decoration.FillColor = model.FillColor;
            decoration.BorderColor = model.BorderColor;
            decoration.UpdateBy = model.UpdateBy;
            decoration.UpdateDate = model.UpdateDate.Ticks;

            if (model.ID == 0)
            {
                db.RestaurantHallDecorations.SingleInsert(decoration);
            }
            else
            {
                db.RestaurantHallDecorations.SingleMerge(decoration);
            }

            // First throws if the row cannot be read back, unlike the table and hall paths, which
            // reread through methods that return null in that case.
            return getRestaurantHallDecoration(db.RestaurantHallDecorations.AsNoTracking()
                .First(w => w.ID == decoration.ID));
        }
    }
}
