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
	}
}
