using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.Calc;
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.Debug;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Xunit;

namespace Common.Tests
{
	public class EchoDebugObserver : IDebugObserver
	{
		public string Observe() => "echo";
	}

	public abstract class TestController
	{
	}

	public class CalcController : TestController
	{
		public static string Stored;

		[Routable]
		public int Add(int a, int b) => a + b;

		[Routable]
		public void Store(string text, Guid id) => Stored = text + id;

		public int Hidden() => 0;
	}

	public class TestRouting : Routing<TestController>
	{
		public TestRouting() : base("Controller") { }
	}

	public class Row
	{
		public string Name { get; set; }

		public int Level { get; set; }
	}

	public class CommonsTests
	{
		[Fact]
		public void CmdArgsParsesOptionsValuesAndArguments()
		{
			var args = new CmdArgs(new[] { new KeyValuePair<string, char>("help", 'h') },
				new[] { new KeyValuePair<string, char>("user", 'u'), new KeyValuePair<string, char>("file", 'f') });
			args.Parse(new[] { "install", "-h", "--user='admin'", "-f", "a.txt", "host1" });
			Assert.Equal(new[] { "install", "host1" }, args.Arguments);
			Assert.True(args.ContainsOption("help"));
			Assert.Equal("admin", args["user"]);
			Assert.Equal("a.txt", args["file"]);
		}

		[Fact]
		public void RpnCalculatorEvaluatesRulesAndDropsMissingInputs()
		{
			var calc = new RpnCalculator("# counters\n_a=[S1] 2 *\nC1=[_a] [S2] -\nC2=[[S9]] 5 +\nC3=[S9]");
			var result = calc.Calculate(new Dictionary<string, long> { { "S1", 10 }, { "S2", 3 } });
			Assert.Equal(17, result["C1"]);
			Assert.Equal(5, result["C2"]);
			Assert.False(result.ContainsKey("C3"));
		}

		[Fact]
		public void JsonConfigProviderKeepsSecureKeysEncrypted()
		{
			var file = Path.Combine(Path.GetTempPath(), "commons-" + Guid.NewGuid(), "configs.json");
			JsonConfigProvider.SetConfigFile(file);
			var provider = new JsonConfigProvider();
			provider.SetConfig("$password", "s3cret!");
			provider.SetConfig("plain", "visible");
			var json = File.ReadAllText(file);
			Assert.DoesNotContain("s3cret!", json);
			Assert.Contains("visible", json);
			Assert.Equal("s3cret!", provider.GetConfig("$password"));
			Directory.Delete(Path.GetDirectoryName(file), true);
		}

		[Fact]
		public void NamedInstanceFactoryFindsDebugObserverByName()
		{
			Assert.Contains("Echo", DebugObserver.GetNames());
			Assert.Equal("echo", DebugObserver.Observe("Echo"));
			Assert.Null(DebugObserver.Observe("Unknown"));
			Assert.Throws<KeyNotFoundException>(() => new NamedInstanceFactory<IDebugObserver>("DebugObserver").Create("Unknown"));
		}

		[Fact]
		public void RoutingCallsRoutableMethodsByControllerAndOperation()
		{
			var routing = new TestRouting();
			Assert.Equal(5, routing.FuncCall<int, int, int>("Calc", "Add", 2, 3));
			var id = Guid.NewGuid();
			routing.SerializedActionCall("Calc", "Store", new[] { "\"x\"", "\"" + id + "\"" });
			Assert.Equal("x" + id, CalcController.Stored);
			Assert.Throws<MissingMethodException>(() => routing.FuncCall<int>("Calc", "Hidden"));
		}

		[Fact]
		public void ExecuteQueryFiltersSortsPagesAndCounts()
		{
			var rows = new[] { "alpha:1", "beta:2", "Alpine:3", "Alphabet:4", "gamma:3" }
				.Select(r => new Row { Name = r.Split(':')[0], Level = int.Parse(r.Split(':')[1]) }).AsQueryable();
			var query = new Query(new[] {
				new Filter { Name = "Level", Operation = Filter.Op.NotEqual, Values = new[] { "2", "3" } },
				new Filter { Name = "Name", Operation = Filter.Op.iLike, Values = new[] { "ALPH" } } },
				new Sort("Level", false), 0, 1);
			Assert.Equal(new[] { "Alphabet" }, rows.ExecuteQuery(query).Select(r => r.Name));
			Assert.Equal(5, query.Count(Query.Of.Total));
			Assert.Equal(2, query.Count(Query.Of.Filtered));
		}

		[Fact]
		public void MigrationCreatesAndUpdatesTablesOnSqlite()
		{
			var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dbdefs");
			if (Directory.Exists(dir)) Directory.Delete(dir, true);
			Directory.CreateDirectory(dir);
			File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "commons-tests.db"));
			const string item = "{'Name':'Item','Depends':[],'Versions':[{'Version':1,'Creates':['CREATE TABLE [T_Item] ([Id] int NOT NULL PRIMARY KEY)']}";
			File.WriteAllText(Path.Combine(dir, "item.dbdef.json"), item + "]}");
			File.WriteAllText(Path.Combine(dir, "part.dbdef.json"), "{'Name':'Part','Depends':['Item'],'Versions':[{'Version':1,'Creates':" +
				"['CREATE TABLE [T_Part] ([Id] int NOT NULL, [ItemId] int REFERENCES [T_Item]([Id]))']}]}");

			Assert.Equal(MigrateResult.Created, new Migration().Migrate());
			var helper = new SqlHelper();
			Assert.Equal("sqlite", helper.TypeOfDB);
			Assert.Equal(new[] { "T_Item" }, helper.ListTableRefs()["T_Part"]);

			File.WriteAllText(Path.Combine(dir, "item.dbdef.json"), item +
				",{'Version':2,'Migrates':['ALTER TABLE [T_Item] ADD [Name] nvarchar(50)']}]}");
			Assert.Equal(MigrateResult.Updated, new Migration().Migrate());
			Assert.Equal(new KeyValuePair<string, int>("nvarchar", 50), helper.GetColumnDefinition("T_Item", "Name"));
			Assert.Equal(2, helper.GetVersions()["Item"]);
			Assert.Equal(MigrateResult.NoChange, new Migration().Migrate());
		}
	}
}
