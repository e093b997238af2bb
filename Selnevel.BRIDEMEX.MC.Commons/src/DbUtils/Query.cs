/*
 * Paging, sorting and filter parameters read from JSON. Selectors, which are excluded from JSON,
 * supply custom sort expressions by name. Counters is filled internally with one count callback
 * per kind.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils {
	public class Query {

		public enum Of {
			Total,
			Filtered,
			Limited
		}

		internal IDictionary<Of, Func<int?>> Counters { get; } =
			new Dictionary<Of, Func<int?>>();

		public Query(ICollection<Filter> Filters = null,
			Sort Sort = null, int? Skip = null, int? Take = null) {
			this.Filters = Filters;
			this.Sort = Sort;
			this.Skip = Skip;
			this.Take = Take;
		}

		[JsonProperty("sort")]
		public Sort Sort { get; private set; }

		[JsonProperty("skip")]
		public int? Skip { get; private set; }

		[JsonProperty("take")]
		public int? Take { get; private set; }

		[JsonProperty("filters")]
		public ICollection<Filter> Filters { get; private set; }

		[JsonIgnore]
		public IDictionary<string, LambdaExpression> Selectors { get; set; }

		/// <summary>
		/// Returns null when no callback is registered for that kind. Otherwise the callback runs
		/// again on every call, so its count is not cached here.
		/// </summary>
		public int? Count(Of kind) {
			if (!Counters.ContainsKey(kind))
				return null;
			return Counters[kind]();
		}

	}

}
