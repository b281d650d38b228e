/*
 * Reads, lists, counts, saves and deletes postal code (CAP) records and groups for the partial
 * DbManager, always against a DatabaseEntities context passed in by the caller. Group queries
 * start from a single predicate built by getGroupsFilter, which both the paged list and the count
 * use. Entity rows are mapped into GroupsModel and GroupLinesModel objects. Saving a group upserts
 * the header first, then synchronizes its lines and server maps against the new ID, and finally
 * reloads the complete group. Server map data is read and mapped only when the global server type
 * is Single.
 */
using DbManager.DbOperatons;
using Common;
using Common.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Helper.Extention;
using DbManager.Interfaces;
using System.Data.Entity;
using Common.Helper;
using Common.GlobalProperties;

namespace DbManager
{
    public partial class DbManager :
        IDbInterface,
        IDbAccountingAccounts,
        IDbAccountingLeadgerEntry,
        IDbCashCategories,
        IDbCap,
        IDbEvents,
        IDbCoupons,
        IDbGroups,
        IDbItemVariant,
        IDbMobile,
        IDbPointFidelityLeadgerEntry,
        IDbPaymentLeadgerEntry,
        IDbItemValueLeadgerEntry,
        IDbItemLeadgerEntry,
        IDbBalances,
        IDbCashBarrier,
        IDbCustomers,
        IDbDocuments,
        IDbItemList,
        IDbNumerations,
        IDbItems,
        IDbItemsCategories,
        IDbRestaurantIngredients,
        IDbRestaurant,
        IDbLogin,
        IDbOrder,
        IDbPayment,
        IDbRates,
        IDbPaymentTypes,
        IDbSellPromo,
        IDbServerConfig,
        IDbAdvancedStatistics,
        IDbSuppliers,
        IDbUser,
        IDbDepartment,
        IDbPaymentMethods,
        IDbImportsBuffer,
        IDbServerSlave,
        IDbGiftCards,
        IDbScheduledExecution,
        IDbTicketsType,
        IDbVat,
        IDbLettureIa,
        IDbRestaurantDevices,
        IDbAvvisi,
        IDbViews,
        IDbNation,
        IDbWarehouse,
        IDbOnStartup,        
        IDbPriceGroups
    {
        #region CapTable
        /// <summary>
        /// Upserts a CAP record: an ID of 0 builds a new entity, any other ID loads the stored row
        /// untracked, copies the five fields onto it, and lets SingleMerge decide between insert
        /// and update. The returned model comes from getCap, so it reflects the row as saved.
        /// </summary>
        private CapTableModel addOrUpdateCap(DatabaseEntities db, CapTableModel capTableModel)
        {
            CapTable capTable;
            if (capTableModel.ID == 0)
                capTable = new CapTable();
            else
                capTable = db.CapTable.AsNoTracking().FirstOrDefault(u => u.ID == capTableModel.ID);
            capTable.Nation = capTableModel.Nation;
            capTable.CAP = capTableModel.CAP;
            capTable.City = capTableModel.City;
            capTable.Region = capTableModel.Region;
            capTable.Province = capTableModel.Province;
            db.CapTable.SingleMerge(capTable);
            return getCap(db, capTable);
        }

        /// <summary>
        /// Deletes by ID straight in the database through DeleteFromQuery, without loading the
        /// entity, and returns true whether or not a row matched.
        /// </summary>
        private bool deleteCap(DatabaseEntities db, CapTableModel capTableModel)
        {
            db.CapTable.Where(w => w.ID == capTableModel.ID).DeleteFromQuery();
            return true;
        }
        #endregion
        
        #region Groups

        /// <summary>
        /// Builds the shared predicate for getGroups and getGroupsCount, so a page and its total
        /// always use the same conditions. The base condition keeps rows with a positive ID of the
        /// requested group type. Each optional filter value adds one more AND condition.
        /// </summary>
        private System.Linq.Expressions.Expression<Func<Groups, bool>> getGroupsFilter(
            DatabaseEntities db, Common.Model.Filter.GroupsFilter filter)
        {
            var predicator = (System.Linq.Expressions.Expression<Func<Groups, bool>>)
                (l => l.ID > 0 && l.GroupType == (int)filter.GroupsType);
            if (filter.ID.HasValue)
                predicator = predicator.AndAlso(l => l.ID == filter.ID.Value);
            // The name match is a case-insensitive substring test, for example "bev" matches
            // "Beverages". The code match further down is a case-insensitive exact comparison.
            if (!filter.GroupName.IsNullOrEmpties())
                predicator = predicator.AndAlso(l => l.GroupName.ToLower().Contains(filter.GroupName.ToLower()));
            if (!filter.GroupCode.IsNullOrEmpties())
                predicator = predicator.AndAlso(l => l.GroupCode.ToLower() == filter.GroupCode.ToLower());
            if (filter.ToSend.HasValue)
                predicator = predicator.AndAlso(l => l.ToSend == filter.ToSend);
            return predicator;
        }

        private GroupsModel[] getGroups(DatabaseEntities db, Common.Model.Filter.GroupsFilter filter)
        {
            // The count closure is handed to getStartAndStopVirtualization, which returns the
            // start and stop indexes of the page to fetch.
            var predicator = getGroupsFilter(db, filter);
            (int start, int stop) = getStartAndStopVirtualization(() =>
                {
                    return db.Groups.AsNoTracking().Count(predicator);
                }, filter);
            List<GroupsModel> model = new List<GroupsModel>();
            // Page size is stop minus start: for example start 20 and stop 40 skip 20 rows and
            // take 20.
            var takeValue = stop - start;
            var current = db.Groups.AsNoTracking().Where(predicator);
            // The Includes load the lines and every entity they can point to, because
            // getGroupLines reads the code and description from those navigation properties.
            if (filter.WithLine)
                current = current.Include(i => i.GroupLines)
                        .Include(i => i.GroupLines.Select(s => s.Items))
                        .Include(i => i.GroupLines.Select(s => s.Suppliers))
                        .Include(i => i.GroupLines.Select(s => s.Customers))
                        .Include(i => i.GroupLines.Select(s => s.Departments))
                        .Include(i => i.GroupLines.Select(s => s.RestaurantIngredients));
            // Ordering by descending ID puts the newest groups first and gives Skip/Take a stable
            // order. The lambda forms of Skip and Take let EF6 pass the values as query parameters
            // instead of constants.
            current = current.OrderByDescending(o => o.ID).Skip(() => start).Take(() => takeValue);
            foreach (Groups curr in current.ToArray())
            {
                model.Add(getGroups(db, curr));
                // Lines are attached to the model just added, so they are only present when the
                // same WithLine flag also triggered the Includes.
                if (filter.WithLine)
                    model.Last().GroupLinesModel = getGroupLines(db, curr.GroupLines.ToArray());
            }
            return model.ToArray();
        }

        /// <summary>
        /// Counts with the same predicate as getGroups but without paging.
        /// </summary>
        private int getGroupsCount(DatabaseEntities db, Common.Model.Filter.GroupsFilter filter)
        {
            var predicator = getGroupsFilter(db, filter);
            return db.Groups.AsNoTracking().Count(predicator);
        }

        private GroupsModel getGroup(DatabaseEntities db, long id, bool withLine)
        {
            // An ID of 0 means no saved group and returns null without querying.
            if (id == 0) return null;
            var current = db.Groups.Where(u => u.ID == id);
            if (withLine)
                current = current.Include(i => i.GroupLines)
                        .Include(i => i.GroupLines.Select(s => s.Items))
                        .Include(i => i.GroupLines.Select(s => s.Suppliers))
                        .Include(i => i.GroupLines.Select(s => s.Customers))
                        .Include(i => i.GroupLines.Select(s => s.Departments))
                        .Include(i => i.GroupLines.Select(s => s.RestaurantIngredients));
            // Server maps are included only in Single mode, matching the condition under which the
            // mapper in getGroups reads them.
            if (GlobalServerProperty.Instance().ServerType == Common.Enum.ServerType.Single)
                current = current.Include(i => i.GroupsServerMap);
            var curr = current.AsNoTracking().FirstOrDefault();
            var model = getGroups(db, curr);
            // When no row is found, curr and model are both null, so lines are mapped only for an
            // existing row.
            if (withLine && curr != null)
                model.GroupLinesModel = getGroupLines(db, curr.GroupLines.ToArray());
            return model;
        }

        /// <summary>
        /// Maps an entity to a GroupsModel and passes null through. A missing UpdateDate, stored as
        /// ticks, falls back to the current time.
        /// </summary>
        private GroupsModel getGroups(DatabaseEntities db, Groups curr)
        {
            if (curr == null)
                return null;
            var model = new GroupsModel(curr.GroupType.ToEnum<Common.Enum.GroupsType>())
            {
                ID = curr.ID,
                ServerID = curr.ServerID,
                GroupName = curr.GroupName,
                ToSend = curr.ToSend,
                GroupCode = curr.GroupCode,
                GroupsType = curr.GroupType.ToEnum<Common.Enum.GroupsType>(),
                NumerationID = curr.NumerationID,
                UpdateDate = curr.UpdateDate.ToDatetimeOrNull() ?? DateTime.Now,
            };
            // ServerMaps is filled only in Single mode. In other modes it keeps whatever default
            // GroupsModel gives it.
            if (GlobalServerProperty.Instance().ServerType == Common.Enum.ServerType.Single)
            {
                List<ServerMapModel> serverMap = new List<ServerMapModel>();
                foreach (var map in curr.GroupsServerMap)
                {
                    serverMap.Add(new ServerMapModel()
                    {
                        ID = map.ID,
                        EntityID = curr.ID,
                        ServerID = map.ServerSlaveID
                    });
                }
                model.ServerMaps = serverMap.ToArray();
            }
            return model;
        }

        /// <summary>
        /// Each line carries one foreign key, and the first non-null one is tested in this order:
        /// item, customer, supplier, department, ingredient. That key decides the element ID and
        /// its description. Only items and ingredients also supply an ElementCode.
        /// </summary>
        private List<GroupLinesModel> getGroupLines(DatabaseEntities db, IEnumerable<GroupLines> groupsLines)
        {
            List<GroupLinesModel> groupLines = new List<GroupLinesModel>();
            foreach (var lines in groupsLines)
            {
                GroupLinesModel lineModel = null;
                if (lines.ItemID.HasValue)
                {
                    lineModel = new GroupLinesModel()
                    {
                        ID = lines.ID,
                        ElementID = lines.ItemID.Value,
                        ElementCode = lines.Items.ItemCode,
                        ElementDescription = lines.Items.Description
                    };
                }
                else if (lines.CustomerID.HasValue)
                {
                    lineModel = new GroupLinesModel()
                    {
                        ID = lines.ID,
                        ElementID = lines.CustomerID.Value,
                        ElementDescription = lines.Customers.Customer
                    };
                }
                else if (lines.SupplierID.HasValue)
                {
                    lineModel = new GroupLinesModel()
                    {
                        ID = lines.ID,
                        ElementID = lines.SupplierID.Value,
                        ElementDescription = lines.Suppliers.Society
                    };
                }
                else if (lines.DepartmentID.HasValue)
                {
                    lineModel = new GroupLinesModel()
                    {
                        ID = lines.ID,
                        ElementID = lines.DepartmentID.Value,
                        ElementDescription = lines.Departments.Department
                    };
                }
                else if (lines.IngredientID.HasValue)
                {
                    lineModel = new GroupLinesModel()
                    {
                        ID = lines.ID,
                        ElementID = lines.IngredientID.Value,
                        ElementCode = lines.RestaurantIngredients.Code,
                        ElementDescription = lines.RestaurantIngredients.Ingredient
                    };
                }
                // A line with none of the five keys set is skipped, not added empty.
                if (lineModel != null)
                    groupLines.Add(lineModel);
            }
            return groupLines.ToList();
        }

        private GroupsModel addOrUpdateGroups(DatabaseEntities db, GroupsModel groupsModel)
        {
            // The name must be unique across all groups, of every type, other than the one being
            // saved. For a new group with ID 0, every existing row counts.
            if (db.Groups.AsNoTracking().Any(w => w.GroupName == groupsModel.GroupName && w.ID != groupsModel.ID))
                throw new Exception($"Group {groupsModel.GroupName} already exists.");
            Groups groups;
            // GroupType is set only on creation. An existing group keeps its stored type, even
            // though the lines below are mapped using the model's type.
            if (groupsModel.ID == 0)
                groups = new Groups() { GroupType = groupsModel.GroupsType.ToInt() };
            else
                groups = db.Groups.AsNoTracking().Where(u => u.ID == groupsModel.ID).FirstOrDefault();
            groups.GroupName = groupsModel.GroupName;
            groups.GroupCode = groupsModel.GroupCode;
            groups.NumerationID = groupsModel.NumerationID;
            groups.ToSend = groupsModel.ToSend;
            // The date is stored as ticks, which getGroups turns back into a DateTime.
            groups.UpdateDate = groupsModel.UpdateDate.Ticks;
            // SingleMerge inserts or updates the header, and groups.ID is then used as the foreign
            // key for the lines and server maps, so this has to run first.
            db.Groups.SingleMerge(groups);
            List<GroupLines> groupLines = new List<GroupLines>();
            foreach (var lines in groupsModel.GroupLinesModel)
            {
                // Every foreign key starts as null so that only the column matching the group type
                // is set. A group type outside the five handled leaves all of them null.
                GroupLines line = new GroupLines()
                {
                    ID = lines.ID,
                    GroupsID = groups.ID,
                    CustomerID = null,
                    SupplierID = null,
                    ItemID = null,
                    DepartmentID = null,
                    IngredientID = null
                };
                if (groupsModel.GroupsType == Common.Enum.GroupsType.Items)
                    line.ItemID = lines.ElementID;
                else if (groupsModel.GroupsType == Common.Enum.GroupsType.Suppliers)
                    line.SupplierID = lines.ElementID;
                else if (groupsModel.GroupsType == Common.Enum.GroupsType.Customes)
                    line.CustomerID = lines.ElementID;
                else if (groupsModel.GroupsType == Common.Enum.GroupsType.Departments)
                    line.DepartmentID = lines.ElementID;
                else if (groupsModel.GroupsType == Common.Enum.GroupsType.Ingredients)
                    line.IngredientID = lines.ElementID;
                groupLines.Add(line);
            }
            // BulkSynchronize, with its delete scope limited to GroupsID, inserts new lines,
            // updates existing ones and deletes this group's lines that are missing from the list,
            // leaving other groups' lines alone. An empty list supplies no GroupsID to scope by,
            // so the group's lines are deleted explicitly instead.
            if (groupLines.Any())
                db.GroupLines.BulkSynchronize(groupLines, c => c.ColumnSynchronizeDeleteKeySubsetExpression = o => o.GroupsID);
            else
                db.GroupLines.Where(w => w.GroupsID == groups.ID).DeleteFromQuery();
            addOrUpdateServerMapGroups(db, groupsModel, groups.ID);
            // Reloads with lines, so callers get the stored IDs and element descriptions.
            return getGroup(db, groups.ID, true);
        }

        /// <summary>
        /// Brings the group's server map rows in line with model.ServerMaps, following the same
        /// synchronize-or-delete pattern as the lines. A map with ID 0 becomes an insert, and rows
        /// no longer listed for this group are removed.
        /// </summary>
        private void addOrUpdateServerMapGroups(DatabaseEntities db, GroupsModel model, long entityID)
        {
            var serverMap = model.ServerMaps.Select(s => new GroupsServerMap()
            {
                ID = s.ID,
                GroupsID = entityID,
                ServerSlaveID = s.ServerID
            }).ToArray();
            if (serverMap.Any())
                db.GroupsServerMap.BulkSynchronize(serverMap, (opt) =>
                {
                    opt.ColumnPrimaryKeyExpression = k => k.ID;
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.GroupsID;
                });
            else
                db.GroupsServerMap.Where(w => w.GroupsID == entityID).DeleteFromQuery();
        }

        /// <summary>
        /// Deletes the group row by query without loading it, and returns true even when no row
        /// matched.
        /// </summary>
        private bool deleteGroups(DatabaseEntities db, long groupID)
        {
            db.Groups.Where(u => u.ID == groupID).DeleteFromQuery();
            return true;
        }
        #endregion
    }
}
