/*
 * Converts a sell promotion's child rows (take-buy, trigger, extra point and last-call) between
 * database entities and the model objects, and writes edited model arrays back. Each addOrUpdate
 * method matches every incoming model to an already loaded child of the SellPromo by ID, or
 * creates a new entity stamped with the promo's update user and date. It then copies the model
 * fields and either deletes all of that promo's rows or bulk-synchronizes the list, limited to the
 * promo's ID_SellPromo. The get methods turn an entity collection into an array, one model per
 * row, filled from the row, its item and the parent promo, plus summed stock and average cost.
 */
namespace DbManager
{
    using System.Linq;

    using Common.Helper.Extention;
    using Common.Model;

    using global::DbManager.DbOperatons;
    using global::DbManager.Interfaces;

    using StandardHelper;


    using DbContext = global::DbManager.DbOperatons.DatabaseEntities;

    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        #region Private methods

        /// <summary>
        /// Rows are written straight to the database through the bulk extensions; the SellPromo
        /// passed in must already have its children loaded, and its ID, UpdateBy and UpdateDate
        /// set, because every written row copies them.
        /// </summary>
        private bool addOrUpdateSellPromoTakeBuy(DbContext db, SellPromo sellPromo, SellPromoTakeBuyModel[] models)
        {
            System.Collections.Generic.List<SellPromoTakeBuy> insertSellPromoTake = new System.Collections.Generic.List<SellPromoTakeBuy>();
            foreach (var s in models)
            {
                // A model whose ID matches no loaded child, for example ID 0 for a row added in
                // the editor, falls through to a new entity instead of an update.
                SellPromoTakeBuy insert = sellPromo.SellPromoTakeBuy.FirstOrDefault(t => t.ID == s.ID);
                if (insert == null)
                {
                    // On a new row the creator and creation date come from the promo's last
                    // update, so a row added during an edit carries that edit's user and time. The
                    // ID_SellPromo link also puts the row inside the subset that the synchronize
                    // step uses.
                    insert = new SellPromoTakeBuy { CreatedBy = sellPromo.UpdateBy, CreationDate = sellPromo.UpdateDate, ID_SellPromo = sellPromo.ID };
                }
                insert.ID_Item = s.ItemId;
                insert.Buy = s.Buy;
                insert.OnlyOne = s.OnlyOne;
                insert.Take = s.Take;
                insert.OnlyFidelity = s.OnlyFidelity;
                insert.UpdateBy = sellPromo.UpdateBy;
                insert.UpdateDate = sellPromo.UpdateDate;
                // Matched existing rows go into the list as well, so the synchronize step sees the
                // complete wanted set. Example: the promo holds rows 5 and 7 and the models have
                // IDs 5 and 0. Row 5 is updated, a new row is inserted and row 7 is deleted.
                insertSellPromoTake.Add(insert);
            }

            // An empty list holds no ID_SellPromo value to scope the synchronize delete. In that
            // case the promo's rows are removed with a direct delete query, so clearing every
            // model empties the table for this promo only.
            if (insertSellPromoTake.Count == 0)
            {
                db.SellPromoTakeBuy.Where(w => w.ID_SellPromo == sellPromo.ID).DeleteFromQuery();
            }
            else
            {
                // BulkSynchronize inserts and updates the listed rows and deletes the rows missing
                // from the list. The key subset keeps that delete to rows with the same
                // ID_SellPromo, so other promotions' rows stay untouched.
                db.SellPromoTakeBuy.BulkSynchronize(insertSellPromoTake,
                    opt =>
                        {
                            opt.ColumnSynchronizeDeleteKeySubsetExpression =
                                s => s.ID_SellPromo;
                        });
            }

            // The result is always true; a failed database call surfaces as an exception, not as
            // false.
            return true;
        }
        /// <summary>
        /// A null collection yields an empty array, not null, so callers can enumerate the result
        /// directly.
        /// </summary>
        private SellPromoTriggerModel[] getSellPromoTriggerModels(
             DbContext db, System.Collections.Generic.ICollection<SellPromoTrigger> sellPromoTrigger)
        {
            if (sellPromoTrigger == null)
            {
                return new SellPromoTriggerModel[] { };
            }

            System.Collections.Generic.List<SellPromoTriggerModel> response = new System.Collections.Generic.List<SellPromoTriggerModel>();
            foreach (SellPromoTrigger i in sellPromoTrigger)
            {
                response.Add(this.getSellPromoTriggerModels(db, i));
            }
            return response.ToArray();
        }
        private SellPromoTriggerModel getSellPromoTriggerModels(DbContext db, SellPromoTrigger i)
        {
            // The initializer dereferences the Items, Items.VAT1 and SellPromo navigation
            // properties, so these must be loadable for every row. Missing values get defaults:
            // the trigger quantity becomes 1, the trigger value 0, and the price 0 when the item
            // has no price row. Only the first price row is used.
            SellPromoTriggerModel r = new SellPromoTriggerModel
                                          {
                                              ID = i.ID,
                                              ItemDescription = i.Items.Description,
                                              ItemCode = i.Items.ItemCode,
                                              ItemId = i.Items.ID,
                                              ItemPrice = i.Items.PriceTable.FirstOrDefault()?.Price ?? 0d,
                                              TriggerQuantity = i.Quantity.GetValueOrDefault(1), 
                                              TriggerValue = i.TriggerValue ?? 0d,
                                              SellPromoID = i.SellPromo.ID,
                                              VatValue = i.Items.VAT1.VatValue, 
                                              OnlyFidelity = i.OnlyFidelity.GetValueOrDefault(),
                                              Active = i.SellPromo.Active,
                                              Confirmed = i.SellPromo.Confirmed,
                                              Expired = i.SellPromo.Expired,
                                              FromDatetime = i.SellPromo.FromDateTime.ToDateTime(),
                                              ToDatetime = i.SellPromo.ToDateTime.ToDateTime(),
                                              DiscountPrice = i.DiscountPrice, 
                                              UpdateDate = i.UpdateDate.ToDateTime(), 
                                              UpdateBy = i.UpdateBy, 
                                              CreatedBy = i.CreatedBy, 
                                              CreationDate = i.CreationDate.ToDateTime(), 
                                              PromoCode = i.SellPromo.SellPromoCode
                                          };
            // A trigger item takes precedence over a trigger group. A row with neither a positive
            // item ID nor a positive group ID leaves all trigger fields unset; a null group ID
            // compares as not greater than 0.
            if (i.TriggerItemID > 0)
            {
                Items item = this.getItemBase(db, i.TriggerItemID);
                r.TriggerItemId = item.ID;
                r.TriggerItemCode = item.ItemCode;
                r.TriggerDescription = item.Description;
            }
            else if (i.TriggerGroupID > 0)
            {
                GroupsModel group = this.getGroup(db, i.TriggerGroupID.Value, false);
                r.TriggerGroupId = group.ID;
                r.TriggerGroupCode = group.GroupCode;
                r.TriggerDescription = group.GroupName;
            }

            // The stock quantity adds up the item's stock rows and is null only when the item or
            // its stock collection is null. An empty collection sums to 0.
            r.Quantity = i.Items?.ItemStocks?.Sum(s => s.Quantity);
            // Casting to double? makes Average return null on an empty cost collection, which the
            // fallback turns into 0; a non-nullable Average would throw instead. Example: cost
            // rows of 2.0 and 4.0 give 3.0.
            r.AvgCost = i.Items?.ItemsCost?.Average(a => (double?)a.AvgCost) ?? 0d;

            return r;
        }
        /// <summary>
        /// Follows the same match, stamp and synchronize sequence as the take-buy rows, scoped to
        /// ID_SellPromo.
        /// </summary>
        private bool addOrUpdateSellPromoTrigger(
            DbContext db, SellPromo sellPromo, SellPromoTriggerModel[] models)
        {
            System.Collections.Generic.List<SellPromoTrigger> insertSellPromoTake = new System.Collections.Generic.List<SellPromoTrigger>();
            foreach (var s in models)
            {
                SellPromoTrigger insert = sellPromo.SellPromoTrigger.FirstOrDefault(t => t.ID == s.ID);
                if (insert == null)
                {
                    insert = new SellPromoTrigger { CreatedBy = sellPromo.UpdateBy, CreationDate = sellPromo.UpdateDate, ID_SellPromo = sellPromo.ID };
                }
                insert.ID_Item = s.ItemId;
                // The quantity is stored as given, even when null; reading it back turns null into
                // 1.
                insert.Quantity = s.TriggerQuantity; 
                insert.DiscountPrice = s.DiscountPrice;
                // A missing trigger item is stored as 0 rather than null, matching the read side,
                // where only a positive ID counts as a trigger item. The group ID stays nullable.
                insert.TriggerItemID = s.TriggerItemId ?? 0;
                insert.TriggerGroupID = s.TriggerGroupId;
                insert.TriggerValue = s.TriggerValue;
                insert.UpdateBy = sellPromo.UpdateBy;
                insert.UpdateDate = sellPromo.UpdateDate;
                // OnlyFidelity is copied as given; the read side turns a null flag into false.
                insert.OnlyFidelity = s.OnlyFidelity;

                insertSellPromoTake.Add(insert);
            }

            if (insertSellPromoTake.Count == 0)
            {
                db.SellPromoTrigger.Where(w => w.ID_SellPromo == sellPromo.ID).DeleteFromQuery();
            }
            else
            {
                db.SellPromoTrigger.BulkSynchronize(insertSellPromoTake,
                    opt =>
                    {
                        opt.ColumnSynchronizeDeleteKeySubsetExpression =
                            s => s.ID_SellPromo;
                    });
            }

            return true;
        }
        /// <summary>
        /// A null collection again gives an empty array. Otherwise the rows are mapped in the
        /// collection's enumeration order.
        /// </summary>
        private SellPromoExtraPointModel[] getSellPromoExtraPointModels(
             DbContext db, System.Collections.Generic.ICollection<SellPromoExtraPoint> sellPromoExtraPoint)
        {
            if (sellPromoExtraPoint == null)
            {
                return new SellPromoExtraPointModel[] { };
            }

            System.Collections.Generic.List<SellPromoExtraPointModel> response = new System.Collections.Generic.List<SellPromoExtraPointModel>();
            foreach (SellPromoExtraPoint i in sellPromoExtraPoint)
            {
                response.Add(this.getSellPromoExtraPointModels(db, i));
            }
            return response.ToArray();
        }
        /// <summary>
        /// Extra point rows carry no trigger item or group, so only the item, the parent promo
        /// fields and the point amount are mapped.
        /// </summary>
        private SellPromoExtraPointModel getSellPromoExtraPointModels(DbContext db, SellPromoExtraPoint i)
        {
            SellPromoExtraPointModel r = new SellPromoExtraPointModel
                                          {
                                              ID = i.ID,
                                              ItemDescription = i.Items.Description,
                                              ItemCode = i.Items.ItemCode,
                                              ItemId = i.Items.ID,
                                              ItemPrice = i.Items.PriceTable.FirstOrDefault()?.Price ?? 0d,
                                              SellPromoID = i.SellPromo.ID,
                                              Active = i.SellPromo.Active,
                                              Confirmed = i.SellPromo.Confirmed,
                                              Expired = i.SellPromo.Expired,
                                              FromDatetime = i.SellPromo.FromDateTime.ToDateTime(),
                                              ToDatetime = i.SellPromo.ToDateTime.ToDateTime(),
                                              ExtraPoint = i.ExtraPoint,
                                              VatValue = i.Items.VAT1.VatValue,
                                              OnlyFidelity = i.OnlyFidelity.GetValueOrDefault(),
                                              UpdateDate = i.UpdateDate.ToDateTime(),
                                              UpdateBy = i.UpdateBy,
                                              CreatedBy = i.CreatedBy,
                                              CreationDate = i.CreationDate.ToDateTime(),
                                              PromoCode = i.SellPromo.SellPromoCode
            };

            // The average cost covers all cost rows of the item, and 0 is used when there is no
            // cost row.
            r.AvgCost = i.Items?.ItemsCost?.Average(a => (double?)a.AvgCost) ?? 0d;
            // The stock quantity is null when the item or its stocks are missing and 0 for an
            // empty stock collection.
            r.Quantity = i.Items?.ItemStocks?.Sum(s => s.Quantity);

            return r;
        }
        /// <summary>
        /// Only the item, the extra point amount and the fidelity flag come from the model. The
        /// audit fields come from the promo, and deletion of dropped rows is again limited to this
        /// promo's ID_SellPromo.
        /// </summary>
        private bool addOrUpdateSellPromoExtraPoint(
            DbContext db, SellPromo sellPromo, SellPromoExtraPointModel[] models)
        {
            System.Collections.Generic.List<SellPromoExtraPoint> insertSellPromoTake = new System.Collections.Generic.List<SellPromoExtraPoint>();
            foreach (var s in models)
            {
                SellPromoExtraPoint insert = sellPromo.SellPromoExtraPoint.FirstOrDefault(t => t.ID == s.ID);
                if (insert == null)
                {
                    insert = new SellPromoExtraPoint { CreatedBy = sellPromo.UpdateBy, CreationDate = sellPromo.UpdateDate, ID_SellPromo = sellPromo.ID };
                }
                insert.ID_Item = s.ItemId;
                insert.ExtraPoint = s.ExtraPoint;
                insert.OnlyFidelity = s.OnlyFidelity;
                insert.UpdateBy = sellPromo.UpdateBy;
                insert.UpdateDate = sellPromo.UpdateDate;

                insertSellPromoTake.Add(insert);
            }

            if (insertSellPromoTake.Count == 0)
            {
                // With no models left, all extra point rows of this promo are deleted in one
                // query.
                db.SellPromoExtraPoint.Where(w => w.ID_SellPromo == sellPromo.ID).DeleteFromQuery();
            }
            else
            {
                db.SellPromoExtraPoint.BulkSynchronize(insertSellPromoTake,
                    opt =>
                        {
                            opt.ColumnSynchronizeDeleteKeySubsetExpression =
                                s => s.ID_SellPromo;
                        });
            }

            return true;
        }
        /// <summary>
        /// Returns an empty array for a null collection and otherwise one model per last-call row.
        /// </summary>
        private SellPromoLastCallModel[] getSellPromoLastCallModels(
             DbContext db, System.Collections.Generic.ICollection<SellPromoLastCall> sellPromoLastCall)
        {
            if (sellPromoLastCall == null)
            {
                return new SellPromoLastCallModel[] { };
            }

            System.Collections.Generic.List<SellPromoLastCallModel> response = new System.Collections.Generic.List<SellPromoLastCallModel>();
            foreach (SellPromoLastCall i in sellPromoLastCall)
            {
                response.Add(this.getSellPromoLastCallModels(db, i));
            }
            return response.ToArray();
        }
        /// <summary>
        /// Besides the promo fields, this mapping adds the pieces count, the last cost and a code
        /// built by EanHelper.EanForLastCall from the row's own ID. The code is therefore computed
        /// on each read, not stored, and changes only if the row ID changes.
        /// </summary>
        private SellPromoLastCallModel getSellPromoLastCallModels(DbContext db, SellPromoLastCall i)
        {
            SellPromoLastCallModel r = new SellPromoLastCallModel
                                          {
                                              ID = i.ID,
                                              ItemDescription = i.Items.Description,
                                              ItemCode = i.Items.ItemCode,
                                              ItemId = i.Items.ID,
                                              ItemPrice = i.Items.PriceTable.FirstOrDefault()?.Price ?? 0d,
                                              SellPromoID = i.SellPromo.ID,
                                              Active = i.SellPromo.Active,
                                              Confirmed = i.SellPromo.Confirmed,
                                              Expired = i.SellPromo.Expired,
                                              FromDatetime = i.SellPromo.FromDateTime.ToDateTime(),
                                              ToDatetime = i.SellPromo.ToDateTime.ToDateTime(),
                                              PriceDiscount = i.PriceDiscount,
                                              UpdateDate = i.UpdateDate.ToDateTime(),
                                              UpdateBy = i.UpdateBy,
                                              CreatedBy = i.CreatedBy,
                                              CreationDate = i.CreationDate.ToDateTime(),
                                              VatValue = i.Items.VAT1.VatValue,
                                              OnlyFidelity = i.OnlyFidelity.GetValueOrDefault(),
                                              PromoCode = i.SellPromo.SellPromoCode,
                                              Pieces = i.Pieces,
                                              Code = Common.Helper.EanHelper.EanForLastCall(i.ID)
                                          };

            // Adds up every stock row of the item; the result is null when there is no item or
            // stock collection.
            r.Quantity = i.Items?.ItemStocks?.Sum(s => s.Quantity);
            // The average is taken over every cost row of the item. When the item has no cost
            // row the value falls back to 0.
            r.AvgCost = i.Items?.ItemsCost?.Average(a => (double?)a.AvgCost) ?? 0d;
            // The last cost comes from the first cost row only, unlike the average, which covers
            // all rows. It falls back to 0 when the cost collection is null or empty.
            r.LastCost = i.Items.ItemsCost?.FirstOrDefault()?.LastCost ?? 0d;

            return r;
        }
        #endregion

    }
}
