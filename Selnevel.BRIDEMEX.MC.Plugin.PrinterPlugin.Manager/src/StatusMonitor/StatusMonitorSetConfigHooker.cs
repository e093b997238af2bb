/*
 * Reacts to local configuration changes. When the "interval" key of the "PrinterStatus" owner is
 * set, it notifies agents with a "Task" "Update" that names PrinterStatusMonitor and the key, but
 * not the new value. Every other owner or key is ignored.
 */
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.LocalConfig;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor
{
	public class StatusMonitorSetConfigHooker : ISetConfigHooker
	{
		public void Hook(string owner, string key, string value)
		{
			if (owner == "PrinterStatus" && key == "interval")
			{
				TaskControlProvider.SendAgentNotifications("Task",
				                                           "Update",
				                                           JsonConvert.SerializeObject("PrinterStatusMonitor"),
				                                           JsonConvert.SerializeObject(key));
			}
		}
	}
}
