using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using Newtonsoft.Json.Linq;
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Xunit;

namespace ManagerService.Tests
{
	/// <summary>The Manager with an installed plugin's file (resource/plugins/svc.json), which it reads at its start.</summary>
	public sealed class PluginManagerFixture : IDisposable
	{
		public readonly ManagerFixture Manager = new ManagerFixture(c => c, dir => File.WriteAllText(Directory.CreateDirectory(Path.Combine(dir, "resource/plugins")).FullName + "/svc.json",
			"{\"name\":\"Svc\",\"version\":\"1.0\",\"uninstallable\":true,\"displayName\":{\"en\":\"Service plugin\"}}"));

		public void Dispose() => Manager.Dispose();
	}

	/// <summary>Users, device groups, maps, dashboards and plugins through the running Manager.</summary>
	public class ManagerAccountsServiceTests : IClassFixture<PluginManagerFixture>
	{
		readonly ManagerFixture m_manager;

		public ManagerAccountsServiceTests(PluginManagerFixture i_fixture)
		{
			m_manager = i_fixture.Manager;
			// The first admin starts with no region; given any region, as on the accounts page.
			var me = m_manager.Json(HttpMethod.Get, "api/v1/accounts/me");
			me["anyRegion"] = true;
			m_manager.Json(HttpMethod.Post, "api/v1/accounts/" + me["userId"], me);
		}

		/// <summary>A printer posted by a newly activated agent whose scope holds its address, as the agent posts what it discovered (signed with its key).</summary>
		Guid AddPrinter(string i_address)
		{
			var address = IPAddress.Parse(i_address);
			var agentId = (string)m_manager.Json(HttpMethod.Post, "api/v1/agents", new { name = "agent-" + i_address, ipv4Addresses = new[] { NetUtils.IPv4AddressToLong(address) } })["agentId"];
			var activation = So.UnPack<AgentActivationMessage>(Convert.FromBase64String((string)m_manager.Json(HttpMethod.Get, $"api/v1/agents/{agentId}/activation")));
			var body = new AgentUpdateDTO { AgentId = activation.AgentID, Key = activation.Key, IPAddress = IPAddress.Loopback, HttpPort = 10090, HttpsPort = 10443 };
			var key = Convert.FromBase64String((string)JToken.Parse(m_manager.Send(HttpMethod.Post, "api/v1/agents/activate/" + agentId, body).Content.ReadAsStringAsync().Result)["key"]);
			Action<HttpRequestMessage> sign = r =>
			{
				r.Headers.Add("X-Selnevel-CCAID", agentId);
				r.Headers.Add("X-Selnevel-Date", DateTime.UtcNow.ToString("R"));
				r.Headers.TryAddWithoutValidation("Authorization", AgentAuth.MakeAuthHeaderValue(key, r.Method, r.Headers));
			};
			var printer = new PrinterDto { DeviceId = Guid.NewGuid(), DeviceName = "printer", DeviceType = PrinterDto.DeviceTypeName, IPv4Address = address,
				Manufacturer = "Selnevel", ProductName = "PR-2", SerialNumber = "SN-" + agentId, PhysicalAddress = new PhysicalAddress(new byte[] { 0, 0, 0x85 }.Concat(address.GetAddressBytes().Skip(1)).ToArray()), Timezone = TimeZoneInfo.Utc };
			Assert.Equal("true", m_manager.Send(HttpMethod.Post, "api/v1/devices/Printer", new[] { printer }, i_sign: sign).Content.ReadAsStringAsync().Result);
			// The Manager gives a new printer its own id.
			return (Guid)JArray.Parse(m_manager.Send(HttpMethod.Get, "api/v1/devices/agents/" + agentId, i_sign: sign).Content.ReadAsStringAsync().Result).Single()["deviceId"];
		}

		[Fact]
		public void UserIsCreatedUpdatedDeletedAndChangesItsOwnPassword()
		{
			const string Password = "Al1ce!Passw0rd#", NewPassword = "N3w!Passw0rd#x";
			var user = m_manager.Json(HttpMethod.Post, "api/v1/accounts", new { username = "alice", password = Password, roles = new[] { "User" } });
			var id = (string)user["userId"];
			user["username"] = "alice2";
			user["roles"] = new JArray("Manager");
			Assert.Equal("alice2", (string)m_manager.Json(HttpMethod.Post, "api/v1/accounts/" + id, user)["username"]);
			Assert.Equal("Manager", (string)m_manager.Json(HttpMethod.Get, "api/v1/accounts").Single(u => (string)u["userId"] == id)["roles"].Single());

			var cookie = m_manager.SignIn(Password, "alice2");
			Assert.Equal("false", m_manager.Send(HttpMethod.Post, "api/v1/accounts/passwd", new { currentPassword = "wrong", newPassword = NewPassword }, cookie).Content.ReadAsStringAsync().Result);
			Assert.Equal("true", m_manager.Send(HttpMethod.Post, "api/v1/accounts/passwd", new { currentPassword = Password, newPassword = NewPassword }, cookie).Content.ReadAsStringAsync().Result);
			Assert.Null(m_manager.SignIn(Password, "alice2"));
			Assert.NotNull(m_manager.SignIn(NewPassword, "alice2"));

			m_manager.Json(HttpMethod.Delete, "api/v1/accounts/" + id);
			Assert.DoesNotContain(m_manager.Json(HttpMethod.Get, "api/v1/accounts"), u => (string)u["userId"] == id);
			Assert.Null(m_manager.SignIn(NewPassword, "alice2"));
		}

		[Fact]
		public void StaticDeviceGroupIsCreatedGivenADeviceRenamedAndDeleted()
		{
			var device = AddPrinter("127.0.0.11");
			var group = m_manager.Json(HttpMethod.Post, "api/v1/devicegroups/create/Static/", new { deviceGroup = new { name = "floor 1", type = "Static" }, regionIds = new Guid[0] });
			var id = (string)group["groupId"];
			m_manager.Json(HttpMethod.Post, $"api/v1/devicegroups/static/{id}/devices/", new[] { device });
			Assert.Equal(device, (Guid)m_manager.Json(HttpMethod.Get, $"api/v1/devicegroups/static/{id}/devices/").Single()["deviceId"]);
			// The group tables list it (the tree one once the tree view's separator is set); the tree groups table names its columns.
			m_manager.Json(HttpMethod.Post, "api/v1/localconfigs/base/device-group-separator$", "{\"separator\":\"/\"}");
			foreach (var table in new[] { "DeviceGroup", "DeviceTreeGroup" })
				Assert.Contains(id, m_manager.Json(HttpMethod.Post, $"api/v1/tables/{table}/query", new { })["data"].ToString());
			Assert.Equal("Group name", (string)m_manager.Json(HttpMethod.Get, "api/v1/tables/DeviceTreeGroups/settings/Default")["columns"][0]["title"]);

			group["name"] = "floor 2";
			m_manager.Json(HttpMethod.Post, $"api/v1/devicegroups/update/Static/{id}/", new { deviceGroup = group, regionIds = new Guid[0] });
			Assert.Equal("floor 2", (string)m_manager.Json(HttpMethod.Get, "api/v1/devicegroups")["Static"].Single(g => (string)g["groupId"] == id)["name"]);
			m_manager.Json(HttpMethod.Delete, $"api/v1/devicegroups/{id}/");
			Assert.Null(m_manager.Json(HttpMethod.Get, "api/v1/devicegroups")["Static"]);
		}

		[Fact]
		public void MapUploadedWithADeviceOnItIsInTheDashboardPanelsData()
		{
			var device = AddPrinter("127.0.0.12");
			var mapId = Guid.NewGuid();
			// A 1x1 PNG uploaded to the map's storage path.
			var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
			var upload = new MultipartFormDataContent { { new ByteArrayContent(png), "floor.png", "floor.png" } };
			var map = JToken.Parse(m_manager.Send(HttpMethod.Post, $"api/v1/storages/maps/{mapId}?action=Map", null, m_manager.Cookie, r => r.Content = upload).Content.ReadAsStringAsync().Result);
			Assert.Equal(1, (int)map["width"]);
			map["name"] = "floor plan";
			m_manager.Json(HttpMethod.Post, "api/v1/maps/" + mapId, map);
			m_manager.Json(HttpMethod.Post, "api/v1/maps/link/" + device, new { mapId, x = 5, y = 6 });
			Assert.Equal(device, (Guid)m_manager.Json(HttpMethod.Get, "api/v1/maps/devices/" + mapId).Single()["device"]["deviceId"]);

			var panel = m_manager.Json(HttpMethod.Post, "api/v1/dashboards/common/create", new { panelName = "maps", title = "Maps", settings = "{}", dataClassNamePrefix = "DeviceMapPanel" });
			var saved = m_manager.Json(HttpMethod.Get, "api/v1/dashboards/common/panels").Single(p => (string)p["panelId"] == (string)panel["panelId"]);
			var data = m_manager.Send(HttpMethod.Post, "api/v1/dashboards/dashboard/data", saved, m_manager.Cookie, r => r.Headers.Add("Accept-Language", "en"));
			var maps = JObject.Parse((string)JToken.Parse(data.Content.ReadAsStringAsync().Result))["maps"];
			Assert.Equal("floor plan", (string)maps.Single(m => (Guid)m["mapId"] == mapId)["name"]);

			m_manager.Json(HttpMethod.Delete, "api/v1/maps/" + mapId);
			Assert.Empty(m_manager.Json(HttpMethod.Get, "api/v1/maps"));
		}

		[Fact]
		public void PluginsListNamesTheInstalledPluginInTheUsersLanguage()
		{
			var plugins = m_manager.Send(HttpMethod.Get, "api/v1/plugins", null, m_manager.Cookie, r => r.Headers.Add("Accept-Language", "en"));
			var plugin = JArray.Parse(plugins.Content.ReadAsStringAsync().Result).Single(p => (string)p["name"] == "Svc");
			Assert.Equal("Service plugin", (string)plugin["displayName"]);
			Assert.Equal("1.0", (string)plugin["version"]);
		}
	}
}
