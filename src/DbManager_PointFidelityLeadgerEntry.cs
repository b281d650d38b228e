/*
 * Reads loyalty point ledger entries and other-location records through the Entity Framework
 * context without change tracking. Each query builds a filter expression first and uses it for
 * both a row count and the paged query, so page bounds and results cover the same rows. Ledger
 * rows are projected to plain columns in SQL, then converted in memory into models with dates and
 * enums. A summary groups ledger rows by entry type in the database and folds the group totals
 * into one response. Other-location lists, counts and single lookups share one filter builder and
 * one row-to-model mapper.
 */
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using Common.Service.ServiceModel.PointFidelityLeadgerEntry;
using DbManager.DbOperatons;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace DbManager
{
    public partial class DbManager
    {
        private PointFidelityLeadgerEntryModel[] getPointFidelityLeadgerEntryModels(DatabaseEntities db, PointFidelityLeadgerEntryFilter filter)
        {
            Expression<Func<DbOperatons.PointFidelityLeadgerEntry, bool>> dbFilter = getPointFidelityLeadgerEntryFilter(db, filter);

            (int Start, int stop) = getStartAndStopVirtualization(() => db.PointFidelityLeadgerEntry.Count(dbFilter), filter);
            // Page size is the span between the indices, e.g. start 40 and stop 60 skip 40 rows
            // and take 20.
            int takeValue = stop - Start;

            // Ordering by EntryDate descending precedes Skip/Take so paging is applied to a
            // defined order, newest first. The lambda forms of Skip and Take send Start and
            // takeValue to the database as parameters.
            return db.PointFidelityLeadgerEntry.AsNoTracking().Include(i => i.Documents).Include(i => i.Warehouses).Include(i => i.Customers).Where(dbFilter).Select(s => new
            {
                ID = s.ID,
                WarehouseId = s.WarehouseId,
                DocumentLineId = s.DocumentLineId,
                DocumentId = s.DocumentId,
                CustomerId = s.CustomerId,
                EntryDate = s.EntryDate,
                PointEntryType = s.PointEntryType,
                Quantity = s.Quantity,
                Value = s.Value,
                Processed = s.Processed,
                Warehouse = s.Warehouses.Warehouse,
                Customer = s.Customers.Customer,
                DocumentCode = s.Documents.Code,
                DocumentType = s.Documents.Type,
            }).OrderByDescending(o => o.EntryDate).Skip(() => Start).Take(() => takeValue).AsEnumerable().Select(s =>
            {
                // This mapping runs after AsEnumerable, in memory, so ToDateTime and ToEnum are
                // applied to fetched values rather than translated to SQL. CustomerId.Value throws
                // if a row has no customer.
                return new PointFidelityLeadgerEntryModel
                {
                    ID = s.ID,
                    WarehouseId = s.WarehouseId,
                    DocumentLineId = s.DocumentLineId,
                    DocumentId = s.DocumentId,
                    CustomerId = s.CustomerId.Value,
                    EntryDate = s.EntryDate.ToDateTime(),
                    PointEntryType = s.PointEntryType.ToEnum<PointEntryType>(),
                    Quantity = s.Quantity,
                    Value = s.Value,
                    Processed = s.Processed,
                    Warehouse = s.Warehouse,
                    Customer = s.Customer,
                    DocumentCode = s.DocumentCode,
                    DocumentType = s.DocumentType.ToEnum<Common.Enum.DocumentType>(),
                };
            }).ToArray();
        }

        private GetSummaryPointFidelityLegerEntryResponse getSummaryPointFidelityLegerEntry(DatabaseEntities db, PointFidelityLeadgerEntryFilter filter)
        {
            Expression<Func<DbOperatons.PointFidelityLeadgerEntry, bool>> dbFilter = getPointFidelityLeadgerEntryFilter(db, filter);

            // Grouping, counting and summing run in the database, returning one row per entry type
            // rather than every ledger row.
            var dbResult = db.PointFidelityLeadgerEntry.AsNoTracking().Where(dbFilter).GroupBy(g => g.PointEntryType).Select(s => new
            {
                PointEntryType = s.Key,
                TotalPointFidelityEntry = s.Count(),
                TotalQuantity = s.Sum(ss => ss.Quantity),
                TotalValue = s.Sum(ss => ss.Value),
            }).ToArray();

            GetSummaryPointFidelityLegerEntryResponse response = new GetSummaryPointFidelityLegerEntryResponse();

            foreach (var data in dbResult)
            {
                // The overall entry count includes every group, Generic ones and types without a
                // case below.
                response.TotalPointFidelityLeadgerEntry += data.TotalPointFidelityEntry;

                switch (data.PointEntryType.ToEnum<PointEntryType>())
                {
                    // Generic entries count toward the total entry count but add no quantity to
                    // any per-type total.
                    case PointEntryType.Generic:
                        break;
                    case PointEntryType.PositiveAdjust:
                        // Each per-type total adds the summed Quantity of its group, so each field
                        // holds the quantity for one entry type.
                        response.TotalPositiveAdjust += data.TotalQuantity;
                        break;
                    case PointEntryType.NegativeAdjust:
                        response.TotalNegativeAdjust += data.TotalQuantity;
                        break;
                    case PointEntryType.Expired:
                        response.TotalExpired += data.TotalQuantity;
                        break;
                    case PointEntryType.Collected:
                        response.TotalCollected += data.TotalQuantity;
                        break;
                    case PointEntryType.Consuming:
                        response.TotalConsuming += data.TotalQuantity;
                        break;
                }
            }
            return response;
        }
        private Expression<Func<DbOperatons.OtherLocations, bool>> getOtherLocationsFilter(DatabaseEntities db, OtherLocationsFilter filter)
        {
            // The always-true seed gives AndAlso an expression to extend, so with no criteria set
            // every row with a positive ID matches.
            Expression<Func<DbOperatons.OtherLocations, bool>> dbFilter = l => l.ID > 0;

            if (filter.ID.HasValue)
            {
                // Each criterion is added only when its value is supplied; supplied criteria are
                // combined with AND.
                dbFilter = dbFilter.AndAlso(l => l.ID == filter.ID.Value);
            }
            if (filter.CustID.HasValue)
            {
                dbFilter = dbFilter.AndAlso(l => l.CustID == filter.CustID);
            }
            if (filter.SuppID.HasValue)
            {
                dbFilter = dbFilter.AndAlso(l => l.SuppID == filter.SuppID);
            }
            return dbFilter;
        }
        private OtherLocationModel[] getOtherLocations(DatabaseEntities db, OtherLocationsFilter filter)
        {
            Expression<Func<DbOperatons.OtherLocations, bool>> dbFilter = getOtherLocationsFilter(db, filter);

            (int Start, int stop) = getStartAndStopVirtualization(() => db.OtherLocations.AsNoTracking().Count(dbFilter), filter);
            int takeValue = stop - Start;

            List<OtherLocationModel> result = new List<OtherLocationModel>();

            // Sorting by Location before Skip/Take gives each page a defined order; the page is
            // fetched with ToArray before each row is mapped.
            foreach (var v in db.OtherLocations.AsNoTracking().Where(dbFilter).OrderBy(o => o.Location).Skip(() => Start).Take(() => takeValue).ToArray())
            {
                result.Add(getOtherLocation(db, v));
            }
            return result.ToArray();
        }
        private int getotherLocationsCount(DatabaseEntities db, OtherLocationsFilter filter)
        {
            Expression<Func<DbOperatons.OtherLocations, bool>> dbFilter = getOtherLocationsFilter(db, filter);

            // Uses the same filter builder as the paged list, so this count matches the rows the
            // list pages through.
            return db.OtherLocations.AsNoTracking().Count(dbFilter);
        }
        private OtherLocationModel getOtherLocation(DatabaseEntities db, long id)
        {
            // Returns null rather than throwing when no row has the given ID.
            var dbResult = db.OtherLocations.AsNoTracking().FirstOrDefault(u => u.ID == id);
            if (dbResult == null)
            {
                return null;
            }
            return getOtherLocation(db, dbResult);
        }
        private OtherLocationModel getOtherLocation(DatabaseEntities db, OtherLocations otherLocations)
        {

            // Copies the row's columns field by field into a new model; by-ID lookups and the
            // paged list both use it.
            return new OtherLocationModel
            {
                ID = otherLocations.ID,
                Location = otherLocations.Location,
                SuppID = otherLocations.SuppID,
                CustID = otherLocations.CustID,
                Address = otherLocations.Address,
                City = otherLocations.City,
                Country = otherLocations.Country,
                PostalCode = otherLocations.PostalCode,
                Province = otherLocations.Province,
            };
        }
    }
}
