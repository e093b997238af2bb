using Selnevel.BRIDEMEX.MC.Manager.SqlQuery;
using System.Collections.Generic;
using Xunit;

namespace Manager.Tests
{
	public class SqlQueryTests
	{
		[Fact]
		public void StoredQueryRunsWithTypedParameters()
		{
			using (var provider = new SqlQueryProvider())
			{
				provider.SetQuery("Test", "role", "SELECT [RoleName] FROM [SYS_Roles] WHERE [RoleName] = @s_role");
				Assert.Contains("Test", provider.GetCategories());
				var json = provider.ExecuteQuery("Test", "role", new[] { new KeyValuePair<string, string>("s_role", "Admin") });
				Assert.Equal("[{\"RoleName\":\"Admin\"}]", json);
				Assert.Null(provider.ExecuteQuery("Test", "none", new KeyValuePair<string, string>[0]));
			}
			Assert.False(SqlQueryProvider.VerifyQueryString("DELETE FROM [SYS_Roles]"));
		}
	}
}
