/*
 * Exposes the tables of the entity model as DbSet properties on the DatabaseEntities context, one
 * set per entity type, so queries and changes for each table go through this context and its
 * SaveChanges. The sets carry no logic of their own. Entity Framework fills them when the context
 * is built, and code such as the statistics in the same partial class reads them with AsNoTracking
 * for read-only work.
 */
using System.Data.Entity;

namespace DbManager.DbOperatons
{
    public partial class DatabaseEntities
    {
        /// <summary>
        /// The sets are virtual so a derived context or a test double can replace them; Entity
        /// Framework assigns them through the public setters when the context is created.
        /// </summary>
        public virtual DbSet<Balances> Balances { get; set; }
        /// <summary>
        /// Sets ending in ServerMap sit beside the set they name; DepartmentsServerMap, for
        /// instance, links a Departments row to a ServerSlaveID.
        /// </summary>
        public virtual DbSet<BalancesServerMap> BalancesServerMap { get; set; }
        public virtual DbSet<BalancesTextList> BalancesTextList { get; set; }
        public virtual DbSet<CapTable> CapTable { get; set; }
        /// <summary>
        /// StatisticCash reads this whole set into an ID-to-CashName lookup to label its
        /// per-cash-barrier rows, so a cash barrier missing here gets a null name there.
        /// </summary>
        public virtual DbSet<CashBarrier> CashBarrier { get; set; }
        public virtual DbSet<CashBarrierServerMap> CashBarrierServerMap { get; set; }
        public virtual DbSet<CashCategories> CashCategories { get; set; }
        public virtual DbSet<CashCategoriesServerMap> CashCategoriesServerMap { get; set; }
        public virtual DbSet<CleanOldCodeNotFoundDays> CleanOldCodeNotFoundDays { get; set; }
        public virtual DbSet<Coupons> Coupons { get; set; }
        /// <summary>
        /// The Events entity has no Table attribute, so its table name comes from Entity Framework
        /// conventions rather than an explicit mapping.
        /// </summary>
        public virtual DbSet<Events> Events { get; set; }
        public virtual DbSet<GiftCards> GiftCards { get; set; }
        public virtual DbSet<GroupLines> GroupLines { get; set; }
        public virtual DbSet<Groups> Groups { get; set; }
        public virtual DbSet<GroupsServerMap> GroupsServerMap { get; set; }
        public virtual DbSet<ImportsBuffer> ImportsBuffer { get; set; }
        public virtual DbSet<Nations> Nations { get; set; }
        public virtual DbSet<RestaurantFormatGroups> RestaurantFormatGroups { get; set; }
        public virtual DbSet<RestaurantFormats> RestaurantFormats { get; set; }
        public virtual DbSet<RestaurantHallDecorations> RestaurantHallDecorations { get; set; }
        public virtual DbSet<RestaurantHalls> RestaurantHalls { get; set; }
        public virtual DbSet<RestaurantIngredients> RestaurantIngredients { get; set; }
        public virtual DbSet<RestaurantIngredientsServerMap> RestaurantIngredientsServerMap { get; set; }
        public virtual DbSet<RestaurantItemFormatPrices> RestaurantItemFormatPrices { get; set; }
        public virtual DbSet<RestaurantItemIngredients> RestaurantItemIngredients { get; set; }
        public virtual DbSet<RestaurantKitchenDevices> RestaurantKitchenDevices { get; set; }
        public virtual DbSet<RestaurantOrderPayments> RestaurantOrderPayments { get; set; }
        public virtual DbSet<RestaurantPrinters> RestaurantPrinters { get; set; }
        public virtual DbSet<RestaurantPrintersServerMap> RestaurantPrintersServerMap { get; set; }
        public virtual DbSet<RestaurantSoldOutItems> RestaurantSoldOutItems { get; set; }
        public virtual DbSet<RestaurantTableDevices> RestaurantTableDevices { get; set; }
        public virtual DbSet<RestaurantTables> RestaurantTables { get; set; }
        public virtual DbSet<RestaurantTotemDevices> RestaurantTotemDevices { get; set; }
        public virtual DbSet<RestaurantWaiterDevices> RestaurantWaiterDevices { get; set; }
        public virtual DbSet<ScheduledExecution> ScheduledExecution { get; set; }
        public virtual DbSet<SellPromo> SellPromo { get; set; }
        public virtual DbSet<SellPromoDiscount> SellPromoDiscount { get; set; }
        public virtual DbSet<SellPromoExtraPoint> SellPromoExtraPoint { get; set; }
        public virtual DbSet<SellPromoLastCall> SellPromoLastCall { get; set; }
        public virtual DbSet<SellPromoServerMap> SellPromoServerMap { get; set; }
        public virtual DbSet<SellPromoTakeBuy> SellPromoTakeBuy { get; set; }
        public virtual DbSet<SellPromoTrigger> SellPromoTrigger { get; set; }
        public virtual DbSet<ServerConfig> ServerConfig { get; set; }
        public virtual DbSet<ServerSlave> ServerSlave { get; set; }
        public virtual DbSet<TicketsType> TicketsType { get; set; }
        public virtual DbSet<TicketsTypeServerMap> TicketsTypeServerMap { get; set; }
        public virtual DbSet<Users> Users { get; set; }
        public virtual DbSet<UsersServerMap> UsersServerMap { get; set; }
        public virtual DbSet<vwItemWithCategory> vwItemWithCategory { get; set; }
        public virtual DbSet<vwMovimento> vwMovimento { get; set; }
        public virtual DbSet<vwVenduto> vwVenduto { get; set; }
    }
}
