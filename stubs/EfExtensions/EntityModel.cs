// Part of the stand-in for Z.EntityFramework.Extensions / Z.EntityFramework.Plus: reads the
// mapping of an entity type and the context behind a query, on plain EF6.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace EfExtensions
{
    internal interface IContextQuery
    {
        IQueryable Inner { get; }
    }

    internal sealed class EntityModel
    {
        public Type ClrType { get; private set; }
        public PropertyInfo[] Keys { get; private set; }
        public PropertyInfo[] Scalars { get; private set; }

        public static EntityModel Of(DbContext context, Type clrType)
        {
            var workspace = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace;
            var objectItems = (ObjectItemCollection)workspace.GetItemCollection(DataSpace.OSpace);
            var oType = objectItems.GetItems<EntityType>().FirstOrDefault(e => objectItems.GetClrType(e) == clrType);
            if (oType == null)
            {
                throw new InvalidOperationException("The type " + clrType.Name + " is not an entity of the context " + context.GetType().Name + ".");
            }
            var cType = (EntityType)workspace.GetEdmSpaceType(oType);
            var model = new EntityModel();
            model.ClrType = clrType;
            model.Keys = cType.KeyMembers.Select(k => clrType.GetProperty(k.Name)).ToArray();
            model.Scalars = cType.Properties.Select(p => clrType.GetProperty(p.Name)).ToArray();
            return model;
        }

        public static NavigationProperty Navigation(DbContext context, Type clrType, string name)
        {
            var workspace = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace;
            var objectItems = (ObjectItemCollection)workspace.GetItemCollection(DataSpace.OSpace);
            var oType = objectItems.GetItems<EntityType>().First(e => objectItems.GetClrType(e) == clrType);
            var cType = (EntityType)workspace.GetEdmSpaceType(oType);
            return cType.NavigationProperties.First(n => n.Name == name);
        }

        public T Copy<T>(T source) where T : class
        {
            var copy = (T)Activator.CreateInstance(ClrType);
            foreach (var property in Scalars)
            {
                property.SetValue(copy, property.GetValue(source));
            }
            return copy;
        }

        /// <summary>
        /// Writes back the values the database generated (identities, computed columns) without
        /// touching the properties that did not change.
        /// </summary>
        public void CopyChanged<T>(T from, T to) where T : class
        {
            foreach (var property in Scalars)
            {
                var value = property.GetValue(from);
                if (!Equals(value, property.GetValue(to)))
                {
                    property.SetValue(to, value);
                }
            }
        }

        public static object[] Values(object entity, PropertyInfo[] properties)
        {
            return properties.Select(p => p.GetValue(entity)).ToArray();
        }

        public static string KeyText(object[] values)
        {
            return string.Join("\u001f", values.Select(v => v == null ? "\u0000" : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The properties an expression such as x => x.ID or x => new { x.A, x.B } names.
        /// </summary>
        public static PropertyInfo[] Columns(LambdaExpression expression)
        {
            var body = expression.Body;
            while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked)
            {
                body = ((UnaryExpression)body).Operand;
            }
            var list = new List<PropertyInfo>();
            if (body is NewExpression)
            {
                foreach (var argument in ((NewExpression)body).Arguments)
                {
                    list.Add(Member(argument));
                }
            }
            else if (body is MemberInitExpression)
            {
                foreach (var binding in ((MemberInitExpression)body).Bindings.OfType<MemberAssignment>())
                {
                    list.Add(Member(binding.Expression));
                }
            }
            else
            {
                list.Add(Member(body));
            }
            return list.ToArray();
        }

        static PropertyInfo Member(Expression expression)
        {
            while (expression.NodeType == ExpressionType.Convert || expression.NodeType == ExpressionType.ConvertChecked)
            {
                expression = ((UnaryExpression)expression).Operand;
            }
            var member = expression as MemberExpression;
            if (member == null || !(member.Member is PropertyInfo) || !(member.Expression is ParameterExpression))
            {
                throw new NotSupportedException("Only properties of the entity can name columns: " + expression);
            }
            return (PropertyInfo)member.Member;
        }

        public static DbContext ContextOf(IQueryable query)
        {
            var wrapped = query as IContextQuery;
            if (wrapped != null)
            {
                return ContextOf(wrapped.Inner);
            }
            var provider = query.Provider;
            var field = provider.GetType().GetField("_internalContext", BindingFlags.Instance | BindingFlags.NonPublic);
            if (field != null)
            {
                var internalContext = field.GetValue(provider);
                var owner = internalContext.GetType().GetProperty("Owner", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var context = owner == null ? null : owner.GetValue(internalContext) as DbContext;
                if (context != null)
                {
                    return context;
                }
            }
            throw new InvalidOperationException("The query does not come from an Entity Framework DbContext.");
        }

        /// <summary>
        /// source.Where(row matches one of the value tuples), for the given columns.
        /// </summary>
        public static IQueryable<T> WhereIn<T>(IQueryable<T> source, PropertyInfo[] columns, IList<object[]> values)
        {
            var row = Expression.Parameter(typeof(T), "row");
            Expression predicate;
            if (columns.Length == 1)
            {
                var type = columns[0].PropertyType;
                var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
                foreach (var value in values)
                {
                    list.Add(value[0]);
                }
                var contains = typeof(Enumerable).GetMethods().First(m => m.Name == "Contains" && m.GetParameters().Length == 2).MakeGenericMethod(type);
                predicate = Expression.Call(contains, Expression.Constant(list), Expression.Property(row, columns[0]));
            }
            else
            {
                predicate = Expression.Constant(false);
                foreach (var value in values)
                {
                    Expression all = Expression.Constant(true);
                    for (int i = 0; i < columns.Length; i++)
                    {
                        var column = Expression.Property(row, columns[i]);
                        all = Expression.AndAlso(all, Expression.Equal(column, Expression.Constant(value[i], columns[i].PropertyType)));
                    }
                    predicate = Expression.OrElse(predicate, all);
                }
            }
            return source.Where(Expression.Lambda<Func<T, bool>>(predicate, row));
        }
    }
}
