/*
 * Part of the partial DbManager class, which implements the many IDb data-access interfaces. This
 * part declares the nested enums and the transaction callback delegates that its other parts
 * share.
 */
using System.Data.Common;
using Common.Enum;
using Common.Helper;
using Common.Model;
using Common.Model.Licenses;
using DbManager.DbOperatons;
using DbManager.Interfaces;

namespace DbManager
{
    public partial class DbManager : IDbAccountingAccounts, IDbAccountingLeadgerEntry,
        IDbBalances, IDbCap, IDbCashBarrier, IDbCashCategories, IDbCoupons, IDbCustomers, IDbDocuments,
        IDbEvents, IDbGroups, IDbItemLeadgerEntry, IDbItems, IDbItemsCategories, IDbItemValueLeadgerEntry, IDbLogin,
        IDbMobile, IDbNumerations, IDbOrder, IDbPayment, IDbPaymentLeadgerEntry, IDbRates, IDbRestaurant,
        IDbRestaurantDevices, IDbRestaurantIngredients, IDbSellPromo, IDbAdvancedStatistics, IDbItemVariant, 
        IDbServerConfig, IDbSuppliers,IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer,
        IDbInterface, IDbServerSlave, IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi,
        IDbItemList, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPaymentTypes,IDbPriceGroups,
        IDbPointFidelityLeadgerEntry
    {

        internal enum TimestampEvent
        {
            Nessumo = 0,
            InizioTransazione = 1,
            FineTransazione = 2
        }
        /// <summary>
        /// The values are set by hand and leave gaps (2, 5, 6 and 8 to 10 are unused), so
        /// renumbering a member changes the integer it converts to and from.
        /// </summary>
        internal enum Tenders
        {
            ARROTONDAMENTO = 0,
            Cash = 1,
            Pos = 3,
            Ticket = 4,
            Coupon = 7,
            Fidelity_Credits = 11,
        }
        /// <summary>
        /// A callback that runs work inside an open Entity Framework DbContextTransaction and
        /// returns nothing.
        /// </summary>
        public delegate void ExecuteTransactionHandler(
System.Data.Entity.DbContextTransaction transaction);

        /// <summary>
        /// A generic form of the same callback that returns a result of type T from the work done
        /// inside the transaction.
        /// </summary>
        public delegate T ExecuteTransactionHandler<T>(
System.Data.Entity.DbContextTransaction transaction);
    }
}
