/*
 * Builds lambda filters that can be chained, so a query can add conditions one at a time and pass
 * a single expression to Where. Seed an And chain with True and an Or chain with False, so the
 * seed never changes the outcome.
 */
using System;
using System.Linq;
using System.Linq.Expressions;


namespace MiraLin
{
    public static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> True<T>() { return f => true; }
        public static Expression<Func<T, bool>> False<T>() { return f => false; }

        /// <summary>
        /// Calls expr2 with expr1's parameter and joins the bodies with short-circuit OR, keeping
        /// one parameter: False&lt;T&gt;().Or(a).Or(b) reads x =&gt; false || a(x) || b(x).
        /// </summary>
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> expr1,
                                                            Expression<Func<T, bool>> expr2)
        {
            var invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>
                  (Expression.OrElse(expr1.Body, invokedExpr), expr1.Parameters);
        }

        /// <summary>
        /// Works like Or but joins with AndAlso, so True&lt;T&gt;().And(a) reads x =&gt; true
        /// &amp;&amp; a(x).
        /// </summary>
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> expr1,
                                                             Expression<Func<T, bool>> expr2)
        {
            var invokedExpr = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>
                  (Expression.AndAlso(expr1.Body, invokedExpr), expr1.Parameters);
        }
    }
}
