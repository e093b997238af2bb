// Stands in for the services' updater, which no part ships: updater\updater.exe beside the Manager
// (DebugController's restart and stop, the Installer's PlugginInstaller) and updater\mca-updater.exe
// beside the Agent (ServiceController, PackageAPIController). Here a service runs under mono-service,
// whose lock file in the service's folder (the README's -l:manager.lock, -l:mcagent.lock) holds the
// process id. --stop ends that process as `kill <pid>` does (mono-service stops the service);
// --restart ends it, waits until it is gone and starts its command line again in the service's
// folder, detached, so the service comes back on the ports its config names. The package options
// (--install, --uninstall) are refused with exit code 1.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Stubs.Updater
{
	public static class Program
	{
		public static int Main(string[] i_args)
		{
			var options = i_args.Select(a => a.Trim().TrimStart('"').ToLowerInvariant()).ToList();
			if (options.Any(o => o.StartsWith("--install") || o.StartsWith("--uninstall")))
			{
				Console.Error.WriteLine("Installing and uninstalling packages is not supported here.");
				return 1;
			}
			bool restart = options.Contains("--restart");
			if (!restart && !options.Contains("--stop"))
			{
				Console.Error.WriteLine("usage: updater --restart | --stop");
				return 1;
			}

			// The callers name it with a backslash (updater\updater.exe), which is no separator here.
			var serviceDir = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location.Replace('\\', '/')));
			var pid = Directory.GetFiles(serviceDir, "*.lock").Select(ReadPid).FirstOrDefault(p => CommandLine(p).Any(a => a.Contains("mono-service")));
			if (pid == 0)
			{
				Console.Error.WriteLine("No service runs from " + serviceDir + ".");
				return 1;
			}
			var command = string.Join(" ", CommandLine(pid).Select(a => "'" + a.Replace("'", "'\\''") + "'"));

			Run("kill", pid.ToString());
			for (int i = 0; i < 120 && IsRunning(pid); i++)
				Thread.Sleep(500);
			if (IsRunning(pid))
				Run("kill", "-KILL " + pid);
			if (restart)
				Process.Start(new ProcessStartInfo("/bin/sh", "-c \"exec " + command + " </dev/null >/dev/null 2>&1 &\"") { WorkingDirectory = serviceDir, UseShellExecute = false }).WaitForExit();
			return 0;
		}

		private static int ReadPid(string i_lockFile)
		{
			return int.TryParse(File.ReadAllText(i_lockFile).Trim(), out int pid) ? pid : 0;
		}

		/// <summary>The process's arguments (/proc/&lt;pid&gt;/cmdline); none when it is gone.</summary>
		private static string[] CommandLine(int i_pid)
		{
			try
			{
				return File.ReadAllText($"/proc/{i_pid}/cmdline").Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
			}
			catch (IOException)
			{
				return new string[0];
			}
		}

		/// <summary>False once the process is gone or a zombie (its state in /proc/&lt;pid&gt;/stat is Z).</summary>
		private static bool IsRunning(int i_pid)
		{
			try
			{
				var stat = File.ReadAllText($"/proc/{i_pid}/stat");
				return stat.Substring(stat.LastIndexOf(')') + 2, 1) != "Z";
			}
			catch (IOException)
			{
				return false;
			}
		}

		private static void Run(string i_file, string i_args)
		{
			Process.Start(new ProcessStartInfo(i_file, i_args) { UseShellExecute = false }).WaitForExit();
		}
	}
}
