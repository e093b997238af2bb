/*
 * Builds LINQ expression trees for dynamic filters. ExpressionComposer merges two predicate
 * lambdas into one by rebinding the second lambda's parameters to the first's, so both bodies
 * share the same parameter objects. ParameterRebinder performs that substitution as an expression
 * visitor. ExpressionBuilder turns a dotted property path or a selector lambda into an operand
 * bound to a given parameter. It then applies one of the Op comparisons to that operand and a
 * constant.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils
{
    public static class ExpressionComposer
    {
        /// <summary>
        /// Composes the specified expression.
        /// https://msdn.microsoft.com/en-us/library/bb882637.aspx
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="merge">The merge.</param>
        /// <returns></returns>
        public static Expression<T> Compose<T>(this Expression<T> first, Expression<T> second, Func<Expression, Expression, Expression> merge)
        {
            // Parameters are paired by position, so second must have at least as many parameters
            // as first, or the indexer throws.
            var map = first.Parameters.Select((f, i) => new {f, s = second.Parameters[i]}).ToDictionary(p => p.s, p => p.f);
            var secondBody = ParameterRebinder.ReplaceParameters(map, second.Body);
            // The result reuses first's parameter objects, which the rebound second body now also
            // references.
            return Expression.Lambda<T>(merge(first.Body, secondBody), first.Parameters);
        }

        /// <summary>
        /// Create union expression as boolean atom.
        /// https://msdn.microsoft.com/en-us/library/bb882637.aspx
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="first">The first expression.</param>
        /// <param name="second">The second expression.</param>
        /// <returns></returns>
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            // Expression.And on bool operands is a non-short-circuiting logical AND, so both sides
            // are always evaluated.
            return first.Compose(second, Expression.And);
        }

        /// <summary>
        /// Create alternative expression as boolean atom.
        /// https://msdn.microsoft.com/en-us/library/bb882637.aspx
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        /// <returns></returns>
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            // Expression.Or on bool operands is a non-short-circuiting logical OR, so both sides
            // are always evaluated.
            return first.Compose(second, Expression.Or);
        }
    }

    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/bb882637.aspx
    /// </summary>
    internal class ParameterRebinder : ExpressionVisitor
    {
        private readonly Dictionary<ParameterExpression, ParameterExpression> map;

        public ParameterRebinder(Dictionary<ParameterExpression, ParameterExpression> map)
        {
            // A null map becomes an empty one, so the visitor then leaves every parameter
            // unchanged.
            this.map = map ?? new Dictionary<ParameterExpression, ParameterExpression>();
        }

        public static Expression ReplaceParameters(Dictionary<ParameterExpression, ParameterExpression> map, Expression exp)
        {
            return new ParameterRebinder(map).Visit(exp);
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            ParameterExpression replacement;
            // Only parameters present in the map are swapped; any other parameter is kept as it
            // is.
            if (map.TryGetValue(node, out replacement))
            {
                node = replacement;
            }
            return base.VisitParameter(node);
        }
    }

    internal static class ExpressionBuilder
    {
        /// <summary>
        /// Contains, StartsWith and EndsWith call string methods, so they need a string operand.
        /// </summary>
        public enum Op
        {
            Equal,
            NotEqual,
            GreaterThan,
            LessThan,
            GreaterThanOrEqual,
            LessThanOrEqual,
            Contains,
            StartsWith,
            EndsWith
        }
        internal static MemberExpression MakeOperandExpression(ParameterExpression param, string name)
        {
            // Each dot-separated segment becomes one property access starting from param, so
            // "Address.City" yields param.Address.City. A segment that is not a property throws.
            return name.Split('.').Aggregate((Expression)param, Expression.Property) as MemberExpression;
        }

        internal static Expression MakeOperandExpression(ParameterExpression param, System.Linq.Expressions.LambdaExpression selector)
        {
            Expression operand = selector.Body;
            // A selector such as x => (object)x.Age has a Convert-to-object body. It is unwrapped
            // to x.Age so that comparisons use the member's real type; conversions to other types
            // are kept.
            if (selector.Body.NodeType == ExpressionType.Convert || selector.Body.NodeType == ExpressionType.TypeAs)
            {
                if (selector.Body.Type == typeof(object))
                {
                    operand = ((UnaryExpression)selector.Body).Operand;
                }
            }
            // The selector's own parameter is replaced by param so that the operand can be placed
            // inside a lambda over param.
            var map = new Dictionary<ParameterExpression, ParameterExpression>
            {
                [selector.Parameters[0]] = param
            };
            return ParameterRebinder.ReplaceParameters(map, operand);
        }

        /// <summary>
        /// The single-string overloads are looked up once and reused for every call that
        /// GetExpression builds.
        /// </summary>
        private static readonly MethodInfo ContainsMethod = typeof(string).GetMethod("Contains", new[] { typeof(string) });
        private static readonly MethodInfo StartsWithMethod = typeof(string).GetMethod("StartsWith", new[] { typeof(string) });
        private static readonly MethodInfo EndsWithMethod = typeof(string).GetMethod("EndsWith", new [] { typeof(string) });

        /// <summary>
        /// Comparison operators need lhs and rhs types that Expression can compare, or the factory
        /// throws. An Op value outside the listed cases returns null.
        /// </summary>
        internal static Expression GetExpression(Expression lhs, Op operation, ConstantExpression rhs)
        {
            switch (operation)
            {
                case Op.Equal:
                    return Expression.Equal(lhs, rhs);
                case Op.NotEqual:
                    return Expression.NotEqual(lhs, rhs);
                case Op.GreaterThan:
                    return Expression.GreaterThan(lhs, rhs);
                case Op.GreaterThanOrEqual:
                    return Expression.GreaterThanOrEqual(lhs, rhs);
                case Op.LessThan:
                    return Expression.LessThan(lhs, rhs);
                case Op.LessThanOrEqual:
                    return Expression.LessThanOrEqual(lhs, rhs);
                case Op.Contains:
                    var contains = Expression.Call(lhs, ContainsMethod, rhs);
                    return GetExpressionWithNotAllowNull(lhs, contains);
                case Op.StartsWith:
                    var startsWith = Expression.Call(lhs, StartsWithMethod, rhs); 
                    return GetExpressionWithNotAllowNull(lhs, startsWith);
                case Op.EndsWith:
                    var endsWith = Expression.Call(lhs, EndsWithMethod, rhs);
                    return GetExpressionWithNotAllowNull(lhs, endsWith);
                default:
                    return null;
            }
        }

        /// <summary>
        /// AndAlso short-circuits, so for lhs x.Name and Contains "ab" the tree is x.Name != null
        /// &amp;&amp; x.Name.Contains("ab").
        /// </summary>
        private static Expression GetExpressionWithNotAllowNull(Expression lhs, Expression expression)
        {
            // Avoid Exception for rows with NULL value
            return Expression.AndAlso(Expression.NotEqual(lhs, Expression.Constant(null)), expression);
        }
    }
}
