// Part of the stand-in for Z.EntityFramework.Extensions: the work behind the Bulk*, Single*,
// DeleteFromQuery and UpdateFromQuery methods, done with plain EF6 on a WorkContext.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Z.BulkOperations;

namespace EfExtensions
{
    internal sealed class BulkWriter<T> where T : class
    {
        const int Chunk = 500;

        readonly DbContext caller;
        readonly EntityModel model;

        public BulkWriter(DbContext caller)
        {
            this.caller = caller;
            model = EntityModel.Of(caller, typeof(T));
        }

        /// <summary>
        /// This stub saves each entity as a copy through EF's ordinary SaveChanges, then copies
        /// generated values back. Z.EntityFramework.Extensions instead writes the batch with
        /// database bulk operations, such as SqlBulkCopy on SQL Server.
        /// </summary>
        public void Insert(IEnumerable<T> entities)
        {
            var list = Distinct(entities);
            if (list.Count == 0)
            {
                return;
            }
            using (var work = WorkContext.On(caller))
            {
                work.BeginUnlessInTransaction();
                InsertRows(work, list);
                work.Commit();
            }
        }

        public void Update(IEnumerable<T> entities, BulkOperation<T> options)
        {
            var list = Distinct(entities);
            if (list.Count == 0)
            {
                return;
            }
            using (var work = WorkContext.On(caller))
            {
                work.BeginUnlessInTransaction();
                var existing = ExistingRows(work, list, model.Keys);
                var toUpdate = list.Where(e => existing.ContainsKey(EntityModel.KeyText(EntityModel.Values(e, model.Keys)))).ToList();
                Detach(work, existing.Values);
                UpdateRows(work, toUpdate, InputColumns(options));
                work.Commit();
            }
        }

        public void Delete(IEnumerable<T> entities)
        {
            var list = Distinct(entities);
            if (list.Count == 0)
            {
                return;
            }
            using (var work = WorkContext.On(caller))
            {
                work.BeginUnlessInTransaction();
                var existing = ExistingRows(work, list, model.Keys);
                DeleteRows(work, existing.Values.ToList());
                work.Commit();
            }
        }

        /// <summary>
        /// Rows whose key columns match an existing row are updated (and get that row's key
        /// back); the others are inserted. With synchronize, rows of the table that match none of
        /// the entities are deleted - only among the rows whose subset columns hold a value found
        /// in the entities, when a subset is given.
        /// </summary>
        public void Merge(IEnumerable<T> entities, BulkOperation<T> options, bool synchronize)
        {
            var list = Distinct(entities);
            var keyColumns = options != null && options.ColumnPrimaryKeyExpression != null
                ? EntityModel.Columns(options.ColumnPrimaryKeyExpression)
                : model.Keys;
            using (var work = WorkContext.On(caller))
            {
                work.BeginUnlessInTransaction();
                var existing = ExistingRows(work, list, keyColumns);
                if (synchronize)
                {
                    var keep = new HashSet<string>(list.Select(e => EntityModel.KeyText(EntityModel.Values(e, keyColumns))));
                    var candidates = SubsetRows(work, list, options);
                    var toDelete = candidates.Where(r => !keep.Contains(EntityModel.KeyText(EntityModel.Values(r, keyColumns)))).ToList();
                    DeleteRows(work, toDelete);
                }
                var toUpdate = new List<T>();
                var toInsert = new List<T>();
                foreach (var entity in list)
                {
                    T row;
                    if (existing.TryGetValue(EntityModel.KeyText(EntityModel.Values(entity, keyColumns)), out row))
                    {
                        foreach (var key in model.Keys)
                        {
                            var value = key.GetValue(row);
                            if (!Equals(value, key.GetValue(entity)))
                            {
                                key.SetValue(entity, value);
                            }
                        }
                        toUpdate.Add(entity);
                    }
                    else
                    {
                        toInsert.Add(entity);
                    }
                }
                Detach(work, existing.Values);
                UpdateRows(work, toUpdate, null);
                InsertRows(work, toInsert);
                work.Commit();
            }
        }

        /// <summary>
        /// This stub loads every selected row into a context and removes them one tracked entity at
        /// a time. Z.EntityFramework.Extensions' DeleteFromQuery runs the delete in the database
        /// without loading the entities.
        /// </summary>
        public int DeleteWhere(IQueryable<T> query)
        {
            using (var work = WorkContext.On(caller))
            {
                work.BeginUnlessInTransaction();
                var rows = SelectedRows(work, query);
                DeleteRows(work, rows);
                work.Commit();
                return rows.Count;
            }
        }

        /// <summary>
        /// This stub loads the selected rows and evaluates the compiled update on each one in
        /// memory before SaveChanges. Z.EntityFramework.Extensions' UpdateFromQuery runs one update
        /// statement in the database without loading the entities.
        /// </summary>
        public int UpdateWhere(IQueryable<T> query, Expression<Func<T, T>> update)
        {
            var init = update.Body as MemberInitExpression;
            if (init == null)
            {
                throw new NotSupportedException("The update must be written as x => new T { Column = value, ... }.");
            }
            var assigned = init.Bindings.OfType<MemberAssignment>().Select(b => (PropertyInfo)b.Member).ToArray();
            var factory = update.Compile();
            using (var work = WorkContext.On(caller))
            {
                work.BeginUnlessInTransaction();
                var rows = SelectedRows(work, query);
                foreach (var row in rows)
                {
                    var values = factory(row);
                    var entry = work.Entry(row);
                    foreach (var property in assigned)
                    {
                        property.SetValue(row, property.GetValue(values));
                        entry.Property(property.Name).IsModified = true;
                    }
                }
                work.Save();
                work.Commit();
                return rows.Count;
            }
        }

        List<T> Distinct(IEnumerable<T> entities)
        {
            var list = new List<T>();
            var seen = new HashSet<T>(ReferenceComparer.Instance);
            if (entities == null)
            {
                return list;
            }
            foreach (var entity in entities.ToList())
            {
                if (entity != null && seen.Add(entity))
                {
                    list.Add(entity);
                }
            }
            return list;
        }

        PropertyInfo[] InputColumns(BulkOperation<T> options)
        {
            if (options == null || options.ColumnInputExpression == null)
            {
                return null;
            }
            return EntityModel.Columns(options.ColumnInputExpression);
        }

        static void Detach(WorkContext work, IEnumerable<T> rows)
        {
            foreach (var row in rows)
            {
                work.Entry(row).State = EntityState.Detached;
            }
        }

        void InsertRows(WorkContext work, List<T> entities)
        {
            if (entities.Count == 0)
            {
                return;
            }
            var set = work.Set<T>();
            var copies = new List<T>();
            foreach (var entity in entities)
            {
                var copy = model.Copy(entity);
                set.Add(copy);
                copies.Add(copy);
            }
            work.Save();
            for (int i = 0; i < entities.Count; i++)
            {
                model.CopyChanged(copies[i], entities[i]);
                work.Entry(copies[i]).State = EntityState.Detached;
            }
        }

        void UpdateRows(WorkContext work, List<T> entities, PropertyInfo[] columns)
        {
            if (entities.Count == 0)
            {
                return;
            }
            var keyNames = new HashSet<string>(model.Keys.Select(k => k.Name));
            var written = (columns ?? model.Scalars).Where(p => !keyNames.Contains(p.Name)).ToArray();
            var set = work.Set<T>();
            var copies = new List<T>();
            foreach (var entity in entities)
            {
                var copy = model.Copy(entity);
                set.Attach(copy);
                var entry = work.Entry(copy);
                foreach (var property in written)
                {
                    entry.Property(property.Name).IsModified = true;
                }
                copies.Add(copy);
            }
            work.Save();
            foreach (var copy in copies)
            {
                work.Entry(copy).State = EntityState.Detached;
            }
        }

        void DeleteRows(WorkContext work, List<T> rows)
        {
            if (rows.Count == 0)
            {
                return;
            }
            var set = work.Set<T>();
            foreach (var row in rows)
            {
                if (work.Entry(row).State == EntityState.Detached)
                {
                    set.Attach(row);
                }
                set.Remove(row);
            }
            work.Save();
        }

        /// <summary>
        /// The stored rows (tracked by the work context) that match the entities on the given
        /// columns, by the text of their column values.
        /// </summary>
        Dictionary<string, T> ExistingRows(WorkContext work, List<T> entities, PropertyInfo[] columns)
        {
            var found = new Dictionary<string, T>();
            var values = new Dictionary<string, object[]>();
            foreach (var entity in entities)
            {
                var value = EntityModel.Values(entity, columns);
                values[EntityModel.KeyText(value)] = value;
            }
            var all = values.Values.ToList();
            var size = columns.Length == 1 ? Chunk : 50;
            for (int start = 0; start < all.Count; start += size)
            {
                var part = all.Skip(start).Take(size).ToList();
                foreach (var row in EntityModel.WhereIn(work.Set<T>(), columns, part).ToList())
                {
                    var text = EntityModel.KeyText(EntityModel.Values(row, columns));
                    if (!found.ContainsKey(text))
                    {
                        found.Add(text, row);
                    }
                }
            }
            return found;
        }

        List<T> SubsetRows(WorkContext work, List<T> entities, BulkOperation<T> options)
        {
            if (options == null || options.ColumnSynchronizeDeleteKeySubsetExpression == null)
            {
                return work.Set<T>().ToList();
            }
            var columns = EntityModel.Columns(options.ColumnSynchronizeDeleteKeySubsetExpression);
            var values = new Dictionary<string, object[]>();
            foreach (var entity in entities)
            {
                var value = EntityModel.Values(entity, columns);
                values[EntityModel.KeyText(value)] = value;
            }
            var rows = new List<T>();
            var all = values.Values.ToList();
            var size = columns.Length == 1 ? Chunk : 50;
            for (int start = 0; start < all.Count; start += size)
            {
                rows.AddRange(EntityModel.WhereIn(work.Set<T>(), columns, all.Skip(start).Take(size).ToList()).ToList());
            }
            return rows;
        }

        /// <summary>
        /// The rows the caller's query selects, loaded into the work context by their keys.
        /// </summary>
        List<T> SelectedRows(WorkContext work, IQueryable<T> query)
        {
            var keys = new List<object[]>();
            if (model.Keys.Length == 1)
            {
                var key = model.Keys[0];
                var row = Expression.Parameter(typeof(T), "row");
                var selector = Expression.Lambda(Expression.Property(row, key), row);
                var select = typeof(Queryable).GetMethods()
                    .First(m => m.Name == "Select" && m.GetParameters()[1].ParameterType.GetGenericArguments()[0].GetGenericArguments().Length == 2)
                    .MakeGenericMethod(typeof(T), key.PropertyType);
                var projected = (System.Collections.IEnumerable)select.Invoke(null, new object[] { query, selector });
                foreach (var value in projected)
                {
                    keys.Add(new[] { value });
                }
            }
            else
            {
                foreach (var entity in System.Data.Entity.QueryableExtensions.AsNoTracking(query).ToList())
                {
                    keys.Add(EntityModel.Values(entity, model.Keys));
                }
            }
            var rows = new List<T>();
            var size = model.Keys.Length == 1 ? Chunk : 50;
            for (int start = 0; start < keys.Count; start += size)
            {
                rows.AddRange(EntityModel.WhereIn(work.Set<T>(), model.Keys, keys.Skip(start).Take(size).ToList()).ToList());
            }
            return rows;
        }

        sealed class ReferenceComparer : IEqualityComparer<T>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public bool Equals(T x, T y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(T obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
