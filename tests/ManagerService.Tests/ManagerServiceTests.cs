using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Xunit;

// Each test class starts its own Manager (and ManagerAgentTests an Agent and snmpd too); started side by side on a
// loaded machine, a Manager could miss the fixture's start wait, so the classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ManagerService.Tests
{
	/// <summary>
	/// The Manager as a user runs it: its build output copied to a temp folder, the loopback ports
	/// written into its exe config, then `mono-service --no-daemon -l:manager.lock
	/// ManagementConsoleService.exe`; the first admin is created; stopped by PID.
	/// </summary>
	public sealed class ManagerFixture : IDisposable
	{
		public const string Password = "Adm1n!Passw0rd#";
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "manager-" + Guid.NewGuid().ToString("N"));
		public readonly string Url;
		public readonly string Cookie;
		readonly Process m_manager;

		public ManagerFixture() : this(c => c) { }

		/// <summary>i_config edits the copied exe config (ports, intervals) before the start; i_files adds files to the copy.</summary>
		internal ManagerFixture(Func<string, string> i_config, Action<string> i_files = null)
		{
			var output = OutputDir();
			foreach (var dir in Directory.GetDirectories(output, "*", SearchOption.AllDirectories))
				Directory.CreateDirectory(dir.Replace(output, Dir));
			// A run from the build folder leaves its log and database there: the copy starts fresh.
			foreach (var file in Directory.GetFiles(output, "*", SearchOption.AllDirectories).Where(f => !f.Contains("/Log/") && !f.Contains("/app_data/manager.db") && !f.EndsWith("/app_data/configs.json")))
				File.Copy(file, file.Replace(output, Dir));
			int port = FreePort();
			var exeConfig = Path.Combine(Dir, "ManagementConsoleService.exe.config");
			File.WriteAllText(exeConfig, i_config(File.ReadAllText(exeConfig)
				.Replace("key=\"HttpPort\" value=\"10080\"", $"key=\"HttpPort\" value=\"{port}\"")
				.Replace("key=\"WcfHttpPort\" value=\"10081\"", "key=\"WcfHttpPort\" value=\"0\"")));
			Url = $"http://127.0.0.2:{port}/";
			i_files?.Invoke(Dir);

			m_manager = Process.Start(new ProcessStartInfo("mono-service", "--no-daemon -l:manager.lock ManagementConsoleService.exe")
				{ WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			m_manager.BeginOutputReadLine();
			m_manager.BeginErrorReadLine();
			var log = Path.Combine(Dir, "Log/manager.log");
			for (int i = 0; i < 240 && !(File.Exists(log) && File.ReadAllText(log).Contains("manager started")); i++)
				Thread.Sleep(500);

			try
			{
				Assert.Contains("Create the administrator", Send(HttpMethod.Get, "account/signincomponent").Content.ReadAsStringAsync().Result);
				var created = Send(HttpMethod.Post, "api/v1/accounts/createfirstuser", new { password = Password, email = "admin@example.com" });
				Assert.Equal(HttpStatusCode.OK, created.StatusCode);
				Cookie = SignIn(Password);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public string SignIn(string i_password, string i_username = "Administrator")
		{
			var response = Send(HttpMethod.Post, "api/v1/accounts/validate", new { username = i_username, password = i_password, returnUrl = "/" });
			return response.Headers.TryGetValues("Set-Cookie", out var cookies) ? cookies.First().Split(';')[0] : null;
		}

		/// <summary>A request with the JSON body, the cookie and the headers given.</summary>
		public HttpResponseMessage Send(HttpMethod i_method, string i_path, object i_body = null, string i_cookie = null, Action<HttpRequestMessage> i_sign = null)
		{
			var request = new HttpRequestMessage(i_method, Url + i_path);
			if (i_body != null || i_method == HttpMethod.Post)
				request.Content = new StringContent(i_body == null ? "" : JsonConvert.SerializeObject(i_body), System.Text.Encoding.UTF8, "application/json");
			if (i_cookie != null)
				request.Headers.Add("Cookie", i_cookie);
			i_sign?.Invoke(request);
			using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { Timeout = TimeSpan.FromSeconds(60) })
				return client.SendAsync(request).Result;
		}

		public JToken Json(HttpMethod i_method, string i_path, object i_body = null)
		{
			var response = Send(i_method, i_path, i_body, Cookie);
			var text = response.Content.ReadAsStringAsync().Result;
			Assert.True(response.IsSuccessStatusCode, i_path + ": " + text);
			return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
		}

		internal static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>The Manager's build output (build/Manager/bin/&lt;configuration&gt;/net48).</summary>
		static string OutputDir()
		{
			var root = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(root, "build/Manager")))
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			var config = AppDomain.CurrentDomain.BaseDirectory.Contains("/Debug/") ? "Debug" : "Release";
			return Path.Combine(root, "build/Manager/bin", config, "net48");
		}

		public void Dispose()
		{
			if (!m_manager.HasExited)
				m_manager.Kill();
			m_manager.WaitForExit(5000);
			if (Environment.GetEnvironmentVariable("KEEP_MANAGER_DIR") == null)
				Directory.Delete(Dir, true);
		}
	}

	public class ManagerServiceTests : IClassFixture<ManagerFixture>
	{
		readonly ManagerFixture m_manager;

		public ManagerServiceTests(ManagerFixture i_manager)
		{
			m_manager = i_manager;
		}

		/// <summary>A sign-in is refused with a wrong password, and with the right one when the returnUrl leads to another host; sign-out ends the session.</summary>
		[Fact]
		public void SignInRefusesAWrongPasswordOrAForeignReturnUrlAndSignOutEndsTheSession()
		{
			Assert.Null(m_manager.SignIn("wrong"));
			var foreign = m_manager.Send(HttpMethod.Post, "api/v1/accounts/validate", new { username = "Administrator", password = ManagerFixture.Password, returnUrl = "//other.example/" });
			Assert.Equal(HttpStatusCode.BadRequest, foreign.StatusCode);
			Assert.DoesNotContain("other.example", foreign.Content.ReadAsStringAsync().Result);
			Assert.Equal(HttpStatusCode.Unauthorized, m_manager.Send(HttpMethod.Get, "api/v1/accounts").StatusCode);
			Assert.Equal(HttpStatusCode.Found, m_manager.Send(HttpMethod.Get, "", i_cookie: null).StatusCode);

			var cookie = m_manager.SignIn(ManagerFixture.Password);
			Assert.Contains("Administrator", m_manager.Send(HttpMethod.Get, "api/v1/accounts", i_cookie: cookie).Content.ReadAsStringAsync().Result);
			Assert.Equal(HttpStatusCode.Found, m_manager.Send(HttpMethod.Post, "api/v1/accounts/signout", new { username = "Administrator" }, cookie).StatusCode);
			Assert.Equal(HttpStatusCode.Unauthorized, m_manager.Send(HttpMethod.Get, "api/v1/accounts", i_cookie: cookie).StatusCode);
		}

		[Fact]
		public void AgentActivatesOnceAndSignsItsRequestsWithTheKeyItGot()
		{
			var agent = m_manager.Json(HttpMethod.Post, "api/v1/agents", new { name = "agent1" });
			var id = (string)agent["agentId"];
			var message = (string)m_manager.Json(HttpMethod.Get, $"api/v1/agents/{id}/activation");
			var activation = So.UnPack<AgentActivationMessage>(Convert.FromBase64String(message));
			var body = new AgentUpdateDTO { AgentId = activation.AgentID, Key = activation.Key, IPAddress = IPAddress.Loopback, HttpPort = 10090, HttpsPort = 10443 };

			var activated = m_manager.Send(HttpMethod.Post, "api/v1/agents/activate/" + id, body);
			Assert.Equal(HttpStatusCode.OK, activated.StatusCode);
			var key = Convert.FromBase64String((string)JToken.Parse(activated.Content.ReadAsStringAsync().Result)["key"]);
			Assert.Equal(HttpStatusCode.Forbidden, m_manager.Send(HttpMethod.Post, "api/v1/agents/activate/" + id, body).StatusCode);

			Action<HttpRequestMessage> sign = r =>
			{
				r.Headers.Add("X-Selnevel-CCAID", id);
				r.Headers.Add("X-Selnevel-Date", DateTime.UtcNow.ToString("R"));
				r.Headers.TryAddWithoutValidation("Authorization", AgentAuth.MakeAuthHeaderValue(key, r.Method, r.Headers));
			};
			Assert.Equal("[]", m_manager.Send(HttpMethod.Get, "api/v1/devices/agents/" + id, i_sign: sign).Content.ReadAsStringAsync().Result);
			Assert.Equal(HttpStatusCode.Unauthorized, m_manager.Send(HttpMethod.Get, "api/v1/devices/agents/" + id).StatusCode);
		}

		[Fact]
		public void RegionIsCreatedRenamedAndDeleted()
		{
			var region = m_manager.Json(HttpMethod.Post, "api/v1/region", new { name = "north", iPv4Addresses = new[] { 2130706433L } });
			var id = (string)region["regionId"];
			region["name"] = "south";
			Assert.Equal("south", (string)m_manager.Json(HttpMethod.Post, "api/v1/region/" + id, region)["name"]);
			Assert.Contains(m_manager.Json(HttpMethod.Get, "api/v1/region"), r => (string)r["regionId"] == id);
			m_manager.Json(HttpMethod.Delete, "api/v1/region/" + id);
			Assert.DoesNotContain(m_manager.Json(HttpMethod.Get, "api/v1/region"), r => (string)r["regionId"] == id);
		}

		[Fact]
		public void DebugSetsTheLogLevelAndReadsTheLog()
		{
			var manager = Guid.Empty;
			Assert.Equal("Debug", (string)m_manager.Json(HttpMethod.Post, $"api/v1/debug/loglevel/{manager}/Debug"));
			Assert.Equal("Debug", (string)m_manager.Json(HttpMethod.Get, $"api/v1/debug/loglevel/{manager}"));
			Assert.Contains("manager.log", m_manager.Json(HttpMethod.Get, $"api/v1/debug/logfiles/{manager}").ToString());
			Assert.Contains("manager started", ManagerLog());
			// NLog rereads the rewritten NLog.config: a table's settings (TableSettingsFactory logs them at Debug) leave a DEBUG line.
			for (int i = 0; i < 30 && !ManagerLog().Contains(" DEBUG "); i++, Thread.Sleep(1000))
				m_manager.Json(HttpMethod.Get, "api/v1/tables/DeviceWithAlertDescription/settings/Default");
			Assert.Contains(" DEBUG ", ManagerLog());
		}

		/// <summary>The Manager's manager.log, as the debug route reads it.</summary>
		string ManagerLog() => (string)m_manager.Json(HttpMethod.Get, $"api/v1/debug/logfiles/{Guid.Empty}/manager.log");

		[Fact]
		public void ScheduledTaskIsCreatedReadUpdatedAndDeleted()
		{
			var task = m_manager.Json(HttpMethod.Post, "api/v1/tasks/scheduled", new
			{
				ownerClass = "DataCleaner", name = "clean", target = "Manager", useTargetTZ = false, contents = "{}",
				schedule = new { startDate = "2030-01-01T00:00:00", timezone = "UTC", recurrence = new { frequency = "Hour", interval = 1 } }
			});
			var id = (string)task["taskId"];
			Assert.Equal("clean", (string)m_manager.Json(HttpMethod.Get, "api/v1/tasks/scheduled/" + id)["scheduledTask"]["name"]);
			task["name"] = "clean hourly";
			Assert.Equal("clean hourly", (string)m_manager.Json(HttpMethod.Post, "api/v1/tasks/scheduled/" + id, task)["name"]);
			m_manager.Json(HttpMethod.Delete, "api/v1/tasks/scheduled/" + id);
			Assert.DoesNotContain(m_manager.Json(HttpMethod.Get, "api/v1/tasks/scheduled"), t => (string)t["taskId"] == id);
		}

		[Fact]
		public void ScheduledTaskCreatedAMinuteAheadIsStartedByTheScheduler()
		{
			// The next whole minute at least a minute ahead (an earlier start is run at once, not by the Scheduler).
			var start = DateTime.UtcNow.AddMinutes(1);
			start = start.AddTicks(TimeSpan.TicksPerMinute - start.Ticks % TimeSpan.TicksPerMinute);
			var id = (string)m_manager.Json(HttpMethod.Post, "api/v1/tasks/scheduled", new
			{
				ownerClass = "DataCleaner", name = "clean soon", target = "Manager", useTargetTZ = false, contents = "{}",
				schedule = new { startDate = start.ToString("s"), timezone = "UTC" }
			})["taskId"];
			for (int i = 0; i < 60 && !ManagerLog().Contains("Start scheduled task id=" + id); i++)
				Thread.Sleep(5000);
			Assert.Contains("Start scheduled task id=" + id, ManagerLog());
		}

		/// <summary>A data cleaner run removes a certificate in the shipped App_Data/certificates named for no agent and keeps the Manager's own.</summary>
		[Fact]
		public void DataCleanerRemovesTheCertificateOfNoAgentAndKeepsTheManagers()
		{
			var folder = Path.Combine(m_manager.Dir, "App_Data", "certificates");
			var managers = Path.Combine(folder, Guid.Empty + ".cer");
			var strays = Path.Combine(folder, Guid.NewGuid() + ".cer");
			File.WriteAllBytes(managers, new byte[] { 0x30 });
			File.WriteAllBytes(strays, new byte[] { 0x30 });
			m_manager.Json(HttpMethod.Post, "api/v1/tasks/scheduled", new
			{
				ownerClass = "DataCleaner", name = "clean now", target = "Manager", useTargetTZ = false, contents = "{}",
				schedule = new { startDate = DateTime.UtcNow.ToString("s"), timezone = "UTC" }
			});
			for (int i = 0; i < 60 && File.Exists(strays); i++)
				Thread.Sleep(1000);
			Assert.False(File.Exists(strays));
			Assert.True(File.Exists(managers));
		}
	}

	/// <summary>The Manager's own diagnosis, restart and stop (the debug routes with Guid.Empty), done by the updater stand-in beside it.</summary>
	public class ManagerControlTests : IClassFixture<ManagerFixture>
	{
		readonly ManagerFixture m_manager;

		public ManagerControlTests(ManagerFixture i_manager)
		{
			m_manager = i_manager;
		}

		/// <summary>The process id in mono-service's lock file (0 while there is none: mono-service deletes it when it ends).</summary>
		int LockedPid()
		{
			var file = Path.Combine(m_manager.Dir, "manager.lock");
			return File.Exists(file) && int.TryParse(File.ReadAllText(file).Trim(), out int pid) ? pid : 0;
		}

		bool WebServerHealthy(string i_cookie) =>
			(bool)JToken.Parse(m_manager.Send(HttpMethod.Get, $"api/v1/debug/diag/{Guid.Empty}", i_cookie: i_cookie).Content.ReadAsStringAsync().Result)["diag.manager.web-http"];

		[Fact]
		public void DiagnosisFindsTheWebServerAndRestartBringsTheManagerBackOnItsPortAndStopEndsIt()
		{
			Assert.True(WebServerHealthy(m_manager.Cookie));
			var first = LockedPid();
			Assert.Equal(HttpStatusCode.OK, m_manager.Send(HttpMethod.Post, $"api/v1/debug/control/{Guid.Empty}", "restart", m_manager.Cookie).StatusCode);
			try
			{
				// The restarted Manager signs in on the same URL (its cookies are new ones).
				string cookie = null;
				for (int i = 0; i < 120 && cookie == null; i++, Thread.Sleep(1000))
					try { cookie = LockedPid() != first && LockedPid() != 0 ? m_manager.SignIn(ManagerFixture.Password) : null; } catch (AggregateException) { }
				Assert.NotNull(cookie);
				Assert.True(WebServerHealthy(cookie));

				var second = LockedPid();
				Assert.Equal(HttpStatusCode.OK, m_manager.Send(HttpMethod.Post, $"api/v1/debug/control/{Guid.Empty}", "stop", cookie).StatusCode);
				for (int i = 0; i < 60 && Directory.Exists("/proc/" + second); i++)
					Thread.Sleep(1000);
				Assert.False(Directory.Exists("/proc/" + second));
				Assert.Throws<AggregateException>(() => m_manager.Send(HttpMethod.Get, "account/signincomponent"));
			}
			finally
			{
				// A Manager the restart started is no child of this process: it is ended by its id.
				var pid = LockedPid();
				if (pid != first && pid != 0 && Directory.Exists("/proc/" + pid))
					Process.GetProcessById(pid).Kill();
			}
		}
	}
}
