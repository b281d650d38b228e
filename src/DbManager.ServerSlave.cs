/*
 * Reads, pages, saves and deletes server records. A single predicate from getServerSlavesFilter
 * drives both the paged list, ordered by name, and the count. Rows are mapped to ServerSlaveModel
 * by one conversion method shared by the list, the single lookup and the save. It turns the stored
 * integer type and state back into enums and the stored dates into nullable DateTime values.
 * Saving converts enums to integers, normalises the database name and address, merges the row and
 * returns the model built from the merged entity.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using System;
using System.Linq.Expressions;
using System.Data.Entity;

namespace DbManager
{
    public partial class DbManager
    {
        private Expression<Func<ServerSlave, bool>> getServerSlavesFilter(DatabaseEntities db, ServerSlaveFilter filter)
        {
            // Starts from an always-true condition, so an empty filter returns every server.
            Expression<Func<ServerSlave, bool>> wh = l => true;

            if (filter.ID != null) wh = DBUtility.AndAlso(wh, l => l.ID == filter.ID.Value);
            // The name match is a case-insensitive substring search on the stored name.
            if (!filter.Name.IsNullOrEmpties()) wh = DBUtility.AndAlso(wh, l => l.Name.ToLower().Contains(filter.Name.ToLower()));
            return wh;
        }

        private ServerSlaveModel[] getServerSlaves(DatabaseEntities db, ServerSlaveFilter filter)
        {
            var wh = getServerSlavesFilter(db, filter);
            //Paging
            var (start, stop) = getStartAndStopVirtualization(() =>
            {
                int count = db.ServerSlave.AsNoTracking().Count(wh);
                return count;
            }, filter);
            // takeValue is the page size: start 0 and stop 50 take the first 50 servers by name.
            int takeValue = stop - start;
            var prov = new List<ServerSlaveModel>();

            var query = db.ServerSlave.AsNoTracking().Where(wh).OrderBy(o => o.Name).Skip(() => start).Take(() => takeValue);
            foreach (var curr in query.ToArray())
            {
                prov.Add(getServerSlave(db, curr));
            }
            return prov.ToArray();
        }

        private int getServerSlavesCount(DatabaseEntities db, ServerSlaveFilter filter)
        {
            var wh = getServerSlavesFilter(db, filter);
            return db.ServerSlave.AsNoTracking().Count(wh);
        }

        private ServerSlaveModel getServerSlave(DatabaseEntities db, long id)
        {
            // An ID with no matching row yields null rather than an exception.
            var curr = db.ServerSlave.AsNoTracking().FirstOrDefault(u =>  u.ID == id);
            if (curr == null) return null;
            return getServerSlave(db, curr);
        }

        private ServerSlaveModel getServerSlave(DatabaseEntities db, ServerSlave currServerSlave)
        {
            return new ServerSlaveModel
            {
                ID = currServerSlave.ID,
                Ip = currServerSlave.Ip,
                Enabled = currServerSlave.Enabled,
                Import= currServerSlave.Import,
                Name = currServerSlave.Name,
                Port = currServerSlave.Port,
                ServerType = currServerSlave.ServerType.ToEnum<Common.Enum.ServerType>(),
                State = currServerSlave.State.ToEnum<Common.Enum.State>(),
                LastImport = currServerSlave.LastImport.ToDatetimeOrNull(),
                LastUpdate = currServerSlave.LastUpdate.ToDatetimeOrNull(),
                SpecificPriceGroupID = currServerSlave.SpecificPriceGroupID,
                DbName = currServerSlave.DbName,
                DbAddress = currServerSlave.DbAddress
            };
        }

        private ServerSlaveModel addOrUpdateServerSlave(DatabaseEntities db, ServerSlaveModel serverSlaveModel)
        {
            ServerSlave model;
            // ID zero creates a new entity without adding it to the set, because SingleMerge
            // inserts or updates it by key.
            if (serverSlaveModel.ID == 0)
            {
                model = new ServerSlave();
            }
            else
                model = db.ServerSlave.FirstOrDefault(u => u.ID == serverSlaveModel.ID);

            model.ServerType = serverSlaveModel.ServerType.ToInt();
            model.Name = serverSlaveModel.Name;
            model.Ip = serverSlaveModel.Ip;
            model.Port = serverSlaveModel.Port;
            model.Enabled = serverSlaveModel.Enabled;
            model.Import = serverSlaveModel.Import;
            model.State = serverSlaveModel.State.ToInt();
            model.SpecificPriceGroupID = serverSlaveModel.SpecificPriceGroupID;
            // Blank or whitespace-only values are stored as null and others are trimmed, so "
            // main " is saved as "main".
            model.DbName = string.IsNullOrWhiteSpace(serverSlaveModel.DbName) ? null : serverSlaveModel.DbName.Trim();
            model.DbAddress = string.IsNullOrWhiteSpace(serverSlaveModel.DbAddress) ? null : serverSlaveModel.DbAddress.Trim();

            db.ServerSlave.SingleMerge(model);

            // The result is built from the merged entity rather than re-read, so it shows the
            // values just written.
            return getServerSlave(db, model);
        }

        private bool deleteServerSlave(DatabaseEntities db, ServerSlaveModel model)
        {
            // Deletes directly in the database and reports true whether or not a row existed.
            db.ServerSlave.Where(w => w.ID == model.ID).DeleteFromQuery();
            return true;
        }

    }
}
