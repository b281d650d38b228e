// Stands in for Z.EntityFramework.Extensions (class DbContextExtensions, global namespace as the
// callers use it without a using): the bulk, single-row and from-query methods the callers call,
// written on plain EF6. Each writes at once, without SaveChanges, inside the caller's current
// transaction when there is one, and leaves the caller's tracked entities alone; generated keys
// are given back to the passed entities.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using EfExtensions;
using Z.BulkOperations;

public static class DbContextExtensions
{
    public static void BulkInsert<T>(this DbSet<T> dbSet, IEnumerable<T> entities) where T : class
    {
        new BulkWriter<T>(EntityModel.ContextOf(dbSet)).Insert(entities);
    }

    public static void BulkUpdate<T>(this DbSet<T> dbSet, IEnumerable<T> entities) where T : class
    {
        new BulkWriter<T>(EntityModel.ContextOf(dbSet)).Update(entities, null);
    }

    public static void BulkUpdate<T>(this DbSet<T> dbSet, IEnumerable<T> entities, Action<BulkOperation<T>> options) where T : class
    {
        new BulkWriter<T>(EntityModel.ContextOf(dbSet)).Update(entities, Options(options));
    }

    public static void BulkDelete<T>(this DbSet<T> dbSet, IEnumerable<T> entities) where T : class
    {
        new BulkWriter<T>(EntityModel.ContextOf(dbSet)).Delete(entities);
    }

    public static void BulkMerge<T>(this DbSet<T> dbSet, IEnumerable<T> entities) where T : class
    {
        new BulkWriter<T>(EntityModel.ContextOf(dbSet)).Merge(entities, null, false);
    }

    public static void BulkMerge<T>(this DbSet<T> dbSet, IEnumerable<T> entities, Action<BulkOperation<T>> options) where T : class
    {
        new BulkWriter<T>(EntityModel.ContextOf(dbSet)).Merge(entities, Options(options), false);
    }

    public static void BulkSynchronize<T>(this DbSet<T> dbSet, IEnumerable<T> entities, Action<BulkOperation<T>> options) where T : class
    {
        new BulkWriter<T>(EntityModel.ContextOf(dbSet)).Merge(entities, Options(options), true);
    }

    public static void SingleInsert<T>(this DbSet<T> dbSet, T entity) where T : class
    {
        new BulkWriter<T>(EntityModel.ContextOf(dbSet)).Insert(new[] { entity });
    }

    public static void SingleInsert<T>(this DbContext context, T entity) where T : class
    {
        new BulkWriter<T>(context).Insert(new[] { entity });
    }

    public static void SingleUpdate<T>(this DbSet<T> dbSet, T entity) where T : class
    {
        new BulkWriter<T>(EntityModel.ContextOf(dbSet)).Update(new[] { entity }, null);
    }

    public static void SingleUpdate<T>(this DbContext context, T entity) where T : class
    {
        new BulkWriter<T>(context).Update(new[] { entity }, null);
    }

    public static void SingleMerge<T>(this DbSet<T> dbSet, T entity) where T : class
    {
        new BulkWriter<T>(EntityModel.ContextOf(dbSet)).Merge(new[] { entity }, null, false);
    }

    /// <summary>
    /// Deletes the rows the query selects and returns how many.
    /// </summary>
    public static int DeleteFromQuery<T>(this IQueryable<T> query) where T : class
    {
        return new BulkWriter<T>(EntityModel.ContextOf(query)).DeleteWhere(query);
    }

    /// <summary>
    /// Sets, on every row the query selects, the columns the member-init expression assigns
    /// (x => new T { A = ..., B = x.B + 1 }); returns how many rows.
    /// </summary>
    public static int UpdateFromQuery<T>(this IQueryable<T> query, Expression<Func<T, T>> updateFactory) where T : class
    {
        return new BulkWriter<T>(EntityModel.ContextOf(query)).UpdateWhere(query, updateFactory);
    }

    /// <summary>
    /// Saves the context's pending changes.
    /// </summary>
    public static void BatchSaveChanges(this DbContext context)
    {
        context.SaveChanges();
    }

    /// <summary>
    /// Saves the context's pending changes.
    /// </summary>
    public static void BulkSaveChanges(this DbContext context)
    {
        context.SaveChanges();
    }

    static BulkOperation<T> Options<T>(Action<BulkOperation<T>> configure)
    {
        var options = new BulkOperation<T>();
        if (configure != null)
        {
            configure(options);
        }
        return options;
    }
}
