/*
 * Links records of one chosen kind to slave servers and marks those records so they sync again.
 * assignServerSlave takes an open context and picks a map table and a record table by EntityType.
 * It then runs three steps in a fixed order: it reads the existing links for the given ids once,
 * builds the missing id-server pairs in memory and bulk-inserts them, and finally sets one shared
 * UpdateDate stamp on the records with a single set-based update. All work goes through the passed
 * DatabaseEntities, and failures come back as false rather than as exceptions.
 */
namespace DbManager
{
    using Common.Enum;
    using Common.Helper;
    using global::DbManager.DbOperatons;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using Z.EntityFramework.Plus;

    public partial class DbManager
    {
        #region Server Slave

        /// <summary>
        /// Links every non-null id in entityIds to every server in serverIds, adding only pairs
        /// that are not already stored. It then stamps the matching master records with a new
        /// UpdateDate so they sync again. Returns true when the kind is handled and no exception
        /// was raised. Returns false for an unsupported kind or on any exception, which is logged
        /// rather than thrown. For example, 3 ids and 2 servers with one pair already stored insert
        /// 5 rows.
        /// </summary>
        private bool assignServerSlave(DatabaseEntities db, EntityType entityType, long?[] entityIds, long[] serverIds)
        {
            // The try wraps the whole switch, so an error in the read, the insert or the stamp of
            // any case ends in the catch below. A null serverIds array, for instance, throws as
            // soon as a non-null id reaches an inner loop, and the caller then sees false.
            try
            {
                // now is read from the local clock and used only to derive updateDate, so the
                // stamp follows the machine's time zone.
                DateTime now = System.DateTime.Now;
                // One tick value is taken before the switch, so every record touched in this call
                // gets the same stamp. Ticks count 100-nanosecond steps from 0001-01-01 in local
                // time, so one second adds 10,000,000.
                long updateDate = now.Ticks;
                // Each case names its own map set, its own key column in that set and its own
                // record set. Nothing is shared between cases except updateDate and the two input
                // arrays, so adding a kind means adding a full case.
                switch (entityType)
                {
                    // Each case below follows the same steps with its own map table and record
                    // table.
                    case EntityType.Balances:
                        {
                            // map collects only pairs that are missing. It ends up empty when
                            // every pair already exists or every id is null, and BulkInsert is
                            // still called with it.
                            var map = new List<BalancesServerMap>();
                            // Existing links for these ids are read once and kept in memory, so
                            // the duplicate check inside the loops sends no further queries.
                            // AsNoTracking is used because these rows are only compared, never
                            // edited. entityIds.Contains is sent to the database as an IN list.
                            var existsMapsForEntityTypeTypeByIds = db.BalancesServerMap.AsNoTracking().Where(w => entityIds.Contains(w.BalancesID)).ToArray();
                            // Ids are visited in array order and each is paired with the servers
                            // in serverIds order, so map rows are built in that order.
                            foreach (var entityId in entityIds)
                            {
                                // A null id is skipped here, so it gets no link. It still takes
                                // part in the Contains filters of the queries.
                                if (!entityId.HasValue) continue;
                                // Worked example: with entityIds {5, null, 7}, serverIds {1, 2}
                                // and stored link (5, 1), id 5 yields (5, 2), null is skipped, and
                                // id 7 yields (7, 1) and (7, 2), so map holds three rows.
                                foreach (long serverId in serverIds)
                                {
                                    // The check compares only against links stored before this
                                    // call, not against pairs already added to map in this loop.
                                    // Callers therefore pass distinct ids in both arrays, or a
                                    // repeated pair is added twice. The check scans the whole
                                    // array for every pair, so the work grows with ids × servers ×
                                    // existing links.
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.BalancesID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    // entityId.Value cannot throw here because nulls were skipped
                                    // above. The server id is stored exactly as given, and this
                                    // method does not look it up before inserting.
                                    map.Add(new BalancesServerMap { BalancesID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            // BulkInsert writes map straight to the database without SaveChanges.
                            db.BalancesServerMap.BulkInsert(map);
                            // The stamp runs only after the insert, so records are marked as
                            // changed only once their links are stored. If the insert throws,
                            // control goes to the catch and the records keep their old UpdateDate.
                            // UpdateFromQuery runs a single UPDATE in the database without loading
                            // the rows. Entities this context already tracks keep their old
                            // UpdateDate in memory. Every listed id is stamped, including ids
                            // whose links all existed already.
                            db.Balances
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new Balances { UpdateDate = updateDate });
                        }
                        // break is reached only after both the insert and the stamp have run.
                        // Control then goes to the return true after the switch.
                        break;
                    // Same three steps as Balances: links are read and matched on CashBarrierID,
                    // new pairs are bulk-inserted, then CashBarrier rows with those IDs get the
                    // shared stamp.
                    case EntityType.CashBarrier:
                        {
                            var map = new List<CashBarrierServerMap>();
                            // Only links whose CashBarrierID is in entityIds are read, so links of
                            // other records never take part in the duplicate check.
                            var existsMapsForEntityTypeTypeByIds = db.CashBarrierServerMap.AsNoTracking().Where(w => entityIds.Contains(w.CashBarrierID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.CashBarrierID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new CashBarrierServerMap { CashBarrierID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.CashBarrierServerMap.BulkInsert(map);
                            db.CashBarrier
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new CashBarrier { UpdateDate = updateDate });
                        }
                        break;
                    // Here the link column is the singular CashCategoryID, while the map set and
                    // the record set both use CashCategories.
                    case EntityType.CashCategories:
                        {
                            var map = new List<CashCategoriesServerMap>();
                            var existsMapsForEntityTypeTypeByIds = db.CashCategoriesServerMap.AsNoTracking().Where(w => entityIds.Contains(w.CashCategoryID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    // The lifted comparison CashCategoryID == entityId is true
                                    // only when entityId holds that exact value, which it always
                                    // does here since nulls were skipped.
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.CashCategoryID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new CashCategoriesServerMap { CashCategoryID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.CashCategoriesServerMap.BulkInsert(map);
                            db.CashCategories
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new CashCategories { UpdateDate = updateDate });
                        }
                        break;
                    // Links are matched on RestaurantIngredientID, and the stamp goes to
                    // RestaurantIngredients rows with the listed IDs.
                    case EntityType.RestaurantIngredients:
                        {
                            var map = new List<RestaurantIngredientsServerMap>();
                            var existsMapsForEntityTypeTypeByIds = db.RestaurantIngredientsServerMap.AsNoTracking().Where(w => entityIds.Contains(w.RestaurantIngredientID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.RestaurantIngredientID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new RestaurantIngredientsServerMap { RestaurantIngredientID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.RestaurantIngredientsServerMap.BulkInsert(map);
                            db.RestaurantIngredients
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new RestaurantIngredients { UpdateDate = updateDate });
                        }
                        break;
                    // Customers links are matched on CustomersID; the new rows fill that same
                    // column, and the stamp goes to Customers by ID.
                    case EntityType.Customers:
                        {
                            var map = new List<CustomersServerMap>();
                            var existsMapsForEntityTypeTypeByIds = db.CustomersServerMap.AsNoTracking().Where(w => entityIds.Contains(w.CustomersID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.CustomersID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new CustomersServerMap { CustomersID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.CustomersServerMap.BulkInsert(map);
                            db.Customers
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new Customers { UpdateDate = updateDate });
                        }
                        break;
                    // Departments links are matched and filled on DepartmentsID, and the stamp
                    // goes to Departments by ID.
                    case EntityType.Departments:
                        {
                            var map = new List<DepartmentsServerMap>();
                            var existsMapsForEntityTypeTypeByIds = db.DepartmentsServerMap.AsNoTracking().Where(w => entityIds.Contains(w.DepartmentsID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.DepartmentsID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new DepartmentsServerMap { DepartmentsID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.DepartmentsServerMap.BulkInsert(map);
                            db.Departments
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new Departments { UpdateDate = updateDate });
                        }
                        break;
                    // The link column is ItemCategoryID, while both sets are named
                    // ItemsCategories; the stamp matches ItemsCategories rows by ID.
                    case EntityType.ItemsCategories:
                        {
                            var map = new List<ItemsCategoriesServerMap>();
                            var existsMapsForEntityTypeTypeByIds = db.ItemsCategoriesServerMap.AsNoTracking().Where(w => entityIds.Contains(w.ItemCategoryID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.ItemCategoryID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new ItemsCategoriesServerMap { ItemCategoryID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.ItemsCategoriesServerMap.BulkInsert(map);
                            db.ItemsCategories
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new ItemsCategories { UpdateDate = updateDate });
                        }
                        break;
                    // PaymentMethods links are matched and filled on PaymentMethodsID, and the
                    // stamp goes to PaymentMethods by ID.
                    case EntityType.PaymentMethods:
                        {
                            var map = new List<PaymentMethodsServerMap>();
                            var existsMapsForEntityTypeTypeByIds = db.PaymentMethodsServerMap.AsNoTracking().Where(w => entityIds.Contains(w.PaymentMethodsID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.PaymentMethodsID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new PaymentMethodsServerMap { PaymentMethodsID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.PaymentMethodsServerMap.BulkInsert(map);
                            db.PaymentMethods
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new PaymentMethods { UpdateDate = updateDate });
                        }
                        break;
                    // PaymentTypes links are matched and filled on PaymentTypesID, and the stamp
                    // goes to PaymentTypes by ID.
                    case EntityType.PaymentTypes:
                        {
                            var map = new List<PaymentTypesServerMap>();
                            var existsMapsForEntityTypeTypeByIds = db.PaymentTypesServerMap.AsNoTracking().Where(w => entityIds.Contains(w.PaymentTypesID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.PaymentTypesID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new PaymentTypesServerMap { PaymentTypesID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.PaymentTypesServerMap.BulkInsert(map);
                            db.PaymentTypes
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new PaymentTypes { UpdateDate = updateDate });
                        }
                        break;
                    // The map table is PriceGroupServerMap, but the records being stamped are in
                    // PriceGroups.
                    case EntityType.PriceGroup:
                        {
                            var map = new List<PriceGroupServerMap>();
                            // The existing-link read filters on PriceGroupID, the same column the
                            // new rows fill below.
                            var existsMapsForEntityTypeTypeByIds = db.PriceGroupServerMap.AsNoTracking().Where(w => entityIds.Contains(w.PriceGroupID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.PriceGroupID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new PriceGroupServerMap { PriceGroupID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.PriceGroupServerMap.BulkInsert(map);
                            db.PriceGroups
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new PriceGroups { UpdateDate = updateDate });
                        }
                        break;
                    // Suppliers links are matched and filled on SuppliersID, and the stamp goes to
                    // Suppliers by ID.
                    case EntityType.Suppliers:
                        {
                            var map = new List<SuppliersServerMap>();
                            var existsMapsForEntityTypeTypeByIds = db.SuppliersServerMap.AsNoTracking().Where(w => entityIds.Contains(w.SuppliersID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.SuppliersID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new SuppliersServerMap { SuppliersID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.SuppliersServerMap.BulkInsert(map);
                            db.Suppliers
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new Suppliers { UpdateDate = updateDate });
                        }
                        break;
                    // Users links are matched and filled on UsersID, and the stamp goes to Users
                    // by ID.
                    case EntityType.Users:
                        {
                            var map = new List<UsersServerMap>();
                            var existsMapsForEntityTypeTypeByIds = db.UsersServerMap.AsNoTracking().Where(w => entityIds.Contains(w.UsersID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.UsersID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new UsersServerMap { UsersID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.UsersServerMap.BulkInsert(map);
                            db.Users
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new Users { UpdateDate = updateDate });
                        }
                        break;
                    // The records being stamped are in the VAT set, not in a set named Vat.
                    case EntityType.Vat:
                        {
                            var map = new List<VatServerMap>();
                            // The link column is VatID, so this read, the check and the new rows
                            // all use VatID, while the stamp uses the ID of VAT.
                            var existsMapsForEntityTypeTypeByIds = db.VatServerMap.AsNoTracking().Where(w => entityIds.Contains(w.VatID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.VatID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new VatServerMap { VatID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.VatServerMap.BulkInsert(map);
                            db.VAT
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new VAT { UpdateDate = updateDate });
                        }
                        break;
                    // TicketsType links are matched and filled on TicketsTypeID, and the stamp
                    // goes to TicketsType by ID.
                    case EntityType.TicketsType:
                        {
                            var map = new List<TicketsTypeServerMap>();
                            var existsMapsForEntityTypeTypeByIds = db.TicketsTypeServerMap.AsNoTracking().Where(w => entityIds.Contains(w.TicketsTypeID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.TicketsTypeID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new TicketsTypeServerMap { TicketsTypeID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.TicketsTypeServerMap.BulkInsert(map);
                            db.TicketsType
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new TicketsType { UpdateDate = updateDate });
                        }
                        break;
                    // The enum member is the singular Warehouse, while the map set, its
                    // WarehousesID column and the record set all use Warehouses.
                    case EntityType.Warehouse:
                        {
                            var map = new List<WarehousesServerMap>();
                            var existsMapsForEntityTypeTypeByIds = db.WarehousesServerMap.AsNoTracking().Where(w => entityIds.Contains(w.WarehousesID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.WarehousesID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new WarehousesServerMap { WarehousesID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.WarehousesServerMap.BulkInsert(map);
                            db.Warehouses
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new Warehouses { UpdateDate = updateDate });
                        }
                        break;
                    // Items is the only kind whose records get a second column reset besides
                    // UpdateDate.
                    case EntityType.Items:
                        {
                            var map = new List<ItemsServerMap>();
                            var existsMapsForEntityTypeTypeByIds = db.ItemsServerMap.AsNoTracking().Where(w => entityIds.Contains(w.ItemsID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    // Because the check looks only at stored links, a second call
                                    // with the same arrays inserts nothing, yet it still resets
                                    // Trasmitted and writes a new stamp for every listed item.
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.ItemsID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new ItemsServerMap { ItemsID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.ItemsServerMap.BulkInsert(map);
                            // Trasmitted is set back to false along with the new stamp, so each
                            // listed item is sent again, not only the newly linked ones.
                            db.Items
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new Items { UpdateDate = updateDate, Trasmitted = false });
                        }
                        break;
                    // Groups links are matched and filled on GroupsID, and the stamp goes to
                    // Groups by ID.
                    case EntityType.Groups:
                        {
                            var map = new List<GroupsServerMap>();
                            var existsMapsForEntityTypeTypeByIds = db.GroupsServerMap.AsNoTracking().Where(w => entityIds.Contains(w.GroupsID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.GroupsID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new GroupsServerMap { GroupsID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.GroupsServerMap.BulkInsert(map);
                            db.Groups
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new Groups { UpdateDate = updateDate });
                        }
                        break;
                    // SellPromo links are matched and filled on SellPromoID, and the stamp goes to
                    // SellPromo by ID.
                    case EntityType.SellPromo:
                        {
                            var map = new List<SellPromoServerMap>();
                            var existsMapsForEntityTypeTypeByIds = db.SellPromoServerMap.AsNoTracking().Where(w => entityIds.Contains(w.SellPromoID)).ToArray();
                            foreach (var entityId in entityIds)
                            {
                                if (!entityId.HasValue) continue;
                                foreach (long serverId in serverIds)
                                {
                                    if (existsMapsForEntityTypeTypeByIds.Where(w => w.SellPromoID == entityId && w.ServerSlaveID == serverId).Any()) continue;
                                    map.Add(new SellPromoServerMap { SellPromoID = entityId.Value, ServerSlaveID = serverId });
                                }
                            }
                            db.SellPromoServerMap.BulkInsert(map);
                            db.SellPromo
                              .Where(w => entityIds.Contains(w.ID))
                              .UpdateFromQuery(u => new SellPromo { UpdateDate = updateDate });
                        }
                        break;
                    // Kinds without a case are refused before any read or write, and the caller
                    // only sees false.
                    default:
                        // The message names no kind, so the log alone does not show which
                        // EntityType was refused.
                        Logger.Error("Not implement yet");
                        return false;
                }
                // Reached only from a handled case. A case whose lists were empty or fully linked
                // already still returns true.
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed here, so the caller learns of a failure only from the
                // false result. Links written by BulkInsert before the failure are not removed by
                // this method.
                Logger.Error(ex);
                // This false is the same result an unsupported kind gives, so callers cannot tell
                // the two apart from the return value; only the log differs.
                return false;
            }
        }

        #endregion Server Slave
    }
}
