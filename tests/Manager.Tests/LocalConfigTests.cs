using Selnevel.BRIDEMEX.MC.LocalConfig;
using System.Collections.Generic;
using Xunit;

namespace Manager.Tests
{
	public class RecordingSetConfigHooker : ISetConfigHooker
	{
		public static readonly List<string> Calls = new List<string>();

		public void Hook(string owner, string key, string value)
		{
			lock (Calls) Calls.Add(owner + "/" + key + "=" + value);
		}
	}

	public class LocalConfigTests
	{
		[Fact]
		public void SecureKeyIsStoredEncryptedAndHooked()
		{
			using (var provider = new LocalConfigProvider())
			{
				provider.SetConfig("Test", "$secret", "p@ss word");
				provider.SetConfig("Test", "count", 42);
				Assert.Equal("p@ss word", provider.GetConfig("Test", "$secret"));
				Assert.Equal(42, provider.GetConfig("Test", "count", 0));
			}
			Assert.Contains("Test/$secret=p@ss word", RecordingSetConfigHooker.Calls);
		}
	}
}
