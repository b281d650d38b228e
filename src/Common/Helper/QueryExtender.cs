using System;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Reflection;

namespace Common.Helper
{
    public static class QueryExtender
    {
        /// <summary>
        /// The Entity Framework ObjectQuery behind a LINQ query over a DbSet, for example to read
        /// its SQL with ToTraceString. Throws when the query does not come from Entity Framework.
        /// </summary>
        public static ObjectQuery<T> GetObjectQuery<T>(this IQueryable<T> query)
        {
            ObjectQuery<T> objectQuery = query as ObjectQuery<T>;
            if (objectQuery != null)
            {
                return objectQuery;
            }
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            PropertyInfo internalProperty = query == null ? null : query.GetType().GetProperty("InternalQuery", flags);
            object internalQuery = internalProperty == null ? null : internalProperty.GetValue(query);
            PropertyInfo objectQueryProperty = internalQuery == null ? null : internalQuery.GetType().GetProperty("ObjectQuery", flags);
            objectQuery = objectQueryProperty == null ? null : objectQueryProperty.GetValue(internalQuery) as ObjectQuery<T>;
            if (objectQuery == null)
            {
                throw new InvalidOperationException("The query is not an Entity Framework query.");
            }
            return objectQuery;
        }
    }
}
