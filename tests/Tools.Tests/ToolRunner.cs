using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Tools.Tests
{
	/// <summary>Starts a tool's exe (copied beside the tests) under Mono, as the README does.</summary>
	internal static class ToolRunner
	{
		public static (int ExitCode, string Out, string Err) Run(string i_exe, string i_args, string i_workDir, string i_input = "", IDictionary<string, string> i_env = null)
		{
			var info = new ProcessStartInfo("mono", $"\"{Path.Combine(Path.GetDirectoryName(typeof(ToolRunner).Assembly.Location), i_exe)}\" {i_args}")
			{
				WorkingDirectory = i_workDir,
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			foreach (var pair in i_env ?? new Dictionary<string, string>())
			{
				info.EnvironmentVariables[pair.Key] = pair.Value;
			}
			using (Process process = Process.Start(info))
			{
				process.StandardInput.Write(i_input);
				process.StandardInput.Close();
				string output = process.StandardOutput.ReadToEnd();
				string error = process.StandardError.ReadToEnd();
				process.WaitForExit(60000);
				return (process.ExitCode, output, error);
			}
		}

		public static string NewTempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
}
