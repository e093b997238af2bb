using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.MCAgent.RestAPIs.DeviceTest;
using Xunit;

namespace Agent.Tests
{
	/// <summary>
	/// The Agent as a user runs it: its build output copied to a temp folder, app_data/configs.json
	/// written as activatorCui writes it (Manager URL pointed at a loopback listener that records what
	/// the Agent sends), snmpd started as the stand-in printer, then `mono-service --no-daemon
	/// -l:mcagent.lock mcagent.exe`; stopped by PID.
	/// </summary>
	public sealed class AgentFixture : IDisposable
	{
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "mcagent-" + Guid.NewGuid().ToString("N"));
		public readonly Guid AgentId = Guid.NewGuid();
		public readonly byte[] Key = CryptHelper.CreateRandomBytes(32);
		public readonly string Url;
		public readonly int SnmpPort;
		public readonly BlockingCollection<HttpListenerRequest> ManagerRequests = new BlockingCollection<HttpListenerRequest>();
		readonly HttpListener m_manager = new HttpListener();
		readonly Process m_agent, m_snmpd;

		public AgentFixture()
		{
			Copy(OutputDir(), Dir);
			var root = Path.GetFullPath(Path.Combine(OutputDir(), "../../../../.."));

			using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				SnmpPort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
			File.Copy(Path.Combine(root, "stubs/snmpd/printer-snmpd.conf"), Path.Combine(Dir, "snmpd.conf"));
			m_snmpd = Start(Dir, "snmpd", $"-f -Lo -C -c {Dir}/snmpd.conf udp:127.0.0.1:{SnmpPort}", "NET-SNMP version", ("SNMP_PERSISTENT_DIR", Dir));

			int managerPort = FreePort(), httpPort = FreePort();
			m_manager.Prefixes.Add($"http://127.0.0.1:{managerPort}/");
			m_manager.Start();
			new Thread(Answer) { IsBackground = true }.Start();

			JsonConfigProvider.SetConfigFile(Path.Combine(Dir, "app_data/configs.json"));
			var configs = new JsonConfigProvider();
			configs.SetConfig("$SharedKey", Convert.ToBase64String(Key));
			configs.SetConfig("AgentId", AgentId.ToString());
			configs.SetConfig("HostUrl", $"http://127.0.0.1:{managerPort}/");
			configs.SetConfig("HttpPort", httpPort.ToString());
			Url = $"http://127.0.0.1:{httpPort}/";

			m_agent = Start(Dir, "mono-service", "--no-daemon -l:mcagent.lock mcagent.exe", null);
			var log = Path.Combine(Dir, "Log/mcagent.log");
			for (int i = 0; i < 60 && !(File.Exists(log) && File.ReadAllText(log).Contains("agent started")); i++)
				Thread.Sleep(500);
			if (!File.Exists(log) || !File.ReadAllText(log).Contains("agent started"))
			{
				Dispose();
				throw new TimeoutException("the agent did not start");
			}
		}

		/// <summary>The Manager's side of a request: HMAC-signed with the agent's key.</summary>
		public HttpResponseMessage Send(HttpMethod i_method, string i_path, string i_json = null, bool i_sign = true)
		{
			var request = new HttpRequestMessage(i_method, Url + i_path);
			if (i_method == HttpMethod.Post)
				request.Content = new StringContent(i_json ?? "", System.Text.Encoding.UTF8, "application/json");
			request.Headers.Add("X-Selnevel-CCAID", AgentId.ToString());
			request.Headers.Add("X-Selnevel-Date", DateTime.UtcNow.ToString("R"));
			if (i_sign)
				request.Headers.TryAddWithoutValidation("Authorization", AgentAuth.MakeAuthHeaderValue(Key, i_method, request.Headers));
			using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) })
				return client.SendAsync(request).Result;
		}

		void Answer()
		{
			try
			{
				while (true)
				{
					var context = m_manager.GetContext();
					ManagerRequests.Add(context.Request);
					context.Response.Close();
				}
			}
			catch (HttpListenerException) { }
		}

		/// <summary>Starts a program in i_dir and waits for the line that says it is ready (null: none).</summary>
		internal static Process Start(string i_dir, string i_file, string i_args, string i_ready, params (string, string)[] i_env)
		{
			var ready = new ManualResetEventSlim(i_ready == null);
			var psi = new ProcessStartInfo(i_file, i_args) { WorkingDirectory = i_dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			foreach (var (name, value) in i_env)
				psi.EnvironmentVariables[name] = value;
			var process = Process.Start(psi);
			process.OutputDataReceived += (s, e) => { if (e.Data != null && i_ready != null && e.Data.StartsWith(i_ready)) ready.Set(); };
			process.ErrorDataReceived += (s, e) => { };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			Assert.True(ready.Wait(15000), i_file + " did not start");
			return process;
		}

		static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>The Agent's build output (build/Agent/bin/&lt;configuration&gt;/net48).</summary>
		public static string OutputDir()
		{
			var root = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(root, "build/Agent")))
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			var config = AppDomain.CurrentDomain.BaseDirectory.Contains("/Debug/") ? "Debug" : "Release";
			return Path.Combine(root, "build/Agent/bin", config, "net48");
		}

		public static void Copy(string i_from, string i_to)
		{
			foreach (var dir in Directory.GetDirectories(i_from, "*", SearchOption.AllDirectories))
				Directory.CreateDirectory(dir.Replace(i_from, i_to));
			Directory.CreateDirectory(i_to);
			foreach (var file in Directory.GetFiles(i_from, "*", SearchOption.AllDirectories))
				File.Copy(file, file.Replace(i_from, i_to));
		}

		public void Dispose()
		{
			foreach (var p in new[] { m_agent, m_snmpd })
			{
				if (!p.HasExited)
					p.Kill();
				p.WaitForExit(5000);
			}
			m_manager.Close();
			Directory.Delete(Dir, true);
		}
	}

	public class AgentServiceTests : IClassFixture<AgentFixture>
	{
		readonly AgentFixture m_agent;

		public AgentServiceTests(AgentFixture i_agent)
		{
			m_agent = i_agent;
		}

		[Fact]
		public void PingAnswersTheManagerOnlyWhenSigned()
		{
			var response = m_agent.Send(HttpMethod.Get, "api/v1/ping");
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			Assert.Contains("utc", response.Content.ReadAsStringAsync().Result);
			Assert.Equal(HttpStatusCode.Unauthorized, m_agent.Send(HttpMethod.Get, "api/v1/ping", i_sign: false).StatusCode);
		}

		[Fact]
		public void DebugRoutesSetTheLogLevelAndReadTheLogFiles()
		{
			Assert.Equal("\"Info\"", m_agent.Send(HttpMethod.Get, "api/v1/debug/loglevel").Content.ReadAsStringAsync().Result);
			Assert.Equal("\"Debug\"", m_agent.Send(HttpMethod.Post, "api/v1/debug/loglevel/Debug").Content.ReadAsStringAsync().Result);
			Assert.Contains("minlevel=\"Debug\"", File.ReadAllText(Path.Combine(m_agent.Dir, "NLog.config")));
			Assert.Contains("mcagent.log", m_agent.Send(HttpMethod.Get, "api/v1/debug/logfiles").Content.ReadAsStringAsync().Result);
			Assert.Contains("agent started", m_agent.Send(HttpMethod.Get, "api/v1/debug/logfiles/mcagent.log").Content.ReadAsStringAsync().Result);
			var diag = JsonConvert.DeserializeObject<Dictionary<string, bool>>(m_agent.Send(HttpMethod.Get, "api/v1/debug/diag").Content.ReadAsStringAsync().Result);
			Assert.True(diag["activated"] && diag["database"] && diag["server"]);
		}

		[Fact]
		public void NotificationRunsOnTheAgentAndItsPostReachesTheManagerSigned()
		{
			var credential = new DeviceAuthInfoDto { DeviceId = Guid.NewGuid(), Protocol = "snmp", AuthData = "public" };
			var notification = new AgentNotificationDTO
			{
				NotificationId = Guid.NewGuid(), AgentId = m_agent.AgentId, ObserverClass = "DeviceAPI", Operation = "SetDeviceCredential",
				Arguments = new[] { JsonConvert.SerializeObject(credential) }
			};
			Assert.Equal(HttpStatusCode.NoContent, m_agent.Send(HttpMethod.Post, "api/v1/agentnotifications", JsonConvert.SerializeObject(new[] { notification })).StatusCode);

			var expected = new[] { "POST /api/v1/devices/credentials/", "DELETE /api/v1/agentnotifications/" + notification.NotificationId };
			var seen = new List<string>();
			while (!expected.All(seen.Contains) && m_agent.ManagerRequests.TryTake(out HttpListenerRequest request, 30000))
			{
				Assert.StartsWith("SharedKeyHmac ", request.Headers["Authorization"]);
				seen.Add(request.HttpMethod + " " + request.Url.AbsolutePath);
			}
			Assert.Contains("POST /api/v1/devices/credentials/", seen);
			Assert.Contains("DELETE /api/v1/agentnotifications/" + notification.NotificationId, seen);
		}

		[Fact]
		public void SnmpV1AndV3DeviceTestsReadTheStandInPrinter()
		{
			Selnevel.PelneNex.Protocol.Snmp.Constants.SNMP_PORT = m_agent.SnmpPort;
			var v1 = new SnmpV1Test { Target = "127.0.0.1", Community = "public" }.Test();
			Assert.Equal("SUCCESS", v1.Status);
			Assert.Equal("Stand-in Printer", v1.Result);
			var v3 = new SnmpV3Test { Target = "127.0.0.1", User = "printerv3", AuthType = "SHA1", Auth = "authpass123", PrivType = "AES", Priv = "privpass123", Context = "" }.Test();
			Assert.Equal("SUCCESS", v3.Status);
		}
	}
}
