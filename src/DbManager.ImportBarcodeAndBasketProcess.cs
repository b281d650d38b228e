/*
 * Imports one buffered supplier row at a time into the database. One method attaches a barcode to
 * an item found by its code. The other rebuilds an item's bill of materials from a comma-separated
 * list of component references. Both work on the caller's DatabaseEntities context and write
 * through bulk query helpers (DeleteFromQuery, UpdateFromQuery, SingleInsert, BulkSynchronize).
 * They return true when the row is stored or deliberately skipped, and false when a referenced
 * item is missing or an exception was logged.
 */
using Common.Enum;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using DbManager.DbOperatons;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Mail;
using static DbManager.DbOperatons.DatabaseEntitiesExtensions;
using static DbManager.DbOperatons.DatabaseEntitiesExtensions.InventoryHead;
namespace DbManager
{
    public partial class DbManager
    {
        #region GESTIONE IMPORT BARCODE
        /// <summary>
        /// Returns false only when no item has ItemCode equal to Reference, or on an exception;
        /// every skipped or PLU-routed barcode still returns true.
        /// </summary>
        private bool processImportBarcode(DbOperatons.DatabaseEntities db,DbOperatons.ImportsBuffer importsBuffer, ServerConfigModel serverConfig)
        {
            try
            {
                // One timestamp is shared by the SellType update and the PLU insert so both rows
                // carry the same value; the plain barcode insert further down takes its own
                // DateTime.Now.Ticks.
                long tickNow = DateTime.Now.Ticks;
                // Barcodes are loaded with the item so the duplicate and primary-barcode checks
                // below run in memory.
                Items item = db.Items.Include(i => i.Barcodes)
                                                   .Where(f => f.ItemCode == importsBuffer.Reference)
                                                   .FirstOrDefault();

                if (item == null)
                {
                    return false;
                }

                // For codes starting with "2" under any CeDi type but FattoriaSolution, 7-digit
                // codes are dropped unless external barcode import is enabled, and 6- or 13-digit
                // codes never reach the normal barcode insert; other lengths fall through.
                if (importsBuffer.Barcode.StartsWith("2") && serverConfig.CeDiType != Common.Enum.CeDiType.FattoriaSolution)
                {
                    if (importsBuffer.Barcode.Length == 7 && !serverConfig.CeDiImportExternalBarcode)
                    {
                        return true;
                    }
                    if (importsBuffer.Barcode.Length == 13 || importsBuffer.Barcode.Length == 6)
                    {
                        // Example: "2131234000005" gives balanceGroup 3 (third character) and plu
                        // 123 (characters four to six); non-numeric parts fall back to 0. Any
                        // stored barcode row with this code is deleted first.
                        if (serverConfig.CeDiImportPlu && importsBuffer.Barcode.StartsWith("21"))
                        {
                            db.Barcodes.AsNoTracking().Where(w => w.Barcode == importsBuffer.Barcode).DeleteFromQuery();
                            int balanceGroup = importsBuffer.Barcode.Substring(2, 1).ToIntOrNull() ?? 0;

                            int plu = importsBuffer.Barcode.Substring(3, 3).ToIntOrNull() ?? 0;

                            // Only the first balance of that group with auto import enabled is
                            // used; without one, nothing more is written.
                            Balances balance = db.Balances.AsNoTracking().Where(w => w.BalanceGroup == balanceGroup && (w.EnabledAutoImport ?? false)).FirstOrDefault();
                            if ((balance?.ID ?? 0) > 0)
                            {
                                var pluTable = db.PLUTable.AsNoTracking().Where(w => w.PLU == plu && w.BalanceID == balance.ID).FirstOrDefault();
                                // The filter skips items already at SellType 1, so their UpdateBy
                                // and UpdateDate stay untouched.
                                db.Items.Where(w => w.ID == item.ID && w.SellType != 1)
                                        .UpdateFromQuery(u => new Items()
                                        {
                                            SellType = 1,
                                            UpdateBy = "CeDi",
                                            UpdateDate = tickNow
                                        });

                                // A PLU slot on this balance held by another item is deleted and
                                // reassigned to this item; if it already points here, nothing
                                // changes.
                                if (pluTable != null && pluTable.ItemID != item.ID)
                                {
                                    db.PLUTable.Where(w => w.ID == pluTable.ID).DeleteFromQuery();
                                }
                                if (pluTable == null || (pluTable != null && pluTable.ItemID != item.ID))
                                {
                                    db.PLUTable.SingleInsert(new PLUTable()
                                    {
                                        BalanceID = balance.ID,
                                        CreatedBy = "CeDi",
                                        UpdateBy = "CeDi",
                                        CreationDate = tickNow,
                                        UpdateDate = tickNow,
                                        ItemID = item.ID,
                                        PLU = plu,
                                        TypePLU = item.UM == 4 ? 1 : 0,
                                        VariablePrice = false
                                    });
                                }
                            }
                        }
                        // Returns true even when PLU import is off or the prefix isn't "21", so
                        // these codes are never stored as ordinary barcodes.
                        return true;
                    }
                }

                // Already linked to this item: nothing to do.
                if (item.Barcodes.Any(b => b.Barcode == importsBuffer.Barcode))
                {
                    return true;
                }
                // A barcode owned by another item is removed so the insert below moves it to this
                // item.
                if (db.Barcodes.Any(b => b.Barcode == importsBuffer.Barcode))
                {
                    db.Barcodes.AsNoTracking().Where(w => w.Barcode == importsBuffer.Barcode).DeleteFromQuery();
                }
                // The new barcode is primary only when the item has none yet; a missing multiplier
                // becomes 1, and missing type and UM take their default values.
                var barcode = new Barcodes()
                {
                    ItemId = item.ID,
                    Multiplier = importsBuffer.Multiplier ?? 1,
                    PrimaryBarcode = !item.Barcodes.Any(b => b.PrimaryBarcode),
                    Barcode = importsBuffer.Barcode,
                    Type = importsBuffer.BarcodeType.GetValueOrDefault(),
                    UM = importsBuffer.UM.GetValueOrDefault(),
                    UpdateBy = "CeDi",
                    UpdateDate = DateTime.Now.Ticks,
                    CreatedBy = "CeDi",
                    CreationDate = DateTime.Now.Ticks,
                };
                // Short "2" codes of 6 or 7 digits with no type are stored as IdBarcode.
                if (barcode.Barcode.StartsWith("2"))
                {
                    if (barcode.Barcode.Length == 6 || barcode.Barcode.Length == 7)
                    {
                        if (barcode.Type == TypeBarcodeEnum.NoBarcode)
                        {
                            barcode.Type = TypeBarcodeEnum.IdBarcode;
                        }
                    }
                }

                db.Barcodes.SingleInsert(barcode);

                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as false rather than rethrown.
                Logger.Error(ex);
                return false;
            }
           
        }
        #endregion
        #region GESTIONE IMPORT ARTICOLO CESTA
        /// <summary>
        /// Resolves the father and components through SuppliersReference for the row's supplier;
        /// component references are compared in lower case.
        /// </summary>
        private bool processImportItemCesta(DbOperatons.DatabaseEntities db, DbOperatons.ImportsBuffer importsBuffer, ServerConfigModel serverConfig)
        {
            try
            {
                string fatherRef = importsBuffer.Reference;
                var childsRef = importsBuffer.Ingredients1.ToLower().ToArrayable(',');
                long? fatherId = db.SuppliersReference.Where(f => f.Supplier == importsBuffer.SupplierId && f.Reference == fatherRef).Select(s => s.Item).FirstOrDefault();
                if (!fatherId.HasValue)
                {
                    return false;
                }
                // An unknown or repeated component reference makes the counts differ. Example:
                // "a,b,b" yields three references but at most two matches, so the row is rejected.
                long[] childsId = db.SuppliersReference.Where(f => f.Supplier == importsBuffer.SupplierId && childsRef.Contains(f.Reference.ToLower())).Select(s => s.Item).ToArray();

                if (childsId.Length != childsRef.Length)
                {
                    return false;
                }
                List<BillOfMaterials> boms = new List<BillOfMaterials>();
                // Existing rows for a component are reused so their quantity and material type
                // survive; new components get quantity 1 and the required material type.
                var lastBoms = db.BillOfMaterials.Where(w => w.ItemId == fatherId).ToArray();
                foreach (var cid in childsId)
                {
                    var last = lastBoms.Where(w => w.ItemIdMaterials == cid).FirstOrDefault();
                    if (last == null)
                    {
                        boms.Add(new BillOfMaterials()
                        {
                            ItemId = fatherId.Value,
                            ItemIdMaterials = cid,
                            Quantity = 1,
                            MaterialType = (int)BomDefaultMaterialType.MaterialesRequired //obbligatorio
                        });
                    }
                    else
                    {
                        boms.Add(last);
                    }
                }
                // Deletion is limited to rows whose ItemId appears in boms, so this father's
                // components missing from the list are removed while other items' bills stay
                // intact.
                db.BillOfMaterials.BulkSynchronize(boms, a => a.ColumnSynchronizeDeleteKeySubsetExpression = c => c.ItemId);
                // The father is marked as a production item and its Trasmitted flag is cleared.
                db.Items.Where(w => w.ID == fatherId)
                                        .UpdateFromQuery(u => new Items()
                                        {
                                            Trasmitted = false,
                                            Type = InventoryHead.ItemsTypeEnum.ProductionItems
                                        });

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }

        }
        #endregion
    }
}
