using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils
{
	public static class QueryExtensions
	{
		/// <summary>
		/// Applies the query's filters, sort and paging (paging sorts by the first column when no
		/// sort is given) and registers the Total, Filtered and Limited counters on the query. A
		/// null query returns the source unchanged.
		/// </summary>
		public static IQueryable<T> ExecuteQuery<T>(this IQueryable<T> source, Query query)
		{
			if (query == null)
				return source;
			var filtered = query.Filters == null || query.Filters.Count == 0 ? source
				: source.Where(Filter.CreateAndExpression<T>(query.Filters, null, null, query.Selectors));
			var limited = filtered;
			if (query.Sort != null || query.Skip != null || query.Take != null)
				limited = Sort.CreateOrderByExpression<T>(query.Sort, null, query.Selectors)(filtered);
			if (query.Skip != null)
				limited = limited.Skip(query.Skip.Value);
			if (query.Take != null)
				limited = limited.Take(query.Take.Value);
			query.Counters[Query.Of.Total] = () => source.Count();
			query.Counters[Query.Of.Filtered] = () => filtered.Count();
			query.Counters[Query.Of.Limited] = () => limited.Count();
			return limited;
		}
	}
}
