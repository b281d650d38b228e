// Part of the stand-in for Z.EntityFramework.Extensions: a second, private context on the
// caller's own connection and transaction. The bulk and batch methods write through it, so they
// take effect at once and never save the caller's other pending changes.
using System;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;

namespace EfExtensions
{
    internal sealed class WorkContext : DbContext
    {
        static WorkContext()
        {
            Database.SetInitializer<WorkContext>(null);
        }

        DbContextTransaction ownTransaction;

        WorkContext(ObjectContext objectContext) : base(objectContext, true)
        {
        }

        public static WorkContext On(DbContext caller)
        {
            var callerObjects = ((IObjectContextAdapter)caller).ObjectContext;
            var connection = new EntityConnection(callerObjects.MetadataWorkspace, caller.Database.Connection, false);
            var objects = new ObjectContext(connection, true);
            objects.CommandTimeout = callerObjects.CommandTimeout;
            var work = new WorkContext(objects);
            work.Configuration.ProxyCreationEnabled = false;
            work.Configuration.LazyLoadingEnabled = false;
            work.Configuration.ValidateOnSaveEnabled = false;
            work.Configuration.AutoDetectChangesEnabled = false;
            var current = caller.Database.CurrentTransaction;
            if (current != null)
            {
                work.Database.UseTransaction(current.UnderlyingTransaction);
            }
            return work;
        }

        /// <summary>
        /// Several saves of one operation commit together: inside the caller's transaction when
        /// it has one, else inside one of their own.
        /// </summary>
        public void BeginUnlessInTransaction()
        {
            if (Database.CurrentTransaction == null)
            {
                ownTransaction = Database.BeginTransaction();
            }
        }

        public void Commit()
        {
            if (ownTransaction != null)
            {
                ownTransaction.Commit();
                ownTransaction.Dispose();
                ownTransaction = null;
            }
        }

        public int Save()
        {
            ChangeTracker.DetectChanges();
            return SaveChanges();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && ownTransaction != null)
            {
                ownTransaction.Dispose();
                ownTransaction = null;
            }
            base.Dispose(disposing);
        }
    }
}
