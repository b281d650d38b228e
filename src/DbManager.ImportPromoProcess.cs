/*
 * Imports one buffered promotion row into the sell promotion tables, for the supplier configured
 * as the CeDi supplier. It first gets or creates the promo header. It then resolves the supplier
 * reference for the row's item, creating one from the item code when needed. Next it branches on
 * the promo category: discount, take-buy, extra points or bought-together trigger. Each branch
 * finds the existing line for the promo and item, or builds a new one and creates or adjusts the
 * item's price in the configured price group, then sets the buffer's values and merges the line.
 * Exceptions are logged and reported as false, so callers only see a boolean.
 */
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using DbManager.DbOperatons;
using StandardHelper.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.OleDb;
using System.Linq;
using System.Linq.Expressions;

namespace DbManager
{
    public partial class DbManager
    {
        private bool processImportPromo(DatabaseEntities db, ImportsBuffer importsBuffer, Common.Model.ServerConfigModel serverConfig, ServerSlave[] serverSlaves)
        {
            try
            {
                // Without a configured supplier no reference can be linked, so the row is rejected
                // before any database work.
                if (serverConfig.CeDiSupplierId == null)
                    return false;

                // PromoType, FromDate and ToDate are read through .Value, so a null in the buffer
                // throws and ends in the catch block returning false.
                PromoType promoType = importsBuffer.PromoType.Value.ToEnum<PromoType>();

                // Returns the promo header whose ID keys every line written below; the promo code
                // fills both text arguments.
                SellPromoModel sellPromoModel = getOrCreateSellPromo(db, (long)serverConfig.CeDiSupplierId, importsBuffer.PromoCode, importsBuffer.PromoCode, importsBuffer.FromDate.Value.ToDateTime(), importsBuffer.ToDate.Value.ToDateTime(), promoType, false, serverConfig, serverSlaves);
                // The reference lookup is limited to the CeDi supplier. When nothing matches, the
                // row's reference is tried as an item code instead.
                SuppliersReference suppRef = db.SuppliersReference.FirstOrDefault(r => r.Supplier == serverConfig.CeDiSupplierId && r.Reference == importsBuffer.Reference);
                if (suppRef == null)
                {
                    Items item = db.Items.Where(w => w.ItemCode == importsBuffer.Reference).FirstOrDefault();
                    if (item != null)
                    {
                        // A new reference starts with zero average, last and promo prices. Its
                        // list price takes the import price, or 0 when that is absent, and
                        // timestamps are stored as DateTime ticks.
                        suppRef = new SuppliersReference()
                        {
                            AvgPrice = 0,
                            LastPrice = 0,
                            CreatedBy = "Cedi",
                            CreatedDate = DateTime.Now.Ticks,
                            InPromo = false,
                            Item = item.ID,
                            ListPrice = importsBuffer.Price ?? 0,
                            PricePromo = 0,
                            Reference = importsBuffer.Reference,
                            Supplier = serverConfig.CeDiSupplierId.Value,
                            UpdateBy = "Cedi",
                            UpdateDate = DateTime.Now.Ticks
                        };

                        db.SuppliersReference.SingleInsert(suppRef);
                    }
                    else
                    {
                        // A reference that matches neither a supplier reference nor an item code
                        // cannot be tied to an item, so the row is skipped with a warning.
                        Common.Helper.Logger.Warning($"Reference {importsBuffer.Reference} not exist.");
                        return false;

                    }
                }

                // Discount branch. An existing line keeps its item and reference links and only
                // has its discount values refreshed further down.
                if (importsBuffer.PromoCategory == (int)Common.Enum.CeDiPromoCategory.SCONTATO)
                {
                    SellPromoDiscount promoDiscount = db.SellPromoDiscount.FirstOrDefault(s => s.ID_SellPromo == sellPromoModel.ID && s.ID_Item == suppRef.Item);
                    if (promoDiscount == null)
                    {
                        promoDiscount = new SellPromoDiscount()
                        {
                            ID_SellPromo = sellPromoModel.ID,
                            CreatedBy = "CeDi",
                            CreationDate = DateTime.Now.Ticks,
                            OnlyFidelity = importsBuffer.OnlyFidelity
                        };

                        // GroupBy lines link to both the supplier reference and its item. A
                        // present import price also overwrites the reference's list price.
                        if (promoType == PromoType.GroupBy)
                        {
                            promoDiscount.ID_Reference = suppRef.ID;
                            promoDiscount.ID_Item = suppRef.Item;
                            if (importsBuffer.Price != null)
                            {
                                suppRef.ListPrice = importsBuffer.Price.Value;
                                db.SuppliersReference.SingleUpdate(suppRef);
                            }
                        }
                        else
                        {
                            // Safe lines link only to the item, and the price table is touched
                            // only for a positive import price. A new line of any other promo type
                            // returns false.
                            if (promoType == PromoType.Safe)
                            {
                                promoDiscount.ID_Item = suppRef.Item;
                                if (importsBuffer.Price != null && importsBuffer.Price.Value > 0)
                                {
                                    var price = db.PriceTable.Where(p => p.ItemID == suppRef.Item && p.PriceGroupID == serverConfig.CeDiPriceGroupId).FirstOrDefault();
                                    if (price != null)
                                    {
                                        // Only a price explicitly marked not blocked is changed; a
                                        // null or true Blocked leaves it as is. An unchanged price
                                        // skips the assignment.
                                        if (price.Blocked?.Equals(false) == true)
                                        {
                                            if (importsBuffer.Price != null && price.Price != importsBuffer.Price.Value)
                                            {
                                                if (importsBuffer.Price.Value > 0)
                                                    price.Price = (double)importsBuffer.Price;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // No price exists yet for the item in the configured price
                                        // group, so one is created in euros at the import price.
                                        // CeDiPriceGroupId.Value throws when no group is
                                        // configured, which ends in false.
                                        price = new PriceTable()
                                        {
                                            Currency = Currencies.EUR.ToInt(),
                                            Price = importsBuffer.Price.Value,
                                            ItemID = suppRef.Item,
                                            PriceGroupID = serverConfig.CeDiPriceGroupId.Value,
                                            UpdateBy = "CeDi",
                                            UpdateDate = DateTime.Now.Ticks,
                                            CreatedBy = "CeDi",
                                            CreationDate = DateTime.Now.Ticks
                                        };
                                        db.PriceTable.SingleMerge(price);
                                    }
                                }
                            }
                            else
                                return false;
                        }
                    }
                    // PricePromo is read through .Value, so a discount row without a promo price
                    // throws and returns false. The import's TriggerQuantity becomes the line's
                    // MaxQuantity.
                    promoDiscount.PriceDiscount = importsBuffer.PricePromo.Value;
                    promoDiscount.MaxQuantity = importsBuffer.TriggerQuantity;
                    promoDiscount.UpdateBy = "CeDi";
                    promoDiscount.UpdateDate = DateTime.Now.Ticks;

                    db.SellPromoDiscount.SingleMerge(promoDiscount);
                }
                else
                {
                    // Take-buy, extra point and trigger categories are handled only for Safe
                    // promos. Any other category or type writes no line but still reaches the
                    // final true.
                    if (importsBuffer.PromoCategory == (int)Common.Enum.CeDiPromoCategory.TAKE_BUY && promoType == PromoType.Safe)
                    {
                        var promo = db.SellPromoTakeBuy.FirstOrDefault(s => s.ID_SellPromo == sellPromoModel.ID && s.ID_Item == suppRef.Item);
                        if (promo == null)
                        {
                            promo = new SellPromoTakeBuy()
                            {
                                ID_SellPromo = sellPromoModel.ID,
                                CreatedBy = "CeDi",
                                CreationDate = DateTime.Now.Ticks,
                                OnlyFidelity = importsBuffer.OnlyFidelity
                            };
                            if (promoType == PromoType.Safe)
                            {
                                promo.ID_Item = suppRef.Item;

                                // Unlike the discount branch, this existing price is set from any
                                // non-null import price, including zero. A new price row gets 0
                                // when the import price is missing.
                                var price = db.PriceTable.Where(p => p.ItemID == suppRef.Item && p.PriceGroupID == serverConfig.CeDiPriceGroupId).FirstOrDefault();
                                if (price != null)
                                {
                                    if (price.Blocked?.Equals(false) == true)
                                    {
                                        if (importsBuffer.Price != null)
                                            price.Price = (double)importsBuffer.Price;
                                    }
                                }
                                else
                                {
                                    price = new PriceTable()
                                    {
                                        Currency = Currencies.EUR.ToInt(),
                                        Price = importsBuffer.Price.GetValueOrDefault(),
                                        ItemID = suppRef.Item,
                                        PriceGroupID = (long)serverConfig.CeDiPriceGroupId,
                                        UpdateBy = "CeDi",
                                        UpdateDate = DateTime.Now.Ticks,
                                        CreatedBy = "CeDi",
                                        CreationDate = DateTime.Now.Ticks
                                    };
                                    db.PriceTable.SingleMerge(price);
                                }
                            }
                            else
                                return false;
                        }
                        // Missing take or buy counts default to 1; for example, a row with Take 3
                        // and no Buy is stored as take 3, buy 1.
                        promo.Take = importsBuffer.Take.GetValueOrDefault(1);
                        promo.Buy = importsBuffer.Buy.GetValueOrDefault(1);
                        promo.UpdateBy = "CeDi";
                        promo.UpdateDate = DateTime.Now.Ticks;

                        db.SellPromoTakeBuy.SingleMerge(promo);
                    }
                    else
                    {
                        if (importsBuffer.PromoCategory == (int)Common.Enum.CeDiPromoCategory.PUNTI_EXTRA && promoType == PromoType.Safe)
                        {
                            // Extra point lines need no price handling. An existing line is
                            // updated in place, and missing points default to 0.
                            var promo = db.SellPromoExtraPoint.FirstOrDefault(s => s.ID_SellPromo == sellPromoModel.ID && s.ID_Item == suppRef.Item);
                            if (promo == null)
                            {
                                promo = new SellPromoExtraPoint()
                                {
                                    ID_SellPromo = sellPromoModel.ID,
                                    CreatedBy = "CeDi",
                                    CreationDate = DateTime.Now.Ticks,
                                    OnlyFidelity = importsBuffer.OnlyFidelity
                                };
                            }
                            promo.ExtraPoint = importsBuffer.ExtraPoints.GetValueOrDefault();
                            promo.UpdateBy = "CeDi";
                            promo.UpdateDate = DateTime.Now.Ticks;
                            db.SellPromoExtraPoint.SingleMerge(promo);
                        }
                        else
                        {
                            if (importsBuffer.PromoCategory == (int)Common.Enum.CeDiPromoCategory.MEGLIO_ACQUISTATO_INSIEME && promoType == PromoType.Safe)
                            {
                                var promo = db.SellPromoTrigger.FirstOrDefault(s => s.ID_SellPromo == sellPromoModel.ID && s.ID_Item == suppRef.Item);

                                // The trigger item is looked up first as a reference of the row's
                                // own SupplierId, then as an item code. It must resolve before any
                                // line is created or changed.
                                long? TriggerItemID = db.SuppliersReference.Where(w => w.Supplier == importsBuffer.SupplierId && w.Reference == importsBuffer.TriggerItem).Select(s => (long?)s.Item).FirstOrDefault();
                                if (TriggerItemID == null)
                                {
                                    TriggerItemID = db.Items.Where(w => w.ItemCode == importsBuffer.TriggerItem).Select(s => (long?)s.ID).FirstOrDefault();
                                }

                                if (TriggerItemID == null)
                                {
                                    Common.Helper.Logger.Warning($"Reference for trigger item not exist {TriggerItemID}.");
                                    return false;
                                }

                                if (promo == null)
                                {
                                    promo = new SellPromoTrigger()
                                    {
                                        ID_SellPromo = sellPromoModel.ID,
                                        CreatedBy = "CeDi",
                                        CreationDate = DateTime.Now.Ticks,
                                        OnlyFidelity = importsBuffer.OnlyFidelity
                                    };
                                    // Price handling matches the take-buy branch: an existing
                                    // price is set when it is not blocked and an import price is
                                    // present; otherwise a new price is created with 0 for a
                                    // missing import price.
                                    if (promoType == PromoType.Safe)
                                    {
                                        promo.ID_Item = suppRef.Item;
                                        var price = db.PriceTable.Where(p => p.ItemID == suppRef.Item && p.PriceGroupID == serverConfig.CeDiPriceGroupId).FirstOrDefault();
                                        if (price != null)
                                        {
                                            if (price.Blocked?.Equals(false) == true)
                                            {
                                                if (importsBuffer.Price != null)
                                                    price.Price = (double)importsBuffer.Price;
                                            }
                                        }
                                        else
                                        {
                                            price = new PriceTable()
                                            {
                                                Currency = Currencies.EUR.ToInt(),
                                                Price = importsBuffer.Price.GetValueOrDefault(),
                                                ItemID = suppRef.Item,
                                                PriceGroupID = (long)serverConfig.CeDiPriceGroupId,
                                                UpdateBy = "CeDi",
                                                UpdateDate = DateTime.Now.Ticks,
                                                CreatedBy = "CeDi",
                                                CreationDate = DateTime.Now.Ticks
                                            };
                                            db.PriceTable.SingleMerge(price);
                                        }
                                    }
                                    else
                                    {
                                        Common.Helper.Logger.Warning("Trigger promo is only for sell promotions.");
                                        return false;
                                    }
                                }
                                // The cast throws when PricePromo is absent, which returns false
                                // through the catch block.
                                promo.DiscountPrice = (double)importsBuffer.PricePromo;
                                promo.Quantity = importsBuffer.TriggerQuantity;
                                // TriggerItemID cannot be null here, because the null case already
                                // returned above.
                                promo.TriggerItemID = (long)TriggerItemID;
                                promo.UpdateBy = "CeDi";
                                promo.UpdateDate = DateTime.Now.Ticks;
                                db.SellPromoTrigger.SingleMerge(promo);
                            }
                        }
                    }
                }
                // Also reached when the category matched none of the branches and nothing was
                // written.
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from the lookups, .Value reads, casts and writes all end here, where
                // they are logged and turned into false.
                Common.Helper.Logger.Error(ex);
                return false;
            }
        }
    }
}
