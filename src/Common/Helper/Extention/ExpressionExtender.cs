using System;
using System.Linq.Expressions;

namespace Common.Helper.Extention
{
    public static class ExpressionExtender
    {
        /// <summary>
        /// Extension form of DBUtility.AndAlso: joins two predicates with AND, or with OR when
        /// isOrLogic is true.
        /// </summary>
        public static Expression<Func<T, bool>> AndAlso<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right, bool isOrLogic = false)
        {
            return DBUtility.AndAlso(left, right, isOrLogic);
        }
    
        /// <summary>
        /// Joins two predicates with the given operator (for example Expression.AndAlso or
        /// Expression.OrElse). A null first predicate returns the second.
        /// </summary>
        public static Expression<Func<T, bool>> Compose<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second, Func<Expression, Expression, BinaryExpression> merge)
        {
            if (first == null)
            {
                return second;
            }
            ParameterExpression parameter = first.Parameters[0];
            Expression secondBody = new ParameterSwap(second.Parameters[0], parameter).Visit(second.Body);
            return Expression.Lambda<Func<T, bool>>(merge(first.Body, secondBody), parameter);
        }

        private sealed class ParameterSwap : ExpressionVisitor
        {
            private readonly ParameterExpression from;
            private readonly ParameterExpression to;

            public ParameterSwap(ParameterExpression from, ParameterExpression to)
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
