/*
 * Builds an Entity Framework context on a connection made from the shared database configuration,
 * with an optional command timeout and an optional tracing wrapper. Passing true to the base
 * constructor makes the context own and dispose that connection.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;

namespace DbManager.DbOperatons
{
    public partial class DatabaseEntities : DbContext
    {
        public DatabaseEntities(bool withTracing = false, int? commandTimeout = null) : base(GetConnection(withTracing, commandTimeout), true)
        {
        }
        public DatabaseEntities(DbConnection connection) : base(connection, true)
        {
        }
        ~DatabaseEntities()
        {
        }
        public void LogSql()
        {
            this.Database.Log = (sql) => System.Diagnostics.Debug.WriteLine(sql);
        }
        private static DbConnection GetConnection(bool withTracing, int? commandTimeout)
        {
            var dbConfig = DbConfig();
            var builder = dbConfig.settings();
            // A null timeout keeps whatever timeout the configured builder already has; passing
            // 180 overrides it.
            if (commandTimeout.HasValue)
            {
                builder.CommandTimeout = commandTimeout.Value;
            }
#pragma warning disable CS0162 // È stato rilevato codice non raggiungibile
            // The tracing connection reuses the same builder, so it gets the same timeout.
            return !withTracing ? dbConfig.CreateConnection(builder) : new Common.SqlConnectionWithTracing(builder.ConnectionString) { settings = builder };
#pragma warning restore CS0162 // È stato rilevato codice non raggiungibile
        }
    }
}
