/*
 * Reads, pages, converts, upserts and deletes scheduled executions and ticket types, and filters
 * and pages VAT rows, through the DatabaseEntities context that each private method receives. For
 * each entity type, a filter builder produces one predicate expression that both the paged list
 * reader and the count reader apply, so a page and its total describe the same rows. Row-to-model
 * converters turn stored tick counts and integer codes into DateTime, TimeSpan and enum values.
 * The upsert methods do the reverse, merge one row, then return a model built from the merged row.
 * Ticket types also carry server maps, which are read only when the process runs as a slave server
 * and are synchronised after each ticket type upsert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Common.GlobalProperties;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using StandardHelper.Enum;
using StandardHelper.Helper;
using System.Data.Entity;
using Common.Enum;

namespace DbManager
{
        public partial class DbManager : IDbInterface
    {
         private Expression<Func<ScheduledExecution, bool>> getScheduledExecutionsFilter(DatabaseEntities db, ScheduledExecutionFilter filter)
        {
            // The starting predicate gives AndAlso an expression to extend, so the optional
            // conditions below can be appended one at a time in any combination.
            var providerExpression = (Expression<Func<ScheduledExecution, bool>>)(l => l.ID > 0);
            if (filter.ID != null)
                providerExpression = providerExpression.AndAlso(l => l.ID == filter.ID.Value);
            if (filter.Enabled != null)
                providerExpression = providerExpression.AndAlso(l => l.Active == filter.Enabled.Value);
            // Name matches as a case-insensitive substring because both sides are lowered: a
            // filter of "rep" matches a row named "Monthly REPORT".
            if (!filter.Name.IsNullOrEmpties())
                providerExpression = providerExpression.AndAlso(l => l.Name.ToLower().Contains(filter.Name.ToLower()));
            return providerExpression;
        }
        private ScheduledExecutionModel[] getScheduledExecutions(DatabaseEntities db, ScheduledExecutionFilter filter)
        {
            var providerExpression = getScheduledExecutionsFilter(db, filter);

            // The count delegate uses the same predicate as the page query, so the window is
            // worked out against the filtered total rather than the whole table.
            var (start, stop) =
                getStartAndStopVirtualization(() => db.ScheduledExecution.AsNoTracking().Count(providerExpression), filter);
            // The window is half-open: with start 20 and stop 30, twenty rows are skipped and ten
            // are taken.
            var takeValue = stop - start;

            var result = new List<ScheduledExecutionModel>();
            // Ordering by Name comes before Skip because Entity Framework only supports Skip on
            // sorted input, and the fixed order keeps pages stable between calls. The lambda forms
            // of Skip and Take send start and takeValue as query parameters rather than literal
            // constants.
            foreach (var item in db.ScheduledExecution.AsNoTracking().Where(providerExpression).OrderBy(o => o.Name).Skip(() => start)
                .Take(() => takeValue)
                .ToArray())
            {
                result.Add(getScheduledExecution(db, item));

            }
            return result.ToArray();
        }
        private int getScheduledExecutionsCount(DatabaseEntities db, ScheduledExecutionFilter filter)
        {
            var providerExpression = getScheduledExecutionsFilter(db, filter);
            return db.ScheduledExecution.AsNoTracking().Count(providerExpression);
        }

        private ScheduledExecutionModel getScheduledExecution(DatabaseEntities db, long id)
        {
            // An ID of 0 marks an unsaved model, so null is returned without querying; a missing
            // row also yields null.
            if (id == 0)
                return null;
            var model = db.ScheduledExecution.Where(u => u.ID == id).AsNoTracking().FirstOrDefault();
            if (model == null)
                return null;
            return getScheduledExecution(db, model);
        }

        /// <summary>
        /// Converts one row to the model: tick columns become DateTime or TimeSpan and integer
        /// codes become enums. A null ExportReportType or ReportFormat falls back to the enum's
        /// default value, and a null Offset becomes 0.
        /// </summary>
        private ScheduledExecutionModel getScheduledExecution(DatabaseEntities db,
            ScheduledExecution model)
        {
            return new ScheduledExecutionModel()
            {
                ID = model.ID,
                BatchFilePath = model.BatchFilePath,
                ExecutionResult = model.ExecutionResult,
                ExecutionTime = model.ExecutionTime.ToTimeSpan(),
                ExecutionType = model.ExecutionType.ToEnum<ExecutionType>(),
                ExportReportFilter = model.ExportReportFilter,
                ExportReportType = model.ExportReportType.ToEnumOrNull<ExportReportType>() ?? default,
                LastExecution = model.LastExecution.ToDatetimeOrNull(),
                MailCC = model.MailCC,
                MailObject = model.MailObject,
                MailTo = model.MailTo,
                Name = model.Name,
                Offset = model.Offset ?? 0,
                RepeatType = model.RepeatType.ToEnum<RepeatType>(),
                SpecificDay = model.SpecificDay,
                SpecificWeekDay = model.SpecificWeekDay.ToEnumOrNull<SpecificWeekDay>(),
                CreatedBy = model.CreatedBy,
                CreationDate = model.CreationDate.ToDateTime(),
                SerializedDetail = model.SerializedDetail,
                UpdateDate = model.UpdateDate.ToDateTime(),
                UpdateBy = model.UpdateBy,
                Active = model.Active,
                ReportFormat = model.ReportFormat.ToEnumOrNull<ReportFormat>() ?? default
                
            };
        }

        /// <summary>
        /// A model with ID 0 becomes a new row whose creation stamp and author are copied from
        /// UpdateDate and UpdateBy. Any other ID loads the stored row untracked, and its columns
        /// are then overwritten from the model.
        /// </summary>
        private ScheduledExecutionModel addOrUpdateScheduledExecution(DatabaseEntities db,
            ScheduledExecutionModel model)
        {
            ScheduledExecution modelDb;

            if (model.ID == 0)
                modelDb = new ScheduledExecution()
                {
                    CreationDate = model.UpdateDate.Ticks,
                    CreatedBy = model.UpdateBy,
                };
            else
                modelDb = db.ScheduledExecution.AsNoTracking()
                    .Where(u => u.ID == model.ID).FirstOrDefault();
            modelDb.BatchFilePath = model.BatchFilePath;
            modelDb.ExecutionResult = model.ExecutionResult;
            modelDb.ExecutionTime = model.ExecutionTime.ToTicks();
            modelDb.ExecutionType = model.ExecutionType.ToInt();
            modelDb.ExportReportFilter = model.ExportReportFilter;
            modelDb.ExportReportType = model.ExportReportType.ToInt();
            modelDb.LastExecution = model.LastExecution.ToTicks();
            modelDb.MailCC = model.MailCC;
            modelDb.MailObject = model.MailObject;
            modelDb.MailTo = model.MailTo;
            modelDb.Name = model.Name;
            modelDb.Offset = model.Offset;
            modelDb.RepeatType = model.RepeatType.ToInt();
            modelDb.SpecificDay = model.SpecificDay;
            modelDb.SpecificWeekDay = model.SpecificWeekDay.ToIntOrNull();
            modelDb.SerializedDetail = model.SerializedDetail;
            modelDb.UpdateDate = model.UpdateDate.ToTicks();
            modelDb.UpdateBy = model.UpdateBy;
            modelDb.Active = model.Active;
            modelDb.ReportFormat = model.ReportFormat.ToIntOrNull();
            modelDb.UpdateDate = model.UpdateDate.Ticks;
            modelDb.UpdateBy = model.UpdateBy;

            // SingleMerge inserts or updates this one row by its key without going through
            // SaveChanges, so the untracked entity loaded above can be written as it is.
            db.ScheduledExecution.SingleMerge(modelDb);
            // The returned model is built from the entity just merged, not from a fresh read.
            return getScheduledExecution(db, modelDb);
        }


        /// <summary>
        /// Deletes by the model's ID with a single DELETE statement, without loading the row first,
        /// and returns true whether or not a row matched.
        /// </summary>
        private bool deleteScheduledExecution(DatabaseEntities db, ScheduledExecutionModel vatModel)
        {
            db.ScheduledExecution.Where(u => u.ID == vatModel.ID).DeleteFromQuery();
            return true;

        }

        /// <summary>
        /// Same pattern as the scheduled execution filter, keyed on ID and on a case-insensitive
        /// substring of Code.
        /// </summary>
        private Expression<Func<TicketsType, bool>> getTicketsTypesFilter(DatabaseEntities db, TicketsTypeFilter filter)
        {
            var providerExpression =
                (Expression<Func<TicketsType, bool>>)(l => l.ID > 0);

            if (filter.ID != null)
                providerExpression = providerExpression.AndAlso(l => l.ID == filter.ID.Value);
            if (!filter.Code.IsNullOrEmpties())
                providerExpression = providerExpression.AndAlso(l => l.Code.ToLower().Contains(filter.Code.ToLower()));

            return providerExpression;
        }

        private TicketsTypeModel[] getTicketsTypes(DatabaseEntities db, TicketsTypeFilter filter)
        {
            var providerExpression = getTicketsTypesFilter(db, filter);

            var (start, stop) =
                getStartAndStopVirtualization(() => db.TicketsType.AsNoTracking().Count(providerExpression), filter);
            var takeValue = stop - start;

            var result = new List<TicketsTypeModel>();
            // Pages are ordered by Code so that Skip is valid and the page boundaries stay stable.
            foreach (var item in db.TicketsType.AsNoTracking().Where(providerExpression).OrderBy(o => o.Code).Skip(() => start)
                .Take(() => takeValue)
                .ToArray())
            {
                result.Add(getTicketsType(db, item));

            }
            return result.ToArray();
        }

        private int getTicketsTypesCount(DatabaseEntities db, TicketsTypeFilter filter)
        {
            var providerExpression = getTicketsTypesFilter(db, filter);
            return db.TicketsType.AsNoTracking().Count(providerExpression);
        }

        /// <summary>
        /// Server maps are included only on a slave server. This matches the converter, which reads
        /// TicketsTypeServerMap only in that case.
        /// </summary>
        private TicketsTypeModel getTicketsType(DatabaseEntities db, long id)
        {
            if (id == 0)
                return null;
            var query = db.TicketsType.Where(u => u.ID == id);
            if (GlobalServerProperty.Instance().ServerType == ServerType.Slave)
                query = query.Include(i => i.TicketsTypeServerMap);
            var model = query.AsNoTracking().FirstOrDefault();
            return model == null ? null : getTicketsType(db, model);
        }

        /// <summary>
        /// Copies the scalar columns and converts the tick stamps to DateTime. On a slave server,
        /// each stored map becomes a ServerMapModel whose EntityID is this ticket type and whose
        /// ServerID is the map's ServerSlaveID. On other server types, ServerMaps keeps the model's
        /// initial value.
        /// </summary>
        private TicketsTypeModel getTicketsType(DatabaseEntities db,
            TicketsType currTicketsType)
        {
            var model = new TicketsTypeModel()
            {
                ID = currTicketsType.ID,
                ServerID = currTicketsType.ServerID,
                Code = currTicketsType.Code,
                CreatedBy = currTicketsType.CreatedBy,
                CreationDate = currTicketsType.CreationDate.ToDateTime(),
                UpdateDate = currTicketsType.UpdateDate.ToDateTime(),
                UpdateBy = currTicketsType.UpdateBy,
                Description = currTicketsType.Description,
                ValueForTicket = currTicketsType.ValueForTicket,
              
            };
            if (GlobalServerProperty.Instance().ServerType == ServerType.Slave)
            {
                var sm = new List<ServerMapModel>();
                foreach (var m in currTicketsType.TicketsTypeServerMap)
                    sm.Add(new ServerMapModel()
                    {
                        ID = m.ID,
                        EntityID = model.ID,
                        ServerID = m.ServerSlaveID,
                    });
                model.ServerMaps = sm.ToArray();
            }

            return model;
        }


        /// <summary>
        /// New rows take their creation stamp and author from the update fields, as in the
        /// scheduled execution upsert. After the merge, the row's ID is passed on so the server
        /// maps are synchronised against it. The result is then re-read by ID, so on a slave server
        /// it includes the maps.
        /// </summary>
        private TicketsTypeModel addOrUpdateTicketsType(DatabaseEntities db,
            TicketsTypeModel model)
        {
            TicketsType vatDb;

            if (model.ID == 0)
                vatDb = new TicketsType()
                {
                    CreationDate = model.UpdateDate.Ticks,
                    CreatedBy = model.UpdateBy,
                };
            else
                vatDb = db.TicketsType.AsNoTracking()
                    .Where(u => u.ID == model.ID).FirstOrDefault();

            vatDb.Code = model.Code;
            vatDb.Description = model.Description;
            vatDb.ValueForTicket = model.ValueForTicket;
            vatDb.UpdateDate = model.UpdateDate.Ticks;
            vatDb.UpdateBy = model.UpdateBy;
            db.TicketsType.SingleMerge(vatDb);
            AddOrUpdateServerMapTicketsType(db, model, vatDb.ID);

            return getTicketsType(db, vatDb.ID);
        }
        /// <summary>
        /// Makes the stored maps for one ticket type match model.ServerMaps, with every entry tied
        /// to entityID.
        /// </summary>
        private void AddOrUpdateServerMapTicketsType(DatabaseEntities db, TicketsTypeModel model, long entityID)
        {
            var list = model.ServerMaps.Select(s => new TicketsTypeServerMap()
            {
                ID = s.ID,
                TicketsTypeID = entityID,
                ServerSlaveID = s.ServerID
            }).ToArray();

            // With at least one map, BulkSynchronize keyed on ID inserts new maps and updates
            // existing ones. It deletes missing maps only among rows with the same TicketsTypeID,
            // so maps of other ticket types are left alone. With an empty list there is nothing to
            // synchronise against, so every map of this ticket type is deleted directly.
            if (list.Any())
                db.TicketsTypeServerMap.BulkSynchronize(list, opt =>
                {
                    opt.ColumnPrimaryKeyExpression = k => k.ID;
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.TicketsTypeID;
                });
            else
                db.TicketsTypeServerMap.Where(w => w.TicketsTypeID == entityID).DeleteFromQuery();
        }

        /// <summary>
        /// Loads the row to get its ID, then removes it with a single DELETE statement, and returns
        /// true once the delete has run.
        /// </summary>
        private bool deleteTicketsType(DatabaseEntities db, TicketsTypeModel model)
        {
            var vat = db.TicketsType.AsNoTracking().FirstOrDefault(u => u.ID == model.ID);
            db.TicketsType.Where(w => w.ID == vat.ID).DeleteFromQuery();
            return true;

        }
        /// <summary>
        /// Same pattern as the other filters, on ID and on a case-insensitive substring of VatCode.
        /// </summary>
        private Expression<Func<VAT, bool>> getVatsFilter(DatabaseEntities db, VatFilter filter)
        {
            var providerExpression =
                (Expression<Func<VAT, bool>>)(l => l.ID > 0);

            if (filter.ID != null)
                providerExpression = providerExpression.AndAlso(l => l.ID == filter.ID.Value);
            if (!filter.VatCode.IsNullOrEmpties())
                providerExpression = providerExpression.AndAlso(l => l.VatCode.ToLower().Contains(filter.VatCode.ToLower()));

            return providerExpression;
        }
        private VatModel[] getVats(DatabaseEntities db, VatFilter filter)
        {
            var providerExpression = getVatsFilter(db, filter);

            var (start, stop) =
                getStartAndStopVirtualization(() => db.VAT.AsNoTracking().Count(providerExpression), filter);
            var takeValue = stop - start;

            var result = new List<VatModel>();
            // AccountingAccounts is eager-loaded with each page of VAT rows before getVat converts
            // them. Rows are ordered by VatCode for paging.
            foreach (var item in db.VAT.AsNoTracking().Where(providerExpression).Include(i => i.AccountingAccounts)
                .OrderBy(o => o.VatCode).Skip(() => start)
                .Take(() => takeValue)
                .ToArray())
            {
                result.Add(getVat(db, item));

            }
            return result.ToArray();
        }
        /// <summary>
        /// Counts with the same predicate that getVats pages over, so the total matches the rows
        /// that paging can reach.
        /// </summary>
        private int getVatsCount(DatabaseEntities db, VatFilter filter)
        {
            var providerExpression = getVatsFilter(db, filter);
            return db.VAT.AsNoTracking().Count(providerExpression);
        }
    }
}
