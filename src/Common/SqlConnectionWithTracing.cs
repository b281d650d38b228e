/*
 * Writes every database command to System.Diagnostics.Trace under the SQL category, with its
 * parameters, elapsed time and any error, by wrapping a real provider's connection, transactions
 * and commands. The tracing connection creates its inner connection lazily from the provider its
 * settings name, and each wrapper unwraps to the inner object before calling the provider. For EF,
 * TracingProviderServices puts the inner provider's name into the manifest token, remembers which
 * inner services made each manifest, and wraps their command definitions so those commands log
 * too.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Diagnostics;
using DbManager.DbOperatons;

namespace Common
{
    /// <summary>
    /// A connection that writes every command it runs (text, parameters, time taken) to the trace.
    /// It wraps a connection of the provider its settings name (SQL Server's when none) and is an
    /// EF provider of its own, which hands the work to the wrapped provider.
    /// </summary>
    public class SqlConnectionWithTracing : DbConnection
    {
        public const string ProviderInvariantName = "Common.SqlConnectionWithTracing";
        /// <summary>
        /// Shared by every connection; Services is one instance, so its manifest map is filled by
        /// all connections together.
        /// </summary>
        public static readonly DbProviderFactory Factory = new TracingProviderFactory();
        public static readonly DbProviderServices Services = new TracingProviderServices();

        string connectionString;
        /// <summary>
        /// Null until Inner is first read; Close, State and Dispose check this field directly so
        /// they never create a connection.
        /// </summary>
        DbConnection inner;

        public SqlConnectionWithTracing(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Provider, connection string and command timeout of this connection.
        /// </summary>
        public DatabaseConnectionSettings settings { get; set; }

        internal string InnerProviderName
        {
            get { return settings != null ? settings.ProviderInvariantName : DatabaseSettings.SqlServerProvider; }
        }

        internal DbConnection Inner
        {
            get
            {
                if (inner == null)
                {
                    inner = DatabaseSettings.Factory(InnerProviderName).CreateConnection();
                    inner.ConnectionString = connectionString;
                    // Forwards the inner connection's state changes, so listeners on this wrapper
                    // see it open and close.
                    inner.StateChange += (sender, e) => OnStateChange(e);
                }
                return inner;
            }
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                // Before the inner connection exists only the field changes; Inner copies it in on
                // creation.
                if (inner != null)
                {
                    inner.ConnectionString = value;
                }
            }
        }

        public override string Database
        {
            // Reading this creates the inner connection if needed but does not open it.
            get { return Inner.Database; }
        }

        public override string DataSource
        {
            get { return Inner.DataSource; }
        }

        public override string ServerVersion
        {
            get { return Inner.ServerVersion; }
        }

        public override ConnectionState State
        {
            // Reports Closed without creating the inner connection.
            get { return inner == null ? ConnectionState.Closed : inner.State; }
        }

        protected override DbProviderFactory DbProviderFactory
        {
            // Reports the tracing factory rather than the inner provider's, so lookups by the
            // connection's factory find the tracing provider.
            get { return Factory; }
        }

        public override void ChangeDatabase(string databaseName)
        {
            Inner.ChangeDatabase(databaseName);
        }

        public override void Open()
        {
            Inner.Open();
        }

        public override void Close()
        {
            if (inner != null)
            {
                inner.Close();
            }
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            Trace.WriteLine("BEGIN TRANSACTION " + isolationLevel, "SQL");
            // Wrapped so the transaction's Connection is this wrapper and its Commit and Rollback
            // are traced; TracingCommand unwraps it again.
            return new TracingTransaction(this, Inner.BeginTransaction(isolationLevel));
        }

        protected override DbCommand CreateDbCommand()
        {
            var command = new TracingCommand(Inner.CreateCommand());
            // Goes through TracingCommand's connection setter, which keeps this wrapper for the
            // settings timeout and gives the inner command the inner connection.
            command.Connection = this;
            return command;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && inner != null)
            {
                inner.Dispose();
            }
            base.Dispose(disposing);
        }

        internal static void Log(DbCommand command, Stopwatch watch, Exception error)
        {
            var text = new System.Text.StringBuilder();
            text.Append(command.CommandText);
            foreach (DbParameter parameter in command.Parameters)
            {
                text.Append(Environment.NewLine).Append("-- ").Append(parameter.ParameterName).Append(" = ")
                    .Append(parameter.Value == null || parameter.Value == DBNull.Value ? "NULL" : Convert.ToString(parameter.Value, System.Globalization.CultureInfo.InvariantCulture));
            }
            // Read from the still-running stopwatch, so it covers the time until the execute call
            // returned; for a reader this excludes reading the rows.
            text.Append(Environment.NewLine).Append("-- ").Append(watch.ElapsedMilliseconds).Append(" ms");
            if (error != null)
            {
                text.Append(", failed: ").Append(error.Message);
            }
            Trace.WriteLine(text.ToString(), "SQL");
        }
    }

    sealed class TracingTransaction : DbTransaction
    {
        readonly SqlConnectionWithTracing connection;

        public TracingTransaction(SqlConnectionWithTracing connection, DbTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        /// <summary>
        /// Public so TracingCommand can hand the provider's own transaction to the inner command.
        /// </summary>
        public DbTransaction Inner { get; private set; }

        public override IsolationLevel IsolationLevel
        {
            get { return Inner.IsolationLevel; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
        }

        public override void Commit()
        {
            // Traced before the call, so the line is written even when the commit fails.
            Trace.WriteLine("COMMIT", "SQL");
            Inner.Commit();
        }

        public override void Rollback()
        {
            Trace.WriteLine("ROLLBACK", "SQL");
            Inner.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    sealed class TracingCommand : DbCommand
    {
        readonly DbCommand inner;
        SqlConnectionWithTracing connection;
        DbTransaction transaction;
        /// <summary>
        /// Set once a caller assigns CommandTimeout, even the provider's default value, so
        /// applyTimeout leaves the value alone.
        /// </summary>
        bool timeoutSet;

        public TracingCommand(DbCommand inner)
        {
            this.inner = inner;
        }

        public override string CommandText
        {
            get { return inner.CommandText; }
            set { inner.CommandText = value; }
        }

        public override int CommandTimeout
        {
            get { return inner.CommandTimeout; }
            set
            {
                inner.CommandTimeout = value;
                timeoutSet = true;
            }
        }

        public override CommandType CommandType
        {
            get { return inner.CommandType; }
            set { inner.CommandType = value; }
        }

        public override bool DesignTimeVisible
        {
            get { return inner.DesignTimeVisible; }
            set { inner.DesignTimeVisible = value; }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return inner.UpdatedRowSource; }
            set { inner.UpdatedRowSource = value; }
        }

        protected override DbConnection DbConnection
        {
            // Before any connection is assigned, as for commands from TracingCommandDefinition,
            // this falls back to the inner command's connection.
            get { return connection != null ? connection : inner.Connection; }
            set
            {
                // A non-tracing connection leaves this field null and goes to the inner command as
                // is; a tracing one passes its Inner, creating it if needed.
                connection = value as SqlConnectionWithTracing;
                inner.Connection = connection != null ? connection.Inner : value;
            }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            // Parameters live on the inner command, so those added through this wrapper are sent
            // by the provider and listed by Log.
            get { return inner.Parameters; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set
            {
                transaction = value;
                var traced = value as TracingTransaction;
                // The provider's command takes its own transaction object, so a TracingTransaction
                // is unwrapped and any other value passes through.
                inner.Transaction = traced != null ? traced.Inner : value;
            }
        }

        public override void Cancel()
        {
            inner.Cancel();
        }

        public override void Prepare()
        {
            inner.Prepare();
        }

        protected override DbParameter CreateDbParameter()
        {
            return inner.CreateParameter();
        }

        /// <summary>
        /// Applies the settings' CommandTimeout only when no caller set one and the connection is a
        /// tracing one with settings. Example: settings say 120 and nobody set a timeout, so the
        /// command runs with 120; after CommandTimeout = 30 it keeps 30.
        /// </summary>
        void applyTimeout()
        {
            if (!timeoutSet && connection != null && connection.settings != null)
            {
                inner.CommandTimeout = connection.settings.CommandTimeout;
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            applyTimeout();
            var watch = Stopwatch.StartNew();
            try
            {
                var reader = inner.ExecuteReader(behavior);
                SqlConnectionWithTracing.Log(this, watch, null);
                return reader;
            }
            catch (Exception e)
            {
                // Logged with the error, then rethrown with throw; so the original stack trace is
                // kept.
                SqlConnectionWithTracing.Log(this, watch, e);
                throw;
            }
        }

        public override int ExecuteNonQuery()
        {
            applyTimeout();
            var watch = Stopwatch.StartNew();
            try
            {
                var count = inner.ExecuteNonQuery();
                SqlConnectionWithTracing.Log(this, watch, null);
                return count;
            }
            catch (Exception e)
            {
                SqlConnectionWithTracing.Log(this, watch, e);
                throw;
            }
        }

        public override object ExecuteScalar()
        {
            applyTimeout();
            var watch = Stopwatch.StartNew();
            try
            {
                var value = inner.ExecuteScalar();
                SqlConnectionWithTracing.Log(this, watch, null);
                return value;
            }
            catch (Exception e)
            {
                SqlConnectionWithTracing.Log(this, watch, e);
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Overrides nothing and creates no objects itself; it gives the tracing connection a factory
    /// type distinct from the inner provider's.
    /// </summary>
    sealed class TracingProviderFactory : DbProviderFactory
    {
    }

    /// <summary>
    /// EF provider services of the tracing connection: everything is done by the wrapped
    /// provider's services; the commands they make are wrapped so that they log.
    /// </summary>
    sealed class TracingProviderServices : DbProviderServices
    {
        /// <summary>
        /// Maps each manifest to the inner services that made it, so command definitions go to the
        /// right provider; concurrent because the one static instance serves all connections and
        /// threads.
        /// </summary>
        readonly ConcurrentDictionary<DbProviderManifest, DbProviderServices> owners = new ConcurrentDictionary<DbProviderManifest, DbProviderServices>();

        static DbProviderServices servicesOf(string invariantName)
        {
            return DbConfiguration.DependencyResolver.GetService<DbProviderServices>(invariantName);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            var traced = (SqlConnectionWithTracing)connection;
            var token = servicesOf(traced.InnerProviderName).GetProviderManifestToken(traced.Inner);
            // Prefixes the inner provider name so GetDbProviderManifest can find it again:
            // provider X with token 2012 gives "X;2012".
            return traced.InnerProviderName + ";" + token;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            // Splits at the first ';', so the provider name must not contain one while the inner
            // token may; a token with no ';' makes Substring throw.
            var split = manifestToken.IndexOf(';');
            var services = servicesOf(manifestToken.Substring(0, split));
            var manifest = services.GetProviderManifest(manifestToken.Substring(split + 1));
            owners[manifest] = services;
            return manifest;
        }

        /// <summary>
        /// EF clones the connection for its own work; the clone keeps the wrapped provider and
        /// timeout.
        /// </summary>
        public override DbConnection CloneDbConnection(DbConnection connection, DbProviderFactory factory)
        {
            var traced = (SqlConnectionWithTracing)connection;
            // Shares the same settings object rather than a copy; the clone creates its own inner
            // connection on first use.
            return new SqlConnectionWithTracing(traced.ConnectionString) { settings = traced.settings };
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            // The manifest must have passed through GetDbProviderManifest first, or the indexer
            // throws KeyNotFoundException.
            var definition = owners[providerManifest].CreateCommandDefinition(providerManifest, commandTree);
            return new TracingCommandDefinition(definition);
        }

        sealed class TracingCommandDefinition : DbCommandDefinition
        {
            readonly DbCommandDefinition inner;

            public TracingCommandDefinition(DbCommandDefinition inner)
            {
                this.inner = inner;
            }

            public override DbCommand CreateCommand()
            {
                return new TracingCommand(inner.CreateCommand());
            }
        }
    }
}
