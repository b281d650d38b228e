using Common.Helper.Extention;
using Common.Model;
using Common.Model.Filter;
using DbManager.DbOperatons;
using DbManager.Interfaces;
using System.Data.Entity;
using System.Linq.Expressions;

namespace DbManager
{
    public partial class DbManager : IDbRestaurantDevices, IDbInterface, IDbAccountingAccounts, IDbAccountingLeadgerEntry, IDbCashCategories,
        IDbCap, IDbEvents, IDbCoupons, IDbGroups, IDbItemVariant, IDbMobile, IDbPointFidelityLeadgerEntry, IDbPaymentLeadgerEntry,
        IDbItemValueLeadgerEntry, IDbItemLeadgerEntry, IDbBalances,
        IDbCashBarrier, IDbCustomers, IDbDocuments,
        IDbItemList, IDbNumerations, IDbItems,
        IDbItemsCategories, IDbRestaurantIngredients, IDbRestaurant,
        IDbLogin, IDbOrder, IDbPayment, IDbRates, IDbPaymentTypes,
        IDbSellPromo, IDbServerConfig, IDbAdvancedStatistics, IDbSuppliers,
        IDbUser, IDbDepartment, IDbPaymentMethods, IDbImportsBuffer, IDbServerSlave,
        IDbGiftCards, IDbScheduledExecution, IDbTicketsType, IDbVat, IDbLettureIa, IDbAvvisi, IDbViews, IDbNation, IDbWarehouse, IDbOnStartup, IDbPriceGroups
    {
    }
}
