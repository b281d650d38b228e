using System;
using System.IO;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DbManager.Tests
{
    /// <summary>
    /// A test that needs the SQL Server stand-in; it is skipped, with the reason, where the
    /// stand-in's native SQLite library cannot run.
    /// </summary>
    public sealed class StandInFactAttribute : FactAttribute
    {
        public StandInFactAttribute()
        {
            if (StandInDatabase.UnsupportedReason != null)
            {
                Skip = StandInDatabase.UnsupportedReason;
            }
        }
    }

    /// <summary>
    /// Each test class that derives from this gets a fresh stand-in database per test, set as the
    /// library's database, in a temporary folder that is removed afterwards.
    /// </summary>
    public abstract class StandInTest : IDisposable
    {
        protected readonly string Folder;

        protected StandInTest()
        {
            Folder = Path.Combine(Path.GetTempPath(), "dbmanager-tests-" + Guid.NewGuid().ToString("N"));
            if (StandInDatabase.UnsupportedReason == null)
            {
                StandInDatabase.CreateFresh(Folder);
            }
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
