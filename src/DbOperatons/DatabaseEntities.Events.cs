using System;
using System.Data.Entity;
using System.Linq;
using System.Text;

namespace DbManager.DbOperatons
{
    public partial class DatabaseEntities
    {
        /// <summary>
        /// Records (inside the current transaction, if any) that an entity was changed: entityKey and
        /// operationKey are up to eight ASCII characters packed into a long, stored back as text in HeaderKey and
        /// BodyKey; timestampTicks goes to Timestamp. The event starts unchecked with priority 0. It is saved
        /// together with the other pending changes of the context, which callers rely on to store them.
        /// </summary>
        public void AddEvent(long entityKey, long operationKey, long timestampTicks)
        {
            this.Events.Add(new Events { HeaderKey = UnpackKey(entityKey), BodyKey = UnpackKey(operationKey), Priority = 0, Checked = false, Timestamp = timestampTicks });
            this.SaveChanges();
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
