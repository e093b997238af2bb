using Selnevel.BRIDEMEX.MC.Manager.SqlQuery;
using System.Collections.Generic;
using Xunit;

namespace Manager.Tests
{
	public class SqlQueryTests
	{
		/// <summary>A query that writes is refused before it is stored; an unknown query runs to nothing.</summary>
		[Fact]
		public void WritingQueryIsRefusedAndAnUnknownOneGivesNothing()
		{
			Assert.False(SqlQueryProvider.VerifyQueryString("DELETE FROM [SYS_Roles]"));
			using (var provider = new SqlQueryProvider())
				Assert.Null(provider.ExecuteQuery("Test", "none", new KeyValuePair<string, string>[0]));
		}

		/// <summary>A stored query's parameter named after its type prefix "s_" with an underscore in the rest of the name is bound.</summary>
		[Fact]
		public void StoredQueryTakesAParameterWithAnUnderscoreInItsName()
		{
			using (var provider = new SqlQueryProvider())
			{
				provider.SetQuery("Test", "byUser", "SELECT @s_user_name AS name");
				Assert.Contains("abc", provider.ExecuteQuery("Test", "byUser", new[] { new KeyValuePair<string, string>("s_user_name", "abc") }));
			}
		}
	}
}
