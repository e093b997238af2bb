using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using System;
using System.IO;
using System.Runtime.CompilerServices;

// The tests share one SQLite database file; test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}
}

namespace Manager.Tests
{
	internal static class ConfigFirst
	{
		/// <summary>
		/// Once Mono's WCF or System.Web hosting has loaded, ConfigurationManager reads the entry program's
		/// config (the test runner's), not this test assembly's; so DefaultConnection is read before any test.
		/// Every run starts on a fresh database made by the code's own migration from dbdefs/.
		/// </summary>
		[ModuleInitializer]
		internal static void Load()
		{
			_ = SqlConnectionString.ConnectionString;
			File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "manager-tests.db"));
			new Migration().Migrate();
		}
	}
}
