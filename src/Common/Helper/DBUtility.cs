using System;
using System.Linq.Expressions;

namespace Common.Helper
{
    /// <summary>
    /// Helpers to build Entity Framework filters step by step.
    /// </summary>
    public static class DBUtility
    {
        /// <summary>
        /// Joins two predicates on the same entity into one expression that LINQ to Entities can
        /// translate: both must hold, or either when isOrLogic is true. A null left side returns the
        /// right side. The right predicate's parameter is replaced by the left one's.
        /// </summary>
        public static Expression<Func<T, bool>> AndAlso<T>(Expression<Func<T, bool>> left, Expression<Func<T, bool>> right, bool isOrLogic = false)
        {
            if (left == null)
            {
                return right;
            }
            if (right == null)
            {
                return left;
            }
            ParameterExpression parameter = left.Parameters[0];
            Expression rightBody = new ParameterReplacer(right.Parameters[0], parameter).Visit(right.Body);
            Expression body = isOrLogic ? Expression.OrElse(left.Body, rightBody) : Expression.AndAlso(left.Body, rightBody);
            return Expression.Lambda<Func<T, bool>>(body, parameter);
        }

        private sealed class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression from;
            private readonly ParameterExpression to;

            public ParameterReplacer(ParameterExpression from, ParameterExpression to)
            {
                this.from = from;
                this.to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return node == from ? to : base.VisitParameter(node);
            }
        }
    }
}
