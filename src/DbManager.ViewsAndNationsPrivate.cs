/*
 * Reads item-reference rows, meat-control document rows and nations from the database and turns
 * each row into a view model; it also builds the filter predicates for nations and warehouses, and
 * can add, update and delete nations. Each filter method starts from the predicate ID > 0 and
 * joins one condition with AndAlso for every filter field that is set. Count methods and paged
 * list methods both use that predicate. The list methods pass a count delegate to
 * getStartAndStopVirtualization to get a start and stop window, then skip start rows and take stop
 * minus start rows. Every method works on the DatabaseEntities context the caller passes in.
 */
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using Common.Model.View;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        #region [Common]
        #region [ViewItemReference]

        /// <summary>
        /// Gets the default price group and warehouse from the first ServerConfig row, then calls
        /// the GetItemsReference database function with a row window and the filter values. If
        /// ServerConfig has no row, config is null and the property access throws, so the catch
        /// returns an empty array.
        /// </summary>
        ViewItemReferenceModel[] getViewItemReferences(DatabaseEntities db, ViewItemReferenceFilter filter)
        {
            try
            {
                var config = db.ServerConfig.Select(s => new { s.DefaultPriceGroup, s.DefaultWarehouse }).FirstOrDefault();

                // With OnlyOne the window is fixed at start 0 and stop 1, so take is 1 and no
                // count query runs. Otherwise the window comes from the virtualization helper,
                // which is given the count query.
                int start = 0, stop = 1;
                if (!filter.OnlyOne)
                    (start, stop) = getStartAndStopVirtualization(() => getViewItemReferenceCount(db, filter), filter);

                var take = stop - start;
                // A missing warehouse or a warehouse of 0 is replaced by the configured default.
                // The value is written back into the caller's filter object.
                if (filter.WarehouseID == null || filter.WarehouseID == 0)
                    filter.WarehouseID = config.DefaultWarehouse;

                // Empty text filters are sent as null so the function does not match on them. In
                // the mapping, null CxS and SxP become 1, and null Price and SellPricePromo become
                // 0.
                return db.GetItemsReference(start, take, filter.WarehouseID, config.DefaultPriceGroup, null, filter.SupplierId, filter.Barcode.IsNullOrEmpties() ? null : filter.Barcode, filter.ItemCode.IsNullOrEmpties() ? null : filter.ItemCode, filter.Reference.IsNullOrEmpties() ? null : filter.Reference, filter.Description.IsNullOrEmpties() ? null : filter.Description, filter.Plu).Select(
                                           s => new ViewItemReferenceModel
                                           {
                                               ID = s.ID,
                                               ItemCode = s.ItemCode,
                                               Description = s.Description,
                                               UM = s.UM.ToEnum<UMs>(),
                                               ItemType = s.ItemType.ToEnum<ItemsType>(),
                                               State = s.State.ToEnum<ItemsState>(),
                                               MRP = s.MRP,
                                               PxC = s.PxC,
                                               CxS = s.CxS ?? 1,
                                               SxP = s.SxP ?? 1,
                                               SellType = s.SellType.ToEnum<StandardHelper.Enum.SellType>(),
                                               Price = s.Price ?? 0,
                                               PriceGroupId = s.PriceGroupID,
                                               PriceTableId = s.PriceTableID,
                                               Department = s.Department,
                                               VatCode = s.VatCode,
                                               VatId = s.VatID,
                                               VatValue = s.VatValue,
                                               Quantity = s.Quantity,
                                               AvgPrice = s.AvgPrice,
                                               LastPrice = s.LastPrice,
                                               ListPrice = s.ListPrice,
                                               InPromoBuy = s.InPromoBuy,
                                               InPromoSell = s.InPromoSell,
                                               ItemId = s.ItemId,
                                               PricePromoBuy = s.PricePromoBuy,
                                               Reference = s.Reference,
                                               SMax = s.SMax,
                                               SMin = s.SMin,
                                               SupplierId = s.SupplierID,
                                               Supplier = s.Supplier,
                                               SellPricePromo = s.SellPricePromo ?? 0,
                                               Variant1 = s.Variant1,
                                               Variant2 = s.Variant2
                                           }).ToArray();
            }
            catch (Exception ex)
            {
                // Any failure, in the query or in the enum conversions, is logged and turned into
                // an empty result, so callers cannot tell an error from no match.
                Logger.Error(ex);
                return new ViewItemReferenceModel[0];
            }
        }

        /// <summary>
        /// Returns null at once when reference, internal code, barcode and description are all
        /// empty. The supplier and warehouse go into the filter constructor.
        /// </summary>
        ViewItemReferenceModel getViewItemReference(DatabaseEntities db, long suppId, long? warehouseId, string reference, string codeInt, string barcode, string description)
        {
            if (description.IsNullOrEmpties() && reference.IsNullOrEmpties() && codeInt.IsNullOrEmpties() && barcode.IsNullOrEmpties())
                return null;
            // OnlyOne limits the query to at most one row. The checks below only decide whether
            // that single row is accepted.
            var viewItems = getViewItemReferences(db, new ViewItemReferenceFilter(suppId, warehouseId)
            {
                Reference = reference,
                ItemCode = codeInt,
                Barcode = barcode,
                Description = description,
                OnlyOne = true
            }).ToArray();

            ViewItemReferenceModel viewItem = null;

            // Keys are tried in priority order: exact reference, exact item code, description as a
            // case-insensitive substring, and then barcode. A barcode alone accepts the row
            // without comparing it, because the database query already filtered by barcode.
            if (!reference.IsNullOrEmpties())
                viewItem = viewItems.Where(w => w.Reference == reference).FirstOrDefault();
            if (viewItem == null && !codeInt.IsNullOrEmpties())
                viewItem = viewItems.Where(w => w.ItemCode == codeInt).FirstOrDefault();
            if (viewItem == null && !description.IsNullOrEmpties())
                viewItem = viewItems.Where(w => w.Description.ToLower().Contains(description.ToLower())).FirstOrDefault();
            if (viewItem == null && !barcode.IsNullOrEmpties())
                viewItem = viewItems.FirstOrDefault();
            return viewItem;
        }

        #endregion [ViewItemReference]

        #region [ViewMeatControl]

        /// <summary>
        /// Document code and lot are matched case-insensitively by lower-casing both sides.
        /// Supplier and warehouse are exact matches.
        /// </summary>
        Expression<Func<ViewMeatControl, bool>> getViewMeatControlFilter(DatabaseEntities db, ViewMeatControlFilter filter)
        {
            Expression<Func<ViewMeatControl, bool>> where = l => l.ID > 0;

            if (!filter.DocumentCode.IsNullOrEmpties())
                where = where.AndAlso(l => l.Code.ToLower() == filter.DocumentCode.ToLower());

            if (!filter.Lot.IsNullOrEmpties())
                where = where.AndAlso(l => l.Lot.ToLower() == filter.Lot.ToLower());

            if (filter.SupplierId.HasValue)
                where = where.AndAlso(l => l.SupplierId == filter.SupplierId);

            if (filter.WarehouseId.HasValue)
                where = where.AndAlso(l => l.WarehouseId == filter.WarehouseId);

            // The document type enum is cast to int because the view stores the type as an integer
            // column.
            if (filter.DocumentType.HasValue)
                where = where.AndAlso(l => l.Type == (int)filter.DocumentType);

            // Dates are stored as ticks, and both bounds are inclusive. A ToDate at 00:00 excludes
            // any later time on that day. The ticks are taken outside the lambdas, because LINQ to
            // Entities cannot translate Ticks of a nullable date's Value.
            long fromTicks = filter.FromDate.GetValueOrDefault().Ticks, toTicks = filter.ToDate.GetValueOrDefault().Ticks;
            if (filter.FromDate.HasValue)
                where = where.AndAlso(l => l.Date >= fromTicks);

            if (filter.ToDate.HasValue)
                where = where.AndAlso(l => l.Date <= toTicks);

            // The meat type is compared as an int in the same way as the document type.
            if (filter.MeatType.HasValue)
                where = where.AndAlso(l => l.MeatType == (int)filter.MeatType);

            return where;
        }

        int getViewMeatControlCount(DatabaseEntities db, ViewMeatControlFilter filter)
        {
            var where = getViewMeatControlFilter(db, filter);
            // AsNoTracking keeps the count from attaching entities to the context.
            return db.ViewMeatControl.AsNoTracking().Count(where);
        }

        ViewMeatControlModel[] getViewMeatControls(DatabaseEntities db, ViewMeatControlFilter filter)
        {
            Expression<Func<ViewMeatControl, bool>> where = getViewMeatControlFilter(db, filter);
            // The count delegate reuses the same predicate, so the window is computed over the
            // filtered rows only.
            var (start, stop) = getStartAndStopVirtualization(() => db.ViewMeatControl.AsNoTracking().Count(where), filter);

            var take = stop - start;
            List<ViewMeatControlModel> models = new List<ViewMeatControlModel>();
            // Rows are sorted newest first by their tick date before paging. Skip and Take take
            // lambdas, so Entity Framework sends start and take as query parameters. Unlike the
            // count, this query does not use AsNoTracking, so the fetched rows are tracked by the
            // context.
            var dbResult = db.ViewMeatControl.Where(where).OrderByDescending(o => o.Date).Skip(() => start).Take(() => take).ToArray();
            foreach (ViewMeatControl viewMeatControl in dbResult)
            {
                var result = getViewMeatControl(db, viewMeatControl);
                // getViewMeatControl returns null only for a null row, so this check never drops a
                // fetched row.
                if (result != null)
                    models.Add(result);
            }

            return models.ToArray();
        }

        /// <summary>
        /// Copies the view row into the model. The tick date becomes a DateTime, the slaughter date
        /// becomes a nullable DateTime, the integer type and meat type become enums, and the
        /// Society column fills Supplier.
        /// </summary>
        ViewMeatControlModel getViewMeatControl(DatabaseEntities db, ViewMeatControl viewMeatControl)
        {
            if (viewMeatControl == null)
                return null;

            var result = new ViewMeatControlModel()
            {
                ID = viewMeatControl.ID,
                BreedingCode = viewMeatControl.BreedingCode,
                DateOfSlaughter = viewMeatControl.DateOfSlaughter.ToDatetimeOrNull(),
                DocumentCode = viewMeatControl.Code,
                DocumentId = viewMeatControl.DocumentId,
                DocumentDate = viewMeatControl.Date.ToDateTime(),
                DocumentType = viewMeatControl.Type.ToEnum<DocumentType>(),
                EarTag = viewMeatControl.EarTag,
                Lot = viewMeatControl.Lot,
                MeatType = viewMeatControl.MeatType.ToEnum<MeatType>(),
                ProductDescription = viewMeatControl.ProductDescription,
                Quantity = viewMeatControl.Quantity,
                Slaughterhouse = viewMeatControl.Slaughterhouse,
                Supplier = viewMeatControl.Society,
                SupplierId = viewMeatControl.SupplierId,
                Warehouse = viewMeatControl.Warehouse,
                WarehouseId = viewMeatControl.WarehouseId
            };
            return result;
        }

        #endregion [ViewMeatControl]
        #endregion [Common]

        #region [Nation]
        /// <summary>
        /// The Nation filter is an exact match against NationShort after upper-casing both sides,
        /// so "it" and "IT" find the same row.
        /// </summary>
        Expression<Func<Nations, bool>> getNationsFilter(DatabaseEntities db, NationsFilter filter)
        {
            Expression<Func<Nations, bool>> where = l => l.ID > 0;

            if (filter.ID.HasValue)
                where = where.AndAlso(l => l.ID == filter.ID.Value);

            if (!filter.Nation.IsNullOrEmpties())
                where = where.AndAlso(l => l.NationShort.ToUpper() == filter.Nation.ToUpper());
            return where;
        }

        NationModel[] getNations(DatabaseEntities db, NationsFilter filter)
        {
            Expression<Func<Nations, bool>> where = getNationsFilter(db, filter);
            var (start, stop) = getStartAndStopVirtualization(() => db.Nations.AsNoTracking().Count(where), filter);

            var take = stop - start;
            List<NationModel> models = new List<NationModel>();
            // Nations are listed in alphabetical order of their short code before the window is
            // applied.
            foreach (var nations in db.Nations.AsNoTracking().Where(where).OrderBy(o => o.NationShort).Skip(() => start).Take(() => take).ToArray())
                models.Add(getNation(db, nations));
            return models.ToArray();
        }

        int getNationsCount(DatabaseEntities db, NationsFilter filter)
        {
            Expression<Func<Nations, bool>> where = getNationsFilter(db, filter);
            return db.Nations.AsNoTracking().Count(where);
        }

        /// <summary>
        /// Returns null when no nation has the given ID. Otherwise it maps the row through the
        /// entity overload.
        /// </summary>
        NationModel getNation(DatabaseEntities db, long id)
        {
            var nation = db.Nations.AsNoTracking().FirstOrDefault(u => u.ID == id);
            return nation == null ? null : getNation(db, nation);
        }

        NationModel getNation(DatabaseEntities db, Nations nations)
        {
            return new NationModel()
            {
                ID = nations.ID,
                Nation = nations.NationShort,
            };
        }

        /// <summary>
        /// An ID of 0 creates a new Nations entity. Any other ID loads the existing row untracked,
        /// so that row must exist or the assignment below fails on null.
        /// </summary>
        NationModel addOrUpdateNation(DatabaseEntities db, NationModel nationModel)
        {
            Nations nationss;

            if (nationModel.ID == 0)
            {
                nationss = new Nations();
            }
            else
            {
                nationss = db.Nations.AsNoTracking().FirstOrDefault(u => u.ID == nationModel.ID);
            }

            nationss.NationShort = nationModel.Nation;

            // SingleMerge writes the entity in one operation, inserting it or updating it by key.
            // It does not go through the context's change tracking, so no SaveChanges call
            // follows.
            db.Nations.SingleMerge(nationss);

            // The returned model is built from the entity that was just merged, not read back from
            // the database.
            return getNation(db, nationss);
        }

        /// <summary>
        /// DeleteFromQuery deletes the matching rows directly in the database without loading them.
        /// The method returns true even when no row had that ID.
        /// </summary>
        bool deleteNation(DatabaseEntities db, NationModel nationModel)
        {
            db.Nations.Where(w => w.ID == nationModel.ID).DeleteFromQuery();
            return true;
        }

        #endregion [Nation]

        #region [Warehouse]
        /// <summary>
        /// Unlike the other filters, the warehouse name is matched by substring with Contains,
        /// without changing case. A filter such as "Main" therefore matches any warehouse whose
        /// name contains it.
        /// </summary>
        Expression<Func<Warehouses, bool>> getWarehousesFilter(DatabaseEntities db, WarehouseFilter filter)
        {
            Expression<Func<Warehouses, bool>> where = l => l.ID > 0;

            if (filter.ID.HasValue)
                where = where.AndAlso(l => l.ID == filter.ID.Value);

            if (!filter.Warehouse.IsNullOrEmpties())
                where = where.AndAlso(l => l.Warehouse.Contains(filter.Warehouse));
            return where;
        }

        #endregion [Warehouse]
    }
}
