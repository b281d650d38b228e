using System;
using System.Data.Entity;
using System.Linq;
using System.Text;

namespace DbManager.DbOperatons
{
    public partial class DatabaseEntities
    {
        /// <summary>
        /// Records at once (inside the current transaction, if any) that an entity was changed: entityKey and
        /// operationKey are up to eight ASCII characters packed into a long, stored back as text in HeaderKey and
        /// BodyKey; timestampTicks goes to Timestamp. The event starts unchecked with priority 0. Other pending
        /// changes of the context are not saved.
        /// </summary>
        public void AddEvent(long entityKey, long operationKey, long timestampTicks)
        {
            this.Database.ExecuteSqlCommand(
                "INSERT INTO Events (HeaderKey, BodyKey, Priority, Checked, Timestamp) VALUES ({0}, {1}, {2}, {3}, {4})",
                UnpackKey(entityKey), UnpackKey(operationKey), 0, false, timestampTicks);
        }

        /// <summary>
        /// Stops tracking every entity the context holds, dropping their pending changes.
        /// </summary>
        public void DetachAll()
        {
            foreach (var entry in this.ChangeTracker.Entries().ToArray())
            {
                entry.State = EntityState.Detached;
            }
        }

        private static string UnpackKey(long key)
        {
            return Encoding.ASCII.GetString(BitConverter.GetBytes(key)).TrimEnd('\0');
        }
    }
}
