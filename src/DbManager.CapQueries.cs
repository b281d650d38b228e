/*
 * Builds Entity Framework queries over the postal code table from a filter object and maps the
 * rows to model objects. getCapFilter composes the predicate that getCaps and getCapsCount both
 * apply, so a page and its count are taken over the same rows. getCaps passes a counting query to
 * the virtualization helper to get a window. It then reads that window ordered by city and maps
 * each row through getCap.
 */
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using StandardHelper.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace DbManager
{
    public partial class DbManager
    {
        private System.Linq.Expressions.Expression<System.Func<CapTable, bool>> getCapFilter(DatabaseEntities db, CapTableFilter filter)
        {
            // Seed predicate that every positive ID satisfies, which gives AndAlso a starting
            // expression. Each non-empty filter field then narrows it, and applying ToUpper to
            // both sides makes each match case-insensitive.
            Expression<Func<CapTable, bool>> f = l => l.ID > 0;
            if (filter.ID != null)
            {
                f = f.AndAlso(l => l.ID == filter.ID.Value);
            }

            if (!filter.CAP.IsNullOrEmpties())
            {
                f = f.AndAlso(l => l.CAP.ToUpper() == filter.CAP.ToUpper());
            }
            if (!filter.Province.IsNullOrEmpties())
            {
                f = f.AndAlso(l => l.Province.ToUpper() == filter.Province.ToUpper());
            }

            if (!filter.Nation.IsNullOrEmpties())
            {
                f = f.AndAlso(l => l.Nation.ToUpper() == filter.Nation.ToUpper());
            }
            if (!filter.Region.IsNullOrEmpties())
            {
                f = f.AndAlso(l => l.Region.ToUpper() == filter.Region.ToUpper());
            }
            return f;
        }
        private CapTableModel[] getCaps(DatabaseEntities db, CapTableFilter filter)
        {
            Expression<Func<CapTable, bool>> f = getCapFilter(db, filter);

            (int start, int stop) = getStartAndStopVirtualization(() => db.CapTable.AsNoTracking().Where(f).Count(), filter);
            // Window size comes from the helper's bounds; for example, start 40 and stop 60 take
            // 20 rows.
            int takeValue = stop - start;

            var res = new List<CapTableModel>();
            // Ordering by City gives Skip and Take a defined row order. The lambda overloads of
            // Skip and Take come from Entity Framework and send start and takeValue as query
            // parameters.
            foreach (var item in db.CapTable.AsNoTracking().Where(f).OrderBy(o => o.City).Skip(() => start).Take(() => takeValue).ToArray())
            {
                res.Add(getCap(db, item));
            }

            return res.ToArray();
        }

        private int getCapsCount(DatabaseEntities db, CapTableFilter filter)
        {
            Expression<Func<CapTable, bool>> f = getCapFilter(db, filter);

            return db.CapTable.AsNoTracking().Where(f).Count();
        }

        private CapTableModel getCap(DatabaseEntities db, long id)
        {
            var dbModel = db.CapTable.AsNoTracking().FirstOrDefault(u => u.ID == id);
            // An unknown ID returns null instead of throwing.
            if (dbModel == null)
                return null;

            return getCap(db, dbModel);
        }

        private Common.Model.CapTableModel getCap(DatabaseEntities db, CapTable capTable)
        {
            return new CapTableModel()
            {
                ID = capTable.ID,
                Nation = capTable.Nation,
                CAP = capTable.CAP,
                City = capTable.City,
                Region = capTable.Region,
                Province = capTable.Province

            };
        }
    }
}
