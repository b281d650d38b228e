/*
 * Reads and writes accounting accounts: it filters, counts and builds trees of AccountingAccounts
 * rows as AccountingAccountsModel, and it inserts, updates and deletes them with a guard, always
 * using the DatabaseEntities context the caller passes in. Filtered reads build an expression in
 * getAccountingAccFilter, then map each row through getAccountingAccount. That method recurses
 * through getSubAccountingAccounts when sub-accounts are asked for. getAllTreeAccounts loads the
 * table once and recurses in memory through getAccount and getSubAccounts. The file also routes
 * advanced statistics by type and declares per-context caches and fixed limits for the analysis,
 * purchase proposal and alert regions.
 */
using Common;
using Common.Helper;
using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using StandardHelper;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Infrastructure;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using Z.EntityFramework.Plus;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories, IDbCap, IDbEvents, IDbCoupons,
                             IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry, IDbItemValueLeadgerEntry,
                             IDbItemLeadgerEntry, IDbBalances, IDbCashBarrier, IDbCustomers, IDbDocuments, IDbItemList, IDbNumerations, IDbItems,
                             IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant, IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes,
                             IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers, IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer,
                             IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation,
                             IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
        /// <summary>
        /// ConditionalWeakTable keys each cache on the DatabaseEntities instance itself, so cached
        /// data stays tied to one context and can be reclaimed once that context is collected, with
        /// no explicit cleanup.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<DatabaseEntities, System.Collections.Generic.Dictionary<long, MenuHalfNode>> _menuHalfTree =
           new System.Runtime.CompilerServices.ConditionalWeakTable<DatabaseEntities, System.Collections.Generic.Dictionary<long, MenuHalfNode>>();
        private const double TableAdjacencyTolerance = 5.0;
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<DatabaseEntities, System.Collections.Generic.Dictionary<long, Common.Model.RestaurantItemFormatPriceModel[]>>
            _formatPricesByItem = new System.Runtime.CompilerServices.ConditionalWeakTable<DatabaseEntities, System.Collections.Generic.Dictionary<long, Common.Model.RestaurantItemFormatPriceModel[]>>();
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<DatabaseEntities, System.Collections.Generic.Dictionary<long, MenuFormatNode>>
            _menuFormatTree = new System.Runtime.CompilerServices.ConditionalWeakTable<DatabaseEntities, System.Collections.Generic.Dictionary<long, MenuFormatNode>>();

        /// <summary>
        /// Static, so it is one list shared by every DbManager instance and every context; it
        /// starts as null, not as an empty list.
        /// </summary>
        private static List<StandardHelper.Models.Internal.ItemForElectronicPriceModel> _itemToSendToElectonicPrice = null;

        /// <summary>
        /// Every rule starts from ID &gt; 0, so rows with ID zero or below never match, whatever
        /// the filter says. Each filter option that is set is ANDed on. Setting both
        /// MainAccountOnly and SubAccountOnly asks for IsSubAccount to be both false and true, so
        /// no row matches.
        /// </summary>
        private System.Linq.Expressions.Expression<System.Func<AccountingAccounts, bool>> getAccountingAccFilter(DatabaseEntities db, AccountingAccountFilter filter)
        {
            System.Linq.Expressions.Expression<System.Func<AccountingAccounts, bool>> rule = s => s.ID > 0;

            if (filter.ID.HasValue)
                rule = rule.AndAlso(l => l.ID == filter.ID.Value);

            // Both sides are lowered, so the match is a case-insensitive substring: a filter of
            // "cas" matches an account named "Cassa".
            if (!filter.AccountingAccount.IsNullOrEmpties())
                rule = rule.AndAlso(l => l.AccountingAccount.ToLower().Contains(filter.AccountingAccount.ToLower()));

            if (filter.MainAccountOnly)
                rule = rule.AndAlso(l => l.IsSubAccount == false);

            if (filter.SubAccountOnly)
                rule = rule.AndAlso(l => l.IsSubAccount == true);

            if (filter.ID.HasValue)
                rule = rule.AndAlso(l => l.ID == filter.ID.Value);

            return rule;
        }

        private AccountingAccountsModel[] getAccountingAccounts(DatabaseEntities db, AccountingAccountFilter filter)
        {
            // All bypasses every other filter field and returns the full tree built from the
            // MainAccountID links.
            if (filter.All)
                return getAllTreeAccounts(db);

            var rule = getAccountingAccFilter(db, filter);
            // When sub-accounts are requested, they are looked up across the whole table, not
            // only among the rows this query returned.
            var res  = db.AccountingAccounts.AsNoTracking().Where(rule).OrderBy(o => o.AccountingAccount).ToArray();
            // Without WithSubAccount this just reuses res; getAccountingAccount then ignores it,
            // because it only looks at the array when sub-accounts are requested.
            var all  = filter.WithSubAccount ? db.AccountingAccounts.AsNoTracking().OrderBy(o => o.AccountingAccount).ToArray() : res;

            var results = new List<AccountingAccountsModel>();

            foreach (var t in res)
                results.Add(getAccountingAccount(db, t, filter.WithSubAccount, all));

            return results.ToArray();
        }

        /// <summary>
        /// Uses the same expression as getAccountingAccounts but does not check filter.All, so the
        /// count always reflects the filter fields.
        /// </summary>
        private int getAccountingAccountsCount(DatabaseEntities db, AccountingAccountFilter filter)
        {
            var rule = getAccountingAccFilter(db, filter);
            var res  = db.AccountingAccounts.AsNoTracking().Where(rule).Count();
            return res;
        }

        /// <summary>
        /// With all == null it runs one database query per account visited, ordered by
        /// AccountingAccount. With a preloaded array it filters in memory and keeps that array's
        /// order. Children are built with withSubAcc true, so the whole subtree under mainAccId is
        /// expanded.
        /// </summary>
        private AccountingAccountsModel[] getSubAccountingAccounts(DatabaseEntities db, long mainAccId, AccountingAccounts[] all)
        {
            AccountingAccounts[] query;
            if (all == null)
                query = db.AccountingAccounts.AsNoTracking().Where(l => l.MainAccountID == mainAccId).OrderBy(o => o.AccountingAccount).ToArray();
            else
                query = all.Where(t => t.MainAccountID == mainAccId).ToArray();

            var results = new List<AccountingAccountsModel>();
            foreach (var t in query)
                results.Add(getAccountingAccount(db, t, true, all));

            return results.ToArray();
        }

        private AccountingAccountsModel[] getMainAccountingAccounts(DatabaseEntities db, bool withSubAcc)
        {
            // Roots here are chosen by the IsSubAccount flag, while getAllTreeAccounts picks roots
            // by MainAccountID == 0.
            var query = db.AccountingAccounts.AsNoTracking().Where(l => l.IsSubAccount == false).OrderBy(o => o.AccountingAccount).ToArray();
            var all   = withSubAcc ? db.AccountingAccounts.AsNoTracking().OrderBy(o => o.AccountingAccount).ToArray() : query;

            var results = new List<AccountingAccountsModel>();
            foreach (var t in query)
                results.Add(getAccountingAccount(db, t, withSubAcc, all));

            return results.ToArray();
        }

        /// <summary>
        /// Returns null for an unknown ID. Passing null as the preloaded array makes any
        /// sub-account expansion query the database level by level.
        /// </summary>
        private AccountingAccountsModel getAccountingAccount(DatabaseEntities db, long idAccount, bool withSubAcc)
        {
            var getAccountingAccounts = db.AccountingAccounts.AsNoTracking().FirstOrDefault(l => l.ID == idAccount);
            if (getAccountingAccounts == null)
                return null;

            return getAccountingAccount(db, getAccountingAccounts, withSubAcc, null);
        }

        private AccountingAccountsModel getAccountingAccount(DatabaseEntities db, AccountingAccounts currAccountingAccounts, bool withSubAcc, AccountingAccounts[] all)
        {
            if (currAccountingAccounts == null)
                return null;

            var ret = new AccountingAccountsModel
            {
                ID                  = currAccountingAccounts.ID,
                ServerID            = currAccountingAccounts.ServerID,
                AccountingAccount   = currAccountingAccounts.AccountingAccount,
                AccountingAccountShort = currAccountingAccounts.AccountingAccountShort,
                IsSubAccount        = currAccountingAccounts.IsSubAccount,
                Description         = currAccountingAccounts.Description,
                MainAccountID       = currAccountingAccounts.MainAccountID.GetValueOrDefault(),
                Value               = currAccountingAccounts.Value,
                BySystem            = currAccountingAccounts.BySystem,
                CreatedBy           = currAccountingAccounts.CreatedBy,
                CreationDate        = currAccountingAccounts.CreationDate.ToDateTime(),
                UpdateDate          = currAccountingAccounts.UpdateDate.ToDateTime(),
                UpdateBy            = currAccountingAccounts.UpdateBy
            };

            if (withSubAcc)
                ret.SubAccounts = getSubAccountingAccounts(db, currAccountingAccounts.ID, all);

            return ret;
        }

        private AccountingAccountsModel addOrUpdateAccountingAccount(DatabaseEntities db, AccountingAccountsModel accountingAccountsModel)
        {
            AccountingAccounts create_or_update;

            // ID 0 means insert. The creation stamp comes from the model's UpdateDate and
            // UpdateBy, because the model carries no separate creation fields here.
            if (accountingAccountsModel.ID == 0)
            {
                create_or_update = new AccountingAccounts { CreationDate = accountingAccountsModel.UpdateDate.Ticks, CreatedBy = accountingAccountsModel.UpdateBy };
                db.AccountingAccounts.Add(create_or_update);
            }
            else
            {
                // Loaded without AsNoTracking so the assignments below are tracked and saved. If
                // no row has this ID, the result is null and the first assignment throws a
                // NullReferenceException.
                create_or_update = db.AccountingAccounts.FirstOrDefault(u => u.ID == accountingAccountsModel.ID);
            }

            create_or_update.ID                   = accountingAccountsModel.ID;
            create_or_update.AccountingAccount    = accountingAccountsModel.AccountingAccount;
            create_or_update.AccountingAccountShort = accountingAccountsModel.AccountingAccountShort;
            create_or_update.Description          = accountingAccountsModel.Description;
            create_or_update.IsSubAccount         = accountingAccountsModel.IsSubAccount;
            create_or_update.MainAccountID        = accountingAccountsModel.MainAccountID;
            create_or_update.Value                = accountingAccountsModel.Value;
            create_or_update.BySystem             = accountingAccountsModel.BySystem;
            // The update time is always the server clock at save time; the model's UpdateDate is
            // used only for CreationDate on insert.
            create_or_update.UpdateDate           = DateTime.Now.Ticks;
            create_or_update.UpdateBy             = accountingAccountsModel.UpdateBy;
            db.BatchSaveChanges();

            // Rebuilt from the saved entity without sub-accounts, so the caller gets the stored
            // values, not just its own input echoed back.
            return getAccountingAccount(db, create_or_update, false, null);
        }

        private bool deleteAccountingAccount(DatabaseEntities db, AccountingAccountsModel accountingAccountsModel)
        {
            var remove_from = db.AccountingAccounts.FirstOrDefault(u => u.ID == accountingAccountsModel.ID);
            // Any row whose MainAccountID points at this account blocks the delete with an
            // exception, so a parent cannot leave orphaned children behind. The method returns
            // true on success and reports failure only by throwing.
            if (db.AccountingAccounts.Any(t => t.MainAccountID == remove_from.ID))
            {
                throw new Exception($"Impossible delete main account {remove_from.AccountingAccount}");
            }

            db.AccountingAccounts.Remove(remove_from);
            db.BatchSaveChanges();
            return true;
        }

        private AccountingAccountsModel[] getAllTreeAccounts(DatabaseEntities db)
        {
            var results = new List<AccountingAccountsModel>();
            // The whole table is loaded once, and the recursion in getAccount and getSubAccounts
            // then works on this list with no more queries.
            var list    = db.AccountingAccounts.AsNoTracking().ToList();
            // Only rows whose MainAccountID equals 0 become roots. In LINQ to Objects a null long?
            // never equals 0, so an account with a null MainAccountID does not appear at the top
            // level.
            var queryMainAcc = list.Where(t => t.MainAccountID == 0).ToArray();

            foreach (var t in queryMainAcc)
                results.Add(getAccount(t, list));

            return results.ToArray();
        }

        private AccountingAccountsModel getAccount(AccountingAccounts curr, List<AccountingAccounts> accountingAccounts)
        {
            return new AccountingAccountsModel
            {
                ID                     = curr.ID,
                ServerID               = curr.ServerID,
                Description            = curr.Description,
                AccountingAccount      = curr.AccountingAccount,
                AccountingAccountShort = curr.AccountingAccountShort,
                BySystem               = curr.BySystem,
                IsSubAccount           = curr.IsSubAccount,
                Value                  = curr.Value,
                MainAccountID          = curr.MainAccountID.GetValueOrDefault(),
                SubAccounts            = getSubAccounts(curr.ID, accountingAccounts),
                CreatedBy              = curr.CreatedBy,
                CreationDate           = curr.CreationDate.ToDateTime(),
                UpdateDate             = curr.UpdateDate.ToDateTime(),
                UpdateBy               = curr.UpdateBy
            };
        }

        /// <summary>
        /// A null mainId gives an empty array. getAccount always passes a non-null ID, so in this
        /// file the recursion stops only when a node has no children in the list. Children keep the
        /// order of the list, which comes from an unordered ToList.
        /// </summary>
        private AccountingAccountsModel[] getSubAccounts(long? mainId, List<AccountingAccounts> childs)
        {
            if (!mainId.HasValue)
                return new AccountingAccountsModel[0];

            var results = new List<AccountingAccountsModel>();
            var query   = childs.Where(t => t.MainAccountID == mainId).ToArray();
            foreach (var t in query)
                results.Add(getAccount(t, childs)); // recursive

            return results.ToArray();
        }

        #region Advanced Statistics

        /// <summary>
        /// Each statistics type has its own query method. Any other type returns null rather than
        /// an empty list, so callers must check for null.
        /// </summary>
        private List<StandardHelper.Models.Statistics.AdvancedStatisticsModel> getAdvancedStatistics(DatabaseEntities db, StandardHelper.Models.Filter.AdvancedStatisticsFilter filter)
        {
            switch (filter.Type)
            {
                case StandardHelper.Models.Filter.AdvancedStatisticsType.Sell:
                    return getAdvancedStatisticsSell(db, filter);

                case StandardHelper.Models.Filter.AdvancedStatisticsType.Buy:
                    return getAdvancedStatisticsBuy(db, filter);

                case StandardHelper.Models.Filter.AdvancedStatisticsType.Movements:
                    return getAdvancedStatisticsMovements(db, filter);

                default:
                    return null;
            }
        }
        #endregion

        #region Life text analysis (IA)

        private const int MaxLettureIa               = 5000;
        private const int MaxDomandeAssistenteIa     = 2000;
        private const int SecondiAnalisiIa           = 60;
        private const int RighePredefiniteIa         = 50;
        private const int RigheMassimeIa             = 200;
        private const int RigheEsportazioneIa        = 10000;
        private const int MaxVociFiltroIa            = 50;
        private const int MaxArticoliFiltroIa        = 500;
        private const int MaxGiorniPeriodoIa         = 3660;
        private const int MaxGiorniIa                = 3650;
        /// <summary>
        /// Ticks in one day: 24 × 3,600 seconds × 10,000,000 ticks per second = 864,000,000,000.
        /// </summary>
        private const long TicksGiornoIa             = 864_000_000_000;
        /// <summary>
        /// Ticks in one hour: 3,600 seconds × 10,000,000 ticks per second = 36,000,000,000.
        /// </summary>
        private const long TicksOraIa                = 36_000_000_000;
        /// <summary>
        /// Both cultures are invariant, so parsed and formatted numbers and dates do not change
        /// with the server's regional settings, for example "1.5" is never read as fifteen.
        /// </summary>
        private static readonly System.Globalization.CultureInfo _numeriIa = System.Globalization.CultureInfo.InvariantCulture;
        private static readonly System.Globalization.CultureInfo _dateIa   = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// Document line types taken from the sell side: item lines and point-of-sale lines.
        /// </summary>
        private static readonly Common.Enum.DocumentLineType[] _righeVenditaIa = new[] {
            Common.Enum.DocumentLineType.Items,
            Common.Enum.DocumentLineType.PointOfSale };
        /// <summary>
        /// A second sell-side set that holds only point-of-sale lines.
        /// </summary>
        private static readonly Common.Enum.DocumentLineType[] _righeVenditaMenoIa = new[] { Common.Enum.DocumentLineType.PointOfSale };
        /// <summary>
        /// A buy-side set that holds only item lines.
        /// </summary>
        private static readonly Common.Enum.DocumentLineType[] _righeAcquistoIa = new[] { Common.Enum.DocumentLineType.Items };
        /// <summary>
        /// An empty array rather than null, so code that loops over it or calls Contains on it gets
        /// no matches instead of an exception.
        /// </summary>
        private static readonly Common.Enum.DocumentLineType[] _righeAcquistoMenoIa = new Common.Enum.DocumentLineType[0];

        #endregion

        #region Purchase proposal

        private const int SettimaneStoricoIa        = 8;
        private const int GiorniCoperturaIa         = 7;
        private const int GiorniConsegnaIa          = 1;
        private const int GiorniSicurezzaIa         = 2;
        private const int MaxArticoliPropostaIa     = 20000;
        private const int MesiMovimentoIa           = 3;
        private const int MinGiorniMovimentoIa      = 7;
        private const int MaxGiorniMovimentoIa      = 730;
        private const double EffettoPromoStimatoIa  = 1.5;
        private const double MaxEffettoPromoIa      = 5.0;
        private const double MinStagioneIa          = 0.5;
        private const double MaxStagioneIa          = 2.0;
        private const int GiorniScadenzaIa          = 7;
        private const int ScontoCivettaIa           = 20;
        private const int GiorniCivettaIa           = 7;
        private const int MaxGiorniAvvisi           = 365;
        private const int MaxOreAvvisi              = 168;
        private const int MaxArticoliAvvisi         = 500;
        private const int MaxArticoliPromoAvvisi    = 5000;
        private const double MaxCreditoAvvisi       = 100000.0;
        private const long MaxCasiIntervalloAvvisi  = 1000000;
        /// <summary>
        /// Declared with no initializer, so it holds 0 unless a static constructor of the class
        /// assigns it.
        /// </summary>
        private static readonly long MinScadenzaAvvisi;
        /// <summary>
        /// The alert setting columns of ServerConfig, in the order leggiImpostazioniAvvisi reads
        /// them (indexes 0 to 6) and salvaImpostazioniAvvisi writes them (@p0 to @p6): LottiCritici,
        /// LottiImportanti, Scaduti, Pagamenti, Promo, RipetiCriticiOre, CreditoIaSotto.
        /// </summary>
        private readonly static string[] _colonneAvvisi = new string[]
        {
            "AlertCriticalLotsDays",
            "AlertImportantLotsDays",
            "AlertOverdueDays",
            "AlertPaymentsDays",
            "AlertPromoDays",
            "AlertRepeatCriticalHours",
            "AlertAiCreditBelow" };

        #endregion
    }
}
