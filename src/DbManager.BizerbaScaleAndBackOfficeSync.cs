/*
 * Builds the flat text files that a scale reads and pushes head-office settings into each enabled
 * slave server's database. The scale export methods read active balances, their PLUs, items,
 * prices and text lists from the caller's context. They turn each record into a fixed-width row
 * and overwrite a file in the FolderHelper.Current.Path folder. The plu-type and clean-input
 * helpers supply single fields of those rows. Failures are logged rather than thrown, so callers
 * learn of them only through the bool results. The slave sync maps head-office price group and
 * warehouse ids to the matching slave ids before it saves them.
 */
using Common.GlobalProperties;
using Common.Helper;
using Common.Helper.Extention;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories
        , IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry
        , IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems, IDbItemsCategories
        , IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes, IDbSellPromo, IDbServerConfig
        , IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave, IDbGiftCards
        , IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        /// <summary>
        /// Writes one LISTA5.ACQ row for each line of every active balance's text list, up to 20
        /// rows per list. Group 3 with list id 12 starts a row as "03", " 12", "    12", "0". Each
        /// row then carries the whole list text, with line breaks turned into character 29 and
        /// padded to 765 characters. Any error is logged, and the file may then be left unwritten.
        /// </summary>
        private void writeListTextOmega(DatabaseEntities db)
        {
            try
            {
                var balancesTexts = db.BalancesTextList.AsNoTracking().Include(i => i.Balances).Where(w => w.Balances.Active).ToArray();
                StringBuilder sb = new StringBuilder();
                foreach (var balancesText in balancesTexts)
                {
                    // Splitting on Environment.NewLine means a list saved with bare "\n" counts as
                    // a single line and gives one row.
                    string[] textLines = balancesText.TextList.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                    int k = 0;
                    foreach (string textLine in textLines)
                    {
                        if (k < 20)
                        {
                            string txt = "";
                            txt += balancesText.Balances.BalanceGroup.ToString().PadLeft(2, '0');
                            txt += balancesText.TextListID.ToString().PadLeft(3, ' ');
                            txt += balancesText.TextListID.ToString().PadLeft(6, ' ');
                            txt += "0";
                            txt += balancesText.TextList.Replace(Environment.NewLine, ((char)29).ToString()).PadRight(255 * 3, ' ');
                            k++;
                            sb.AppendLine(txt);
                        }
                    }
                }
                // Overwrites the previous file, and writes an empty file when no balance is
                // active.
                File.WriteAllText(FolderHelper.Current.Path + "\\LISTA5.ACQ", sb.ToString());
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Exports mixed-package items on active, non-slave balances of brand 1 to Bizerba.txt, one
        /// 744-character row per PLU. It returns false only when the config is null or the query or
        /// file write fails. updateBalances is true when at least one row passed the length check.
        /// The file is rewritten even when no row passes, which empties it.
        /// </summary>
        private bool buildVariationsToBizerbaBalance(DatabaseEntities db, out bool updateBalances, ServerConfig serverConfig, bool sync)
        {
            try
            {
                // The out parameter must be set before any return, including the early null-config
                // exit, which leaves the file untouched.
                updateBalances = false;
                if (serverConfig == null)
                    return false;

                // Read once, so every row in one export carries the same ddMMyyyy date.
                DateTime time = DateTime.Now;
                string txt = "";
                var plus = db.PLUTable.IncludeOptimized(i => i.Items)
                    .IncludeOptimized(i => i.Balances)
                    .IncludeOptimized(i => i.Items.VAT1)
                    .IncludeOptimized(i => i.Items.PriceTable)
                    .IncludeOptimized(i => i.Items.SellPromoDiscount.Where(w => w.SellPromo.Active && w.SellPromo.SellPromoType == (int)global::DbManager.DbOperatons.SellPromoType.Discount).OrderBy(o => o.PriceDiscount))
                    .Where(w => w.Balances.Active && w.Balances.SlaveBalance != true && w.Balances.BalanceBrand == 1 && w.Items.SellType == (int)Common.Enum.ItemSellType.COLLI_MISTI);
                // A full sync sends every matching PLU, while an incremental run limits the rows
                // to items not yet marked as transmitted.
                if (!sync)
                    plus = plus.Where(w => w.Items.Trasmitted == false);

                foreach (PLUTable plu in plus.ToArray())
                {
                    try
                    {
                        string plutxt = "";
                        int promo = 0;
                        PriceTable priceTable = null;
                        // A head-office server prefers its back-office price group and falls back
                        // to the default group. A PLU whose item has a price in neither group is
                        // skipped without a log entry.
                        if (serverConfig.ServerType == (int)ServerConfig.ServerTypeEnum.Ho)
                        {
                            priceTable = plu.Items.PriceTable.Where(w => (w.PriceGroupID == serverConfig.PriceGroupBO)).FirstOrDefault();
                        }
                        if (priceTable == null)
                        {
                            priceTable = plu.Items.PriceTable.Where(w => (w.PriceGroupID == serverConfig.DefaultPriceGroup)).FirstOrDefault();
                        }
                        if (priceTable == null)
                            continue;

                        if (plu.Items.SellPromoDiscount.Any())
                        {
                            // The lowest active discount price wins over the list price, stored in
                            // cents. For example, 2.50 becomes 250 and is written as "000250" in
                            // each of the four price fields.
                            promo = (plu.Items.SellPromoDiscount.OrderBy(o => o.PriceDiscount).FirstOrDefault().PriceDiscount * 100d).ToInt();
                        }
                        else
                        {
                            promo = (priceTable.Price * 100d).ToInt();
                        }
                        // Groups above 999 or PLUs above 999 widen the row past the fixed layout,
                        // so the length check below rejects it.
                        plutxt += plu.Balances.BalanceGroup.ToString().PadLeft(3, '0');
                        plutxt += plu.PLU.ToString().PadLeft(3, '0');
                        plutxt += "0";

                        plutxt += promo.ToString().PadLeft(6, '0');
                        plutxt += promo.ToString().PadLeft(6, '0');
                        plutxt += promo.ToString().PadLeft(6, '0');
                        plutxt += promo.ToString().PadLeft(6, '0');
                        plutxt += "0".PadLeft(6, '0');
                        plutxt += $"{plu.Balances.BalanceGroup}".PadLeft(4, '0');
                        plutxt += "0".PadLeft(6, '0');
                        plutxt += "0".PadLeft(3, '0');
                        plutxt += "0".PadLeft(3, '0');
                        // The group's last digit, as in the Ditron scale codes, then the PLU
                        // padded to four. Group 1 (or 11) with PLU 42 gives "210042" followed by
                        // "0000011".
                        plutxt += $"2{plu.Balances.BalanceGroup.ToString().Right(1)}{plu.PLU.ToString().PadLeft(4, '0')}0000011";

                        plutxt += "0".PadLeft(6, '0');
                        plutxt += "0".PadLeft(6, '0');
                        plutxt += "0".PadLeft(6, '0');
                        plutxt += "0".PadLeft(6, '0');

                        plutxt += "1".PadLeft(2, '0');
                        plutxt += "0".PadLeft(6, '0');
                        plutxt += "0";
                        plutxt += "0";
                        plutxt += plu.VariablePrice == true ? "1" : "0";
                        plutxt += "1";
                        plutxt += "0";
                        plutxt += getPluTypeBizerba(plu);
                        plutxt += "0";
                        plutxt += "0";
                        plutxt += "1";
                        plutxt += "0";
                        plutxt += " ".PadLeft(42, ' ');
                        plutxt += " ".PadLeft(10, ' ');
                        // The description is padded but never cut, so one longer than 500
                        // characters after cleaning also fails the length check. A null
                        // description makes Regex.Replace throw, which the per-PLU catch logs.
                        plutxt += cleanInputBizerba(plu.Items.Description).PadRight(500, ' ');
                        plutxt += "0";

                        plutxt += " ".PadRight(6, ' ');
                        plutxt += " ".PadRight(6, ' ');
                        plutxt += " ".PadRight(6, ' ');
                        plutxt += " ".PadRight(6, ' ');
                        plutxt += " ".PadRight(6, ' ');
                        plutxt += " ".PadRight(6, ' ');
                        plutxt += " ".PadRight(6, ' ');
                        plutxt += " ".PadRight(6, ' ');
                        plutxt += " ".PadRight(6, ' ');
                        plutxt += " ".PadRight(6, ' ');

                        plutxt += "0".PadLeft(4, '0');
                        plutxt += "0".PadLeft(4, '0');
                        plutxt += "0".PadLeft(4, '0');
                        plutxt += time.ToString("ddMMyyyy");
                        plutxt += "\r\n";

                        // 744 includes the trailing "\r\n". Rows of any other length are logged
                        // and dropped rather than written.
                        if (plutxt.Length == 744)
                            txt += plutxt;
                        else
                            Logger.Warning("Bizerba row length not valid: " + plutxt);

                    }
                    catch (Exception exa)
                    {
                        // A failure on one PLU skips only that row, and the loop goes on with the
                        // rest.
                        Logger.Warning($"Plu {plu.Balances.Balance} {plu.PLU} not send.");
                        Logger.Error(exa);
                    }
                }
                if (txt.Length > 0)
                    updateBalances = true;
                File.WriteAllText(FolderHelper.Current.Path + "\\Bizerba.txt", txt);
                return true;
            }
            catch (Exception ex)
            {
                updateBalances = false;
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Strips characters the scale cannot take and passes the result through Left(40). The '|'
        /// signs inside the brackets are literal, so pipes are removed too. It removes control
        /// characters, '"' to '%', apostrophes, '?', '@', '-', and everything from '{' to U+00BF.
        /// If matching runs past 1.5 seconds, it returns an empty string.
        /// </summary>
        private string cleanInputOmega(string strIn)
        {
            try
            {
                string pattern = @"[\u0000-\u001f|\u0022-\u0025|\u0027|\u003f-\u0040|\u007b-\u00bf|\u002d]";
                var txt = Regex.Replace(strIn, pattern, "", RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1.5));
                pattern = @"[\u0027|\u0022]";
                return Regex.Replace(txt, pattern, "`").Left(40);
            }
            catch (RegexMatchTimeoutException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Applies the same filtering as cleanInputOmega but keeps the full length, leaving the
        /// width to the caller's padding.
        /// </summary>
        private string cleanInputBizerba(string strIn)
        {
            try
            {
                string pattern = @"[\u0000-\u001f|\u0022-\u0025|\u0027|\u003f-\u0040|\u007b-\u00bf|\u002d]";
                var txt = Regex.Replace(strIn, pattern, "", RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1.5));
                pattern = @"[\u0027|\u0022]";
                return Regex.Replace(txt, pattern, "`");
            }
            catch (RegexMatchTimeoutException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Maps the PLU type to a one-digit code. Pieces give 1 (3 when the price is variable),
        /// weight gives 2 (4 when variable), and any other type gives 0.
        /// </summary>
        private string getPluTypeOmega(PLUTable plu)
        {
            if (plu.TypePLU == Common.Enum.PluType.Pcs.ToInt())
            {
                if (plu.VariablePrice) return "3";
                return "1";
            }
            else if (plu.TypePLU == Common.Enum.PluType.Weight.ToInt())
            {
                if (plu.VariablePrice) return "4";
                return "2";
            }
            return "0";
        }

        /// <summary>
        /// Gives a two-digit code: "01" for weight PLUs and "00" for every other type.
        /// VariablePrice does not change the result, because the flag is written as its own field
        /// in the row.
        /// </summary>
        private string getPluTypeBizerba(PLUTable plu)
        {
            if (plu.TypePLU == Common.Enum.PluType.Pcs.ToInt())
            {
                if (plu.VariablePrice) return "00";
                return "00";
            }
            else if (plu.TypePLU == Common.Enum.PluType.Weight.ToInt())
            {
                if (plu.VariablePrice) return "01";
                return "01";
            }
            return "00";
        }

        /// <summary>
        /// Opens and disposes its own context, allowing queries up to 180 seconds. It returns the
        /// bag lines for one balance group and bag number as detached models, or an empty array
        /// when none match.
        /// </summary>
        private Common.Model.BagModel[] getBag(int balanceGroup, int bagNo)
        {
            using (var db = new DatabaseEntities())
            {
                int durata = 180;
                db.Database.CommandTimeout = durata; // in secondi
                return db.Bags.Where(bag => bag.BagNo == bagNo && bag.BalanceGroup == balanceGroup)
                    .Select(bag => new Common.Model.BagModel()
                    {
                        BalanceGroup = bag.BalanceGroup,
                        BagNo = bag.BagNo,
                        BalanceID = bag.BalanceID,
                        ID = bag.ID,
                        Line = bag.Line,
                        Multiplier = bag.Multiplier,
                        Plu = bag.Plu,
                        Price = bag.Price,
                    }).ToArray();
            }
        }

        /// <summary>
        /// Connects to each enabled slave server in turn and rewrites the slave's first
        /// ServerConfig row so that it points back to this head office. Only the shown fields are
        /// changed. The first exception, including a slave with no ServerConfig row, stops the
        /// remaining slaves and returns false.
        /// </summary>
        private bool buildVariationsToBo(DatabaseEntities db, int start, int step, ServerConfig serverConfig, bool sync, DateTime updateDatetime)
        {
            try
            {
                var serverSlaves = db.ServerSlave.AsNoTracking().Where(w => w.Enabled).ToArray();
                for (int i = 0; i < serverSlaves.Length; i++)
                {
                    ServerSlave serverSlave = serverSlaves[i];

                    int durata = 60;
                    // The slave's DbAddress is used when set, with its Ip as the fallback.
                    string server = GlobalStaticMethods.DbAddressOrDefault(serverSlave.DbAddress, serverSlave.Ip);
                    string database = GlobalStaticMethods.DbNameOrDefault(serverSlave.DbName);
                    string user = "sa";
                    string password = "<DB_PASSWORD>";

                    using (var dbs = new DatabaseEntities(true, durata, server, database, user, password))
                    {
                        // Price groups are matched by the slave's ServerID column, which holds the
                        // head-office id. With no match, FirstOrDefault returns 0, and the next
                        // line turns that 0 into null.
                        long? priceGroup = serverConfig.DefaultPriceGroup == null ? (long?)null : dbs.PriceGroups.AsNoTracking().Where(w => w.ServerID == serverConfig.DefaultPriceGroup).Select(s => s.ID).FirstOrDefault();
                        priceGroup = priceGroup > 0 ? priceGroup : null;
                        long? specialPrice = serverSlave.SpecificPriceGroupID == null ? (long?)null : dbs.PriceGroups.AsNoTracking().Where(w => w.ServerID == serverSlave.SpecificPriceGroupID).Select(s => s.ID).FirstOrDefault();
                        specialPrice = specialPrice > 0 ? specialPrice : null;
                        // The warehouse assigned to this slave is looked up in the head-office
                        // context and then translated to the slave's own id. Missing rows become 0
                        // here, and the null-or-non-positive check turns them into null.
                        long? warehouseId = db.Warehouses.AsNoTracking().Where(w => w.ServerSlaveID == serverSlave.ID).Select(s => s.ID).FirstOrDefault();
                        long? warehouse = (warehouseId == null || warehouseId <= 0) ? (long?)null : dbs.Warehouses.AsNoTracking().Where(w => w.ServerID == warehouseId.Value).Select(s => s.ID).FirstOrDefault();
                        ServerConfig serverConfigSlave = dbs.ServerConfig.First();
                        serverConfigSlave.AddressHO = serverConfig.AddressHO;
                        serverConfigSlave.DbNameHO = GlobalStaticMethods.ServerDbName;
                        // The head-office database address is left null when this server's name is
                        // local.
                        serverConfigSlave.DbAddressHO = GlobalStaticMethods.IsLocalDbAddress(DatabaseEntities.ServerName) ? null : DatabaseEntities.ServerName;
                        serverConfigSlave.ServerSlaveID = serverSlave.ID;
                        serverConfigSlave.DefaultPriceGroup = priceGroup;
                        serverConfigSlave.PriceGroupBO = specialPrice;
                        serverConfigSlave.DefaultWarehouse = warehouse;

                        // SingleMerge saves the edited row, which was read from the slave context,
                        // back into the slave database.
                        dbs.ServerConfig.SingleMerge(serverConfigSlave);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }
    }
}
