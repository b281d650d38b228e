/*
 * Turns an ImportModelFilter into an expression tree over ImportsBuffer rows by reflection. build
 * walks the filter's public properties, conditionFor decides whether a value yields a condition
 * and of which kind, and equal converts one value to the column's type. The result is an
 * expression tree rather than a compiled delegate, so a LINQ query provider can take it as a Where
 * argument.
 */
using System;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Common.Model.Filter;
using DbManager.DbOperatons;

namespace Common.Helper
{
    /// <summary>
    /// Builds a row predicate from a filter by property name: every filter property that is set
    /// (not null, not a blank text, not an empty array) and has a column of the same name on the
    /// entity becomes a condition, and all conditions must hold. A single value compares for
    /// equality (text ignoring case, enums by their number); an array matches any of its values.
    /// The paging properties of GenericFilter take no part.
    /// </summary>
    public static class PredicateBuilderHelper
    {
        public static Expression<Func<ImportsBuffer, bool>> ToExpression(ImportModelFilter filter)
        {
            return build<ImportsBuffer>(filter);
        }

        private static Expression<Func<T, bool>> build<T>(GenericFilter filter)
        {
            ParameterExpression row = Expression.Parameter(typeof(T), "row");
            // The seed true keeps the AndAlso chain valid when no condition is added, so a filter
            // with nothing set matches every row.
            Expression body = Expression.Constant(true);
            if (filter == null)
            {
                return Expression.Lambda<Func<T, bool>>(body, row);
            }
            foreach (PropertyInfo property in filter.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Only properties declared on GenericFilter itself are skipped; a subclass
                // property that hides one of them is not. Indexers are skipped because GetValue
                // would need index arguments.
                if (property.DeclaringType == typeof(GenericFilter) || !property.CanRead || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                // Matching is by exact, case-sensitive name. A filter property with no same-named
                // public property on the entity is ignored.
                PropertyInfo column = typeof(T).GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
                if (column == null)
                {
                    continue;
                }
                // A non-nullable value-type property, such as a bool, is never null. It therefore
                // always yields a condition when a column matches, even when its value is false.
                Expression condition = conditionFor(row, column, property.GetValue(filter));
                if (condition != null)
                {
                    body = Expression.AndAlso(body, condition);
                }
            }
            return Expression.Lambda<Func<T, bool>>(body, row);
        }

        private static Expression conditionFor(ParameterExpression row, PropertyInfo column, object value)
        {
            if (value == null)
            {
                return null;
            }
            Expression member = Expression.Property(row, column);
            // Unwrapping Nullable lets an int filter value match an int? column.
            Type columnType = Nullable.GetUnderlyingType(column.PropertyType) ?? column.PropertyType;
            string text = value as string;
            if (text != null)
            {
                if (string.IsNullOrWhiteSpace(text) || columnType != typeof(string))
                {
                    return null;
                }
                MethodInfo toLower = typeof(string).GetMethod("ToLower", Type.EmptyTypes);
                // Both sides are lowered, so filter text ABC matches a stored abc.
                return Expression.Equal(Expression.Call(member, toLower), Expression.Constant(text.ToLower()));
            }
            if (value is Array)
            {
                Array values = (Array)value;
                if (values.Length == 0)
                {
                    return null;
                }
                Expression any = null;
                foreach (object item in values)
                {
                    // If any element can't be converted, the whole array condition is dropped
                    // rather than only that element. An array with one wrong-typed value therefore
                    // filters nothing.
                    Expression single = equal(member, column.PropertyType, columnType, item);
                    if (single == null)
                    {
                        return null;
                    }
                    any = any == null ? single : Expression.OrElse(any, single);
                }
                return any;
            }
            // Other collections, such as a List, never become conditions.
            if (value is IEnumerable)
            {
                return null;
            }
            return equal(member, column.PropertyType, columnType, value);
        }

        private static Expression equal(Expression member, Type propertyType, Type columnType, object value)
        {
            if (value == null)
            {
                return null;
            }
            Type valueType = value.GetType();
            object converted;
            if (valueType == columnType)
            {
                converted = value;
            }
            else if ((valueType.IsEnum || IsNumber(valueType)) && IsNumber(columnType))
            {
                // Enums are first turned into Int64, then changed to the column type. For example,
                // an enum member with value 3 against an int column becomes the constant 3.
                // ChangeType throws OverflowException when the value does not fit, such as a long
                // above int.MaxValue against an int column.
                converted = Convert.ChangeType(value is System.Enum ? Convert.ToInt64(value) : value, columnType);
            }
            else
            {
                return null;
            }
            // The constant is typed as the property's declared type, so a nullable column is
            // compared with a nullable constant of the same type, as Expression.Equal requires.
            return Expression.Equal(member, Expression.Constant(converted, propertyType));
        }

        private static bool IsNumber(Type type)
        {
            // float, uint, ulong and other numeric types are not in this list, so they only match
            // a column of exactly their own type.
            return type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte) || type == typeof(decimal) || type == typeof(double);
        }
    }
}
