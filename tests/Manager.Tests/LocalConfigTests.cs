using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.LocalConfig;
using System;
using System.Collections.Generic;
using System.Data;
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
		/// <summary>A "$" key's value is stored encrypted, read back plain, and handed to the hookers as set.</summary>
		[Fact]
		public void SecureKeyIsStoredEncryptedAndHooked()
		{
			using (var provider = new LocalConfigProvider())
			{
				provider.SetConfig("Test", "$secret", "p@ss word");
				Assert.Equal("p@ss word", provider.GetConfig("Test", "$secret"));
			}
			var stored = (string)SqlHelper.Instance.ExecuteScalar(CommandType.Text, "SELECT [Value] FROM [SYS_LocalConfigs] WHERE [Owner] = @owner AND [Key] = @key",
				SqlHelper.Instance.Factory.CreateParameter("@owner", "Test"), SqlHelper.Instance.Factory.CreateParameter("@key", "$secret"));
			Assert.DoesNotContain("ss word", stored);
			Assert.DoesNotContain("drow ss", stored);
			Assert.NotEmpty(Convert.FromBase64String(stored));
			Assert.Contains("Test/$secret=p@ss word", RecordingSetConfigHooker.Calls);
		}
	}
}
