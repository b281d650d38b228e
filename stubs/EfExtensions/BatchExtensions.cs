// Stands in for Z.EntityFramework.Plus (batch delete and batch update): Delete() and
// Update(x => new T { ... }) on a query, written on plain EF6. They run at once, without
// SaveChanges, on exactly the rows the query selects.
using System;
using System.Linq;
using System.Linq.Expressions;
using EfExtensions;

namespace Z.EntityFramework.Plus
{
    public static class BatchDeleteExtensions
    {
        public static int Delete<T>(this IQueryable<T> query) where T : class
        {
            return new BulkWriter<T>(EntityModel.ContextOf(query)).DeleteWhere(query);
        }
    }

    public static class BatchUpdateExtensions
    {
        public static int Update<T>(this IQueryable<T> query, Expression<Func<T, T>> updateFactory) where T : class
        {
            return new BulkWriter<T>(EntityModel.ContextOf(query)).UpdateWhere(query, updateFactory);
        }
    }
}
