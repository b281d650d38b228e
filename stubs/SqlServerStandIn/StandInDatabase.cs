// Stands in for Microsoft SQL Server: a SQLite database file (System.Data.SQLite with its EF6
// provider) holding every table of the library's EF model and the views the library reads (the
// library's Views.sql), set as the library's database. Databases of other servers are further
// files in the same folder.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using DbManager.DbOperatons;

namespace SqlServerStandIn
{
    public static class StandInDatabase
    {
        public const string ProviderInvariantName = "System.Data.SQLite";

        static readonly object sync = new object();
        static bool registered;

        /// <summary>
        /// Why the stand-in cannot run on this machine, or null when it can (the SQLite native
        /// library of the package ships for linux-x64 only).
        /// </summary>
        public static string UnsupportedReason
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) && RuntimeInformation.ProcessArchitecture == Architecture.X64)
                {
                    return null;
                }
                return "The SQLite native library of System.Data.SQLite.Core 1.0.115.5 ships for linux-x64 only; this is "
                    + RuntimeInformation.OSDescription + " " + RuntimeInformation.ProcessArchitecture + ".";
            }
        }

        /// <summary>
        /// Creates a new, empty database file in the folder (replacing an earlier one), with every
        /// table of the model and the views, and makes it the library's database. Databases of
        /// other servers that the library opens are created beside it on first use. Returns the
        /// path of the file.
        /// </summary>
        public static string CreateFresh(string folder)
        {
            if (UnsupportedReason != null)
            {
                throw new PlatformNotSupportedException(UnsupportedReason);
            }
            Register();
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "main.db");
            foreach (var old in new[] { path, path + "-journal", path + "-wal", path + "-shm" })
            {
                if (File.Exists(old))
                {
                    File.Delete(old);
                }
            }
            var settings = new DatabaseSettings(ConnectionString(path), 180, ProviderInvariantName);
            settings.OtherServerConnectionString = (server, database, user, password) => OtherServer(folder, server, database);
            settings.ModelChanges = LeaveOutTimeColumns;
            DatabaseEntities.Configure(settings);
            CreateSchema(path);
            return path;
        }

        /// <summary>
        /// The connection string of a database file. MapIsolationLevels lets the library ask for
        /// READ UNCOMMITTED and the other levels SQL Server has; the write-ahead log lets other
        /// connections read while one writes, as SQL Server's readers do. Dates are Julian day
        /// numbers, so that a date plus a number of days is a date, as with SQL Server's datetime.
        /// </summary>
        public static string ConnectionString(string path)
        {
            var builder = new SQLiteConnectionStringBuilder();
            builder.DataSource = path;
            builder.Flags = SQLiteConnectionFlags.Default | SQLiteConnectionFlags.MapIsolationLevels;
            builder.DefaultTimeout = 30;
            builder.JournalMode = SQLiteJournalModeEnum.Wal;
            builder.DateTimeFormat = SQLiteDateFormats.JulianDay;
            return builder.ConnectionString;
        }

        static string OtherServer(string folder, string server, string database)
        {
            var name = Regex.Replace((server ?? "local") + "_" + (database ?? "default"), "[^A-Za-z0-9_.-]", "_");
            var path = Path.Combine(folder, name + ".db");
            lock (sync)
            {
                if (!File.Exists(path))
                {
                    CreateSchema(path);
                }
            }
            return ConnectionString(path);
        }

        /// <summary>
        /// SQLite's EF provider has no store type for TimeSpan (SQL Server's time): such columns
        /// are left out of the model here, so queries that use them cannot run on the stand-in.
        /// </summary>
        static void LeaveOutTimeColumns(DbModelBuilder modelBuilder)
        {
            modelBuilder.Types().Configure(type =>
            {
                foreach (var property in type.ClrType.GetProperties())
                {
                    if (property.PropertyType == typeof(TimeSpan) || property.PropertyType == typeof(TimeSpan?))
                    {
                        type.Ignore(property);
                    }
                }
            });
        }

        static void Register()
        {
            lock (sync)
            {
                if (registered)
                {
                    return;
                }
                DbProviderFactories.RegisterFactory(ProviderInvariantName, SQLiteFactory.Instance);
                var services = (DbProviderServices)((IServiceProvider)System.Data.SQLite.EF6.SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));
                DbConfiguration.Loaded += (sender, e) =>
                {
                    e.AddDependencyResolver(new SingletonDependencyResolver<DbProviderFactory>(SQLiteFactory.Instance, ProviderInvariantName), true);
                    e.AddDependencyResolver(new SingletonDependencyResolver<DbProviderServices>(services, ProviderInvariantName), true);
                    e.AddDependencyResolver(new SingletonDependencyResolver<IProviderInvariantName>(new InvariantName(ProviderInvariantName), SQLiteFactory.Instance), true);
                };
                System.Data.Entity.Infrastructure.Interception.DbInterception.Add(new ApplyToJoin());
                SQLiteFunction.RegisterFunction(typeof(DateTimeFromParts));
                registered = true;
            }
        }

        /// <summary>
        /// CREATE TABLE for every entity set of the store model (SQLite's EF provider writes no
        /// DDL), then the statements of Views.sql, whose views stand in place of the tables of the
        /// same name.
        /// </summary>
        static void CreateSchema(string path)
        {
            var views = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var viewStatements = ViewStatements(views);
            var statements = new List<string>();
            using (var context = new DatabaseEntities(new SQLiteConnection(ConnectionString(path))))
            {
                var workspace = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace;
                var container = workspace.GetItems<EntityContainer>(DataSpace.SSpace).Single();
                foreach (var set in container.BaseEntitySets.OfType<EntitySet>())
                {
                    var table = set.Table ?? set.Name;
                    if (views.Contains(table))
                    {
                        continue;
                    }
                    statements.Add(CreateTable(table, set.ElementType));
                }
            }
            statements.AddRange(viewStatements);
            using (var connection = new SQLiteConnection(ConnectionString(path)))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var statement in statements)
                    {
                        using (var command = connection.CreateCommand())
                        {
                            command.Transaction = transaction;
                            command.CommandText = statement;
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        static string CreateTable(string table, EntityType type)
        {
            var sql = new StringBuilder();
            sql.Append("CREATE TABLE ").Append(Quote(table)).Append(" (");
            var keys = type.KeyMembers.Select(k => k.Name).ToList();
            var identityKey = keys.Count == 1
                && type.Properties[keys[0]].IsStoreGeneratedIdentity
                && IsInteger(type.Properties[keys[0]]);
            var columns = new List<string>();
            foreach (var property in type.Properties)
            {
                if (identityKey && property.Name == keys[0])
                {
                    columns.Add(Quote(property.Name) + " INTEGER PRIMARY KEY AUTOINCREMENT");
                    continue;
                }
                var column = Quote(property.Name) + " " + StoreType(property);
                if (!property.Nullable)
                {
                    column += " NOT NULL";
                }
                columns.Add(column);
            }
            if (!identityKey)
            {
                columns.Add("PRIMARY KEY (" + string.Join(", ", keys.Select(Quote)) + ")");
            }
            sql.Append(string.Join(", ", columns)).Append(")");
            return sql.ToString();
        }

        static bool IsInteger(EdmProperty property)
        {
            var name = property.TypeName.ToLowerInvariant();
            return name == "integer" || name == "int" || name == "bigint" || name == "smallint" || name == "tinyint";
        }

        static string StoreType(EdmProperty property)
        {
            var name = property.TypeName;
            if (property.MaxLength.HasValue && !property.IsMaxLength)
            {
                return name + "(" + property.MaxLength.Value + ")";
            }
            if (property.Precision.HasValue && property.Scale.HasValue && name.ToLowerInvariant() == "decimal")
            {
                return name + "(" + property.Precision.Value + ", " + property.Scale.Value + ")";
            }
            return name;
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// The statements of the library's Views.sql (a resource of this assembly), each ending
        /// with a line holding only "GO"; adds the names of the views it creates to the set.
        /// </summary>
        static List<string> ViewStatements(HashSet<string> views)
        {
            var statements = new List<string>();
            string text;
            using (var stream = typeof(StandInDatabase).Assembly.GetManifestResourceStream("SqlServerStandIn.Views.sql"))
            using (var reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }
            foreach (var part in Regex.Split(text, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                var statement = Regex.Replace(part, @"^\s*--.*$", "", RegexOptions.Multiline).Trim();
                if (statement.Length == 0)
                {
                    continue;
                }
                var match = Regex.Match(statement, @"^CREATE\s+VIEW\s+(\w+)", RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    views.Add(match.Groups[1].Value);
                }
                statements.Add(statement);
            }
            return statements;
        }

        /// <summary>
        /// SQL Server's DATETIMEFROMPARTS(year, month, day, hour, minute, seconds, milliseconds),
        /// which SQLite lacks: NULL when an argument is NULL.
        /// </summary>
        [SQLiteFunction(Name = "DATETIMEFROMPARTS", Arguments = 7, FuncType = FunctionType.Scalar)]
        sealed class DateTimeFromParts : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args.Any(a => a == null || a is DBNull))
                {
                    return DBNull.Value;
                }
                var parts = args.Select(a => Convert.ToInt32(a)).ToArray();
                return new DateTime(parts[0], parts[1], parts[2], parts[3], parts[4], parts[5], parts[6]);
            }
        }

        sealed class InvariantName : IProviderInvariantName
        {
            public InvariantName(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }
        }
    }
}
