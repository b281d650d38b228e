/*
 * Serves the Users and Departments queries of DbManager, together with server-link handling for
 * users and suppliers and a supplier lookup by name. Each filter builder turns a filter object
 * into one expression that both the list and the count method reuse, so a page and its total apply
 * the same conditions. Lists are paged in the database, and then each row is mapped through the
 * per-row getUser or getDepartment, which add server links only on a master server. A user is
 * saved in three steps: the user row is merged, its links are synchronized, and the user is
 * reloaded.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Data.SqlClient;
using System.Linq;
using Common.Model.Filter;
using Common;
using Common.Helper;
using DbManager.DbOperatons;
using Common.Helper.Extention;
using DbManager.Interfaces;
using System.Data;
using System.Data.Entity;
using Common.Enum;
using Common.GlobalProperties;
using Z.BulkOperations;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using StandardHelper.Enum;
using StandardHelper;
using Common.Model;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Policy;
using System.Collections.Concurrent;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Common.CommandTrees;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices,
                         IDbInterface,
                         IDbAccountingAccounts, IDbAccountingLeadgerEntry,
                         IDbCashCategories, IDbCap, IDbEvents,
                         IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile,
                         IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry,
                         IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances,
                         IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList,
                         IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant,
                         IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo,
                         IDbServerConfig,
                         IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave,
                         IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation,
                         IDbWarehouse, IDbOnStartup,IDbPriceGroups
    {

        /// <summary>
        /// Makes the stored links of one supplier match model.ServerMaps. Each model entry becomes
        /// a row keyed by its own ID, with SuppliersID forced to entityID. A null ServerMaps makes
        /// Select throw.
        /// </summary>
        private void AddOrUpdateServerMapSuppliers(DatabaseEntities db, SupplierModel model, long entityID)
        {
            var maps = model.ServerMaps.Select(s => new SuppliersServerMap
            {
                ID = s.ID,
                SuppliersID = entityID,
                ServerSlaveID = s.ServerID
            }).ToArray();
            if (maps.Length > 0)
            {
                // BulkSynchronize matches rows by ID, updating those it finds and inserting the
                // rest. The delete-subset option limits removals to rows with the same
                // SuppliersID, so this supplier's links missing from maps are deleted and other
                // suppliers' links are untouched.
                db.SuppliersServerMap.BulkSynchronize(maps, opt =>
                {
                    opt.ColumnPrimaryKeyExpression = k => k.ID;
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.SuppliersID;
                });
            }
            else
            {
                // An empty array leaves no SuppliersID to scope the synchronize by, so removing
                // every link of the supplier is done with a direct DELETE instead.
                db.SuppliersServerMap.Where(w => w.SuppliersID == entityID).DeleteFromQuery();
            }
        }
        /// <summary>
        /// Removes the supplier's AccountingAccounts row and the supplier in one save. The result
        /// is always true; a failure shows up as an exception from the save.
        /// </summary>
        private bool deleteSupplier(DatabaseEntities db, SupplierModel supplierModel)
        {
            var curr = db.Suppliers.FirstOrDefault(u => u.ID == supplierModel.ID);
            db.AccountingAccounts.Remove(curr.AccountingAccounts);
            db.Suppliers.Remove(curr);
            db.BatchSaveChanges();
            return true;
        }
        /// <summary>
        /// Finds a supplier by name, comparing lower-cased Society or ImportsAlias with society, so
        /// "ABC" and "abc" match the same row. When nothing matches, a new supplier with System
        /// audit fields and the given rebilling values is created through addOrUpdateSupplier.
        /// </summary>
        private SupplierModel getSupplier(DatabaseEntities db, string society, bool rebilling, string rebillingNo, long? rebillingFor)
        {
            // The includes bring the linked Suppliers2 record and both accounting accounts back
            // with the supplier in the same query.
            var curr =  db.Suppliers
                .AsNoTracking()
                .Include(s => s.AccountingAccounts)
                .Include(i => i.Suppliers2)
                .Include(i => i.Suppliers2.AccountingAccounts)
                .FirstOrDefault(u => u.Society.ToLower() == society.ToLower() || u.ImportsAlias.ToLower() == society.ToLower());
            if (curr == null)
            {
                var newModel = new SupplierModel
                {
                    Society = society,
                    Rebilling = rebilling,
                    RebillingForId = rebillingFor,
                    RebillingNo = rebillingNo,
                    ImportAlias = society,
                    CreatedBy = "System",
                    CreationDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                    UpdateBy = "System",
                };
                return this.addOrUpdateSupplier(db, newModel);
            }
            else
            {
                // curr was read with AsNoTracking, so this alias is seen only by the model built
                // from it; nothing here writes it for an existing supplier.
                curr.ImportsAlias = society;
                return getSupplier(db, curr);
            }
        }

        private System.Linq.Expressions.Expression<Func<Users, bool>> getUsersFilter(DatabaseEntities db, UsersFilter filter)
        {

            // ID > 0 gives a base expression that every later condition is ANDed onto, so an empty
            // filter returns every row with a positive ID.
            System.Linq.Expressions.Expression<Func<Users, bool>> exp = (l => l.ID > 0);
            if (filter.ID.HasValue)
            {
                exp = exp.AndAlso(l => l.ID == filter.ID.Value);
            }
            if (filter.UserLevel.HasValue)
            {
                // The level is converted to int before the lambda, so the expression compares the
                // column with a plain captured int.
                int userlevel = filter.UserLevel.ToInt();
                exp = exp.AndAlso(l => l.UserLevel == userlevel);
            }

            if (filter.Username != null)
            {
                // Contains becomes a search for the text anywhere in the column. An empty string
                // is not null, so it still adds a condition, one that matches any non-null
                // username.
                exp = exp.AndAlso(l => l.Username.Contains(filter.Username));
            }

            if (filter.Name != null)
            {
                exp = exp.AndAlso(l => l.Name.Contains(filter.Name));
            }

            if (filter.Surname != null)
            {
                exp = exp.AndAlso(l => l.Surname.Contains(filter.Surname));
            }
            return exp;
        }
        private UserModel[] getUsers(DatabaseEntities db, UsersFilter filter)
        {
            var filterExpression = getUsersFilter(db, filter);
            // The count callback lets getStartAndStopVirtualization size the page from the
            // filtered total. The page then holds stop - start rows; for example, start 20 and
            // stop 40 skip 20 users and take 20.
            var (start, stop) = this.getStartAndStopVirtualization(() => db.Users.Count(filterExpression), filter);

            int takeValue = stop - start;
            List<UserModel> result = new List<UserModel>();
            // OrderBy comes before Skip because Entity Framework needs an ordering to skip rows,
            // and it keeps pages stable. The lambda forms of Skip and Take send start and
            // takeValue as query parameters.
            var users = db.Users
                .AsNoTracking()
                .Where(filterExpression)
                .OrderBy(o => o.Username)
                .Skip(() => start)
                .Take(() => takeValue)
                .ToArray();

            // Rows are mapped one by one through getUser, so the result keeps the Username order.
            foreach (var curr in users)
            {
                result.Add(getUser(db, curr));
            }
            return result.ToArray();
        }
        private int getUsersCount(DatabaseEntities db, UsersFilter filter)
        {
            var filterExpression = getUsersFilter(db, filter);
            return db.Users.AsNoTracking().Count(filterExpression);
        }
        private UserModel getUser(DatabaseEntities db, long id)
        {
            // Zero is treated as no user and returns null without a query.
            if (id == 0)
            {
                return null;
            }
            var query = db.Users.Where(u => u.ID == id);
            // Server links are loaded only on a master, matching getUser(Users), which reads
            // UsersServerMap only there.
            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
            {
                query = query.Include(i => i.UsersServerMap);
            }
            var curr = query.AsNoTracking()
                   .FirstOrDefault(); ;

            return getUser(db, curr);
        }
        private UserModel getUser(DatabaseEntities db, Users curr)
        {
            if (curr == null)
            {
                return null;
            }
            // A null CashPriviledges column maps to the zero value of CashPriviledge. CreationDate
            // and UpdateDate are stored as tick counts and converted back with ToDateTime.
            UserModel userModel = new UserModel
            {
                ID = curr.ID,
                ServerID = curr.ServerID,
                UserLevel = curr.UserLevel.ToEnum<UserLevel>(),
                Username = curr.Username,
                Password = curr.Password,
                Name = curr.Name,
                Surname = curr.Surname,
                Cell = curr.Cell,
                Email = curr.Email,
                Info = curr.Info,
                CashPriviledges = curr.CashPriviledges.ToEnumOrNull<CashPriviledge>() ?? 0,
                MaxIncrementOperator = curr.MaxIncrementOperator,
                MaxDiscountOperator = curr.MaxDiscountOperator,
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateDate = curr.UpdateDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
            };
            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
            {
                List<ServerMapModel> serverMaps = new List<ServerMapModel>();
                foreach (var item in curr.UsersServerMap)
                {
                    // Each link becomes a ServerMapModel with its own row ID, the user's ID as
                    // EntityID and the slave server id as ServerID.
                    serverMaps.Add(new ServerMapModel
                    {
                        ID = item.ID,
                        EntityID = curr.ID,
                        ServerID = item.ServerSlaveID,
                    });
                }
                userModel.ServerMaps = serverMaps.ToArray();
            }
            return userModel;
        }
        private UserModel getUser(DatabaseEntities db, string username)
        {
            // Usernames are matched case-insensitively by lower-casing both sides, and the first
            // match wins.
            var curr = db.Users.AsNoTracking().FirstOrDefault(u => u.Username.ToLower() == username.ToLower());
            return getUser(db, curr);
        }

        private UserModel addOrUpdateUser(DatabaseEntities db, UserModel currModel)
        {

            Users curr;
            // An ID of 0 means a new user. Its CreationDate and CreatedBy come from the model's
            // UpdateDate and UpdateBy, so a new user starts with equal creation and update stamps.
            if (currModel.ID == 0)
            {
                curr = new Users()
                {
                    CreationDate = currModel.UpdateDate.Ticks,
                    CreatedBy = currModel.UpdateBy,
                };
                db.Users.Add(curr);
            }
            else
            {
                // For an existing ID the entity is loaded with tracking, and every field below is
                // overwritten from the model, Password included.
                curr = db.Users.Where(u => u.ID == currModel.ID).FirstOrDefault();
            }

            curr.UserLevel = currModel.UserLevel.ToInt();
            curr.Username = currModel.Username;
            curr.Password = currModel.Password;
            curr.Name = currModel.Name;
            curr.Surname = currModel.Surname;
            curr.Cell = currModel.Cell;
            curr.Email = currModel.Email;
            curr.Info = currModel.Info;
            curr.CashPriviledges = currModel.CashPriviledges.ToIntOrNull();
            curr.MaxDiscountOperator = currModel.MaxDiscountOperator;
            curr.MaxIncrementOperator = currModel.MaxIncrementOperator;
            curr.UpdateDate = currModel.UpdateDate.Ticks;
            curr.UpdateBy = currModel.UpdateBy;
            // SingleMerge writes this one entity. curr.ID afterwards keys both the link sync and
            // the reload, so the order merge, links, reload has to stay.
            db.Users.SingleMerge(curr);

            AddOrUpdateServerMapUsers(db, currModel, curr.ID);

            // Reloading by ID returns the stored state rather than the input model, with links on
            // a master.
            return getUser(db, curr.ID);
        }

        private void AddOrUpdateServerMapUsers(DatabaseEntities db, UserModel model, long entityID)
        {
            var maps = model.ServerMaps.Select(s => new UsersServerMap
            {
                ID = s.ID,
                UsersID = entityID,
                ServerSlaveID = s.ServerID
            }).ToArray();
            if (maps.Length > 0)
            {
                db.UsersServerMap.BulkSynchronize(maps, opt =>
                {
                    opt.ColumnPrimaryKeyExpression = k => k.ID;
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.UsersID;
                });
            }
            else
            {
                db.UsersServerMap.Where(w => w.UsersID == entityID).DeleteFromQuery();
            }
        }
        /// <summary>
        /// Always returns true; the row is removed through the context and written by
        /// BatchSaveChanges.
        /// </summary>
        private bool deleteUser(DatabaseEntities db, UserModel userModel)
        {
            var curr = db.Users.FirstOrDefault(u => u.ID == userModel.ID);
            db.Users.Remove(curr);
            db.BatchSaveChanges();
            return true;
        }

        private System.Linq.Expressions.Expression<Func<Departments, bool>> getDepartmentFilter(DatabaseEntities db, DepartmentFilter filter)
        {
            // Same base expression as getUsersFilter, so an empty filter returns all departments
            // with a positive ID.
            System.Linq.Expressions.Expression<Func<Departments, bool>> exp = (l => l.ID > 0);
            if (filter.ID.HasValue)
            {
                exp = exp.AndAlso(l => l.ID == filter.ID);
            }
            if (filter.DepartmentId.HasValue)
            {
                exp = exp.AndAlso(l => l.DepartmentId == filter.DepartmentId);
            }

            // IsNullOrEmpties skips both null and empty text. The Username check in getUsersFilter
            // skips only null.
            if (!filter.Department.IsNullOrEmpties())
            {
                exp = exp.AndAlso(l => l.Department.Contains(filter.Department));
            }

            // The ticket flags are compared only when set in the filter, so a null flag leaves
            // that column unfiltered.
            if (filter.EnabledTicket != null)
            {
                exp = exp.AndAlso(l => l.EnabledTicket == filter.EnabledTicket);
            }

            if (filter.EnabledTicketDiscount != null)
            {
                exp = exp.AndAlso(l => l.EnabledTicketDiscount == filter.EnabledTicketDiscount);
            }
            return exp;
        }
        private DepartmentModel[] getDepartments(DatabaseEntities db, DepartmentFilter filter)
        {
            var filterExpression = getDepartmentFilter(db, filter);
            // Paging works as in getUsers, with the count taken from the same filter expression.
            var (start, stop) = this.getStartAndStopVirtualization(() => db.Departments.AsNoTracking().Count(filterExpression), filter);

            int takeValue = stop - start;
            List<DepartmentModel> result = new List<DepartmentModel>();
            var departments = db.Departments
                .AsNoTracking()
                .Where(filterExpression)
                .OrderBy(o => o.Department)
                .Skip(() => start)
                .Take(() => takeValue)
                .ToArray();

            foreach (var curr in departments)
            {
                result.Add(getDepartment(db, curr));
            }
            return result.ToArray();
        }
        private int getDepartmentsCount(DatabaseEntities db, DepartmentFilter filter)
        {
            var filterExpression = getDepartmentFilter(db, filter);
            int count = db.Departments.AsNoTracking().Count(filterExpression);
            return count;
        }
        private DepartmentModel getDepartment(DatabaseEntities db, long id)
        {
            if (id == 0)
            {
                return null;
            }
            var query = db.Departments.Where(u => u.ID == id);
            // Links are included only on a master, because getDepartment(Departments) reads
            // DepartmentsServerMap only there.
            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
            {
                query = query.Include(i => i.DepartmentsServerMap);
            }
            var curr = query.AsNoTracking().FirstOrDefault();
            return getDepartment(db, curr);
        }
        private DepartmentModel getDepartment(DatabaseEntities db, Departments curr)
        {
            if (curr == null)
            {
                return null;
            }

            // Null ticket and HT flags map to false. ItemType, ItemSellType and CostEnhancement go
            // through int to a nullable enum, so a null column stays null.
            DepartmentModel departmentModel = new DepartmentModel
            {
                ID = curr.ID,
                ServerID = curr.ServerID,
                DepartmentID = curr.DepartmentId,
                Department = curr.Department,
                EnabledTicket = curr.EnabledTicket ?? false,
                EnabledTicketDiscount = curr.EnabledTicketDiscount ?? false,
                ItemsType = curr.ItemType.ToIntOrNull().ToEnumOrNull<ItemsType>(),
                ItemSellType = curr.ItemSellType.ToIntOrNull().ToEnumOrNull<SellType>(),
                CostEnhancement = curr.CostEnhancement.ToIntOrNull().ToEnumOrNull<CostEnhancement>(),
                CostEnhancementParam = curr.CostEnhancementParam,
                ViewPriceHT= curr.ViewPriceHT ?? false,
            };
            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
            {
                List<ServerMapModel> serverMaps = new List<ServerMapModel>();
                // Each link becomes a ServerMapModel with its row ID, the department's ID as
                // EntityID and the slave server id.
                foreach (var item in curr.DepartmentsServerMap)
                {
                    serverMaps.Add(new ServerMapModel
                    {
                        ID = item.ID,
                        EntityID = curr.ID,
                        ServerID = item.ServerSlaveID,
                    });
                }
                departmentModel.ServerMaps = serverMaps.ToArray();
            }
            return departmentModel;
        }
    }
}
