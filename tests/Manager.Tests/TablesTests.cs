using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using Xunit;

namespace Manager.Tests
{
	public class TablesTests
	{
		/// <summary>
		/// The audit log table as api/v1/tables/AuditLogReport serves it: the filter key comes from the
		/// table's own column settings; the rows come filtered and sorted, and the CSV export holds them.
		/// </summary>
		[Fact]
		public void AuditLogTableIsFilteredSortedAndExportedAsCsv()
		{
			var user = "tables-" + Guid.NewGuid().ToString("N");
			using (var node = new NodeProvider())
			{
				node.AddAudit("127.0.0.1", Guid.NewGuid(), user, "Device", "Delete", "first", new List<string>());
				node.AddAudit("127.0.0.1", Guid.NewGuid(), user, "Device", "Delete", "second", new List<string>());
				node.AddAudit("127.0.0.1", Guid.NewGuid(), "someone else", "Device", "Delete", "other", new List<string>());
			}
			var controller = new TablesController { Request = new HttpRequestMessage(), User = new GenericPrincipal(new GenericIdentity("admin"), new[] { "Admin" }) };
			var all = Guid.Empty.ToString();
			var columns = controller.GetTableSettings("AuditLogReport", TablesController.Preference.Default, all).ColumnSettings;
			var userKey = columns.Single(c => c.Key == "userName").QuerySettings.Key;
			var query = new Query(new[] { new Filter { Name = userKey, Operation = Filter.Op.Equal, Values = new[] { user } } },
				new Sort(columns.Single(c => c.Id == "at").QuerySettings.Key, false));

			var rows = controller.GetTableQueryResult("AuditLogReport", query, all).Data.Cast<Audit>().ToList();
			Assert.Equal(new[] { "second", "first" }, rows.Select(a => a.Description));

			var download = controller.DownloadTableQueryResult("AuditLogReport", ExportAs.CSV, query, all);
			var csv = download.Content.ReadAsStringAsync().Result;
			Assert.Contains(user, csv);
			Assert.DoesNotContain("someone else", csv);
			Assert.True(csv.IndexOf("second") < csv.IndexOf("first"));
		}
	}
}
