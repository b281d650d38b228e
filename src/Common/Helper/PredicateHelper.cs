using System;
using System.Linq.Expressions;

namespace Common.Helper
{
    /// <summary>
    /// Starting point and joiner for predicates built one condition at a time.
    /// </summary>
    public static class PredicateHelper
    {
        /// <summary>
        /// A predicate that every row satisfies.
        /// </summary>
        public static Expression<Func<T, bool>> True<T>()
        {
            return x => true;
        }

        /// <summary>
        /// Both predicates must hold; the result can be translated by LINQ to Entities.
        /// </summary>
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            return DBUtility.AndAlso(left, right, false);
        }
    }
}
