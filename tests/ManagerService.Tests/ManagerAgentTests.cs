using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selnevel.BRIDEMEX.MC.Commons.ConfigProvider;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Xunit;

namespace ManagerService.Tests
{
	/// <summary>
	/// The Manager and the Agent on loopback as a new user runs them. They talk HTTPS only
	/// (SiteHelper's and Agent.GetUrl's https URLs), so each HTTPS port gets a makecert certificate in
	/// Mono's httplistener folder and cert-sync trusts it, both under this run's XDG_CONFIG_HOME.
	/// The Manager (HttpsPort set, a 5 s SchedulerInterval) makes the first admin and an agent; the
	/// agent's activation message is activatorCui's key file; the Agent starts from its README command
	/// with its SnmpPort at the snmpd stand-in printer. All are stopped by PID.
	/// </summary>
	public sealed class ManagerAgentFixture : IDisposable
	{
		public readonly string Config = Path.Combine(Path.GetTempPath(), "e2e-" + Guid.NewGuid().ToString("N"));
		public readonly string AgentDir;
		public readonly ManagerFixture Manager;
		public readonly string AgentId;
		public readonly string AgentUrl;
		public readonly byte[] AgentKey;
		public readonly int SnmpPort;
		readonly Process m_agent;
		Process m_snmpd;
		ProcessStartInfo m_snmpdStart;

		/// <summary>The Agent's public-file cache switched on as AgentBasePkgUpdater writes it (the cache route's setting).</summary>
		public ManagerAgentFixture() : this((fixture, file, text) => file != "agent" ? text
			: text.Replace("key=\"CachePublicFilesEnabled\" value=\"OFF\"", "key=\"CachePublicFilesEnabled\" value=\"On\"")) { }

		/// <summary>i_edit(fixture, file, text) edits the Manager's exe config ("manager"), the Agent's ("agent"), the printer's
		/// snmpd.conf ("snmpd") and the activated Agent's app_data/configs.json ("configs") before they are used.</summary>
		internal ManagerAgentFixture(Func<ManagerAgentFixture, string, string, string> i_edit)
		{
			int managerHttps = ManagerFixture.FreePort(), agentHttps = ManagerFixture.FreePort();
			Directory.CreateDirectory(Path.Combine(Config, ".mono/httplistener"));
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Config);
			Certificate("127.0.0.2", managerHttps);
			Certificate("127.0.0.1", agentHttps);
			AgentUrl = $"https://127.0.0.1:{agentHttps}/";
			Manager = new ManagerFixture(c => i_edit(this, "manager", c.Replace("key=\"HttpsPort\" value=\"0\"", $"key=\"HttpsPort\" value=\"{managerHttps}\"")
				.Replace("key=\"SchedulerInterval\" value=\"-1\"", "key=\"SchedulerInterval\" value=\"5\"")));
			try
			{
				// Its scope: 127.0.0.1 (the stand-in printer) and 127.0.0.9, where no printer answers.
				AgentId = (string)Manager.Json(HttpMethod.Post, "api/v1/agents", new { name = "agent1", ipv4Addresses = new[] { 2130706433L, 2130706441L } })["agentId"];
				var root = AppDomain.CurrentDomain.BaseDirectory;
				while (!Directory.Exists(Path.Combine(root, "build/Agent")))
					root = Path.GetDirectoryName(root.TrimEnd('/'));
				var output = Path.Combine(root, "build/Agent/bin", AppDomain.CurrentDomain.BaseDirectory.Contains("/Debug/") ? "Debug" : "Release", "net48");
				AgentDir = Path.Combine(Config, "agent");
				Copy(output, AgentDir);
				File.WriteAllText(Path.Combine(AgentDir, "key.txt"), (string)Manager.Json(HttpMethod.Get, $"api/v1/agents/{AgentId}/activation"));
				int snmpPort = SnmpPort = ManagerFixture.FreePort();
				var agentConfig = Path.Combine(AgentDir, "mcagent.exe.config");
				File.WriteAllText(agentConfig, i_edit(this, "agent", File.ReadAllText(agentConfig).Replace("key=\"SnmpPort\" value=\"161\"", $"key=\"SnmpPort\" value=\"{snmpPort}\"")));
				File.WriteAllText(Path.Combine(Config, "snmpd.conf"), i_edit(this, "snmpd", File.ReadAllText(Path.Combine(root, "stubs/snmpd/printer-snmpd.conf"))));
				var snmpd = new ProcessStartInfo("snmpd", $"-f -Lo -C -c {Config}/snmpd.conf udp:127.0.0.1:{snmpPort}") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
				// Its persistent file (snmpd.conf in that folder) must not overwrite the conf.
				snmpd.EnvironmentVariables["SNMP_PERSISTENT_DIR"] = Path.Combine(Config, "snmp");
				m_snmpdStart = snmpd;
				StartPrinter();

				var activation = Run(AgentDir, "mono", $"activatorCui.exe -k key.txt -l -p {agentHttps}");
				Assert.True(activation.Exit == 0, activation.Output);
				File.WriteAllText(Path.Combine(AgentDir, "app_data/configs.json"), i_edit(this, "configs", File.ReadAllText(Path.Combine(AgentDir, "app_data/configs.json"))));
				// A second fixture in this process reads its own Agent's configs (the provider keeps the first file it loaded).
				typeof(JsonConfigProvider).GetField("s_configs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
				JsonConfigProvider.SetConfigFile(Path.Combine(AgentDir, "app_data/configs.json"));
				AgentKey = Convert.FromBase64String(new JsonConfigProvider().GetConfig("$SharedKey"));
				m_agent = Process.Start(new ProcessStartInfo("mono-service", "--no-daemon -l:mcagent.lock mcagent.exe") { WorkingDirectory = AgentDir, UseShellExecute = false });
				Assert.True(WaitFor(Path.Combine(AgentDir, "Log/mcagent.log"), "agent started", 120), "the agent did not start");
				// Settled once a ping answered after the start (the agent's task starts hold its threads a while).
				for (int i = 0; i < 90 && (int)Manager.Json(HttpMethod.Get, "api/v1/agents").Single(a => (string)a["agentId"] == AgentId)["status"] != 0; i++)
					Thread.Sleep(1000);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		void StartPrinter()
		{
			m_snmpd = Process.Start(m_snmpdStart);
			m_snmpd.BeginOutputReadLine();
			m_snmpd.BeginErrorReadLine();
		}

		/// <summary>The stand-in printer restarted on its port with its conf edited by i_change (a changed device value).</summary>
		public void ChangePrinter(Func<string, string> i_change)
		{
			var conf = Path.Combine(Config, "snmpd.conf");
			File.WriteAllText(conf, i_change(File.ReadAllText(conf)));
			m_snmpd.Kill();
			m_snmpd.WaitForExit(5000);
			StartPrinter();
		}

		/// <summary>Signs a request with the agent's key, as the agent and the Manager sign theirs to each other.</summary>
		public void Sign(HttpRequestMessage i_request)
		{
			i_request.Headers.Add("X-Selnevel-CCAID", AgentId);
			i_request.Headers.Add("X-Selnevel-Date", DateTime.UtcNow.ToString("R"));
			i_request.Headers.TryAddWithoutValidation("Authorization", AgentAuth.MakeAuthHeaderValue(AgentKey, i_request.Method, i_request.Headers));
		}

		void Certificate(string i_address, int i_port)
		{
			var cer = Path.Combine(Config, $".mono/httplistener/{i_port}.cer");
			Run(Config, "makecert", $"-r -n CN={i_address} -sv {Path.ChangeExtension(cer, "pvk")} {cer}");
			File.WriteAllText(cer + ".pem", "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(File.ReadAllBytes(cer), Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
			Run(Config, "cert-sync", $"--user {cer}.pem");
		}

		public static (int Exit, string Output) Run(string i_dir, string i_file, string i_args)
		{
			using (var process = Process.Start(new ProcessStartInfo(i_file, i_args) { WorkingDirectory = i_dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
			{
				var output = process.StandardOutput.ReadToEndAsync();
				var error = process.StandardError.ReadToEnd();
				process.WaitForExit(60000);
				return (process.ExitCode, output.Result + error);
			}
		}

		/// <summary>True once the log holds the text (read with the writer still open).</summary>
		public static bool WaitFor(string i_log, string i_text, int i_seconds)
		{
			for (int i = 0; i < i_seconds * 2; i++, Thread.Sleep(500))
				if (File.Exists(i_log) && Read(i_log).Contains(i_text))
					return true;
			return false;
		}

		public static string Read(string i_file)
		{
			using (var stream = new FileStream(i_file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (var reader = new StreamReader(stream))
				return reader.ReadToEnd();
		}

		public static void Copy(string i_from, string i_to)
		{
			foreach (var dir in Directory.GetDirectories(i_from, "*", SearchOption.AllDirectories).Append(i_from))
				Directory.CreateDirectory(dir.Replace(i_from, i_to));
			foreach (var file in Directory.GetFiles(i_from, "*", SearchOption.AllDirectories).Where(f => !f.Contains("/Log/")))
				File.Copy(file, file.Replace(i_from, i_to), true);
		}

		public void Dispose()
		{
			foreach (var process in new[] { m_agent, m_snmpd }.Where(p => p != null && !p.HasExited))
			{
				process.Kill();
				process.WaitForExit(5000);
			}
			Manager?.Dispose();
			if (Environment.GetEnvironmentVariable("KEEP_MANAGER_DIR") == null)
				Directory.Delete(Config, true);
		}
	}

	public partial class ManagerAgentTests : IClassFixture<ManagerAgentFixture>
	{
		readonly ManagerAgentFixture m_e2e;
		ManagerFixture Manager => m_e2e.Manager;

		public ManagerAgentTests(ManagerAgentFixture i_e2e)
		{
			m_e2e = i_e2e;
		}

		JToken Agent(string i_id) => Manager.Json(HttpMethod.Get, "api/v1/agents").Single(a => (string)a["agentId"] == i_id);

		/// <summary>A request to the Agent's HTTPS server with the JSON body, the cookie and the signing given.</summary>
		HttpResponseMessage AgentSend(HttpMethod i_method, string i_path, object i_body = null, string i_cookie = null, Action<HttpRequestMessage> i_sign = null)
		{
			var request = new HttpRequestMessage(i_method, m_e2e.AgentUrl + i_path);
			if (i_body != null)
				request.Content = new StringContent(JsonConvert.SerializeObject(i_body), System.Text.Encoding.UTF8, "application/json");
			if (i_cookie != null)
				request.Headers.Add("Cookie", i_cookie);
			i_sign?.Invoke(request);
			using (var client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(60) })
				return client.SendAsync(request).Result;
		}

		/// <summary>The forms cookie of the Agent's WebUI sign-in as the Manager's admin.</summary>
		string WebUiSignIn()
		{
			var signin = AgentSend(HttpMethod.Post, "api/v1/accounts/validate", new { username = "Administrator", password = ManagerFixture.Password, returnUrl = "/web/" });
			Assert.Equal(HttpStatusCode.OK, signin.StatusCode);
			return signin.Headers.GetValues("Set-Cookie").First().Split(';')[0];
		}

		[Fact]
		public void WebUiSignInAsksTheManagerAndItsCookieOpensTheInfoRoutes()
		{
			// The Agent's validate asks the Manager's remotevalidate; the Manager's admin gets the forms cookie.
			Assert.Equal(HttpStatusCode.BadRequest, AgentSend(HttpMethod.Post, "api/v1/accounts/validate", new { username = "Administrator", password = "wrong" }).StatusCode);
			var cookie = WebUiSignIn();

			var agentId = AgentSend(HttpMethod.Get, "api/v1/webui/agentid", i_cookie: cookie);
			Assert.Equal(m_e2e.AgentId, JToken.Parse(agentId.Content.ReadAsStringAsync().Result).ToString());
			Assert.Equal(HttpStatusCode.Unauthorized, AgentSend(HttpMethod.Get, "api/v1/webui/agentid").StatusCode);
		}

		[Fact]
		public void WebUiAgentInformationAndTheDiagnosisShowTheManager()
		{
			// Both ask the Manager for the agent's own record (AgentAPIController.GetAgentInformation).
			var agent = JToken.Parse(AgentSend(HttpMethod.Get, "api/v1/webui/agent", i_cookie: WebUiSignIn()).Content.ReadAsStringAsync().Result);
			Assert.Equal(m_e2e.AgentId, (string)agent["agentId"]);
			Assert.Equal("agent1", (string)agent["name"]);
			Assert.True((bool)Manager.Json(HttpMethod.Get, "api/v1/debug/diag/" + m_e2e.AgentId)["manager"]);
			Assert.Equal(HttpStatusCode.NotFound, Manager.Send(HttpMethod.Get, "api/v1/agents/" + Guid.NewGuid(), i_sign: m_e2e.Sign).StatusCode);
		}

		[Fact]
		public void ManagerSetsTheAgentsLogLevelAndTheAgentStillAnswersPings()
		{
			// The Manager posts to the Agent with no body; more posts than the Agent's request slots (half the CPUs).
			var route = "api/v1/debug/loglevel/" + m_e2e.AgentId;
			for (int i = 0; i <= Environment.ProcessorCount / 2; i++)
				Assert.Equal("Debug", (string)Manager.Json(HttpMethod.Post, route + "/Debug"));
			Assert.Equal("Debug", (string)Manager.Json(HttpMethod.Get, route));
			Assert.Equal(HttpStatusCode.OK, AgentSend(HttpMethod.Get, "api/v1/ping", i_sign: m_e2e.Sign).StatusCode);
		}

		[Fact]
		public void PublicFileIsServedToTheManagersSignedRequestOnly()
		{
			// The folder PublicFilesController serves (its OpenForWrite writes there).
			var dir = Path.Combine(m_e2e.AgentDir, "app_data\\public", "e2e");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "hello.txt"), "hello");
			var file = AgentSend(HttpMethod.Get, "public/e2e/hello.txt", i_sign: m_e2e.Sign);
			Assert.Equal("hello", file.Content.ReadAsStringAsync().Result);
			Assert.Equal(HttpStatusCode.Unauthorized, AgentSend(HttpMethod.Get, "public/e2e/hello.txt").StatusCode);
		}

		[Fact]
		public void AgentActivatedWithTheManagersKeyIsPingedAndAWrongKeyIsRefused()
		{
			Assert.Equal((int)AgentDTO.AgentState.ACTIVE, (int)Agent(m_e2e.AgentId)["state"]);
			// The Scheduler's pings reach the running agent; one after its start clears the NoResponse of the pings before it.
			Assert.Contains("Process request to https://127.0.0.1:", ManagerAgentFixture.Read(Path.Combine(m_e2e.AgentDir, "Log/mcagent.log")));
			Assert.Equal((int)AgentDTO.AgentStatus.Normal, (int)Agent(m_e2e.AgentId)["status"]);

			// A second agent's message with another key: the Manager refuses it, the agent stays created.
			var other = (string)Manager.Json(HttpMethod.Post, "api/v1/agents", new { name = "agent2" })["agentId"];
			var message = So.UnPack<AgentActivationMessage>(Convert.FromBase64String((string)Manager.Json(HttpMethod.Get, $"api/v1/agents/{other}/activation")));
			message.SetKey(CryptHelper.CreateRandomBytes(32));
			var dir = Path.Combine(m_e2e.Config, "activator");
			ManagerAgentFixture.Copy(m_e2e.AgentDir, dir);
			File.Delete(Path.Combine(dir, "app_data/configs.json"));
			File.WriteAllText(Path.Combine(dir, "key.txt"), Convert.ToBase64String(So.Pack(message)));
			var run = ManagerAgentFixture.Run(dir, "mono", "activatorCui.exe -k key.txt -l");
			Assert.Equal(1, run.Exit);
			Assert.Contains("ERROR", run.Output);
			Assert.Equal((int)AgentDTO.AgentState.CREATED, (int)Agent(other)["state"]);
		}

		[Fact]
		public void NotificationFromTheManagerReachesTheAgent()
		{
			// A new region changes the agents' device scopes: the Manager notifies DeviceAPI.OnUpdateDevices.
			// (127.0.0.9: regions may not overlap, and the discovery test's region holds 127.0.0.1.)
			Manager.Json(HttpMethod.Post, "api/v1/region", new { name = "e2e", iPv4Addresses = new[] { 2130706441L } });
			Assert.True(ManagerAgentFixture.WaitFor(Path.Combine(m_e2e.AgentDir, "Log/mcagent.log"), "DeviceAPI OnUpdateDevices", 60));
		}

		[Fact]
		public void DiscoveryFromTheManagerEndsWhereNoPrinterIsAndListsThePrinterItFinds()
		{
			// The first admin starts with no region; given any region, as on the accounts page.
			var me = Manager.Json(HttpMethod.Get, "api/v1/accounts/me");
			me["anyRegion"] = true;
			Manager.Json(HttpMethod.Post, "api/v1/accounts/" + me["userId"], me);
			// The SNMP timeout and retries the agent's tasks read (the settings page's comm settings).
			Manager.Json(HttpMethod.Post, "api/v1/localconfigs/base/commSettings", "{\"timeout\":2,\"retries\":1}");
			// "Discover" on the Manager starts a direct PrinterDiscovery on the agent whose scope holds the address:
			// at 127.0.0.9 nothing answers, and that discovery ends failed.
			var empty = (string)Manager.Json(HttpMethod.Post, "api/v1/plugin/printers/discover", "127.0.0.9");
			string status = null;
			for (int i = 0; i < 60 && status != "COMPLETED_FAILED"; i++, Thread.Sleep(1000))
				status = (string)Manager.Json(HttpMethod.Get, "api/v1/tasks/directsubtask/" + empty)["status"];
			Assert.Equal("COMPLETED_FAILED", status);
			// A region made before the discovery takes the printer it finds: a user limited to the regions sees it.
			Manager.Json(HttpMethod.Post, "api/v1/region", new { name = "discovered", iPv4Addresses = new[] { 2130706433L } });
			Manager.Json(HttpMethod.Post, "api/v1/accounts", new { username = "regional", password = ManagerFixture.Password, roles = new[] { "Manager" },
				regionIds = Manager.Json(HttpMethod.Get, "api/v1/region").Select(r => r["regionId"]) });
			Manager.Json(HttpMethod.Post, "api/v1/plugin/printers/discover", "127.0.0.1");

			// The Manager's list of the agent's devices, asked as the agent asks it (signed with its key).
			JArray devices = null;
			for (int i = 0; i < 60 && !(devices?.Count > 0); i++, Thread.Sleep(1000))
				devices = JArray.Parse(Manager.Send(HttpMethod.Get, "api/v1/devices/agents/" + m_e2e.AgentId, i_sign: m_e2e.Sign).Content.ReadAsStringAsync().Result);
			var printer = Assert.Single(devices);
			Assert.Equal("127.0.0.1", (string)printer["ipv4Address"]);
			Assert.Equal("Printer", (string)printer["deviceType"]);
			var seen = Manager.Send(HttpMethod.Post, "api/v1/tables/DeviceWithAlertDescription/query", new { take = 10 }, Manager.SignIn(ManagerFixture.Password, "regional"));
			Assert.Contains("\"ipv4Address\":\"127.0.0.1\"", seen.Content.ReadAsStringAsync().Result);
		}
	}
}
