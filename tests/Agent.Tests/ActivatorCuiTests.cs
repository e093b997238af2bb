using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Agent.Tests
{
	public class ActivatorCuiTests
	{
		/// <summary>
		/// activatorCui in the Agent's folder, as a user runs it: a key the Manager did not generate
		/// is refused before anything is sent, and no agent id is written.
		/// </summary>
		[Fact]
		public void WrongKeyIsRefused()
		{
			var dir = Path.Combine(Path.GetTempPath(), "activator-" + Guid.NewGuid().ToString("N"));
			AgentFixture.Copy(AgentFixture.OutputDir(), dir);
			File.WriteAllText(Path.Combine(dir, "key.txt"), Convert.ToBase64String(new byte[64]));
			var psi = new ProcessStartInfo("mono", "activatorCui.exe -k key.txt -l") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (var process = Process.Start(psi))
			{
				Assert.StartsWith("ERROR", process.StandardError.ReadToEnd());
				Assert.True(process.WaitForExit(30000));
				Assert.Equal(1, process.ExitCode);
			}
			Assert.DoesNotContain("AgentId", File.ReadAllText(Path.Combine(dir, "app_data/configs.json")));
			Directory.Delete(dir, true);
		}
	}
}
