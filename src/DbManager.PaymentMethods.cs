/*
 * Queries, pages, saves and deletes payment methods together with their server-map rows.
 * getPaymentMethodsFilter builds one predicate that both the paged list and the count reuse, so
 * the two agree on which rows match. Entities become PaymentMethodsModel through getPaymentMethod,
 * which fills ServerMaps only when the global server type is MASTER. Saving merges the entity,
 * synchronises its server maps with the resulting ID and then reloads it by ID; deleting is
 * refused while any payment still references the method.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using System.Data.Entity;
using System;
using Common.GlobalProperties;
using Common.Enum;
using System.Linq.Expressions;

namespace DbManager
{
    public partial class DbManager
    {
        private Expression<System.Func<PaymentMethods,bool>> getPaymentMethodsFilter(DatabaseEntities db, PaymentMethodsFilter filter)
        {
            // The seed condition ID > 0 gives AndAlso something to combine with and leaves out
            // rows with non-positive IDs; each filter field that is set narrows it further.
            Expression<Func<PaymentMethods, bool>> wh = l => l.ID > 0;

            if (filter.ID != null) wh = DBUtility.AndAlso(wh, l => l.ID == filter.ID.Value);
            // Matching is a case-insensitive substring search, so a filter of "card" matches a
            // method named "Credit Card".
            if (!filter.PaymentMethods.IsNullOrEmpties()) wh = DBUtility.AndAlso(wh, l => l.PaymentMethod.ToLower().Contains(filter.PaymentMethods.ToLower()));
            // The enum is cast to int? so that it compares against the nullable integer column.
            if (filter.FattElettPaymentType != null) wh = DBUtility.AndAlso(wh, l => l.FattElettPaymentType == (int?)filter.FattElettPaymentType);


            return wh;
        }

        private PaymentMethodsModel[] getPaymentMethods(DatabaseEntities db, PaymentMethodsFilter filter)
        {
            var wh = getPaymentMethodsFilter(db, filter);
            //Paging
            var (start, stop) = getStartAndStopVirtualization(() =>
            {
                int count = db.PaymentMethods.AsNoTracking().Count(wh);
                return count;
            }, filter);
            // takeValue is the page size: start 20 and stop 40 give 20 rows beginning with the
            // 21st match.
            int takeValue = stop - start;
            var prov = new List<PaymentMethodsModel>();

            // Ordering by name keeps Skip/Take pages consistent between calls, and the lambda
            // overloads of Skip and Take let Entity Framework send start and takeValue as query
            // parameters.
            var query = db.PaymentMethods.AsNoTracking().Where(wh).OrderBy(o => o.PaymentMethod).Skip(() => start).Take(() => takeValue);
            foreach (var curr in query.ToArray())
            {
                prov.Add(getPaymentMethod(db, curr));
            }
            return prov.ToArray();
        }

        private int getPaymentMethodsCount(DatabaseEntities db, PaymentMethodsFilter filter)
        {
            var wh = getPaymentMethodsFilter(db, filter);
            return db.PaymentMethods.AsNoTracking().Count(wh);
        }

        private PaymentMethodsModel getPaymentMethod(DatabaseEntities db, PaymentMethods curr)
        {
            if (curr == null) return null;
            PaymentMethodsModel paymentMethodsModel = new PaymentMethodsModel
            {
                ID = curr.ID,
                ServerID = curr.ServerID,
                PaymentMethods = curr.PaymentMethod,
                FattElettPaymentType = curr.FattElettPaymentType.ToEnumOrNull<FattElettPaymentType>() ?? default(FattElettPaymentType),
                UpdateDate = curr.UpdateDate.ToDatetimeOrNull() ?? DateTime.Now,
            };
            // Server maps are read only on a master server; on any other server ServerMaps keeps
            // whatever the model starts with.
            if (GlobalServerProperty.Instance().ServerType == ServerType.MASTER)
            {
                paymentMethodsModel.ServerMaps = curr.PaymentMethodsServerMap.Select(c => new ServerMapModel
                {
                    ID = c.ID,
                    EntityID = curr.ID,
                    ServerID = c.ServerSlaveID
                }).ToArray();
            }
            return paymentMethodsModel;
        }

        private PaymentMethodsModel getPaymentMethod(DatabaseEntities db, long id)
        {
            // An ID of zero means the method was never saved, so null is returned without
            // querying.
            if (id == 0) return null;
            var pmRes = db.PaymentMethods.Where(u => u.ID == id);
            // On a master, the map rows are included eagerly because getPaymentMethod reads them
            // from an entity loaded with AsNoTracking.
            if (GlobalServerProperty.Instance().ServerType == ServerType.MASTER)
            {
                pmRes = pmRes.Include(i => i.PaymentMethodsServerMap);
            }
            var pm = pmRes.AsNoTracking().FirstOrDefault();

            return getPaymentMethod(db, pm);
        }

        private PaymentMethodsModel addOrUpdatePaymentMethod(DatabaseEntities db, PaymentMethodsModel currModel)
        {
            PaymentMethods pm;
            if (currModel.ID == 0)
            {
                pm = new PaymentMethods();
                pm = db.PaymentMethods.Add(pm);
            }
            else
                pm = db.PaymentMethods.FirstOrDefault(u => u.ID == currModel.ID);
            pm.PaymentMethod = currModel.PaymentMethods;
            pm.FattElettPaymentType = currModel.FattElettPaymentType.ToIntOrNull();
            // A missing update date is replaced by the current time in ticks.
            pm.UpdateDate = currModel.UpdateDate.ToLongOrNull() ?? DateTime.Now.Ticks;

            // The merge has to run before the map sync so that a new method already has its ID
            // when the map rows point to it.
            db.PaymentMethods.SingleMerge(pm);
            AddOrUpdateServerMapPaymentMethods(db, currModel, pm.ID);
            return getPaymentMethod(db, pm.ID);
        }

        private void AddOrUpdateServerMapPaymentMethods(DatabaseEntities db, PaymentMethodsModel model, long entityID)
        {
            var serverMapHacker = model.ServerMaps
                .Select(s => new PaymentMethodsServerMap() { ID = s.ID, PaymentMethodsID = entityID, ServerSlaveID = s.ServerID })
                .ToArray();
            // Same rule as for departments: a non-empty list is synchronised only within this
            // method's rows, and an empty list deletes all of its map rows.
            if (serverMapHacker.Length > 0)
            {
                //https://entityframework-extensions.net/bulk-insert
                //https://entityframework-extensions.net/bulk-merge
                //https://entityframework-extensions.net/bulk-synchronize
                db.PaymentMethodsServerMap.BulkSynchronize(serverMapHacker, opt => {
                    opt.ColumnPrimaryKeyExpression = k => k.ID;
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.PaymentMethodsID;
                });
                return;
            }

            db.PaymentMethodsServerMap.Where(w => w.PaymentMethodsID == entityID).DeleteFromQuery();
        }

        private bool deletePaymentMethods(DatabaseEntities db, PaymentMethodsModel currModel)
        {
            // A method still referenced by any payment is kept and false is returned, which lets
            // callers tell a refused delete from a completed one.
            if ((db.Payments.Any(a => a.PaymentsMethodsId == currModel.ID)))
                return false;

            db.PaymentMethods.Where(u => u.ID == currModel.ID).DeleteFromQuery();
            return true;
        }
    }
}
