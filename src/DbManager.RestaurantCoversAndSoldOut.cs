/*
 * Keeps a restaurant order's cover-charge line in step with its cover count, and tracks sold-out
 * limits for individual items. syncRestaurantCoverLine finds the cover item through the order's
 * table and hall and prices it from the default price group. It then adds, updates or removes the
 * matching line and finishes through recalcRestaurantOrderTotals. Sold-out rows store a limit and
 * tick timestamps, and the read side counts order lines created since each row's last update
 * against that limit. The interface methods open one context per call, run reads through
 * ReadWithNolock and run writes in a read-committed transaction.
 */
using Common.Enum;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using Entities = DbManager.DbOperatons.DatabaseEntities;

namespace DbManager
{
    public partial class DbManager
    {
        /// <summary>
        /// Allinea la riga coperto del documento in base ai coperti e all'articolo coperto della sala del tavolo
        /// </summary>
        private void syncRestaurantCoverLine(Entities db, Common.Model.DocumentsModel order)
        {
            // A null line list becomes a fresh list here, and it is written back to the order only
            // when a line is added or removed.
            var lines = order.DocLinesModel ?? new List<Common.Model.DocumentLinesModel>();
            Common.Model.DocumentLinesModel coverLine;            // Legge l'articolo coperto dalla sala del tavolo
            // With no table, or with a hall that has no cover item, coverItemId stays null. The
            // item, the price and the existing cover line then all stay null, so the method ends
            // in the removal branch.
            var coverItemId = order.TableId != null ? db.RestaurantTables.AsNoTracking()
                .Where(w => w.ID == order.TableId.Value)
                .Select(s => s.RestaurantHalls.CoverItemId).FirstOrDefault() : null;
            // A null cover count becomes 0, which leads to removing any existing cover line.
            var covers = (int)((order.Covers.HasValue
                ? order.Covers.Value
                : 0));
            // The cover line is matched by item id alone, so the first line for that item is taken
            // to be the cover line.
            coverLine = coverItemId != null ? lines.FirstOrDefault(l => l.ItemId == coverItemId.Value) : null;

            // Recupera l'articolo coperto e il suo prezzo nel listino predefinito
            var item = coverItemId != null
                ? db.Items.AsNoTracking().Include(i => i.VAT1).FirstOrDefault(w => w.ID == coverItemId.Value)
                : null;
            double price = 0;
            if (item != null)
            {
                // A null default price group becomes 0, and the price is looked up under that id.
                var priceGroupId = db.ServerConfig.AsNoTracking().Select(s => s.DefaultPriceGroup)
                    .FirstOrDefault() ?? 0;
                // If the default group has no price row, FirstOrDefault yields 0. A price of 0
                // also removes the cover line.
                price = db.PriceTable.AsNoTracking()
                    .Where(w => w.ItemID == item.ID && w.PriceGroupID == priceGroupId).Select(s => s.Price)
                    .FirstOrDefault();
            }            // Senza articolo, coperti o prezzo: rimuove la riga coperto se presente

            if (item == null || covers <= 0 || price <= 0)
            {
                if (coverLine != null)
                {
                    lines.Remove(coverLine);
                    order.DocLinesModel = lines;
                }                recalcRestaurantOrderTotals(order);
                return;
            }            // Crea riga se assente
            if (coverLine == null)
            {
                coverLine = new Common.Model.DocumentLinesModel();
                lines.Add(coverLine);
                order.DocLinesModel = lines;
            }            coverLine.ItemId = item.ID;
            coverLine.ItemCode = item.ItemCode;
            coverLine.Description = item.Description;
            coverLine.UM = item.UM.ToEnum<Common.Enum.UMs>();
            coverLine.VatValue = item.VAT1 != null ? item.VAT1.VatValue : 0;
            coverLine.Quantity = covers;
            coverLine.UnitPrice = price;
            coverLine.BaseUnitPrice = price;
            coverLine.CourseNumber = null;
            coverLine.TotalLineVat = coverLine.Quantity * coverLine.UnitPrice;
            // VatValue is used as a fraction. For example, 3 covers at 2.50 give TotalLineVat
            // 7.50, and with VatValue 0.10 TotalLineNoVat is 7.50 / 1.10 ≈ 6.82.
            coverLine.TotalLineNoVat = coverLine.VatValue > 0
                ? coverLine.TotalLineVat / (1 + coverLine.VatValue)
                : coverLine.TotalLineVat;            // Ricalcola i totali documento

            recalcRestaurantOrderTotals(order);
        }

        /// <summary>
        /// Ricalcola TotalRow/TotalItems/Total/TotalNoVat sulle righe del documento
        /// </summary>
        private static void recalcRestaurantOrderTotals(Common.Model.DocumentsModel order)
        {
            // Le righe annullate non vengono conteggiate nei totali
            var lines = (order.DocLinesModel ?? new List<Common.Model.DocumentLinesModel>())
                .Where(l => l.KitchenStatus != RestaurantOrderRowStatus.Cancelled)
                .ToList();
            order.TotalRow = lines.Count;
            // The cast to int truncates each quantity before summing, so a line with quantity 1.5
            // adds 1 to TotalItems.
            order.TotalItems = lines.Sum(s => (int)s.Quantity);
            order.TotalNoVat = lines.Sum(s => s.TotalLineNoVat);
            order.Total = lines.Sum(s => s.TotalLineVat);
        }

        #region Menu do Ristorante

        RestaurantSoldOutItemModel[] Interfaces.IDbRestaurant.GetRestaurantSoldOutItems()
        {
            // The context is disposed when the read returns, after the result array is fully
            // built.
            using (var db = new Entities(true, 180))
                return db.ReadWithNolock(trans => getRestaurantSoldOutItems(db));
        }

        bool Interfaces.IDbRestaurant.SetRestaurantSoldOutItem(long itemId, double? quantity, string user)
        {
            using (var db = new Entities(false, 180))
                return executeTransaction(db, transaction => setRestaurantSoldOutItem(db, itemId, quantity, user),
                    IsolationLevel.ReadCommitted);
        }

        bool Interfaces.IDbRestaurant.ClearRestaurantSoldOutItems(long? itemId)
        {
            using (var db = new Entities(false, 180))
                return executeTransaction(db, transaction =>
                {
                    // A null itemId deletes every sold-out row, while a value deletes only the
                    // rows for that item.
                    if (itemId != null)
                        db.RestaurantSoldOutItems.Where(w => w.ItemId == itemId.Value).DeleteFromQuery();
                    else
                        db.RestaurantSoldOutItems.DeleteFromQuery();
                    return true;
                }, IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// Legge le segnalazioni di esaurimento: per ogni articolo confronta il venduto dalla segnalazione
        /// con la quantità segnalata e individua le righe non chiuse oltre il limite.
        /// </summary>
        private RestaurantSoldOutItemModel[] getRestaurantSoldOutItems(Entities db)
        {
            // The whole table is read. With no rows, the method returns early and the
            // document-line query is never run.
            var rows = db.RestaurantSoldOutItems.AsNoTracking().ToArray();
            if (rows.Length == 0)
                return new RestaurantSoldOutItemModel[0];

            var itemIds = rows.Select(r => r.ItemId).ToArray();
            var names = db.Items.AsNoTracking()
                .Where(i => itemIds.Contains(i.ID))
                .Select(i => new { i.ID, i.Description })
                .ToDictionary(i => i.ID, i => i.Description);

            // Righe non annullate dei documenti ordine, create dopo la segnalazione meno recente
            var since = rows.Min(r => r.UpdateDate);
            var orderType = 8;
            var cancelled = (int)RestaurantOrderRowStatus.Cancelled;
            var sold = db.DocumentLines.AsNoTracking()
                .Join(db.Documents.AsNoTracking(), l => l.DocumentId, d => d.ID, (l, d) => new { l, d })
                .Where(h => h.d.Type == orderType && h.l.ItemId != null
                    && itemIds.Contains(h.l.ItemId.Value) && h.l.CreationDate >= since
                    && (h.l.KitchenStatus == null || h.l.KitchenStatus != cancelled))
                .Select(h => new
                {
                    h.l.ID, ItemId = h.l.ItemId.Value, h.l.Quantity, h.l.CreationDate, h.d.Closed
                })
                .ToArray();

            var list = new List<RestaurantSoldOutItemModel>();
            foreach (var row in rows)
            {
                // A null limit counts as 0, so the item shows as sold out even with no sales,
                // because remaining is 0 - 0.
                var quantity = row.Quantity ?? 0;
                double soldSince = 0;
                var closedOverLines = new List<long>();
                // Lines are added up in creation order, with the id breaking ties, so the lines
                // collected are the ones that push the total past the limit. For example, with a
                // limit of 10 and lines of 4, 5 and 3, the running totals are 4, 9 and 12, so only
                // the third line is collected. Remaining is then -2 and IsSoldOut is true.
                foreach (var p in sold.Where(o => o.ItemId == row.ItemId && o.CreationDate >= row.UpdateDate)
                             .OrderBy(o => o.CreationDate).ThenBy(o => o.ID))
                {
                    soldSince += p.Quantity;
                    // The 0.0001 tolerance keeps floating-point sums that land exactly on the
                    // limit from counting as over. Only lines whose document is not Closed are
                    // collected.
                    if (soldSince > quantity + 0.0001 && !p.Closed)
                        closedOverLines.Add(p.ID);
                }
                var remaining = quantity - soldSince;
                list.Add(new RestaurantSoldOutItemModel
                {
                    ID = row.ID,
                    ItemId = row.ItemId,
                    ItemDescription = names.TryGetValue(row.ItemId, out var n) ? n : string.Empty,
                    Quantity = row.Quantity,
                    Remaining = remaining,
                    IsSoldOut = remaining <= 0.0001,
                    OverLineIds = closedOverLines.ToArray(),
                    CreatedBy = row.CreatedBy,
                    CreationDate = new DateTime(row.CreationDate),
                    UpdateBy = row.UpdateBy,
                    UpdateDate = new DateTime(row.UpdateDate)
                });
            }

            return list.OrderBy(r => r.ItemDescription).ToArray();
        }

        private bool setRestaurantSoldOutItem(Entities db, long itemId, double? quantity, string user)
        {
            // An unknown item id returns false without writing anything.
            if (!db.Items.AsNoTracking().Any(i => i.ID == itemId))
                return false;

            // A blank user is recorded as "System", and names are cut to 20
            // characters.
            var userName = string.IsNullOrWhiteSpace(user) ? "System" : user;
            if (userName.Length > 20)
                userName = userName.Substring(0, 20);
            // Timestamps are stored as ticks, and getRestaurantSoldOutItems converts them back
            // with new DateTime.
            var now = DateTime.Now.Ticks;

            var row = db.RestaurantSoldOutItems.FirstOrDefault(w => w.ItemId == itemId);
            if (row == null)
            {
                var newRow = new global::DbManager.DbOperatons.RestaurantSoldOutItems
                {
                    ItemId = itemId,
                    Quantity = quantity,
                    CreatedBy = userName,
                    CreationDate = now,
                    UpdateBy = userName,
                    UpdateDate = now
                };
                db.RestaurantSoldOutItems.SingleInsert(newRow);
            }
            else
            {
                // Updating a row moves its UpdateDate to now, which restarts the sales count used
                // by getRestaurantSoldOutItems from this moment.
                row.Quantity = quantity;
                row.UpdateBy = userName;
                row.UpdateDate = now;
                db.RestaurantSoldOutItems.SingleMerge(row);
            }

            return true;
        }

        RestaurantFormatModel[] Interfaces.IDbRestaurant.GetRestaurantFormats(RestaurantFormatsFilter filter)
        {
            using (DatabaseEntities db = new DatabaseEntities(true, 180))
            {
                return db.ReadWithNolock(trans =>
                {
                    // A null filter is replaced by a default RestaurantFormatsFilter built with
                    // the arguments shown.
                    return getRestaurantFormats(db, filter ?? new RestaurantFormatsFilter(null, false, true));
                });
            }
        }
        #endregion
    }
}
