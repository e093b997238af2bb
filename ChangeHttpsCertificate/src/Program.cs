/*
 * Picks the agent or manager install by finding its executable and config, lets the user choose a
 * private-key certificate by store and number, and asks for confirmation. It then writes the
 * thumbprint to the CertThumbPrint app setting and restarts the matching service. Main sets
 * ConfigPath and ServiceName before anything reads them, and a blank number prompt cancels without
 * changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;

namespace ChangeHttpsCertificate
{
	internal class Program
	{
		/// <summary>
		/// Relative paths resolve against the working directory, so the manager is looked for one
		/// folder up.
		/// </summary>
		private const string ManagerAppPath = @"..\ManagementConsoleService.exe";
		private const string AgentAppPath = "mcagent.exe";
		private static string ConfigPath;
		private const string KeyCertThumbPrint = "CertThumbPrint";
		private const string ManagerServiceName = "Management Console Manager";
		private const string AgentServiceName = "Management Console Agent";
		private static string ServiceName;

		private static ResourceManager rm = new ResourceManager("ChangeHttpsCertificate.resource.messages", typeof(Program).Assembly);

		private static string X(string key)
		{
			return rm.GetString(key);
		}

		private static void Main(string[] args)
		{
			// The agent is checked first, so if both executables are present the agent's config
			// and service are chosen.
			if (CheckApp(AgentAppPath))
			{
				ConfigPath = AgentAppPath + ".config";
				ServiceName = AgentServiceName;
			}
			else if (CheckApp(ManagerAppPath))
			{
				ConfigPath = ManagerAppPath + ".config";
				ServiceName = ManagerServiceName;
			}
			else
			{
				ErrorExit(X("check_app_error"));
				return;
			}

			// Select Cert
			IDictionary<string, IEnumerable<X509Certificate2>> certs = Certificates.GetCertificates();
			X509Certificate2 cert = SelectCert(certs);
			if (cert != null)
			{
				if (FinalAnswer(cert))
				{
					Config.SetAppSettings(ConfigPath, KeyCertThumbPrint, cert.Thumbprint);
					// ErrorExit ends the process with code 1, so the success message is printed
					// only after a restart.
					if (!RestartService(ServiceName))
					{
						ErrorExit(X("restart_manager_error"));
					}
					Console.WriteLine(X("success"));
				}
			}
		}

		private static void ErrorExit(string msg)
		{
			Console.Error.WriteLine(string.Format(X("error"), msg));
			Environment.Exit(1);
		}

		private static bool FinalAnswer(X509Certificate2 cert)
		{
			Console.WriteLine(X("selected.title"));
			Console.WriteLine(" {0}: {1}", X("cert.friendlyname"), cert.FriendlyName);
			Console.WriteLine(" {0}: {1}", X("cert.subject"), cert.Subject);
			Console.WriteLine(" {0}: {1}", X("cert.issuer"), cert.Issuer);
			Console.WriteLine(" {0}: {1}", X("cert.expires"), cert.GetExpirationDateString());

			string answer;
			do
			{
				Console.Write(X("selected.confirm"));
				answer = Console.ReadLine().ToLower();
			} while (answer != "y" && answer != "n");
			return answer == "y";
		}

		private static X509Certificate2 SelectCert(IDictionary<string, IEnumerable<X509Certificate2>> dict)
		{
			Console.WriteLine(X("select.title.store"));
			ICollection<string> storeNames = dict.Keys;
			int i = 0;
			// The loop leaves i equal to the number of stores, which becomes the upper bound; with
			// three stores the prompt accepts 1 to 3.
			for (i = 0; i < storeNames.Count; i++)
			{
				Console.WriteLine(" {0}: {1}", i + 1, storeNames.ElementAt(i));
			}
			int store = EnterNumber(1, i);
			if (store < 0)
			{
				return null;
			}

			Console.WriteLine(X("select.title.cert"));
			// The 1-based choice indexes the same Keys collection that was listed, so store 2 maps
			// to ElementAt(1).
			IEnumerable<X509Certificate2> certs = dict[storeNames.ElementAt(store - 1)];
			for (i = 0; i < certs.Count(); i++)
			{
				X509Certificate2 cert = certs.ElementAt(i);
				Console.WriteLine(X("select.cert"), i + 1, cert.FriendlyName, cert.Subject, cert.Issuer);
			}
			int cer = EnterNumber(1, i);
			if (cer < 0)
			{
				return null;
			}
			return certs.ElementAt(cer - 1);
		}

		private static int EnterNumber(int start, int end)
		{
			String line;
			int result;
			// Re-prompts until the line parses as an integer in the inclusive range; with 1 to 3,
			// input 0, 4 or text asks again, while a blank line returns -1.
			do
			{
				Console.Write(X("select.prompt"), start, end);
				line = Console.ReadLine();
				if (string.IsNullOrWhiteSpace(line))
				{
					return -1;
				}
			}
			while (!int.TryParse(line, out result) || result < start || result > end);
			return result;
		}

		private static bool CheckApp(string filename)
		{
			return File.Exists(filename) && File.Exists(filename + ".config");
		}

		private static bool RestartService(string serviceName)
		{
			// Matches on ServiceName, the key name rather than the display name; no match counts
			// as failure.
			ServiceController service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
			if (service == null)
			{
				return false;
			}
			
			if (service.CanStop)
			{
				service.Stop();
				service.WaitForStatus(ServiceControllerStatus.Stopped);
				// WaitForStatus has no timeout, so it blocks until Stopped before the start.
				if (service.Status.Equals(ServiceControllerStatus.Stopped) ||
					service.Status.Equals(ServiceControllerStatus.StopPending))
				{
					service.Start();
					service.WaitForStatus(ServiceControllerStatus.Running);
					return true;
				}
			}
			return false;
		}
	}
}
