/*
 * Adds two more DbSet properties to the DatabaseEntities context, making SyncroUpdate and
 * CapSuppliers queryable through it.
 */
using System.Data.Entity;

namespace DbManager.DbOperatons
{
    public partial class DatabaseEntities
    {
        public virtual DbSet<SyncroUpdate> SyncroUpdate { get; set; }
        public virtual DbSet<CapSuppliers> CapSuppliers { get; set; }
    }
}
