/*
 * Reads, saves and deletes cash categories and cash barriers through the Entity Framework context,
 * turning entity rows into model objects and back. List reads build a filter expression, get a
 * start and stop window from getStartAndStopVirtualization, page the rows ordered by name, and map
 * each row with the single-row mapper. Saves either create a new row or load the existing one,
 * copy the model fields onto it, upsert it with SingleMerge, and then synchronize its per-server
 * map rows. On a Master server the mappers also fill ServerMaps. Cash category images are stored
 * as files named by row ID. Barrier saves and deletes also send a message through
 * FunctionHelper.Pipe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Model.Filter;
using System.Data.Entity;
using Common.GlobalProperties;
using Z.EntityFramework.Plus;
using Common.Model;
using System.IO;
using DbManager.DbOperatons;
using Common.Helper;
using Common.Helper.Extention;
using Common.Enum;
using Common.FunctionsHelper;

namespace DbManager
{
    public partial class DbManager
    {
        /// <summary>
        /// The count is passed as a delegate, so getStartAndStopVirtualization decides whether to
        /// run it. The page is then read with the Skip and Take lambda overloads from
        /// System.Data.Entity, which send start and count to the database as query parameters.
        /// </summary>
        private CashCategoryModel[] getCashCategories(DatabaseEntities db, CashCategoryFilter filter)
        {
            var exp = this.getFilter(db, filter);

            (int start, int stop) = this.getStartAndStopVirtualization(() => db.CashCategories.AsNoTracking().Count(exp), filter);

            // Window size, for example start 20 and stop 50 take 30 rows.
            int takeValue = stop - start;

            var CashCategoryList = new List<CashCategoryModel>();
            foreach (var curr in db.CashCategories.IncludeOptimized(i => i.VAT).AsNoTracking().Where(exp).OrderBy(o => o.Name).Skip(() => start).Take(() => takeValue).ToArray())
            {
                // getCashCategory returns null for a row without VAT, and that null is added to
                // the list as it is.
                CashCategoryList.Add(this.getCashCategory(db, curr, filter.WithImage));
            }

            return CashCategoryList.ToArray();
        }

        /// <summary>
        /// An id of 0 means there is no row and returns null without querying. The server map rows
        /// are included only on Master, which is the only case in which the mapper reads them.
        /// </summary>
        private CashCategoryModel getCashCategory(DatabaseEntities db, long id)
        {
            if (id == 0)
                return null;

            var idQuery = db.CashCategories.Where(u => u.ID == id);

            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
                idQuery = idQuery.Include(i => i.CashCategoriesServerMap);

            var curr = idQuery.AsNoTracking().FirstOrDefault();

            return this.getCashCategory(db, curr, true);
        }

        private CashCategoryModel getCashCategory(DatabaseEntities db, CashCategories curr, bool withImg)
        {
            // A null row, or one whose VAT navigation is null, gives null, because the model's
            // three VAT fields are read from that navigation.
            if (curr?.VAT == null)
                return null;

            // UpdateDate is stored as ticks (see addOrUpdateCashCategory); when it cannot be
            // converted, the current time is used instead.
            var mod = new CashCategoryModel()
            {
                ID = curr.ID,
                ServerID = curr.ServerID,
                Name = curr.Name,
                Color = curr.Color,
                VatCode = curr.VAT.VatCode,
                VatId = curr.VAT.ID,
                VatValue = curr.VAT.VatValue,
                CashOrder = curr.CashOrder,
                UpdateDate = curr.UpdateDate.ToDatetimeOrNull() ?? DateTime.Now,
            };

            // Image bytes are read only when they were asked for and the stored path points to an
            // existing file; otherwise Image keeps its default.
            if (withImg && !curr.ImagePath.IsNullOrEmpties() && File.Exists(curr.ImagePath))
                mod.Image = File.ReadAllBytes(curr.ImagePath);

            // On servers other than Master, ServerMaps keeps the model's default.
            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
            {
                List<ServerMapModel> Ids = new List<ServerMapModel>();

                foreach (var serverMap in curr.CashCategoriesServerMap)
                {
                    Ids.Add(new ServerMapModel()
                    {
                        ID = serverMap.ID,
                        EntityID = curr.ID,
                        ServerID = serverMap.ServerSlaveID
                    });
                }

                mod.ServerMaps = Ids.ToArray();
            }

            return mod;
        }

        /// <summary>
        /// An ID of 0 adds a new entity; any other ID loads the tracked row. SingleMerge then
        /// writes either case to the database.
        /// </summary>
        private CashCategoryModel addOrUpdateCashCategory(DatabaseEntities db, CashCategoryModel model)
        {
            CashCategories currentCahCat;

            if (model.ID == 0)
            {
                currentCahCat = new CashCategories();

                db.CashCategories.Add(currentCahCat);
            }
            else
            {
                currentCahCat = db.CashCategories.FirstOrDefault(u => u.ID == model.ID);
            }

            currentCahCat.Name = model.Name;
            currentCahCat.Color = model.Color;
            currentCahCat.VatID = model.VatId;
            // The date is saved as ticks and falls back to the current time's ticks when the model
            // value cannot be converted.
            currentCahCat.UpdateDate = model.UpdateDate.ToLongOrNull() ?? DateTime.Now.Ticks;
            currentCahCat.CashOrder = model.CashOrder;

            // The ID is read after the merge because a new row only gets its ID here, and both the
            // image file name and the map rows depend on it.
            db.CashCategories.SingleMerge(currentCahCat);

            model.ID = currentCahCat.ID;

            // For example, ID 42 gives the image folder followed by \CashCat_42.jpg, whatever the
            // format of the bytes.
            string imgPath = GlobalServerProperty.Instance().CashCategoryImageFolder + string.Format("\\CashCat_{0}.jpg", currentCahCat.ID);

            if (model.Image.IsNullOrEmpty())
            {
                // An empty image removes any previous file for this ID; File.Delete does nothing
                // when the file is absent.
                File.Delete(imgPath);

                currentCahCat.ImagePath = null;
            }
            else
            {

                File.WriteAllBytes(imgPath, model.Image);

                currentCahCat.ImagePath = imgPath;
            }

            // The path is written by a separate UpdateFromQuery because it can only be built once
            // the merge has given the row its ID.
            db.CashCategories.Where(w => w.ID == currentCahCat.ID).UpdateFromQuery(u => new CashCategories()
            {
                ImagePath = currentCahCat.ImagePath
            });

            this.AddOrUpdateServerMapCashCategory(db, model, currentCahCat.ID);

            return model;
        }

        /// <summary>
        /// Turns the model's maps into entity rows tied to entityID. BulkSynchronize inserts or
        /// updates them by ID and, limited to this CashCategoryID by the delete subset, deletes
        /// this category's rows that are not in the list; maps of other categories are left alone.
        /// </summary>
        private void AddOrUpdateServerMapCashCategory(DatabaseEntities db, CashCategoryModel cashCategoryModel, long entityID)
        {
            var emps = cashCategoryModel.ServerMaps.Select(s => new CashCategoriesServerMap
            {
                ID = s.ID,
                CashCategoryID = entityID,
                ServerSlaveID = s.ServerID
            }).ToArray();

            if (emps.Length > 0)
            {
                db.CashCategoriesServerMap.BulkSynchronize(emps, opt =>
                {
                    opt.ColumnPrimaryKeyExpression = k => k.ID;
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.CashCategoryID;
                });
            }
            else
            {
                // With no maps there is nothing to synchronize against, so all map rows of this
                // category are deleted directly.
                db.CashCategoriesServerMap.Where(w => w.CashCategoryID == entityID).DeleteFromQuery();
            }
        }

        /// <summary>
        /// Loads the tracked row, marks it removed and saves through BatchSaveChanges; it always
        /// returns true.
        /// </summary>
        private bool deleteCashCategory(DatabaseEntities db, CashCategoryModel model)
        {
            var currentCahCat = db.CashCategories.FirstOrDefault(u => u.ID == model.ID);

            db.CashCategories.Remove(currentCahCat);

            db.BatchSaveChanges();

            return true;
        }

        /// <summary>
        /// exp starts as ID &gt; 0 and takes the optional ID test joined with false. The other
        /// criteria are collected in crit, which starts null, and each present one is joined with
        /// filter.IsOrLogic as the flag. Finally crit is ANDed onto exp.
        /// </summary>
        private System.Linq.Expressions.Expression<Func<CashBarrier, bool>> getFilter(DatabaseEntities db, CashBarrierFilter filter)
        {
            System.Linq.Expressions.Expression<Func<CashBarrier, bool>> exp = l => l.ID > 0;

            if (filter.ID.HasValue)
            {
                exp = exp.AndAlso(l => l.ID == filter.ID.Value, false);
            }

            System.Linq.Expressions.Expression<Func<CashBarrier, bool>> crit = null;
            if (!filter.CashName.IsNullOrEmpties())
            {
                // Both sides are lowered, so the name match is a case-insensitive substring test.
                crit = crit.AndAlso(l => l.CashName.ToLower().Contains(filter.CashName.ToLower()), filter.IsOrLogic);
            }

            if (filter.CashType.HasValue)
            {
                crit = crit.AndAlso(l => l.CashType == (int)filter.CashType.Value, filter.IsOrLogic);
            }

            if (filter.Enabled.HasValue)
            {
                crit = crit.AndAlso(l => l.Enabled == filter.Enabled.Value, filter.IsOrLogic);
            }
            if (filter.WarehouseID.HasValue)
            {
                crit = crit.AndAlso(l => l.Warehouses.ID == filter.WarehouseID.Value, filter.IsOrLogic);
            }

            return exp.AndAlso(crit);
        }

        private int getCashBarriersCount(DatabaseEntities db, CashBarrierFilter filter)
        {
            System.Linq.Expressions.Expression<Func<CashBarrier, bool>> exp = this.getFilter(db, filter);

            return db.CashBarrier.AsNoTracking().Count(exp);
        }

        /// <summary>
        /// Same paging scheme as the category list. Rows are ordered by CashName and each one is
        /// mapped with extended set to true, so getWarehouse runs for every row.
        /// </summary>
        private CashBarrierModel[] getCashBarriers(DatabaseEntities db, CashBarrierFilter filter)
        {
            System.Linq.Expressions.Expression<Func<CashBarrier, bool>> exp = this.getFilter(db, filter);

            (int start, int stop) = this.getStartAndStopVirtualization(() => db.CashBarrier.AsNoTracking().Count(exp), filter);

            int takeVal = stop - start;

            var marketinglist = new List<CashBarrierModel>();
            foreach (var curr in db.CashBarrier.AsNoTracking().Include(i => i.Warehouses).Include(i => i.Warehouses.AccountingAccounts).Where(exp).OrderBy(o => o.CashName).Skip(() => start).Take(() => takeVal).ToArray())
            {
                marketinglist.Add(this.getCashBarrier(db, curr));
            }

            return marketinglist.ToArray();
        }

        private CashBarrierModel getCashBarrier(DatabaseEntities db, long id)
        {
            if (id == 0)
                return null;

            // As with categories, id 0 returns null, and the server map is included only on
            // Master.
            var idQuery = db.CashBarrier.Where(u => u.ID == id);

            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
                idQuery = idQuery.Include(i => i.CashBarrierServerMap);

            var curr = idQuery.AsNoTracking().FirstOrDefault();

            return this.getCashBarrier(db, curr);
        }

        /// <summary>
        /// With extended false, Warehouse stays null and the getWarehouse lookup by the stored
        /// warehouse ID is skipped.
        /// </summary>
        private CashBarrierModel getCashBarrier(DatabaseEntities db, CashBarrier curr, bool extended = true)
        {
            if (curr == null)
                return null;
            var mod = new CashBarrierModel()
            {
                ID = curr.ID,
                ServerID = curr.ServerID,
                CashType = curr.CashType.ToEnum<CashType>(),
                CashName = curr.CashName,
                Address = curr.Address,
                Description = curr.Description,
                Enabled = curr.Enabled,
                SerialNo = curr.SerialNo,
                CashCode = curr.CashCode,
                Warehouse = extended ? getWarehouse(db, curr.Warehouse) : null,
                State = curr.State.ToIntOrNull().ToEnumOrNull<State>() ?? State.Active,
                CreatedBy = curr.CreatedBy,
                CreationDate = curr.CreationDate.ToDateTime(),
                UpdateDate = curr.UpdateDate.ToDateTime(),
                UpdateBy = curr.UpdateBy,
            };

            if (GlobalServerProperty.Instance().ServerType == ServerType.Master)
            {
                List<ServerMapModel> Ids = new List<ServerMapModel>();

                foreach (var serverMap in curr.CashBarrierServerMap)
                {
                    Ids.Add(new ServerMapModel()
                    {
                        ID = serverMap.ID,
                        EntityID = curr.ID,
                        ServerID = serverMap.ServerSlaveID
                    });
                }

                mod.ServerMaps = Ids.ToArray();
            }

            return mod;
        }



        private CashBarrierModel addOrUpdateCashBarrier(DatabaseEntities db, CashBarrierModel currModel)
        {
            CashBarrier currentCashBarrier;

            // A new barrier is refused once the table holds MaxCash rows; for example, with
            // MaxCash 5 and 5 existing rows the insert throws. Creation date and creator are set
            // only on insert.
            if (currModel.ID == 0)
            {
                if (db.CashBarrier.Count() >= GlobalServerProperty.Instance().LicenseModel.MaxCash)
                    throw new Exception("Maximum number of cash registers exceeded.");

                currentCashBarrier = new CashBarrier()
                {
                    CreationDate = currModel.UpdateDate.Ticks,
                    CreatedBy = currModel.UpdateBy
                };

                db.CashBarrier.Add(currentCashBarrier);
            }
            else
            {
                // The existing row is loaded untracked, so the changes below are saved only
                // through SingleMerge and not through change tracking.
                currentCashBarrier = db.CashBarrier.AsNoTracking().FirstOrDefault(u => u.ID == currModel.ID);

            }

            currentCashBarrier.CashType = currModel.CashType.ToInt();

            currentCashBarrier.CashName = currModel.CashName;

            currentCashBarrier.Address = currModel.Address;

            currentCashBarrier.Description = currModel.Description ?? "";

            currentCashBarrier.SerialNo = currModel.SerialNo ?? "";

            currentCashBarrier.Enabled = currModel.Enabled;

            // The Warehouse column holds only the warehouse ID, so the model must carry a
            // Warehouse object.
            currentCashBarrier.Warehouse = currModel.Warehouse.ID;

            currentCashBarrier.CashCode = currModel.CashCode;

            currentCashBarrier.UpdateDate = currModel.UpdateDate.Ticks;

            currentCashBarrier.UpdateBy = currModel.UpdateBy;

            // Disabling forces State to Closed; enabling leaves the stored State as it is.
            if (!currModel.Enabled)
                currentCashBarrier.State = (int)Common.Enum.State.Closed;

            db.CashBarrier.SingleMerge(currentCashBarrier);

            currModel.ID = currentCashBarrier.ID;

            this.AddOrUpdateServerMapCashBarrier(db, currModel, currentCashBarrier.ID);

            // The message is sent after the row and its maps are written, so it carries the
            // assigned ID.
            FunctionHelper.Pipe.Instance().Send(new MsgModels(null, MsgType.Server, MsgSubType.UpdateCashBarrier, currModel));

            return currModel;
        }

        private void AddOrUpdateServerMapCashBarrier(DatabaseEntities db, CashBarrierModel model, long entityID)
        {
            var emps = model.ServerMaps.Select(s => new CashBarrierServerMap
            {
                ID = s.ID,
                CashBarrierID = entityID,
                ServerSlaveID = s.ServerID
            }).ToArray();

            if (emps.Length > 0)
            {
                db.CashBarrierServerMap.BulkSynchronize(emps, opt =>
                {
                    opt.ColumnPrimaryKeyExpression = k => k.ID;
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.CashBarrierID;
                });
            }
            else
            {
                db.CashBarrierServerMap.Where(w => w.CashBarrierID == entityID).DeleteFromQuery();
            }
        }


        private bool deleteCashBarrier(DatabaseEntities db, CashBarrierModel cashBarrierModel)
        {
            // Deletes straight in the database without loading the row, then announces the
            // deletion; it always returns true.
            db.CashBarrier.Where(w => w.ID == cashBarrierModel.ID).DeleteFromQuery();
            FunctionHelper.Pipe.Instance().Send(new MsgModels(null, MsgType.Server, MsgSubType.DeleteCashBarrier, cashBarrierModel));
            return true;
        }
    }
}
