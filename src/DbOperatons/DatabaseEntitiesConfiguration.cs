using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;

namespace DbManager.DbOperatons
{
    /// <summary>
    /// EF's code-based configuration for the library's contexts: SQL Server's provider, the
    /// tracing connection's provider, no database initializer, and the settings' command timeout.
    /// Another provider (a stand-in) is added by its host through DbConfiguration.Loaded.
    /// </summary>
    public class DatabaseEntitiesConfiguration : DbConfiguration
    {
        public DatabaseEntitiesConfiguration()
        {
            SetProviderFactory(DatabaseSettings.SqlServerProvider, SqlClientFactory.Instance);
            SetProviderServices(DatabaseSettings.SqlServerProvider, SqlProviderServices.Instance);
            SetProviderFactory(Common.SqlConnectionWithTracing.ProviderInvariantName, Common.SqlConnectionWithTracing.Factory);
            SetProviderServices(Common.SqlConnectionWithTracing.ProviderInvariantName, Common.SqlConnectionWithTracing.Services);
            SetDatabaseInitializer<DatabaseEntities>(null);
            AddInterceptor(new CommandTimeoutInterceptor());
        }
    }

    /// <summary>
    /// Gives a command the timeout of the settings its connection was made from, unless the
    /// context set one of its own.
    /// </summary>
    class CommandTimeoutInterceptor : IDbCommandInterceptor
    {
        static void apply(DbCommand command, DbCommandInterceptionContext context)
        {
            foreach (var db in context.DbContexts)
            {
                if (db.Database.CommandTimeout.HasValue)
                {
                    return;
                }
            }
            var timeout = DatabaseSettings.TimeoutOf(command.Connection);
            if (timeout.HasValue)
            {
                command.CommandTimeout = timeout.Value;
            }
        }

        public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            apply(command, interceptionContext);
        }

        public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
        }

        public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            apply(command, interceptionContext);
        }

        public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
        }

        public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
            apply(command, interceptionContext);
        }

        public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
        }
    }
}
