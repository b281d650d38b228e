/*
 * Saves and deletes department rows and keeps each department's server-map rows in line with its
 * model. addOrUpdateDepartment copies the model onto a new or loaded entity and merges it. It then
 * passes the resulting ID to AddOrUpdateServerMapDepartments and finally re-reads the saved
 * department through getDepartment. The merge must therefore run first, so that a new department
 * already has its key when its map rows are written.
 */
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using DbManager.DbOperatons;
using System.Linq;

namespace DbManager
{
    public partial class DbManager
    {
        private DepartmentModel addOrUpdateDepartment(DatabaseEntities db, DepartmentModel currModel)
        {
            Departments departements;
            // An ID of zero marks a new department; any other ID loads the existing row so it can
            // be updated.
            if (currModel.ID == 0)
            {
                departements = new Departments();
                db.Departments.Add(departements);
            }
            else
                departements = db.Departments.FirstOrDefault(u => u.ID == currModel.ID);
            // DepartmentID is read with .Value, so the model must carry a value here or the call
            // throws InvalidOperationException.
            departements.DepartmentId = currModel.DepartmentID.Value;
            departements.Department = currModel.Department;
            departements.EnabledTicket = currModel.EnabledTicket;
            departements.EnabledTicketDiscount = currModel.EnabledTicketDiscount;
            departements.ItemType = currModel.ItemsType.ToIntOrNull();
            departements.ItemSellType = currModel.ItemSellType.ToIntOrNull();
            departements.CostEnhancement = currModel.CostEnhancement.ToIntOrNull();
            departements.CostEnhancementParam = currModel.CostEnhancementParam;
            // UpdateDate is stored as a tick count, so one second later on the model adds
            // 10,000,000 to the stored value.
            departements.UpdateDate = currModel.UpdateDate.Ticks;
            departements.ViewPriceHT = currModel.ViewPriceHT;
            db.Departments.SingleMerge(departements);
        
            AddOrUpdateServerMapDepartments(db, currModel, departements.ID);

            return getDepartment(db, departements.ID);
        }

        private void AddOrUpdateServerMapDepartments(DatabaseEntities db, DepartmentModel model, long entityID)
        {
            var serverMapHacker = model.ServerMaps
                .Select(s => new DepartmentsServerMap() { ID = s.ID, DepartmentsID = entityID, ServerSlaveID = s.ServerID })
                .ToArray();
            // A non-empty list is synchronised: rows matching by ID are updated, new ones are
            // inserted, and this department's rows that are absent from the list are deleted. The
            // delete key subset on DepartmentsID keeps the map rows of other departments
            // untouched.
            if (serverMapHacker.Length > 0)
            {
                //https://entityframework-extensions.net/bulk-insert
                //https://entityframework-extensions.net/bulk-merge
                //https://entityframework-extensions.net/bulk-synchronize
                db.DepartmentsServerMap.BulkSynchronize(serverMapHacker, opt => {
                    opt.ColumnPrimaryKeyExpression = k => k.ID;
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.DepartmentsID;
                });
                return;
            }

            // An empty list leaves nothing to synchronise, so every map row of this department is
            // deleted directly in the database instead.
            db.DepartmentsServerMap.Where(w => w.DepartmentsID == entityID).DeleteFromQuery();
        }

        private bool deleteDepartment(DatabaseEntities db, DepartmentModel model)
        {
            // Deletes in the database without loading the entity and returns true whether or not a
            // row matched.
            db.Departments.Where(w => w.ID == model.ID).DeleteFromQuery();
            return true;
        }

    }
}
