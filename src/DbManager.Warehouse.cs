/*
 * Manages warehouses through IDbWarehouse, plus a public name-uniqueness check. Reads use
 * read-only contexts, and the list and count queries go through ReadWithNolock. Writes and deletes
 * run in ReadCommitted transactions on writable contexts.
 */
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;


namespace DbManager
{
    public partial class DbManager : IDbWarehouse
    {
        #region Methods
        /// <summary>
        /// Returns false when any other warehouse already uses the same Warehouse value. Its own ID
        /// is excluded, so re-saving a warehouse under its current name still passes.
        /// </summary>
        public bool CheckWarehouse(WarehouseModel warehouseModel)
        {
            using (var db = new DatabaseEntities(readOnly: true, commandTimeout: 180))
            {
                if (db.Warehouses.AsNoTracking()
                                 .Count(w => w.Warehouse == warehouseModel.Warehouse && w.ID != warehouseModel.ID) > 0)
                {
                    return false;
                }
                return true;
            }
        }

        #endregion

        #region Read

        /// <summary>
        /// Single lookup by ID, done without ReadWithNolock, unlike the list and count below.
        /// </summary>
        WarehouseModel IDbWarehouse.GetWarehouse(long id)
        {
            using (var db = new DatabaseEntities(readOnly: true, commandTimeout: 180))
            {
                return getWarehouse(db, id);
            }
        }
        WarehouseModel[] IDbWarehouse.GetWarehouses(WarehouseFilter warehouseFilter)
        {
            using (var db = new DatabaseEntities(readOnly: true, commandTimeout: 180))
            {
                return db.ReadWithNolock(trans => getWarehouses(db, warehouseFilter));
            }
        }
        int IDbWarehouse.GetCount(WarehouseFilter filter)
        {
            using (var db = new DatabaseEntities(readOnly: true, commandTimeout: 180))
            {
                return db.ReadWithNolock(trans => getWarehousesCount(db, filter));
            }
        }
        #endregion

        #region Write

        /// <summary>
        /// The shared helper does the insert or update inside a ReadCommitted transaction, and its
        /// returned model is passed back.
        /// </summary>
        WarehouseModel IDbWarehouse.AddOrUpdateWarehouse(WarehouseModel warehouseModel)
        {
            using (var db = new DatabaseEntities(readOnly: false, commandTimeout: 180))
            {
                return executeTransaction(db, (transaction) => addOrUpdateWarehouse(db, warehouseModel)
                    , isolationLevel: System.Data.IsolationLevel.ReadCommitted);
            }
        }

        bool IDbWarehouse.DeleteWarehouse(WarehouseModel warehouseModel)
        {
            using (var db = new DatabaseEntities(readOnly: false, commandTimeout: 180))
            {
                return executeTransaction(db, (transaction) => deleteWarehouse(db, warehouseModel)
                    , isolationLevel: System.Data.IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Deletes every matching ID in one bulk statement; unknown IDs are ignored, an empty array
        /// deletes nothing, and true is returned once the lambda finishes.
        /// </summary>
        bool IDbWarehouse.DeleteWarehouses(WarehouseModel[] warehouseModels)
        {
            using (var db = new DatabaseEntities(readOnly: false, commandTimeout: 180))
            {
                return executeTransaction(db, (transaction) =>
                {
                    var ids = new List<long>(warehouseModels.Select(s => s.ID)).ToArray();
                    db.Warehouses.BulkDelete(db.Warehouses.Where(t => ids.Contains(t.ID)));
                    return true;
                }
                    , isolationLevel: System.Data.IsolationLevel.ReadCommitted);
            }
        }

        #endregion

    }
}
