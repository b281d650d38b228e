// Stands in for Z.EntityFramework.Plus (IncludeOptimized, global namespace as the callers use it
// without a using), written on plain EF6. The navigation is loaded by its own query once the main
// query has run; a filter in the path (x => x.Lines.Where(...).OrderBy(...)) loads exactly the rows
// it keeps, in its order, and later paths through the same navigation keep that filter.
using System;
using System.Linq;
using System.Linq.Expressions;
using EfExtensions;

public static class QueryIncludeOptimizedExtensions
{
    public static IQueryable<T> IncludeOptimized<T, TProperty>(this IQueryable<T> query, Expression<Func<T, TProperty>> navigationPath) where T : class
    {
        var previous = query as IncludeOptimizedQuery<T>;
        var tree = previous != null ? previous.Tree.Clone() : new IncludeTree();
        tree.Add(navigationPath);
        return new IncludeOptimizedQuery<T>(previous != null ? previous.InnerQuery : query, tree);
    }
}
