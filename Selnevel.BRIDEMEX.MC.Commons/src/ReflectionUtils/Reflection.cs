using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils
{
	/// <summary>
	/// Turns member-access lambdas into dotted selector strings and reads values back by them.
	/// </summary>
	public static class Reflection
	{
		/// <summary>
		/// The property path of the lambda, e.g. d => d.Agent.Name gives "Agent.Name".
		/// </summary>
		public static string GenerateSelector<T>(Expression<Func<T, object>> i_selector)
		{
			return string.Join(".", Members(i_selector).Select(m => m.Name));
		}

		public static string GenerateSelector<T, TKEY>(Expression<Func<T, TKEY>> i_selector)
		{
			return string.Join(".", Members(i_selector).Select(m => m.Name));
		}

		/// <summary>
		/// The path as the JSON of the model names it ([JsonProperty] names where given); an item of a
		/// list (x.List.ElementAt(i), the tables' per-index columns) is "list.i"; null when the lambda
		/// is not a member access.
		/// </summary>
		public static string GenerateJsonSelector<T, TKEY>(Expression<Func<T, TKEY>> i_selector)
		{
			try
			{
				// An element of a member (model.Counts.ElementAt(i), model.Percents[key]) is the member's
				// path followed by the element's index or key, e.g. "counts.3".
				var call = i_selector.Body as MethodCallExpression;
				if (call != null && (call.Method.Name == "ElementAt" || call.Method.Name == "get_Item") && call.Arguments.Count == (call.Object == null ? 2 : 1))
				{
					var index = Expression.Lambda(call.Arguments.Last()).Compile().DynamicInvoke();
					var source = Expression.Lambda(call.Object ?? call.Arguments[0], i_selector.Parameters);
					return string.Join(".", Members(source).Select(JsonName)) + "." + index;
				}
				return string.Join(".", Members(i_selector).Select(JsonName));
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		/// <summary>
		/// The property path of the entity; ArgumentException when the lambda is not a member
		/// access or reaches a [NotMapped] member, which the database cannot query.
		/// </summary>
		public static string GenerateDbSelector<TENTITY, TKEY>(Expression<Func<TENTITY, TKEY>> i_selector)
		{
			var members = Members(i_selector);
			if (members.Any(m => m.IsDefined(typeof(NotMappedAttribute), true)))
				throw new ArgumentException("selector reaches a member not in the database.");
			return string.Join(".", members.Select(m => m.Name));
		}

		/// <summary>
		/// Reads the dotted path from the object, matching property names or their JSON names; null
		/// when a step is null or missing.
		/// </summary>
		public static object GetValue(object i_object, string i_selector)
		{
			foreach (var name in i_selector.Split('.'))
			{
				var property = i_object?.GetType().GetProperties().FirstOrDefault(p => p.Name == name || JsonName(p) == name);
				if (property == null)
					return null;
				i_object = property.GetValue(i_object);
			}
			return i_object;
		}

		private static string JsonName(MemberInfo i_member)
		{
			return i_member.GetCustomAttribute<JsonPropertyAttribute>(true)?.PropertyName ?? i_member.Name;
		}

		private static IList<MemberInfo> Members(LambdaExpression i_selector)
		{
			var members = new List<MemberInfo>();
			var body = i_selector.Body;
			while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked)
				body = ((UnaryExpression)body).Operand;
			while (body is MemberExpression member)
			{
				members.Insert(0, member.Member);
				body = member.Expression;
			}
			if (body != i_selector.Parameters[0] || members.Count == 0)
				throw new ArgumentException("selector is not a member access of its parameter.");
			return members;
		}
	}
}
