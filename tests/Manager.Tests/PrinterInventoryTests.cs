using System;
using System.Linq;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Xunit;

namespace Manager.Tests
{
	/// <summary>The printer jobs the running Manager can't be asked for (PrinterInventoryServiceTests has the others).</summary>
	public class PrinterInventoryTests
	{
		/// <summary>
		/// The attribute update the Manager sends when a device's name or location changed on it (Selnevel.BRIDEMEX.MC.Manager.WebApp's Helper; no route of
		/// the parts calls it): a one-time DeviceAttributeUpdate task with a subtask for the printer and "Task Start" for its agent.
		/// </summary>
		[Fact]
		public void AttributeUpdateOfAPrinterIsStartedOnItsAgent()
		{
			var agent = Seed.ActiveAgent("attributes", "127.0.0.61");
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
