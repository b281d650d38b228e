using System.Data.Entity;

namespace Common.Helper
{
    /// <summary>
    /// Work run inside an open transaction; returns its result to the caller.
    /// </summary>
    public delegate T ExecuteTransactionHandler<T>(DbContextTransaction transaction);
}
