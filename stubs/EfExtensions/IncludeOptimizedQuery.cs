// Part of the stand-in for Z.EntityFramework.Plus IncludeOptimized: the query that stays
// composable (Where, OrderBy, Skip, AsNoTracking, Include ...) and loads the included
// navigations when it runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EfExtensions
{
    internal sealed class IncludeOptimizedQuery<T> : IOrderedQueryable<T>, IContextQuery where T : class
    {
        readonly IQueryable<T> inner;
        readonly IncludeTree tree;
        readonly IncludeOptimizedProvider provider;

        public IncludeOptimizedQuery(IQueryable<T> inner, IncludeTree tree)
        {
            this.inner = inner;
            this.tree = tree;
            provider = new IncludeOptimizedProvider(inner.Provider, tree, typeof(T), inner);
        }

        public IQueryable<T> InnerQuery
        {
            get { return inner; }
        }

        public IncludeTree Tree
        {
            get { return tree; }
        }

        public IQueryable Inner
        {
            get { return inner; }
        }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public Expression Expression
        {
            get { return inner.Expression; }
        }

        public IQueryProvider Provider
        {
            get { return provider; }
        }

        /// <summary>
        /// Found by name by EF's QueryableExtensions.AsNoTracking.
        /// </summary>
        public IQueryable<T> AsNoTracking()
        {
            return new IncludeOptimizedQuery<T>(System.Data.Entity.QueryableExtensions.AsNoTracking(inner), tree);
        }

        /// <summary>
        /// Found by name by EF's QueryableExtensions.Include.
        /// </summary>
        public IQueryable<T> Include(string path)
        {
            return new IncludeOptimizedQuery<T>(System.Data.Entity.QueryableExtensions.Include(inner, path), tree);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The main query runs first, and the include queries follow as separate round trips.
            // In Z.EntityFramework.Plus they go to the database in one batch with the main query.
            var list = inner.ToList();
            IncludeLoader.Load(EntityModel.ContextOf(inner), typeof(T), list.Cast<object>().ToList(), tree);
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return inner.ToString();
        }
    }

    internal sealed class IncludeOptimizedProvider : IQueryProvider
    {
        readonly IQueryProvider inner;
        readonly IncludeTree tree;
        readonly Type rootType;
        readonly IQueryable source;

        public IncludeOptimizedProvider(IQueryProvider inner, IncludeTree tree, Type rootType, IQueryable source)
        {
            this.inner = inner;
            this.tree = tree;
            this.rootType = rootType;
            this.source = source;
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            var query = inner.CreateQuery<TElement>(expression);
            if (typeof(TElement) == rootType)
            {
                var type = typeof(IncludeOptimizedQuery<>).MakeGenericType(typeof(TElement));
                return (IQueryable<TElement>)Activator.CreateInstance(type, query, tree);
            }
            return query;
        }

        public IQueryable CreateQuery(Expression expression)
        {
            var elementType = QueryElementType(expression.Type) ?? expression.Type;
            var method = typeof(IncludeOptimizedProvider).GetMethods().First(m => m.Name == "CreateQuery" && m.IsGenericMethodDefinition);
            return (IQueryable)method.MakeGenericMethod(elementType).Invoke(this, new object[] { expression });
        }

        public TResult Execute<TResult>(Expression expression)
        {
            var result = inner.Execute<TResult>(expression);
            if (result != null && rootType.IsInstanceOfType(result))
            {
                IncludeLoader.Load(EntityModel.ContextOf(source), rootType, new List<object> { result }, tree);
            }
            return result;
        }

        public object Execute(Expression expression)
        {
            var result = inner.Execute(expression);
            if (result != null && rootType.IsInstanceOfType(result))
            {
                IncludeLoader.Load(EntityModel.ContextOf(source), rootType, new List<object> { result }, tree);
            }
            return result;
        }

        static Type QueryElementType(Type type)
        {
            var enumerable = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable == null ? null : enumerable.GetGenericArguments()[0];
        }
    }
}
