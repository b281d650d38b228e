/*
 * Reads, counts, maps and saves sell promotions and their per-item discount and take/buy lines
 * against the Entity Framework context. A SellPromoFilter is turned into one composed predicate by
 * getSellPromosFilter, which the paged list and the count both reuse, so the two always agree on
 * which rows match. Entity rows are mapped into flat models that pull item, price, VAT, stock and
 * cost data through navigation properties. Writes only stage changes or run bulk operations on the
 * passed context.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Common;
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;


namespace DbManager
{
    public partial class DbManager
    {
        /// <summary>
        /// Seeds the predicate with ID &gt; 0 so every optional condition can be chained with
        /// AndAlso, and always restricts by promo type. Each other condition is added only when its
        /// filter value is set. The db argument is not used in building the predicate.
        /// </summary>
        private Expression<Func<SellPromo, bool>> getSellPromosFilter(DatabaseEntities db, SellPromoFilter filter)
        {
            var sellPromoType = filter.SellPromoType.ToInt();
            Expression<Func<SellPromo, bool>> arg = l => l.ID > 0;

            arg = arg.AndAlso(l => l.SellPromoType == sellPromoType);

            if (filter.SupplierId.HasValue)
            {
                arg = arg.AndAlso(l => l.SupplierId == filter.SupplierId);
            }
            // Promo dates are stored as ticks, so the filter dates are turned into ticks before
            // comparing.
            var fromTick = filter.FromDateTime?.Ticks;
            var toTick = filter.ToDateTime?.Ticks;

            if (filter.ID.HasValue)
            {
                arg = arg.AndAlso(l => l.ID == filter.ID);
            }
            if (!filter.SellPromoCode.IsNullOrEmpties())
            {
                // Case-insensitive substring match: both sides are lower-cased, so a code "ABC12"
                // matches a filter of "bc1".
                arg = arg.AndAlso(l => l.SellPromoCode.ToLower().Contains(filter.SellPromoCode.ToLower()));
            }
            if (!filter.Description.IsNullOrEmpties())
            {
                arg = arg.AndAlso(l => l.Description.ToLower().Contains(filter.Description.ToLower()));
            }
            // Together with the To check, a promo matches only if its whole span lies inside the
            // range: with From = 1 March and To = 31 March, a promo running 5–20 March matches but
            // one running 25 March–5 April does not.
            if (fromTick != null)
            {
                arg = arg.AndAlso(l => l.FromDateTime >= fromTick.Value);
            }
            if (toTick != null)
            {
                arg = arg.AndAlso(l => l.ToDateTime <= toTick);
            }
            if (filter.Confirmed != null)
            {
                arg = arg.AndAlso(l => l.Confirmed == filter.Confirmed.Value);
            }
            if (filter.Active != null)
            {
                arg = arg.AndAlso(l => l.Active == filter.Active.Value);
            }
            if (filter.Expired != null)
            {
                arg = arg.AndAlso(l => l.Expired == filter.Expired.Value);
            }

            return arg;
        }

        private SellPromoModel[] getSellPromos(DatabaseEntities db, SellPromoFilter filter)
        {
            var arg = getSellPromosFilter(db, filter);
            // The count delegate is handed to the paging helper, which returns the window bounds;
            // with start 20 and stop 40, Skip(20) and Take(20) return the third page of 20.
            var (start, stop) = getStartAndStopVirtualization(() => db.SellPromo.Count(arg), filter);
            var takeValue = stop - start;

            List<SellPromoModel> models = new List<SellPromoModel>();
            // Rows are read untracked and sorted newest start date first before paging, so pages
            // stay in a fixed order; the lambda forms of Skip and Take let EF send the bounds as
            // query parameters.
            foreach (var i in db.SellPromo.Where(arg).AsNoTracking()
                .OrderByDescending(o => o.FromDateTime)
                .Skip(() => start)
                .Take(() => takeValue).ToArray())
            {
                // Each row is mapped one at a time; WithLine is passed on to the mapper.
                models.Add(getSellPromoModel(db, i, filter.WithLine));
            }
            return models.ToArray();
        }

        private int getSellPromosCount(DatabaseEntities db, SellPromoFilter filter)
        {
            var arg = getSellPromosFilter(db, filter);
            return db.SellPromo.AsNoTracking().Count(arg);
        }

        private SellPromoDiscountModel[] getSellPromoDiscountModels(DatabaseEntities db, ICollection<SellPromoDiscount> sellPromoDiscounts, PromoType sellPromoType)
        {
            // A null collection yields an empty array rather than null, so callers can iterate
            // without checks.
            if (sellPromoDiscounts == null)
            {
                return new SellPromoDiscountModel[0];
            }
            List<SellPromoDiscountModel> models = new List<SellPromoDiscountModel>();
            var sellPromoTypeInt = sellPromoType.ToInt();
            // Only lines whose parent promo has the requested type are mapped; the rest are
            // dropped.
            foreach (var i in sellPromoDiscounts.Where(s => s.SellPromo.SellPromoType == sellPromoTypeInt))
            {
                models.Add(getSellPromoDiscountModels(db, i, sellPromoType));
            }
            return models.ToArray();
        }

        private SellPromoDiscountModel getSellPromoDiscountModels(DatabaseEntities db, SellPromoDiscount i, PromoType sellPromoType)
        {
            // MaxQuantity is rounded to two decimals for display; Quantity is the stock sum, or
            // null when the item or its stock list is missing; AvgCost is the mean of the item's
            // cost rows, or 0 when there are none.
            SellPromoDiscountModel model = new SellPromoDiscountModel
            {
                ID = i.ID,
                ItemDescription = i.Items.Description,
                ItemCode = i.Items.ItemCode,
                ItemId = i.Items.ID,
                ItemPrice = i.Items.PriceTable.FirstOrDefault()?.Price ?? 0,
                SellPromoID = i.SellPromo.ID,
                Active = i.SellPromo.Active,
                Confirmed = i.SellPromo.Confirmed,
                Expired = i.SellPromo.Expired,
                FromDatetime = i.SellPromo.FromDateTime.ToDateTime(),
                ToDatetime = i.SellPromo.ToDateTime.ToDateTime(),
                PriceDiscount = i.PriceDiscount,
                MaxQuantity = i.MaxQuantity == null ? null : (double?)Math.Round(i.MaxQuantity.Value, 2),
                UpdateDate = i.UpdateDate.ToDateTime(),
                UpdateBy = i.UpdateBy,
                CreatedBy = i.CreatedBy,
                CreationDate = i.CreationDate.ToDateTime(),
                VatValue = i.Items.VAT1.VatValue,
                OnlyFidelity = i.OnlyFidelity ?? false,
                PromoCode = i.SellPromo.SellPromoCode,
                Quantity = i.Items?.ItemStocks?.Sum(s => s.Quantity),
                AvgCost = i.Items?.ItemsCost?.Average(a => (double?)a.AvgCost) ?? 0
            };




            // Supplier promos take every cost, the reference and the supplier name from the linked
            // supplier reference, replacing the item-based AvgCost set above.
            if (sellPromoType == PromoType.SupplierPromo && i.SuppliersReference != null)
            {
                model.LastCost = i.SuppliersReference.LastPrice;
                model.ListCost = i.SuppliersReference.ListPrice;
                model.AvgCost = i.SuppliersReference.AvgPrice;
                model.Reference = i.SuppliersReference.Reference;
                model.ReferenceId = i.SuppliersReference.ID;
                model.Supplier = i.SuppliersReference.Suppliers.Society;
            }
            else
            {
                if (i.SuppliersReference != null)
                {
                    // Falls back from list price to last price when the list price is null or 0:
                    // list 0 and last 3.5 gives a CediCost of 3.5.
                    model.CediCost = i.SuppliersReference.ListPrice;
                    if (model.CediCost == null || model.CediCost == 0)
                    {
                        model.CediCost = i.SuppliersReference.LastPrice;
                    }
                }

                // Uses the first cost row's LastCost, or 0 when the item has no cost rows.
                model.LastCost = i.Items.ItemsCost?.FirstOrDefault()?.LastCost ?? 0;

            }

            return model;
        }

        /// <summary>
        /// Matches each incoming model to an existing discount of this promo by ID; unmatched
        /// models become new rows stamped with the promo's update user and date as their creation
        /// data. Always returns true.
        /// </summary>
        private bool addOrUpdateSellPromoDiscount(DatabaseEntities db, SellPromo sellPromo, SellPromoDiscountModel[] models)
        {
            List<SellPromoDiscount> discounts = new List<SellPromoDiscount>();
            var sellPromoType = sellPromo.SellPromoType.ToEnum<PromoType>();
            foreach (var s in models)
            {
                var model = sellPromo.SellPromoDiscount.FirstOrDefault(t => t.ID == s.ID);
                if (model == null)
                {
                    model = new SellPromoDiscount
                    {
                        CreatedBy = sellPromo.UpdateBy,
                        CreationDate = sellPromo.UpdateDate,
                        ID_SellPromo = sellPromo.ID
                    };
                }
                model.ID_Item = s.ItemId;
                model.PriceDiscount = s.PriceDiscount;
                // Quantities are rounded to a whole number before they are stored.
                model.MaxQuantity = s.MaxQuantity == null ? null : (double?) Math.Round(s.MaxQuantity.Value);
                if (sellPromoType == PromoType.SupplierPromo)
                {
                    // The supplier reference link is written only for supplier promos; for other
                    // types any stored value is left as is.
                    model.ID_Reference = s.ReferenceId;
                }
                model.OnlyFidelity = s.OnlyFidelity;
                model.UpdateBy = sellPromo.UpdateBy;
                model.UpdateDate = sellPromo.UpdateDate;
                discounts.Add(model);
            }

            // With no lines, every discount of this promo is deleted directly in the database.
            // Otherwise the bulk synchronize inserts new rows, updates matched ones and deletes
            // rows whose ID_SellPromo matches but that are absent from the list, so other promos'
            // lines are untouched.
            if (discounts.Count == 0)
            {
                db.SellPromoDiscount.Where(w => w.ID_SellPromo == sellPromo.ID).DeleteFromQuery();
            }
            else
            {
                db.SellPromoDiscount.BulkSynchronize(discounts, (opt) =>
                {
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = s => s.ID_SellPromo;
                });
            }

            return true;
        }

        private bool deleteSellPromo(DatabaseEntities db, long sellPromoId)
        {
            var sellPromo = db.SellPromo.FirstOrDefault(t => t.ID == sellPromoId);
            // Active promos cannot be deleted; the exception names the promo code.
            if (sellPromo.Active)
            {
                throw new Exception("Impossible delete Sell Promo " + sellPromo.SellPromoCode + " because is active");
            }
            // Only marks the entity for removal; nothing reaches the database until the context is
            // saved.
            db.SellPromo.Remove(sellPromo);
            return true;
        }

        /// <summary>
        /// Unlike the discount version, take/buy lines are not filtered by promo type; a null
        /// collection yields an empty array.
        /// </summary>
        private SellPromoTakeBuyModel[] getSellPromoTakeBuyModels(DatabaseEntities db, ICollection<SellPromoTakeBuy> sellPromoTakeBuy)
        {
            if (sellPromoTakeBuy == null)
            {
                return new SellPromoTakeBuyModel[0];
            }
            List<SellPromoTakeBuyModel> models = new List<SellPromoTakeBuyModel>();
            foreach (var i in sellPromoTakeBuy)
            {
                models.Add(getSellPromoTakeBuyModels(db, i));
            }
            return models.ToArray();
        }

        private SellPromoTakeBuyModel getSellPromoTakeBuyModels(DatabaseEntities db, SellPromoTakeBuy i)
        {
            // Copies the buy and take quantities and the OnlyOne flag, treating a null OnlyOne or
            // OnlyFidelity as false; stock and average cost are derived the same way as for
            // discount lines.
            SellPromoTakeBuyModel model = new SellPromoTakeBuyModel
            {
                ID = i.ID,
                ItemDescription = i.Items.Description,
                ItemCode = i.Items.ItemCode,
                ItemId = i.Items.ID,
                ItemPrice = i.Items.PriceTable.FirstOrDefault()?.Price ?? 0,
                SellPromoID = i.SellPromo.ID,
                Active = i.SellPromo.Active,
                Confirmed = i.SellPromo.Confirmed,
                Expired = i.SellPromo.Expired,
                FromDatetime = i.SellPromo.FromDateTime.ToDateTime(),
                ToDatetime = i.SellPromo.ToDateTime.ToDateTime(),
                Buy = i.Buy,
                OnlyOne = i.OnlyOne ?? false,
                Take = i.Take,
                VatValue = i.Items.VAT1.VatValue,
                OnlyFidelity = i.OnlyFidelity ?? false,
                UpdateDate = i.UpdateDate.ToDateTime(),
                UpdateBy = i.UpdateBy,
                CreatedBy = i.CreatedBy,
                CreationDate = i.CreationDate.ToDateTime(),
                PromoCode = i.SellPromo.SellPromoCode,
                Quantity = i.Items?.ItemStocks?.Sum(s => s.Quantity),
                AvgCost = i.Items?.ItemsCost?.Average(a => (double?)a.AvgCost) ?? 0,
            };

            return model;
        }
    }
}
