using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;

namespace DbManager.DbOperatons
{
    /// <summary>
    /// Where the library's database is: the ADO.NET provider (by invariant name, SQL Server's by
    /// default), its connection string and the command timeout. The caller sets it with
    /// DatabaseEntities.Configure.
    /// </summary>
    public class DatabaseSettings
    {
        public const string SqlServerProvider = "System.Data.SqlClient";

        static readonly ConditionalWeakTable<DbConnection, object> timeouts = new ConditionalWeakTable<DbConnection, object>();

        public DatabaseSettings(string connectionString, int commandTimeout = 30, string providerInvariantName = SqlServerProvider)
        {
            ConnectionString = connectionString;
            CommandTimeout = commandTimeout;
            ProviderInvariantName = string.IsNullOrEmpty(providerInvariantName) ? SqlServerProvider : providerInvariantName;
        }

        public string ProviderInvariantName { get; private set; }
        public string ConnectionString { get; private set; }
        public int CommandTimeout { get; private set; }

        /// <summary>
        /// Connection string of another server's database (server address, database, user,
        /// password; no user means integrated security). SQL Server's by default.
        /// </summary>
        public Func<string, string, string, string, string> OtherServerConnectionString { get; set; }

        /// <summary>
        /// Changes a host needs in the EF model built for these settings' provider (for example
        /// leaving out columns of a type the host's EF provider cannot store); none by default.
        /// </summary>
        public Action<System.Data.Entity.DbModelBuilder> ModelChanges { get; set; }

        /// <summary>
        /// A fresh builder, so a caller can change its timeout without touching these settings.
        /// </summary>
        public DatabaseConnectionSettings settings()
        {
            return new DatabaseConnectionSettings(ProviderInvariantName, ConnectionString, CommandTimeout);
        }

        /// <summary>
        /// The same provider and timeout, on another server's database.
        /// </summary>
        public DatabaseSettings ForServer(string server, string database, string user, string password)
        {
            var connectionString = OtherServerConnectionString != null
                ? OtherServerConnectionString(server, database, user, password)
                : SqlServerConnectionString(server, database, user, password);
            var other = new DatabaseSettings(connectionString, CommandTimeout, ProviderInvariantName);
            other.OtherServerConnectionString = OtherServerConnectionString;
            other.ModelChanges = ModelChanges;
            return other;
        }

        /// <summary>
        /// The database server's name (the connection string's Data Source or Server).
        /// </summary>
        public string ServerName
        {
            get
            {
                var builder = Factory(ProviderInvariantName).CreateConnectionStringBuilder() ?? new DbConnectionStringBuilder();
                builder.ConnectionString = ConnectionString;
                foreach (var key in new[] { "Data Source", "Server", "Address", "Host" })
                {
                    object value;
                    if (builder.TryGetValue(key, out value) && value != null && value.ToString().Length > 0)
                    {
                        return value.ToString();
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// A new, closed connection of the configured provider. Its commands get the builder's
        /// timeout unless the context sets one.
        /// </summary>
        public DbConnection CreateConnection(DatabaseConnectionSettings builder)
        {
            var connection = Factory(builder.ProviderInvariantName).CreateConnection();
            connection.ConnectionString = builder.ConnectionString;
            timeouts.AddOrUpdate(connection, builder.CommandTimeout);
            return connection;
        }

        internal static int? TimeoutOf(DbConnection connection)
        {
            object timeout;
            if (connection != null && timeouts.TryGetValue(connection, out timeout))
            {
                return (int)timeout;
            }
            return null;
        }

        internal static DbProviderFactory Factory(string invariantName)
        {
            DbProviderFactory factory;
            if (!DbProviderFactories.TryGetFactory(invariantName, out factory))
            {
                if (invariantName != SqlServerProvider)
                {
                    throw new InvalidOperationException("The ADO.NET provider '" + invariantName + "' is not registered.");
                }
                DbProviderFactories.RegisterFactory(SqlServerProvider, SqlClientFactory.Instance);
                factory = SqlClientFactory.Instance;
            }
            return factory;
        }

        static string SqlServerConnectionString(string server, string database, string user, string password)
        {
            var builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            builder.InitialCatalog = database;
            if (string.IsNullOrEmpty(user))
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = user;
                builder.Password = password ?? string.Empty;
            }
            return builder.ConnectionString;
        }
    }

    /// <summary>
    /// The connection settings one context uses: provider, connection string and command timeout.
    /// </summary>
    public class DatabaseConnectionSettings
    {
        public DatabaseConnectionSettings(string providerInvariantName, string connectionString, int commandTimeout)
        {
            ProviderInvariantName = providerInvariantName;
            ConnectionString = connectionString;
            CommandTimeout = commandTimeout;
        }

        public string ProviderInvariantName { get; private set; }
        public string ConnectionString { get; private set; }
        public int CommandTimeout { get; set; }
    }
}
