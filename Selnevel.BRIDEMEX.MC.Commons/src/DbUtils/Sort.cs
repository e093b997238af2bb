/*
 * Holds a sort field name and direction, and turns them into a function that applies
 * Queryable.OrderBy or OrderByDescending to an IQueryable<T>.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils {
	public class Sort {

		static readonly string AscSortMethodName = "OrderBy";

		static readonly string DescSortMethodName = "OrderByDescending";

		public Sort(string Name, bool Ascending = true) {
			this.Name = Name;
			this.Ascending = Ascending;
		}

		[JsonProperty("name")]
		public string Name { get; private set; }

		[JsonProperty("ascending")]
		public bool Ascending { get; private set; }

		public static Func<IQueryable<T>, IOrderedQueryable<T>>
			CreateOrderByExpression<T>(Sort sort = null, IDictionary<string, DbColumn> map = null,
			IDictionary<string, LambdaExpression> selectors = null) {
			// MapFactory adds T's entries to any map the caller passes, keeping existing keys.
			map = map ?? new Dictionary<string, DbColumn>();
			MapFactory.CreateMap(typeof(T), map);
			var sortMethod = sort == null || sort.Ascending ? AscSortMethodName : DescSortMethodName;
			// A null sort, or a blank name, falls back to the first key of the map; an empty map
			// makes First throw.
			var name = string.IsNullOrWhiteSpace(sort?.Name) ? map.Keys.First() : sort.Name;
			// A caller-supplied selector for the name takes precedence over one built from the
			// map.
			LambdaExpression selector =
				selectors != null && selectors.ContainsKey(name) ?
				selectors[name] : MakeSelectorExpression<T>(name, map);
			// The generic arguments are T and the selector's result type, and the lambda is
			// quoted, so the provider translates it instead of compiling it.
			return queryable => queryable.Provider.CreateQuery(
				Expression.Call(
					typeof(Queryable),
					sortMethod,
					new Type[] { typeof(T), selector.Body.Type },
					queryable.Expression,
					Expression.Quote(selector)
				)
			) as IOrderedQueryable<T>;
		}

		private static LambdaExpression
			MakeSelectorExpression<T>(string name, IDictionary<string, DbColumn> map) {
			// A known filter key is turned into its column Name, which for nested entries is a
			// dotted path such as "Owner.Name"; an unknown name is used as given.
			var propName = map.ContainsKey(name) ? map[name].Name : name;
			var parameter = Expression.Parameter(typeof(T));
			var oe = ExpressionBuilder.MakeOperandExpression(parameter, propName);
			var selectorExp = Expression.Lambda(oe, true, parameter);
			return selectorExp;
		}

	}

}
