using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils.SQLite;
using SQLite2SQLServerGui;
using Xunit;

namespace Tools.Tests
{
	/// <summary>
	/// SQLite2SQLServerGui's copy (what its ProgressBar window runs), from a SQLite database made by Selnevel.BRIDEMEX.MC.Commons's
	/// Migration into a second SQLite database: SQL Server doesn't run here. Dbdefs come from "DbDefPath".
	/// </summary>
	public class SqlCopyTests
	{
		[Fact]
		public void Copy_CreatesTargetSchemaAndCopiesEveryTable()
		{
			string baseDir = AppDomain.CurrentDomain.BaseDirectory;
			string dir = Path.Combine(baseDir, "sqlcopy-dbdefs");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "node.dbdef.json"), "{'Name':'Node','Depends':[],'Versions':[{'Version':1,'Creates':" +
				"['CREATE TABLE [T_Node] ([Id] int NOT NULL PRIMARY KEY, [Name] nvarchar(50), [Icon] varbinary(16))']}]}");
			File.WriteAllText(Path.Combine(dir, "task.dbdef.json"), "{'Name':'Task','Depends':['Node'],'Versions':[{'Version':1,'Creates':" +
				"['CREATE TABLE [A_Task] ([Id] int NOT NULL PRIMARY KEY, [NodeId] int NOT NULL REFERENCES [T_Node]([Id]))']}]}");
			SqlHelper Db(string name)
			{
				File.Delete(Path.Combine(baseDir, name));
				return new SqlHelper(new SystemDataSQLiteFactory("Data Source=" + Path.Combine(baseDir, name) + ";Foreign Keys=True"));
			}
			SqlHelper src = Db("sqlcopy-src.db"), dst = Db("sqlcopy-dst.db");
			new Migration(src).Migrate();
			src.ExecuteNonQuery(CommandType.Text, "INSERT INTO [T_Node] VALUES (1, 'alpha', NULL), (2, 'beta', x'0102')");
			src.ExecuteNonQuery(CommandType.Text, "INSERT INTO [A_Task] VALUES (10, 2), (11, 1)");

			IDictionary<string, Copier.State> states = null;
			SqlCopy.Copy(dst, src, s => states = s);

			Assert.Equal("1|alpha|;2|beta|01-02", Rows(dst, "T_Node"));
			Assert.Equal("10|2;11|1", Rows(dst, "A_Task"));
			Assert.Equal(new[] { "A_Task", "T_Node" }, states.Where(s => s.Value == Copier.State.Copied).Select(s => s.Key).OrderBy(k => k));
			Assert.Equal(1, dst.GetVersions()["Task"]);
		}

		private static string Rows(SqlHelper i_db, string i_table)
		{
			var rows = new List<string>();
			using (var r = i_db.ExecuteReader(CommandType.Text, $"SELECT * FROM [{i_table}] ORDER BY 1"))
				while (r.Read())
					rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r.GetValue(i) is byte[] b ? BitConverter.ToString(b) : r.GetValue(i).ToString())));
			return string.Join(";", rows);
		}
	}
}
