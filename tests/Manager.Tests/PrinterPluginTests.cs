using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.Notice;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Plugin.Printer.Controllers;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor;
using Dashboard = Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.Dashboard;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using Xunit;

namespace Manager.Tests
{
	public class PrinterPluginTests
	{
		/// <summary>A printer as its agent posts it, with a MAC of its own (the Printer accessor takes a known MAC for that printer).</summary>
		internal static PrinterDto NewPrinter(string serial, string ipv4, string maker = "Selnevel")
		{
			return new PrinterDto
			{
				DeviceId = Guid.NewGuid(), DeviceName = "printer " + serial, DeviceType = PrinterDto.DeviceTypeName,
				IPv4Address = IPAddress.Parse(ipv4), Manufacturer = maker, ProductName = "PR-2", SerialNumber = serial,
				PhysicalAddress = new PhysicalAddress(new byte[] { 0, 0, 0x85 }.Concat(Guid.NewGuid().ToByteArray().Take(3)).ToArray()), Timezone = TimeZoneInfo.Utc, NumOfColors = 4
			};
		}

		[Fact]
		public void PrinterAddedThroughTheDeviceAccessorIsInNodesDeviceList()
		{
			var dto = NewPrinter("SN0001", "127.0.0.31");
			Assert.True(NodeProvider.AddOrUpdateConcreteDevices("Printer", JsonConvert.SerializeObject(new[] { dto })));

			using (var node = new NodeProvider())
			{
				var device = node.GetDevices().Single(d => d.SerialNumber == "SN0001");
				Assert.Equal("Printer", device.DeviceType);
				Assert.Equal(IPAddress.Parse("127.0.0.31"), device.IPv4Address);
				var printer = JsonConvert.DeserializeObject<PrinterDto>(NodeProvider.GetConcreteDevice(device.DeviceId));
				Assert.Equal(4, printer.NumOfColors);
			}
			// Sent again (rediscovered), the same printer is updated, not added twice.
			dto.DeviceName = "renamed";
			NodeProvider.AddOrUpdateConcreteDevices("Printer", JsonConvert.SerializeObject(new[] { dto }));
			using (var node = new NodeProvider())
				Assert.Equal("renamed", node.GetDevices().Single(d => d.SerialNumber == "SN0001").DeviceName);
		}

		/// <summary>The printer added as the agents' posts add one (its region and agent are those whose address scopes hold it).</summary>
		internal static Guid AddPrinter(string serial, string ipv4, string maker = "Selnevel")
		{
			NodeProvider.AddOrUpdateConcreteDevices("Printer", JsonConvert.SerializeObject(new[] { NewPrinter(serial, ipv4, maker) }));
			using (var node = new NodeProvider())
				return node.GetDevices().Single(d => d.SerialNumber == serial).DeviceId;
		}

		[Fact]
		public void AgentsStatusReportIsStoredAndFiresTheMatchingRule()
		{
			var id = AddPrinter("SN0002", "127.0.0.32");
			using (var sink = new WebhookSink("PrinterJam", null))
			{
				using (var rules = new NotificationRuleProvider())
					rules.SetNotification(new PrinterUiNotificationRule
					{
						Category = PrinterStatus.RuleCategory, Name = "jam", Sender = "Webhook", Destination = "PrinterJam", Subject = "jam at $DEVICENAME", Message = "", Language = "en", Options = new Dictionary<string, bool>(),
						UiConditions = new[] { new UiCondition { Event = new ErrorEvent { Type = ErrorEvent.EventType.Occured },
							Conditions = new[] { new ConditionItem { Name = "AlertCode", Operation = "Equal", Values = new[] { "8" } } } } }
					}.ToNotificationRule());

				var status = new PrinterStatusDto { Status = DevStatus.Up, Alerts = { new AlertDto { PrtAlertCode = 8, PrtAlertSeverityLevel = 3, PrtAlertTrainingLevel = 3, PrtAlertGroup = 13 } } };
				TaskControlProvider.HookSubtaskInstanceResult(new SubtaskInstanceDTO { DeviceId = id, Hooker = "Status", Result = JsonConvert.SerializeObject(
					new DeviceStatusDTO { Mixer = PrinterStatusDto.MixerName, ReceivedDate = DateTime.UtcNow, StatusJson = JsonConvert.SerializeObject(status) }) });

				var (ev, _, body) = sink.Receive();
				Assert.Equal("PrinterJam", ev);
				Assert.Contains("jam at printer SN0002", body);
				using (var node = new NodeProvider())
				{
					Assert.Equal(DevStatus.Up, node.GetLastDeviceStatus(id).Status);
					Assert.Equal(new[] { 8 }, node.GetDeviceAlerts(id));
				}
			}
		}

		[Fact]
		public void PrintCounterPanelShowsTheDaysColorAndBlackWhitePagesOfTheUsersPrinters()
		{
			var id = AddPrinter("SN0004", "127.0.44.10");
			Seed.RegionAndUser("print floor", "127.0.44", "print-viewer");
			var today = DateTime.Now.Date;
			foreach (var (at, total, blackWhite) in new[] { (today.AddMinutes(1), 500L, 300L), (today.AddMinutes(2), 560L, 340L) })
				TaskControlProvider.HookSubtaskInstanceResult(new SubtaskInstanceDTO { DeviceId = id, Hooker = "Counter", Result = JsonConvert.SerializeObject(
					new DeviceCounterDto { Reducer = "Printer", AtUtc = at.ToUniversalTime(), AtLocal = at, Counts = new Dictionary<string, long> { { "C00", total }, { "C03", blackWhite } } }) });

			var settings = "{\"deviceGroupId\":\"" + Guid.Empty + "\",\"printCounterType\":\"ColorVsWhiteBlack\",\"frequency\":\"Daily\"}";
			var days = JsonConvert.DeserializeObject<List<Dashboard.PrintCounterPanelData>>(Seed.PanelData("PrintCounterPanel", "print-viewer", settings));
			Assert.Equal(new[] { 20.0, 40.0 }, days.Last().Series.Select(v => v.Value));
		}

		/// <summary>A region's manager saves rules of his region's groups, but not over a rule of another region's group.</summary>
		[Fact]
		public void RuleOfAnotherRegionIsNotOverwrittenByARegionsManager()
		{
			var groups = new[] { ("rules floor a", "127.0.47"), ("rules floor b", "127.0.50") }.Select(r =>
			{
				var region = Seed.RegionAndUser(r.Item1, r.Item2, r.Item1);
				using (var node = new NodeProvider())
				{
					var group = node.AddDeviceGroup(new StaticDeviceGroup { Name = r.Item1, AnyRegion = false });
					node.UpdateDeviceGroupRegions(group.GroupId, new[] { region.RegionId });
					return group.GroupId;
				}
			}).ToArray();
			Func<Guid, PrinterUiNotificationRule> rule = g => new PrinterUiNotificationRule { Category = PrinterStatus.RuleCategory, Name = "floor b", GroupIds = new[] { g }, Sender = "Webhook",
				Destination = "floor", Subject = "", Message = "", Language = "en", Options = new Dictionary<string, bool>(), UiConditions = new UiCondition[0] };
			var other = rule(groups[1]);
			using (var rules = new NotificationRuleProvider())
				rules.SetNotification(other.ToNotificationRule());
			var controller = new PrintersController { Request = new HttpRequestMessage(), User = new GenericPrincipal(new GenericIdentity("rules floor a"), new[] { "Manager" }) };

			var own = rule(groups[0]);
			own.Name = "floor a";
			Assert.Equal("floor a", controller.SetNotificationRule(own).Name);
			own.NotificationId = other.NotificationId;
			Assert.Throws<McWebApiException>(() => controller.SetNotificationRule(own));
			using (var rules = new NotificationRuleProvider())
				Assert.Equal("floor b", rules.GetNotification(other.NotificationId).Name);
		}
	}
}
