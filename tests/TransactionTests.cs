/*
 * Runs three handlers through DbManager.ExecuteTransaction on one context. A handler that returns
 * normally gets its value handed back and keeps its insert. A handler that throws, whether after
 * or before SaveChanges, yields default(int) and leaves no row, as the fresh context reading only
 * IT shows.
 */
using System;
using System.Linq;
using DbManager.DbOperatons;
using Xunit;

namespace DbManager.Tests
{
    public class TransactionTests : StandInTest
    {
        [StandInFact]
        public void ExecuteTransaction_hands_back_the_handlers_value_and_default_after_a_failure_with_its_changes_dropped()
        {
            int done, failed;
            using (var db = new DatabaseEntities(false))
            {
                done = global::DbManager.DbManager.ExecuteTransaction(db, transaction =>
                {
                    db.Nations.Add(new Nations { NationShort = "IT" });
                    db.SaveChanges();
                    return 7;
                });
                // The explicit type argument is needed because a lambda that only throws gives
                // nothing to infer the result type from.
                failed = global::DbManager.DbManager.ExecuteTransaction<int>(db, transaction =>
                {
                    db.Nations.Add(new Nations { NationShort = "FR" });
                    db.SaveChanges();
                    throw new InvalidOperationException("handler failed after saving");
                });
                Assert.Equal(0, global::DbManager.DbManager.ExecuteTransaction<int>(db, transaction =>
                {
                    db.Nations.Add(new Nations { NationShort = "DE" });
                    // DE is never saved, and the final read confirms nothing of it reaches the
                    // table.
                    throw new InvalidOperationException("handler failed before saving");
                }));
            }

            Assert.Equal(7, done);
            Assert.Equal(0, failed);
            // A new context reads the database rather than the first context's tracked entities,
            // so only committed rows show.
            using (var db = new DatabaseEntities(true))
            {
                Assert.Equal(new[] { "IT" }, db.Nations.Select(n => n.NationShort).ToArray());
            }
        }
    }
}
