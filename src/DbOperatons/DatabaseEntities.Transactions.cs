using System.Data;
using System.Data.Entity;
using Common.Helper;

namespace DbManager.DbOperatons
{
    public partial class DatabaseEntities
    {
        /// <summary>
        /// Runs the handler inside a READ UNCOMMITTED transaction on this context and returns its value.
        /// The transaction only reads, so it is committed when the handler returns and rolled back
        /// (by disposal) when it throws.
        /// </summary>
        public T ReadWithNolock<T>(ExecuteTransactionHandler<T> handler)
        {
            using (DbContextTransaction transaction = this.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                T result = handler(transaction);
                transaction.Commit();
                return result;
            }
        }
    }
}
