using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils
{
	/// <summary>
	/// One filter condition: the column (filter key) Name, the Operation and its Values. Several
	/// values are alternatives (e.g. Equal to any of them), except for the negated operations,
	/// which must hold for all of them.
	/// </summary>
	public class Filter
	{
		public enum Op
		{
			Equal,
			NotEqual,
			GreaterThan,
			GreaterThanOrEqual,
			LessThan,
			LessThanOrEqual,
			Contains,
			StartsWith,
			EndsWith,
			In,
			NotIn,
			like,
			iLike,
			not_like,
			not_iLike,
			/// <summary>Bitwise: the column and the value have a bit in common.</summary>
			AND,
			LESSTHANDATE,
			MORETHANDATE
		}

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("operation")]
		[JsonConverter(typeof(StringEnumConverter))]
		public Op Operation { get; set; }

		[JsonProperty("values")]
		public string[] Values { get; set; }

		/// <summary>
		/// ANDs all filters into one predicate over T that a LINQ provider can translate. A filter
		/// key is looked up in selectors first, then in the map (built from T's properties when not
		/// given); an unmapped key is used as a property path. Converters turn the values into the
		/// column's form first. Filters without values are skipped; no filters give "true".
		/// </summary>
		public static Expression<Func<T, bool>> CreateAndExpression<T>(ICollection<Filter> filters,
			IDictionary<string, DbColumn> map = null, IDictionary<string, Func<string, string>> converters = null,
			IDictionary<string, LambdaExpression> selectors = null)
		{
			if (map == null)
			{
				map = new Dictionary<string, DbColumn>();
				converters = converters ?? new Dictionary<string, Func<string, string>>();
				MapFactory.CreateMap(typeof(T), map, converters);
			}
			var param = Expression.Parameter(typeof(T), "x");
			Expression body = Expression.Constant(true);
			foreach (var filter in filters ?? new Filter[0])
			{
				if (filter?.Values == null || filter.Values.Length == 0)
					continue;
				Expression operand = selectors != null && selectors.ContainsKey(filter.Name)
					? ExpressionBuilder.MakeOperandExpression(param, selectors[filter.Name])
					: ExpressionBuilder.MakeOperandExpression(param, map.ContainsKey(filter.Name) ? map[filter.Name].Name : filter.Name);
				Func<string, string> converter = null;
				converters?.TryGetValue(filter.Name, out converter);
				var values = filter.Values.Select(v => converter == null ? v : converter(v));
				body = Expression.AndAlso(body, MakeCondition(operand, filter.Operation, values));
			}
			return Expression.Lambda<Func<T, bool>>(body, param);
		}

		private static Expression MakeCondition(Expression lhs, Op op, IEnumerable<string> values)
		{
			var negated = op == Op.NotEqual || op == Op.NotIn || op == Op.not_like || op == Op.not_iLike;
			var conditions = values.Select(v => MakeCondition(lhs, op, v));
			return negated ? conditions.Aggregate(Expression.AndAlso) : conditions.Aggregate(Expression.OrElse);
		}

		private static Expression MakeCondition(Expression lhs, Op op, string value)
		{
			if (op == Op.iLike || op == Op.not_iLike)
			{
				var lower = typeof(string).GetMethod("ToLower", Type.EmptyTypes);
				lhs = Expression.Call(lhs, lower);
				value = value?.ToLower();
			}
			var rhs = Expression.Constant(Parse(value, lhs.Type), lhs.Type);
			switch (op)
			{
				case Op.Equal:
				case Op.In:
					return ExpressionBuilder.GetExpression(lhs, ExpressionBuilder.Op.Equal, rhs);
				case Op.NotEqual:
				case Op.NotIn:
					return ExpressionBuilder.GetExpression(lhs, ExpressionBuilder.Op.NotEqual, rhs);
				case Op.GreaterThan:
				case Op.MORETHANDATE:
					return ExpressionBuilder.GetExpression(lhs, ExpressionBuilder.Op.GreaterThan, rhs);
				case Op.GreaterThanOrEqual:
					return ExpressionBuilder.GetExpression(lhs, ExpressionBuilder.Op.GreaterThanOrEqual, rhs);
				case Op.LessThan:
				case Op.LESSTHANDATE:
					return ExpressionBuilder.GetExpression(lhs, ExpressionBuilder.Op.LessThan, rhs);
				case Op.LessThanOrEqual:
					return ExpressionBuilder.GetExpression(lhs, ExpressionBuilder.Op.LessThanOrEqual, rhs);
				case Op.StartsWith:
					return ExpressionBuilder.GetExpression(lhs, ExpressionBuilder.Op.StartsWith, rhs);
				case Op.EndsWith:
					return ExpressionBuilder.GetExpression(lhs, ExpressionBuilder.Op.EndsWith, rhs);
				case Op.not_like:
				case Op.not_iLike:
					return Expression.Not(ExpressionBuilder.GetExpression(lhs, ExpressionBuilder.Op.Contains, rhs));
				case Op.AND:
					var type = Nullable.GetUnderlyingType(lhs.Type) ?? lhs.Type;
					var l = Expression.Convert(lhs, typeof(long));
					var r = Expression.Convert(Expression.Constant(Parse(value, type), type), typeof(long));
					return Expression.NotEqual(Expression.And(l, r), Expression.Constant(0L));
				default:
					// Contains, like, iLike
					return ExpressionBuilder.GetExpression(lhs, ExpressionBuilder.Op.Contains, rhs);
			}
		}

		/// <summary>
		/// Reads a filter value as the column's type; an empty value of a nullable type is null.
		/// </summary>
		private static object Parse(string value, Type type)
		{
			var t = Nullable.GetUnderlyingType(type) ?? type;
			if (t == typeof(string) || (string.IsNullOrEmpty(value) && !type.IsValueType) ||
				(string.IsNullOrEmpty(value) && t != type))
				return t == typeof(string) ? value : null;
			if (t.IsEnum)
				return Enum.Parse(t, value, true);
			if (t == typeof(Guid))
				return Guid.Parse(value);
			if (t == typeof(DateTime))
				return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			if (t == typeof(bool) && (value == "0" || value == "1"))
				return value == "1";
			return TypeDescriptor.GetConverter(t).ConvertFromInvariantString(value);
		}
	}
}
