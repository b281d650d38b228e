/*
 * Each context connects with SQL authentication over a connection it builds itself, either plain
 * or wrapped for tracing, and disposes that connection along with itself. Callers either use the
 * DbSet properties directly or pass their work to ExecuteTransaction. ExecuteTransaction turns any
 * failure into a false result after logging and rollback, so callers never see these errors as
 * exceptions.
 */
using Common.Helper;
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SqlClient;

namespace DbCashManager
{
    /// <summary>
    /// The database of one cash register (SQL Server on the register itself). Tables are named
    /// after the entity classes and the model never creates or changes them.
    /// </summary>
    public partial class NerpCashEntities : DbContext
    {
        static NerpCashEntities()
        {
            // A null initializer stops EF from checking, creating or migrating the database on
            // first use. It runs once per process, before any instance is made.
            Database.SetInitializer<NerpCashEntities>(null);
        }

        /// <summary>
        /// Connects to database on the SQL Server at address with SQL authentication. The context
        /// owns the connection. A null commandTimeout keeps the provider's default.
        /// </summary>
        public NerpCashEntities(bool withTracing, int? commandTimeout, string address, string database, string user, string password)
            : base(GetConnection(withTracing, address, database, user, password), true)
        {
            // Only a supplied value overrides the timeout. Zero is passed through as is, and
            // ADO.NET treats zero as no limit.
            if (commandTimeout.HasValue)
            {
                Database.CommandTimeout = commandTimeout.Value;
            }
        }

        public virtual DbSet<Users> Users { get; set; }
        public virtual DbSet<PriceGroups> PriceGroups { get; set; }
        public virtual DbSet<Departments> Departments { get; set; }
        public virtual DbSet<VAT> VAT { get; set; }
        public virtual DbSet<CashCategories> CashCategories { get; set; }
        public virtual DbSet<ItemVariant> ItemVariant { get; set; }
        public virtual DbSet<ItemVariantLine> ItemVariantLine { get; set; }
        public virtual DbSet<TicketsType> TicketsType { get; set; }
        public virtual DbSet<Balances> Balances { get; set; }
        public virtual DbSet<Customers> Customers { get; set; }
        public virtual DbSet<SellPromo> SellPromo { get; set; }
        public virtual DbSet<ImageBuffer> ImageBuffer { get; set; }
        public virtual DbSet<Settings> Settings { get; set; }
        public virtual DbSet<Groups> Groups { get; set; }
        public virtual DbSet<GroupLines> GroupLines { get; set; }
        public virtual DbSet<Items> Items { get; set; }
        public virtual DbSet<PriceTable> PriceTable { get; set; }
        public virtual DbSet<PLUTable> PLUTable { get; set; }
        public virtual DbSet<Barcodes> Barcodes { get; set; }
        public virtual DbSet<SellPromoDiscount> SellPromoDiscount { get; set; }
        public virtual DbSet<SellPromoTakeBuy> SellPromoTakeBuy { get; set; }
        public virtual DbSet<SellPromoExtraPoint> SellPromoExtraPoint { get; set; }
        public virtual DbSet<SellPromoTrigger> SellPromoTrigger { get; set; }
        public virtual DbSet<SellPromoLastCall> SellPromoLastCall { get; set; }

        /// <summary>
        /// Runs action inside a database transaction and commits it. Returns false, after
        /// logging the error and rolling back, when action or the commit throws.
        /// </summary>
        public bool ExecuteTransaction(Action<DbContextTransaction> action)
        {
            using (DbContextTransaction transaction = Database.BeginTransaction())
            {
                try
                {
                    // The commit comes only after action returns, so any exception thrown inside
                    // action skips the commit and goes to the catch.
                    action(transaction);
                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    // The rollback has its own try, so a failed rollback is also logged and the
                    // method still returns false instead of throwing.
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (Exception rollbackException)
                    {
                        Logger.Error(rollbackException);
                    }
                    return false;
                }
            }
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // With the convention removed, each table name equals its entity class name, so
            // ImageBuffer maps to table ImageBuffer rather than a pluralized form.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        private static DbConnection GetConnection(bool withTracing, string address, string database, string user, string password)
        {
            // Setting IntegratedSecurity to false makes the login use UserID and Password instead
            // of the Windows account of the process.
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = address,
                InitialCatalog = database,
                UserID = user,
                Password = password,
                IntegratedSecurity = false
            };
            // Both branches use the same connection string, so tracing changes only the connection
            // type, not where or how it logs in.
            return withTracing ? new Common.SqlConnectionWithTracing(builder.ConnectionString) : new SqlConnection(builder.ConnectionString);
        }
    }
}
