using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}
}

namespace Common.Tests
{
	internal static class ConfigFirst
	{
		/// <summary>
		/// Once Mono's WCF has loaded System.Web's hosting, ConfigurationManager reads the entry program's
		/// config (the test runner's), not this test assembly's; so DefaultConnection is read before any test.
		/// </summary>
		[ModuleInitializer]
		internal static void Load()
		{
			_ = SqlConnectionString.ConnectionString;
		}
	}
}
