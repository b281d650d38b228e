/*
 * Builds, from the database, the list of Posware maintenance records that recreate one container
 * per cash category and one key per sellable item in it. Categories are loaded in ID order, and
 * each is numbered from 1. Each category's records delete the container, add a tab with the
 * category name, then add keys. Each key carries a usable code taken from the item's barcodes or,
 * failing that, from its item code.
 */
using DbManager.DbOperatons;
using DbManager.Interfaces;
using StandardHelper;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Data.Entity;

namespace DbManager
{
    /// <summary>
    /// Most of the Db tables can be accessed using this class.
    /// </summary>
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant,
        IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations,
        IDbItems, IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo,
        IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards, IDbScheduledExecution,
        IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        /// <summary>
        /// Collects the item codes of categorised items that also appear as a barcode of a
        /// different item, so those codes are not reused as key codes.
        /// </summary>
        private static HashSet<string> codiciInterniOccupati(DatabaseEntities db)
        {
            return new HashSet<string>(db.Items.AsNoTracking()
                .Where(w => w.CashCategory != null && db.Barcodes.Any(b => b.Barcode == w.ItemCode && b.ItemId != w.ID))
                .Select(s => s.ItemCode).ToArray());
        }

        /// <summary>
        /// Returns an empty list when there are no cash categories; otherwise returns records
        /// grouped by container, in category order.
        /// </summary>
        private List<Posware.PoswareManutenzione> manutenzioniPoswareContenitori(DatabaseEntities db, ServerConfig serverConfig)
        {
            var manutenzioni = new List<Posware.PoswareManutenzione>();

            var categorie = db.CashCategories.AsNoTracking().OrderBy(o => o.ID).ToArray();
            if (categorie.Length == 0) return manutenzioni;

            // Keeps items with a category, a State other than 1, an existing department and VAT
            // row, and a price in the configured sell price group. The result is materialised so
            // the loops below run in memory.
            var elenco = db.Items.AsNoTracking()
                .Where(w => w.CashCategory != null && w.State != 1 && db.Departments.Any(d => d.ID == (long?)w.Department)
                    && db.VAT.Any(v => v.ID == w.VAT) && w.PriceTable.Any(p => p.PriceGroupID == serverConfig.SellPriceGroup))
                .Select(s => new { s.ItemCode, s.Description, s.CashCategory, s.CashCategoryOrder,
                    Barcodes = s.Barcodes.Select(b => new { b.ID, b.Barcode, b.Type, b.PrimaryBarcode }) })
                .ToArray();

            var occupati = codiciInterniOccupati(db);

            int numero = 0;
            foreach (var categoria in categorie)
            {
                // The container number is incremented before use, so the first category becomes
                // container 1 and the tab uses the same number.
                manutenzioni.AddRange(Posware.PoswareManutenzioni.CancellaContenitore(++numero));
                manutenzioni.Add(Posware.PoswareManutenzioni.Scheda(1, numero, categoria.Name));

                int posizione = 0;
                // An item with no CashCategoryOrder sorts as 100, so an order of 5 comes first and
                // ties are broken by description.
                foreach (var item in elenco.Where(w => w.CashCategory == categoria.ID).OrderBy(o => o.CashCategoryOrder ?? 100).ThenBy(o => o.Description))
                {
                    // Barcodes of Type 4 or 5 are skipped. Candidates are ranked by EanDaTasto,
                    // then primary flag, then lowest ID, and the first usable converted code wins.
                    string ean = item.Barcodes.Where(w => w.Type != 4 && w.Type != 5)
                        .OrderByDescending(o => Posware.PoswareManutenzioni.EanDaTasto(o.Barcode)).ThenByDescending(o => o.PrimaryBarcode).ThenBy(o => o.ID)
                        .Select(b => Posware.PoswareManutenzioni.Ean(b.Barcode, false)).FirstOrDefault(Posware.PoswareManutenzioni.CodiceUsabile);

                    bool haBarcodeAlternativo = item.Barcodes.Any(b => Posware.PoswareManutenzioni.CodiceUsabile(Posware.PoswareManutenzioni.Ean(b.Barcode, b.Type == 4 || b.Type == 5)));
                    // The item code is only a fallback when no barcode of any type is usable and
                    // the code is not taken by another item's barcode.
                    if (ean == null && !haBarcodeAlternativo && !string.IsNullOrWhiteSpace(item.ItemCode) && !occupati.Contains(item.ItemCode))
                    {
                        string interno = Posware.PoswareManutenzioni.CodiceInterno(item.ItemCode);
                        if (Posware.PoswareManutenzioni.CodiceUsabile(interno)) ean = interno;
                    }
                    // Skipped items do not advance the position, so key positions within a
                    // container stay contiguous from 1.
                    if (ean == null) continue;

                    manutenzioni.Add(Posware.PoswareManutenzioni.Tasto(1, numero, ++posizione, ean, item.Description));
                }
            }
            return manutenzioni;
        }
    }
}
