/*
 * Saves and reads menu format prices, the ingredient changes on document lines, and supplier
 * orders through an Entity Framework context. It uses Z.EntityFramework.Plus for set-based
 * deletes, single inserts, bulk synchronization and optimized includes. Each write makes the child
 * rows of one parent (an item, a document line or an order) match the incoming models, and removes
 * that parent's rows that are absent from the payload. addOrUpdateOrder saves the order header
 * before its lines, so a new order has its ID when the lines are synchronized. Reads turn stored
 * tick values back into DateTime and map entities into Common.Model types.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Common.Helper.Extention;
using DbManager.DbOperatons;
using Z.EntityFramework.Plus;

namespace DbManager
{
    public partial class DbManager
    {
        /// <summary>
        /// Replaces every format price of one item. A null array or an item ID of 0 returns with
        /// the stored rows untouched. An empty array deletes them all and inserts nothing. The
        /// delete and the inserts are run by Z.EntityFramework.Plus straight against the database,
        /// without waiting for SaveChanges.
        /// </summary>
        private void saveItemFormatPrices(DatabaseEntities db, long itemId, Common.Model.RestaurantItemFormatPriceModel[] prices, string user)
        {
            if (prices == null || itemId == 0)
                return;

            var u = string.IsNullOrWhiteSpace(user) ? "System" : user;
            // Blank or null users are stored as "System", and longer names are cut to
            // 20 characters.
            if (u.Length > 20)
                u = u.Substring(0, 20);

            // The timestamp is taken once, so every row inserted by this call carries the same
            // UpdateDate.
            var ticks = DateTime.Now.Ticks;

            // Idempotenza per (itemId, formatId): elimina tutte le righe del item e inserisce
            // i prezzi del menu come nuovi record.
            db.RestaurantItemFormatPrices
                .Where(w => w.ItemId == itemId)
                .DeleteFromQuery();

            // Dedup in payload: se il client manda lo stesso formato piu' volte teniamo l'ultimo valore.
            var distinctPrices = prices
                .GroupBy(p => p.FormatId)
                .Select(g => g.Last());

            // Example of the dedup: if format 3 arrives first with 4.00 and then with 4.50, only
            // the 4.50 row is inserted.
            foreach (var p in distinctPrices)
            {
                // Math.Round with two digits rounds midpoints to even by default, so 2.345 stored
                // as a decimal becomes 2.34.
                db.RestaurantItemFormatPrices.SingleInsert(new RestaurantItemFormatPrices
                {
                    ItemId = itemId,
                    FormatId = p.FormatId,
                    Price = Math.Round(p.Price, 2),
                    UpdateBy = u,
                    UpdateDate = ticks
                });
            }
        }

        /// <summary>
        /// Returns the format group that applies to an item. That is its own FormatGroupId when
        /// set, otherwise the first group found while climbing its menu category chain, otherwise
        /// null.
        /// </summary>
        private long? resolveFormatGroup(DatabaseEntities db, Items curr)
        {
            var formatGroupId = curr.FormatGroupId;
            // An item whose own group is 0 still has a value, so the climb is skipped and the
            // final check turns the result into null.
            if (!formatGroupId.HasValue && curr.MenuCategory != null)
            {
                // Albero in cache per scope (DbContext); la risalita avviene in memoria.
                var tree = _menuFormatTree.GetValue(db, BuildMenuFormatTree);

                var pid = curr.MenuCategory;
                var safety = 0;
                // Climbs parents until it reaches a category with a group. Null or 0 ends the
                // chain. The counter caps the climb at 20 steps, so a parent cycle
                // cannot loop forever. Example: category 5 has no group, its parent 2 has group 7,
                // so the result is 7.
                while (pid != null && pid != 0 && safety++ < 20)
                {
                    // A category missing from the tree stops the climb with no group found.
                    if (!tree.TryGetValue(pid.Value, out var node))
                        break;
                    if (node.FormatGroupId != null)
                    {
                        formatGroupId = node.FormatGroupId;
                        break;
                    }
                    pid = node.Parent;
                }
            }

            // Valori <= 0 sono trattati come null.
            return (formatGroupId.HasValue && formatGroupId.Value > 0) ? formatGroupId : null;
        }

        /// <summary>
        /// Each loaded ingredient row goes through getDocumentLineIngredientModel. A null
        /// collection yields an empty array, and a null element yields a null entry in the result.
        /// </summary>
        private Common.Model.DocumentLineIngredientModel[] getDocumentLineIngredientModels(
            System.Collections.Generic.ICollection<global::DbManager.DbOperatons.DocumentLineIngredients> lineIngredients)
        {
            if (lineIngredients == null)
                return Array.Empty<Common.Model.DocumentLineIngredientModel>();

            var list = new System.Collections.Generic.List<Common.Model.DocumentLineIngredientModel>();
            foreach (var li in lineIngredients)
            {
                list.Add(getDocumentLineIngredientModel(li));
            }
            return list.ToArray();
        }

        private Common.Model.DocumentLineIngredientModel getDocumentLineIngredientModel(
            global::DbManager.DbOperatons.DocumentLineIngredients curr)
        {
            if (curr == null)
                return null;

            // The stored integer Action becomes a RestaurantIngredientAction through ToEnum, and
            // addOrUpdateDocumentLineIngredients writes it back with ToInt.
            var m = new Common.Model.DocumentLineIngredientModel
            {
                ID = curr.ID,
                DocumentLineId = curr.DocumentLineId,
                IngredientId = curr.IngredientId,
                Action = curr.Action.ToEnum<Common.Enum.RestaurantIngredientAction>(),
                Quantity = curr.Quantity,
                PriceDelta = curr.PriceDelta
            };

            // Code and description are filled only when the ingredient navigation is present,
            // otherwise they keep their defaults.
            if (curr.RestaurantIngredients != null)
            {
                m.IngredientCode = curr.RestaurantIngredients.Code;
                m.IngredientDescription = curr.RestaurantIngredients.Ingredient;
            }

            return m;
        }

        /// <summary>
        /// Makes the ingredient rows of one document line match the models. A null array leaves the
        /// rows unchanged, and an empty array deletes every row of that line.
        /// </summary>
        private void addOrUpdateDocumentLineIngredients(
            DatabaseEntities db,
            global::DbManager.DbOperatons.DocumentLines docLine,
            Common.Model.DocumentLineIngredientModel[] models)
        {
            if (models == null)
                return;

            // Sync per DocumentLineId: inserisce o aggiorna le righe inviate ed elimina le altre
            // della stessa riga documento.
            var bySync = new System.Collections.Generic.List<global::DbManager.DbOperatons.DocumentLineIngredients>();
            foreach (var m in models)
            {
                // Matching by ID looks only at rows already loaded on docLine. An ID of 0, an
                // unknown ID or an unloaded collection each produce a new entity bound to
                // docLine.ID, so docLine must already have its database ID.
                var existing = docLine.DocumentLineIngredients?
                    .FirstOrDefault(t => t.ID == m.ID);

                var entity = existing ?? new global::DbManager.DbOperatons.DocumentLineIngredients
                {
                    DocumentLineId = docLine.ID
                };

                entity.IngredientId = m.IngredientId;
                entity.Action = m.Action.ToInt();
                entity.Quantity = m.Quantity;
                entity.PriceDelta = m.PriceDelta;
                bySync.Add(entity);
            }

            if (bySync.Count > 0)
            {
                // BulkSynchronize inserts new entities and updates matched ones. Because of the
                // delete key subset, it deletes only rows whose DocumentLineId appears in the
                // list, so other document lines stay intact. Example: stored rows 10 and 11 with
                // models for ID 10 and ID 0 give row 10 updated, one new row inserted and row 11
                // deleted.
                db.DocumentLineIngredients.BulkSynchronize(bySync, x =>
                {
                    x.ColumnSynchronizeDeleteKeySubsetExpression = d => d.DocumentLineId;
                });
            }
            else
            {
                // An empty list carries no DocumentLineId for the subset delete, so this branch
                // removes the line's rows with a direct query.
                db.DocumentLineIngredients
                    .Where(w => w.DocumentLineId == docLine.ID)
                    .DeleteFromQuery();
            }
        }

        /// <summary>
        /// Creates an order when the model ID is 0, otherwise loads the stored one together with
        /// its lines. It then copies the header fields, saves, synchronizes the lines and returns
        /// the order ID.
        /// </summary>
        private long addOrUpdateOrder(DatabaseEntities db, Common.Model.OrderModel orderModel)
        {
            global::DbManager.DbOperatons.Orders order = null;

            if (orderModel.ID == 0)
            {
                order = new global::DbManager.DbOperatons.Orders
                {
                    // The creator and creation date are taken from the model's update fields and
                    // are set only when the order is created.
                    CreatedBy = orderModel.UpdateBy,
                    CreationDate = orderModel.UpdateDate.Ticks
                };
                order = db.Orders.Add(order);
            }
            else
            {
                order = db.Orders.IncludeOptimized(i => i.OrderLinesItem).FirstOrDefault(t => t.ID == orderModel.ID);
            }

            order.CodeOrder = orderModel.OrderCode;
            order.DateOrder = orderModel.DateOrder.Value.Ticks;
            order.DateRecived = orderModel?.DateRecived?.ToLongOrNull();
            order.DateRecivedExp = orderModel?.DateRecivedExp.ToLongOrNull();
            order.DateSent = orderModel.DateSent?.ToLongOrNull();
            order.Sent = orderModel.Sent;
            order.ToSend = orderModel.ToSend;
            order.InError = orderModel.InError;
            order.TotalItems = orderModel.TotalItems;
            order.TotalItemsWeight = orderModel.TotalItemsWeight;
            order.TotalNoVat = orderModel.TotalNoVat;
            order.TotalVat = orderModel.TotalVat;
            order.Supplier = orderModel.Supplier.ID;
            order.Warehouse = orderModel.Warehouse.ID;
            order.UpdateBy = orderModel.UpdateBy;
            order.UpdateDate = orderModel.UpdateDate.Ticks;

            // Saving here gives a new order its database ID, which new lines need as their OrderID
            // below.
            db.BatchSaveChanges();
            var linesToSync = new List<global::DbManager.DbOperatons.OrderLinesItem>();

            foreach (var line in orderModel.OrderLinesItem)
            {
                global::DbManager.DbOperatons.OrderLinesItem linetoAdd = null;
                // Line ID 0 means a new line. Any other ID must be among the lines loaded with the
                // order, or the exception below stops before any line is written, although the
                // header is already saved by then.
                if (line.ID == 0)
                {
                    linetoAdd = new global::DbManager.DbOperatons.OrderLinesItem
                    {
                        OrderID = order.ID,
                        CratedBy = order.UpdateBy,
                        CreationDate = order.UpdateDate
                    };
                }
                else
                {
                    linetoAdd = order.OrderLinesItem.FirstOrDefault(t => t.ID == line.ID);
                }
                if (linetoAdd == null)
                    throw new Exception($"Line {line.ID} not found");

                linetoAdd.Description = line.Description;
                linetoAdd.InPromo = line.InPromo;
                linetoAdd.Packages = line.Packages;
                linetoAdd.Quantity = line.Quantity;
                linetoAdd.UMs = line.UM.ToInt();
                linetoAdd.SuppRef = line.SuppRef;
                linetoAdd.TotalCostNoVat = line.TotalCostNoVat;
                linetoAdd.TotalCostVat = line.TotalCostVat;
                linetoAdd.UnitCost = line.UnitCost;
                linetoAdd.UnitCostPromo = line.UnitCostPromo;
                linetoAdd.Vat = line.Vat;
                linetoAdd.ItemID = line.ItemID;
                linetoAdd.SuppRefId = line.SuppRefID;
                // Lines take their audit user and timestamp from the order header, not from the
                // line model.
                linetoAdd.UpdateBy = order.UpdateBy;
                linetoAdd.UpdateDate = order.UpdateDate;

                linesToSync.Add(linetoAdd);
            }

            if (linesToSync.Count == 0)
            {
                // Order senza righe: bulk-delete diretto da SQL.
                db.OrderLinesItem
                    .Where(w => w.OrderID == order.ID)
                    .DeleteFromQuery();
            }
            else
            {
                // Synchronization is scoped by OrderID. Stored lines of this order that are
                // missing from the list are deleted, and other orders are not touched.
                db.OrderLinesItem.BulkSynchronize(linesToSync, opt =>
                {
                    opt.ColumnSynchronizeDeleteKeySubsetExpression = e => e.OrderID;
                });
            }

            return order.ID;
        }

        /// <summary>
        /// Removes the order found by the model's ID through a tracked delete and a save. A sent
        /// order raises an exception carrying its code, and nothing is removed. Returns true once
        /// the save completes.
        /// </summary>
        private bool deleteOrder(DatabaseEntities db, Common.Model.OrderModel orderModel)
        {
            var order = db.Orders.FirstOrDefault(t => t.ID == orderModel.ID);

            // Un ordine gia' inviato non si puo' eliminare.
            if (order.Sent)
            {
                throw new Exception("Impossible delete sent order " + order.CodeOrder);
            }

            db.Orders.Remove(order);
            db.BatchSaveChanges();
            return true;
        }

        /// <summary>
        /// Loads the order with its warehouse, supplier and lines. For each line's item it also
        /// loads the department, the stock for the order's warehouse only, the prices for the
        /// chosen price group only, and active discount promotions only. Returns null when no order
        /// has the ID.
        /// </summary>
        private Common.Model.OrderModel getOrder(DatabaseEntities db, long id, bool withLine)
        {
            // The price group comes from the first server config's DefaultPriceGroup. When that is
            // unset, the ID of the first price group is used.
            var priceGroup = db.ServerConfig.FirstOrDefault().DefaultPriceGroup;
            if (priceGroup == null)
                priceGroup = db.PriceGroups.Select(s => s.ID).FirstOrDefault();

            var order = db.Orders
                .IncludeOptimized(i => i.Warehouses)
                .IncludeOptimized(i => i.Suppliers)
                .IncludeOptimized(i => i.OrderLinesItem)
                .IncludeOptimized(i => i.OrderLinesItem.Select(ii => ii.Items))
                .IncludeOptimized(i => i.OrderLinesItem.Select(ii => ii.Items.Departments))
                .IncludeOptimized(i => i.OrderLinesItem.Select(ii => ii.Items.ItemStocks.Where(w => w.WarehouseId == i.Warehouse)))
                .IncludeOptimized(i => i.OrderLinesItem.Select(ii => ii.Items.PriceTable.Where(w => w.PriceGroupID == priceGroup)))
                .IncludeOptimized(i => i.OrderLinesItem.Select(ii => ii.Items.SellPromoDiscount.Where(w => w.SellPromo.Active && w.SellPromo.SellPromoType == (int)Common.Enum.SellPromoType.Discount)))
                .FirstOrDefault(t => t.ID == id);

            return order == null ? null : getOrder(db, order, withLine);
        }

        /// <summary>
        /// Maps an already loaded order entity, and relies on its warehouse and supplier
        /// navigations being present. Lines are filled only when withLine is true, otherwise
        /// OrderLinesItem keeps the model's default.
        /// </summary>
        private Common.Model.OrderModel getOrder(DatabaseEntities db, global::DbManager.DbOperatons.Orders order, bool withLine)
        {
            var orderModel = new Common.Model.OrderModel
            {
                ID = order.ID,
                OrderCode = order.CodeOrder,
                Warehouse = getWarehouse(db, order.Warehouses, order.Warehouses.AccountingAccounts),
                Supplier = getSupplier(db, order.Suppliers),
                Sent = order.Sent,
                ToSend = order.ToSend,
                InError = order.InError,
                DateOrder = order.DateOrder.ToDateTime(),
                DateRecived = order.DateRecived.ToDatetimeOrNull(),
                DateRecivedExp = order.DateRecivedExp.ToDatetimeOrNull(),
                DateSent = order.DateSent.ToDatetimeOrNull(),
                TotalItems = order.TotalItems,
                TotalItemsWeight = order.TotalItemsWeight,
                TotalNoVat = order.TotalNoVat,
                TotalVat = order.TotalVat,
                CreatedBy = order.CreatedBy,
                CreationDate = order.CreationDate.ToDateTime(),
                UpdateBy = order.UpdateBy,
                UpdateDate = order.UpdateDate.ToDateTime()
            };

            if (withLine)
            {
                orderModel.OrderLinesItem = getOrderLinesItem(db, order);
            }

            return orderModel;
        }
    }
}
