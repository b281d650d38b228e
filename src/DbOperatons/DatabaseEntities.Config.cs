using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace DbManager.DbOperatons
{
    public partial class DatabaseEntities
    {
        static DatabaseSettings configured;

        /// <summary>
        /// The callers' name for the first argument of the written constructor: reads pass true,
        /// as the positional calls do.
        /// </summary>
        public DatabaseEntities(int commandTimeout, bool readOnly) : this(readOnly, commandTimeout)
        {
        }

        /// <summary>
        /// The cash network's connection: the configured provider's own connection, untraced, so
        /// code that talks to it by hand gets the provider's connection type. It is opened here, as
        /// that code runs its commands on it without opening it.
        /// </summary>
        public DatabaseEntities(int? tRaw, bool useCashNetworkConnection) : this(!useCashNetworkConnection, tRaw)
        {
            this.Database.Connection.Open();
        }

        /// <summary>
        /// A context on another server's database (a branch's or the head office's), with the
        /// configured provider. No user means integrated security.
        /// </summary>
        public DatabaseEntities(bool withTracing, int? commandTimeout, string server, string database, string user = null, string password = null)
            : base(GetConnection(withTracing, commandTimeout, server, database, user, password), true)
        {
        }

        /// <summary>
        /// Sets where the library's database is. Until then IsSet is false and no context opens.
        /// </summary>
        public static void Configure(DatabaseSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            configured = settings;
        }

        public static bool IsSet
        {
            get { return configured != null; }
        }

        public static string ServerName
        {
            get { return DbConfig().ServerName; }
        }

        static DatabaseSettings DbConfig()
        {
            if (configured == null)
            {
                throw new InvalidOperationException("The database settings are not set: call DatabaseEntities.Configure first.");
            }
            return configured;
        }

        static DbConnection GetConnection(bool withTracing, int? commandTimeout, string server, string database, string user, string password)
        {
            var dbConfig = DbConfig().ForServer(server, database, user, password);
            var builder = dbConfig.settings();
            if (commandTimeout.HasValue)
            {
                builder.CommandTimeout = commandTimeout.Value;
            }
            return !withTracing ? dbConfig.CreateConnection(builder) : new Common.SqlConnectionWithTracing(builder.ConnectionString) { settings = builder };
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            if (configured != null && configured.ModelChanges != null)
            {
                configured.ModelChanges(modelBuilder);
            }
        }
    }
}
