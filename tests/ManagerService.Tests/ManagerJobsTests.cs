using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace ManagerService.Tests
{
	/// <summary>Mail settings and the test mail, the audit log table and its CSV, stored SQL queries, webhooks and storage uploads, tried as a new user would against the running Manager.</summary>
	public class ManagerJobsTests : IClassFixture<ManagerFixture>
	{
		readonly ManagerFixture m_manager;

		public ManagerJobsTests(ManagerFixture i_manager)
		{
			m_manager = i_manager;
		}

		[Fact]
		public void MailSettingsAreSavedAndTheTestMailGoesThroughThem()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var sink = global::Tests.Shared.SmtpSink.Answer(listener);
			var admin = m_manager.Json(HttpMethod.Get, "api/v1/accounts").First(u => (string)u["username"] == "Administrator");
			var settings = new { Server = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, FromAddress = "mc@example.com" };

			var response = m_manager.Send(HttpMethod.Post, "api/v1/setting/communication/testmail/" + admin["userId"], settings, m_manager.Cookie,
				r => r.Headers.Add("Accept-Language", "en"));
			Assert.Equal("true", response.Content.ReadAsStringAsync().Result);
			Assert.True(sink.Wait(10000));
			Assert.Contains("RCPT TO:<admin@example.com>", sink.Result);
			Assert.Contains("MAIL FROM:<mc@example.com>", sink.Result);
		}

		[Fact]
		public void AuditLogTableIsQueriedAndDownloadedAsCsv()
		{
			var user = "svc-" + Guid.NewGuid().ToString("N");
			m_manager.Send(HttpMethod.Post, "api/v1/accounts/validate", new { username = user, password = "x", returnUrl = "/" });
			var all = Guid.Empty.ToString();

			Assert.Contains(user, m_manager.Json(HttpMethod.Post, "api/v1/tables/AuditLogReport/query/" + all, new { }).ToString());
			var csv = m_manager.Send(HttpMethod.Post, "api/v1/tables/AuditLogReport/download/CSV/" + all, new { }, m_manager.Cookie);
			Assert.Equal(HttpStatusCode.OK, csv.StatusCode);
			Assert.Contains(user, csv.Content.ReadAsStringAsync().Result);
		}

		[Fact]
		public void AuditTableShowsTheTextsOfTheDeviceAddressBookAndLicenceRoutes()
		{
			m_manager.Json(HttpMethod.Post, "api/v1/devices/defaultcredentials", new { credentialId = Guid.NewGuid(), protocol = "snmpv1", privilege = "ReadWrite", authData = "[{\"_community\":\"private\"}]", anyAgent = true });
			m_manager.Json(HttpMethod.Post, "api/v1/plugin/abm/addressbooks", new { name = "audited", type = "Normal" });
			var id = Guid.NewGuid();
			var licence = Encoding.UTF8.GetBytes($"LicenseFile-Id: {id}\nLicenseFile-Version: 1\nSerial-No: SN1\nApplication-Id: {Guid.NewGuid()}\nLicense-Category: Product\n");
			m_manager.Send(HttpMethod.Post, "api/v1/storages/dam/a.lic?action=License", null, m_manager.Cookie, r => r.Content = new MultipartFormDataContent { { new ByteArrayContent(licence), "a.lic", "a.lic" } });
			m_manager.Json(HttpMethod.Post, $"api/v1/plugin/dam/licenses/{id}/active", true);

			var audits = m_manager.Json(HttpMethod.Post, "api/v1/tables/AuditLogReport/query/" + Guid.Empty, new { }).ToString();
			Assert.Contains("Default device credentials updated", audits);
			Assert.Contains("Address book saved", audits);
			Assert.Contains("License activated", audits);
		}

		[Fact]
		public void StoredSqlQueryIsSavedAndRun()
		{
			m_manager.Json(HttpMethod.Post, "api/v1/sqlqueries/Svc/role", "SELECT [RoleName] FROM [SYS_Roles] WHERE [RoleName] = @s_role");
			Assert.Equal("[{\"RoleName\":\"Admin\"}]", m_manager.Json(HttpMethod.Get, "api/v1/sqlqueries/Svc/role?s_role=Admin").ToString(Newtonsoft.Json.Formatting.None));
		}

		[Fact]
		public void SavedWebhookIsPostedOnAnAuditEvent()
		{
			var url = $"http://127.0.0.1:{ManagerFixture.FreePort()}/hook/";
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add(url);
				listener.Start();
				m_manager.Json(HttpMethod.Post, "api/v1/webhook/create", new { name = "svc", url, secretToken = "t0ken", events = new[] { "AuditLog" } });
				var user = "hook-" + Guid.NewGuid().ToString("N");
				m_manager.Send(HttpMethod.Post, "api/v1/accounts/validate", new { username = user, password = "x", returnUrl = "/" });

				for (var body = ""; !body.Contains(user);)
				{
					var context = listener.GetContextAsync();
					Assert.True(context.Wait(20000), "no webhook post for " + user);
					Assert.Equal("POST", context.Result.Request.HttpMethod);
					body = new StreamReader(context.Result.Request.InputStream).ReadToEnd();
					context.Result.Response.Close();
				}
			}
		}

		[Fact]
		public void ApplicationFileIsUploadedToStoragesAndDownloaded()
		{
			var id = Guid.NewGuid();
			var zip = new MemoryStream();
			using (var archive = new System.IO.Compression.ZipArchive(zip, System.IO.Compression.ZipArchiveMode.Create, true))
			using (var manifest = new StreamWriter(archive.CreateEntry("META-INF/MANIFEST.MF").Open()))
				manifest.Write($"Application-Id: {id}\r\nBundle-Name: Svc\r\nBundle-Version: 1.0\r\n");
			var upload = new MultipartFormDataContent { { new ByteArrayContent(zip.ToArray()), "file", "svc.jar" } };

			var response = m_manager.Send(HttpMethod.Post, "api/v1/storages/apps/svc.jar?action=Application", null, m_manager.Cookie, r => r.Content = upload);
			Assert.Contains(id.ToString(), response.Content.ReadAsStringAsync().Result);
			var download = m_manager.Send(HttpMethod.Get, $"api/v1/storages/public/{id}1.0", null, m_manager.Cookie);
			Assert.Equal(HttpStatusCode.OK, download.StatusCode);
			Assert.Equal(zip.ToArray(), download.Content.ReadAsByteArrayAsync().Result);
		}
	}
}
