// Part of the stand-in for Z.EntityFramework.Plus IncludeOptimized: loads one navigation level
// for a set of already materialised entities with one query per navigation, then the next level.
// Tracked entities get the related rows through EF's own fix-up; entities read without tracking
// get them assigned. Either way the navigation is marked loaded, so lazy loading never widens a
// filtered collection afterwards.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace EfExtensions
{
    internal sealed class IncludeRow<TKey, TValue>
    {
        public TKey Key { get; set; }
        public TValue Value { get; set; }
    }

    internal static class IncludeLoader
    {
        const int Chunk = 500;

        /// <summary>
        /// Loads the tree's paths; a filter that reads the root entity is loaded root by root,
        /// with that root's values.
        /// </summary>
        public static void Load(DbContext context, Type parentType, List<object> parents, IncludeTree tree)
        {
            if (!tree.UsesRoot)
            {
                Load(context, parentType, parents, tree.Roots);
                return;
            }
            foreach (var parent in parents)
            {
                Load(context, parentType, new List<object> { parent }, tree.BindRoot(parent).Roots);
            }
        }

        public static void Load(DbContext context, Type parentType, List<object> parents, List<IncludeNode> nodes)
        {
            if (parents.Count == 0 || nodes.Count == 0)
            {
                return;
            }
            var clrType = ObjectContext.GetObjectType(parentType);
            var model = EntityModel.Of(context, clrType);
            if (model.Keys.Length != 1)
            {
                throw new NotSupportedException("IncludeOptimized needs a single-column key on " + clrType.Name + ".");
            }
            foreach (var node in nodes)
            {
                var valueType = node.IsCollection ? typeof(IEnumerable<>).MakeGenericType(node.ChildType) : node.ChildType;
                var method = typeof(IncludeLoader).GetMethod("LoadLevel", BindingFlags.Static | BindingFlags.NonPublic)
                    .MakeGenericMethod(clrType, model.Keys[0].PropertyType, valueType);
                List<object> children;
                try
                {
                    children = (List<object>)method.Invoke(null, new object[] { context, model.Keys[0], parents, node });
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                Load(context, node.ChildType, children, node.Children);
            }
        }

        static List<object> LoadLevel<TParent, TKey, TValue>(DbContext context, PropertyInfo key, List<object> parents, IncludeNode node) where TParent : class
        {
            var objects = ((IObjectContextAdapter)context).ObjectContext;
            var tracked = parents.All(p => IsTracked(objects, p));
            if (node.IsCollection && node.Filter.Any(f => f.Method.ReturnType == node.ChildType))
            {
                return LoadFirst<TParent>(context, key, parents, node, tracked);
            }
            var byKey = new Dictionary<TKey, List<object>>();
            foreach (var parent in parents)
            {
                var value = (TKey)key.GetValue(parent);
                List<object> same;
                if (!byKey.TryGetValue(value, out same))
                {
                    same = new List<object>();
                    byKey.Add(value, same);
                }
                if (!same.Any(s => ReferenceEquals(s, parent)))
                {
                    same.Add(parent);
                }
            }

            var row = Expression.Parameter(typeof(TParent), "p");
            var init = Expression.MemberInit(
                Expression.New(typeof(IncludeRow<TKey, TValue>)),
                Expression.Bind(typeof(IncludeRow<TKey, TValue>).GetProperty("Key"), Expression.Property(row, key)),
                Expression.Bind(typeof(IncludeRow<TKey, TValue>).GetProperty("Value"), node.Apply(row)));
            var selector = Expression.Lambda<Func<TParent, IncludeRow<TKey, TValue>>>(init, row);

            var loaded = new List<IncludeRow<TKey, TValue>>();
            var keys = byKey.Keys.Select(k => new object[] { k }).ToList();
            // The keys are sent in chunks of 500, and each chunk is its own query, run after the
            // main query has returned. That makes one round trip per chunk and navigation, whereas
            // Z.EntityFramework.Plus sends its include queries in one batch with the main query.
            for (int start = 0; start < keys.Count; start += Chunk)
            {
                IQueryable<TParent> source = context.Set<TParent>();
                if (!tracked)
                {
                    source = source.AsNoTracking();
                }
                source = EntityModel.WhereIn(source, new[] { key }, keys.Skip(start).Take(Chunk).ToList());
                loaded.AddRange(source.Select(selector).ToList());
            }

            var children = new List<object>();
            foreach (var result in loaded)
            {
                List<object> owners;
                if (!byKey.TryGetValue(result.Key, out owners))
                {
                    continue;
                }
                var related = node.IsCollection
                    ? (result.Value == null ? new List<object>() : ((IEnumerable)result.Value).Cast<object>().ToList())
                    : (result.Value == null ? new List<object>() : new List<object> { result.Value });
                foreach (var owner in owners)
                {
                    MarkLoaded(context, owner, node.Navigation.Name, tracked);
                    if (node.IsCollection)
                    {
                        Fill(owner, node, related, tracked);
                    }
                    else
                    {
                        node.Navigation.SetValue(owner, related.FirstOrDefault());
                    }
                }
                children.AddRange(related);
            }
            return children;
        }

        /// <summary>
        /// A collection include that ends in First/FirstOrDefault: each parent's first row, read by
        /// a query of its own over the related rows (a loaded collection can't nest a subquery on
        /// every host). A first-level filter reads the root entity as that parent's row.
        /// </summary>
        static List<object> LoadFirst<TParent>(DbContext context, PropertyInfo key, List<object> parents, IncludeNode node, bool tracked) where TParent : class
        {
            var children = new List<object>();
            foreach (var parent in parents)
            {
                IQueryable<TParent> source = context.Set<TParent>();
                if (!tracked)
                {
                    source = source.AsNoTracking();
                }
                source = EntityModel.WhereIn(source, new[] { key }, new List<object[]> { new[] { key.GetValue(parent) } });
                var row = Expression.Parameter(typeof(TParent), "p");
                var related = Expression.Lambda(typeof(Func<,>).MakeGenericType(typeof(TParent), typeof(IEnumerable<>).MakeGenericType(node.ChildType)), Expression.Property(row, node.Navigation), row);
                Expression query = Expression.Call(typeof(Queryable), "SelectMany", new[] { typeof(TParent), node.ChildType }, source.Expression, Expression.Quote(related));
                var root = Expression.Call(typeof(Queryable), "FirstOrDefault", new[] { typeof(TParent) }, source.Expression);
                foreach (var call in node.Filter)
                {
                    var arguments = call.Arguments.Skip(1).Select(a => node.Root == null ? a : new ParameterReplacer(node.Root, root).Visit(a));
                    query = Expression.Call(typeof(Queryable), call.Method.Name, call.Method.GetGenericArguments(),
                        new[] { query }.Concat(arguments.Select(a => a is LambdaExpression ? Expression.Quote(a) : a)).ToArray());
                }
                var child = source.Provider.Execute(query);
                var found = child == null ? new List<object>() : new List<object> { child };
                MarkLoaded(context, parent, node.Navigation.Name, tracked);
                Fill(parent, node, found, tracked);
                children.AddRange(found);
            }
            return children;
        }

        static bool IsTracked(ObjectContext objects, object entity)
        {
            ObjectStateEntry entry;
            return objects.ObjectStateManager.TryGetObjectStateEntry(entity, out entry) && entry.State != System.Data.Entity.EntityState.Detached;
        }

        static void Fill(object owner, IncludeNode node, List<object> related, bool tracked)
        {
            var collection = node.Navigation.GetValue(owner);
            if (collection == null)
            {
                collection = Activator.CreateInstance(typeof(HashSet<>).MakeGenericType(node.ChildType));
                node.Navigation.SetValue(owner, collection);
            }
            var type = typeof(ICollection<>).MakeGenericType(node.ChildType);
            var add = type.GetMethod("Add");
            var contains = type.GetMethod("Contains");
            if (!tracked)
            {
                type.GetMethod("Clear").Invoke(collection, null);
            }
            foreach (var child in related)
            {
                if (!(bool)contains.Invoke(collection, new[] { child }))
                {
                    add.Invoke(collection, new[] { child });
                }
            }
        }

        /// <summary>
        /// Marks the navigation loaded so that lazy loading does not replace what was loaded here.
        /// </summary>
        static void MarkLoaded(DbContext context, object owner, string navigation, bool tracked)
        {
            RelationshipManager manager = null;
            if (tracked)
            {
                manager = ((IObjectContextAdapter)context).ObjectContext.ObjectStateManager.GetRelationshipManager(owner);
            }
            else if (owner is IEntityWithRelationships)
            {
                manager = ((IEntityWithRelationships)owner).RelationshipManager;
            }
            else
            {
                var wrapperField = owner.GetType().GetField("_entityWrapper", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                var wrapper = wrapperField == null ? null : wrapperField.GetValue(owner);
                var property = wrapper == null ? null : wrapper.GetType().GetProperty("RelationshipManager", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                manager = property == null ? null : property.GetValue(wrapper) as RelationshipManager;
            }
            if (manager == null)
            {
                return;
            }
            var metadata = EntityModel.Navigation(context, ObjectContext.GetObjectType(owner.GetType()), navigation);
            var end = manager.GetRelatedEnd(metadata.RelationshipType.FullName, metadata.ToEndMember.Name) as RelatedEnd;
            if (end != null)
            {
                var isLoaded = typeof(RelatedEnd).GetProperty("IsLoaded");
                if (isLoaded.SetMethod != null)
                {
                    isLoaded.SetMethod.Invoke(end, new object[] { true });
                }
                else
                {
                    typeof(RelatedEnd).GetField("_isLoaded", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(end, true);
                }
            }
        }
    }
}
