using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Xunit;

namespace Manager.Tests
{
	/// <summary>The printer jobs the running Manager can't be asked for (PrinterInventoryServiceTests has the others).</summary>
	public class PrinterInventoryTests
	{
		/// <summary>
		/// The attribute update the Manager sends when a device's name or location changed on it (015's Helper; no route of
		/// the parts calls it): a one-time DeviceAttributeUpdate task with a subtask for the printer and "Task Start" for its agent.
		/// </summary>
		[Fact]
		public void AttributeUpdateOfAPrinterIsStartedOnItsAgent()
		{
			var agent = new Agent { AgentId = Guid.NewGuid(), Name = "attributes", State = AgentDTO.AgentState.ACTIVE, IPAddress = IPAddress.Loopback, HttpPort = 1, HttpsPort = 1,
				Timezone = TimeZoneInfo.Utc, CreationDate = DateTime.UtcNow, IPv4Addresses = { 2130706493L } };
			using (var node = new NodeProvider())
			{
				agent = node.AddAgent(agent);
				agent.State = AgentDTO.AgentState.ACTIVE;
				node.UpdateAgent(agent);
			}
			var id = PrinterPluginTests.AddPrinter("SN0061", "127.0.0.61");

			Helper.SendOnUpdateDeviceAttributes(new[] { id });

			using (var provider = new TaskControlProvider())
			{
				var instance = provider.GetTaskInstances("DeviceAttributeUpdate").Single();
				Assert.Equal(id, provider.GetSubtaskInstances(instance.InstanceId, agent.AgentId).Single().DeviceId);
				var start = provider.GetAgentNotifications().Single(n => n.AgentId == agent.AgentId && n.Operation == "Start");
				Assert.Equal(new[] { "\"DeviceAttributeUpdate\"", JsonConvert.SerializeObject(instance.InstanceId.ToString()) }, start.Arguments);
			}
		}
	}
}
